using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The order the split-out quantity goes to.
    /// </summary>
    public partial class SplitTargetOrderDialogView : UserControl
    {
        public SplitTargetOrderDialogView()
        {
            InitializeComponent();
        }
    }
}
