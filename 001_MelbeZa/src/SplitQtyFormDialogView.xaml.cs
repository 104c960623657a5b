using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// How much of the open line to split out.
    /// </summary>
    public partial class SplitQtyFormDialogView : UserControl
    {
        public SplitQtyFormDialogView()
        {
            InitializeComponent();
        }
    }
}
