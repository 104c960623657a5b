using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The sync progress of MainWindowViewModel, with Retry and Close once a step fails.
    /// </summary>
    public partial class SynchronizeDialogView : UserControl
    {
        public SynchronizeDialogView()
        {
            InitializeComponent();
        }
    }
}
