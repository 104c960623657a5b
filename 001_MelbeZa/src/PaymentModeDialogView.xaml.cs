/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace MelbeZa {
    
    
    public partial class PaymentModeDialogView : System.Windows.Controls.UserControl {
        
        public PaymentModeDialogView() {
            InitializeComponent();
        }
    }
}
