using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// How many guests sit at the table.
    /// </summary>
    public partial class TotalGuestFormDialogView : UserControl
    {
        public TotalGuestFormDialogView()
        {
            InitializeComponent();
        }
    }
}
