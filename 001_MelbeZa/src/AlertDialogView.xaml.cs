using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for AlertDialogView.xaml
    /// </summary>
    public partial class AlertDialogView : UserControl
    {
        public AlertDialogView()
        {
            InitializeComponent();
        }
    }
}
