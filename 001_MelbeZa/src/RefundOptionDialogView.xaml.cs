/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace MelbeZa {
    
    
    public partial class RefundOptionDialogView : System.Windows.Controls.UserControl {
        
        public RefundOptionDialogView() {
            InitializeComponent();
        }
    }
}
