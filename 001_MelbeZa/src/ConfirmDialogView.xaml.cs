using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for ConfirmDialogView.xaml
    /// </summary>
    public partial class ConfirmDialogView : UserControl
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
