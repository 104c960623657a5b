using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The courier tariffs for the order's shipping.
    /// </summary>
    public partial class ShippingTariffDialogView : UserControl
    {
        public ShippingTariffDialogView()
        {
            InitializeComponent();
        }
    }
}
