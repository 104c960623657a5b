using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Whether the open order's new lines go to the kitchen before a new order starts.
    /// </summary>
    public partial class ConfirmNewOrderSendKitchenDialogView : UserControl
    {
        public ConfirmNewOrderSendKitchenDialogView()
        {
            InitializeComponent();
        }
    }
}
