using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for AboutDialogView.xaml
    /// </summary>
    public partial class AboutDialogView : UserControl
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
