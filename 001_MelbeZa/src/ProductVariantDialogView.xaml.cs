using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for ProductVariantDialogView.xaml
    /// </summary>
    public partial class ProductVariantDialogView : UserControl
    {
        public ProductVariantDialogView()
        {
            // Loads the XAML and assigns ProductVariantListBox; code touching that field must run
            // after this call.
            InitializeComponent();
        }
    }
}
