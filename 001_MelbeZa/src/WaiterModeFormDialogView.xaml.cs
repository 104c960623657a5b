using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for WaiterModeFormDialogView.xaml
    /// </summary>
    public partial class WaiterModeFormDialogView : UserControl
    {
        public WaiterModeFormDialogView()
        {
            InitializeComponent();
        }
    }
}
