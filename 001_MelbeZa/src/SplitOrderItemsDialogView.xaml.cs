using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// How much of each line to split into a new order.
    /// </summary>
    public partial class SplitOrderItemsDialogView : UserControl
    {
        public SplitOrderItemsDialogView()
        {
            InitializeComponent();
        }
    }
}
