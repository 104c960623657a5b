using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The orders on a table, to pick the one that changes table.
    /// </summary>
    public partial class HeldOrdersForChangeTableDialogView : UserControl
    {
        public HeldOrdersForChangeTableDialogView()
        {
            InitializeComponent();
        }
    }
}
