using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The held orders of a table, those ticked to be paid together.
    /// </summary>
    public partial class HeldOrdersByTableDialogView : UserControl
    {
        public HeldOrdersByTableDialogView()
        {
            InitializeComponent();
        }
    }
}
