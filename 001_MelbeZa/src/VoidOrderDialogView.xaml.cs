using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Asks why the open order is voided.
    /// </summary>
    public partial class VoidOrderDialogView : UserControl
    {
        public VoidOrderDialogView()
        {
            InitializeComponent();
        }
    }
}
