using MelbeZa.Helper;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model of WvWindow: the page that its web view shows.
    /// </summary>
    public class WebViewModel : ViewModelBase
    {
        private string _targetUrl;
        public string TargetUrl
        {
            get { return _targetUrl; }
            set { this.MutateVerbose(ref _targetUrl, value, RaisePropertyChanged()); }
        }
    }
}
