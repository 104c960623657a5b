using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for StoreDialogView.xaml
    /// </summary>
    public partial class StoreDialogView : UserControl
    {
        public StoreDialogView()
        {
            InitializeComponent();
        }
    }
}
