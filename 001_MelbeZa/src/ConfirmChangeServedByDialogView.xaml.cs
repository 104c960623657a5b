using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Whether to keep who serves the order before paying, or change it.
    /// </summary>
    public partial class ConfirmChangeServedByDialogView : UserControl
    {
        public ConfirmChangeServedByDialogView()
        {
            InitializeComponent();
        }
    }
}
