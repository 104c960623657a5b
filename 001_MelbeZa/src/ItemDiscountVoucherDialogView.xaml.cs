using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The vouchers that may discount the open line.
    /// </summary>
    public partial class ItemDiscountVoucherDialogView : UserControl
    {
        public ItemDiscountVoucherDialogView()
        {
            InitializeComponent();
        }
    }
}
