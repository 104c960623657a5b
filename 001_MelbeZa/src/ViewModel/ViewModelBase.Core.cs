using MaterialDesignThemes.Wpf;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// The shared core of every view model: change notification, the signed-in session, the
    /// dialogs shown through the main window's dialog host, and the PIN pad.
    /// </summary>
    public abstract partial class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The raise action that MutateVerbose calls with the changed property's name.
        /// </summary>
        protected Action<PropertyChangedEventArgs> RaisePropertyChanged()
        {
            return args => PropertyChanged?.Invoke(this, args);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Store Store => DataAccess.Instance.Store;

        public User User => DataAccess.Instance.User;

        public StoreInfo StoreInfo => DataAccess.Instance.GetStoreInfo(Store.Id);

        public MainWindowViewModel MainViewModel { get; set; }

        public SnackbarMessageQueue MessageQueue { get; set; }

        public bool HasPrinterUpdate { get; set; }

        /// <summary>
        /// Item names wrap at this length; each print sets it from its printer setting.
        /// </summary>
        protected int maxItemNameLength;

        private string _loadingText;
        public string LoadingText
        {
            get { return _loadingText; }
            set { this.MutateVerbose(ref _loadingText, value, RaisePropertyChanged()); }
        }

        private string _dialogTitle;
        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { this.MutateVerbose(ref _dialogTitle, value, RaisePropertyChanged()); }
        }

        private string _alertTitle;
        public string AlertTitle
        {
            get { return _alertTitle; }
            set { this.MutateVerbose(ref _alertTitle, value, RaisePropertyChanged()); }
        }

        private string _alertMessage;
        public string AlertMessage
        {
            get { return _alertMessage; }
            set { this.MutateVerbose(ref _alertMessage, value, RaisePropertyChanged()); }
        }

        private string _confirmTitle;
        public string ConfirmTitle
        {
            get { return _confirmTitle; }
            set { this.MutateVerbose(ref _confirmTitle, value, RaisePropertyChanged()); }
        }

        private string _confirmMessage;
        public string ConfirmMessage
        {
            get { return _confirmMessage; }
            set { this.MutateVerbose(ref _confirmMessage, value, RaisePropertyChanged()); }
        }

        private int _confirmTag;
        /// <summary>
        /// Which action the open confirmation dialog resumes when it is accepted; the dialog
        /// passes it back, and may be made before it is set.
        /// </summary>
        public int ConfirmTag
        {
            get { return _confirmTag; }
            set { this.MutateVerbose(ref _confirmTag, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Which action the supervisor PIN dialog resumes once ValidatePassKey accepts the PIN.
        /// </summary>
        public int SupervisorPINTag { get; set; }

        private string _passKeyPadText;
        public string PassKeyPadText
        {
            get { return _passKeyPadText; }
            set { this.MutateVerbose(ref _passKeyPadText, value, RaisePropertyChanged()); }
        }

        public RelayCommand PressPassKeyPadCommand { get; set; }

        /// <summary>
        /// A key of the PIN pad: "Clear" empties the PIN, an empty key (the pad's enter, or Return
        /// in the PIN box) submits it to ValidatePassKey, and any other key is appended.
        /// </summary>
        public void PressPassKeyPad(object parameter)
        {
            if ("Clear".Equals(parameter))
            {
                PassKeyPadText = null;
                return;
            }
            if (parameter == null || "".Equals(parameter))
            {
                if (PassKeyPadText != null) ValidatePassKey();
                return;
            }
            PassKeyPadText += parameter;
        }

        /// <summary>
        /// Checks PassKeyPadText for the action saved in SupervisorPINTag.
        /// </summary>
        internal virtual void ValidatePassKey() { }

        public void showError(string message)
        {
            ShowSnackbar(message, "#D32F2F");
        }

        public void showError(Exception ex)
        {
            showError(ex.Message);
        }

        public void showInfo(string message)
        {
            ShowSnackbar(message, "#388E3C");
        }

        private void ShowSnackbar(string message, string background)
        {
            if (MainViewModel != null)
            {
                MainViewModel.SnackbarBackground = background;
                MainViewModel.SnackbarForeground = "#FFFFFF";
            }
            MessageQueue?.Enqueue(message);
        }

        /// <summary>
        /// Closes the window whose DataContext is this view model. It runs once the dispatcher is
        /// idle, so a view model may ask for it from its constructor, before the window holds it.
        /// </summary>
        protected void CloseWindow(bool isClose)
        {
            if (!isClose || Application.Current == null) return;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this)?.Close();
            }));
        }

        /// <summary>
        /// The backend's clock, from the Date header of its answer; null when it can't be reached.
        /// </summary>
        protected async Task<DateTime?> GetServerTime()
        {
            try
            {
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var response = await client.ExecuteTaskAsync(new RestRequest(Method.GET));
                var date = response.Headers.FirstOrDefault(h => "Date".Equals(h.Name, StringComparison.OrdinalIgnoreCase));
                if (date != null && DateTime.TryParse(date.Value.ToString(), out DateTime serverTime))
                {
                    return serverTime;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Posts the request to the v4 backend as the other calls do, with the loading dialog up;
        /// the answer, or null after showing why there is none.
        /// </summary>
        protected async Task<T> PostToBackend<T>(RestRequest request, string loadingText, Func<T, string> error) where T : new()
        {
            LoadingText = loadingText;
            MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = false;
            MainViewModel.IsDialogOpen = true;
            request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
            request.AddParameter("uid", User.Id);
            request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
            var response = await new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId)).ExecuteTaskAsync<T>(request);
            MainViewModel.IsDialogOpen = false;
            return ResponseFailed(response, error) ? default(T) : response.Data;
        }

        /// <summary>
        /// Shows why a backend call failed, from the transport or from the answer's error; true
        /// when it failed.
        /// </summary>
        protected bool ResponseFailed<T>(IRestResponse<T> response, Func<T, string> error)
        {
            if (response.Data == null)
            {
                showError(response.ErrorException != null ? response.ErrorMessage : Resources.error_connect_to_server);
                return true;
            }
            if (!string.IsNullOrEmpty(error(response.Data)))
            {
                showError(error(response.Data));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the backend to send the order's receipt, for the Point of Sale and Transactions
        /// pages alike: by SMS to the mobile number, as SMSParam (salesorder/sendsms), else by email
        /// to the address, as the order id and the address (salesorder/sendreceipt).
        /// </summary>
        protected async void SendReceipt(SalesOrder salesOrder, bool bySms, string recipient)
        {
            try
            {
                if (salesOrder == null)
                    return;
                if (string.IsNullOrEmpty(recipient) || !bySms && !recipient.Contains("@"))
                {
                    showError(bySms ? string.Format(Resources.field_required, Resources.recipient_mobile_no) : Resources.invalid_email_address);
                    return;
                }
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4(bySms ? "salesorder/sendsms" : "salesorder/sendreceipt"), Method.POST);
                if (bySms)
                {
                    var smsParam = JsonConvert.DeserializeObject<SMSParam>(JsonConvert.SerializeObject(salesOrder));
                    smsParam.OrderId = salesOrder.Id;
                    smsParam.DeviceId = MacAddress.GetPCUniqueNo();
                    smsParam.RecipientMobile = recipient;
                    request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(smsParam, Formatting.None,
                        new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }), ParameterType.RequestBody);
                }
                else
                {
                    request.AddParameter("order_id", salesOrder.Id);
                    request.AddParameter("email", recipient);
                }
                if (await PostToBackend<SalesOrder>(request, Resources.sending_receipt_, r => r.Error) != null)
                    showInfo(bySms ? Resources.receipt_has_been_sent_via_sms : Resources.receipt_has_been_sent_via_email);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }
    }
}
