using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The shipping cost typed by hand.
    /// </summary>
    public partial class ShippingAmountFormDialogView : UserControl
    {
        public ShippingAmountFormDialogView()
        {
            InitializeComponent();
        }
    }
}
