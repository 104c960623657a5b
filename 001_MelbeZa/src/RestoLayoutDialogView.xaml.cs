using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for RestoLayoutDialogView.xaml
    /// </summary>
    public partial class RestoLayoutDialogView : UserControl
    {
        public RestoLayoutDialogView()
        {
            // Loads the XAML and assigns RestoLayoutListBox; code touching that field must run
            // after this call.
            InitializeComponent();
        }
    }
}
