using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Sends the receipt by email, by SMS or through WhatsApp.
    /// </summary>
    public partial class SendReceiptOptionDialogView : UserControl
    {
        public SendReceiptOptionDialogView()
        {
            InitializeComponent();
        }
    }
}
