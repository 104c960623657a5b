using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// After a paid resto self-order is accepted: send it to the kitchen now, or later.
    /// </summary>
    public partial class SelfOrderContinueSendToKitchenDialogView : UserControl
    {
        public SelfOrderContinueSendToKitchenDialogView()
        {
            InitializeComponent();
        }
    }
}
