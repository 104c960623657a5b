using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The held orders, to recall one or combine the ticked ones with the open order.
    /// </summary>
    public partial class HeldOrderDialogView : UserControl
    {
        public HeldOrderDialogView()
        {
            InitializeComponent();
        }
    }
}
