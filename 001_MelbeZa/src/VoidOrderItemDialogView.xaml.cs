using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Asks why the open order line is voided.
    /// </summary>
    public partial class VoidOrderItemDialogView : UserControl
    {
        public VoidOrderItemDialogView()
        {
            InitializeComponent();
        }
    }
}
