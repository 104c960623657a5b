using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The order's shipping address, dropship sender and how its cost is found.
    /// </summary>
    public partial class ShippingFormDialogView : UserControl
    {
        public ShippingFormDialogView()
        {
            InitializeComponent();
        }
    }
}
