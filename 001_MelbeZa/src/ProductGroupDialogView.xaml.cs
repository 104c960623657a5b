using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for ProductGroupDialogView.xaml
    /// </summary>
    public partial class ProductGroupDialogView : UserControl
    {
        public ProductGroupDialogView()
        {
            // Loads the XAML and assigns ProductGroupListBox; code touching that field must run
            // after this call.
            InitializeComponent();
        }
    }
}
