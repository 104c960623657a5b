/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace MelbeZa {
    
    
    public partial class CultureOptionDialogView : System.Windows.Controls.UserControl {
        
        public CultureOptionDialogView() {
            InitializeComponent();
        }
    }
}
