using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for LoadingDialogView.xaml
    /// </summary>
    public partial class LoadingDialogView : UserControl
    {
        public LoadingDialogView()
        {
            InitializeComponent();
        }
    }
}
