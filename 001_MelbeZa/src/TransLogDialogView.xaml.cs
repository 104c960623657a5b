/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace MelbeZa {
    
    
    public partial class TransLogDialogView : System.Windows.Controls.UserControl {
        
        public TransLogDialogView() {
            InitializeComponent();
        }
    }
}
