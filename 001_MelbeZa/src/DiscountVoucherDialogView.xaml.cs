using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The vouchers that may discount the order.
    /// </summary>
    public partial class DiscountVoucherDialogView : UserControl
    {
        public DiscountVoucherDialogView()
        {
            InitializeComponent();
        }
    }
}
