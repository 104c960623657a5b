/*
 * Code-behind for a WPF user control whose constructor only loads its markup.
 */
namespace MelbeZa {
    
    
    public partial class HistoryInExTransListDialogView : System.Windows.Controls.UserControl {
        
        public HistoryInExTransListDialogView() {
            InitializeComponent();
        }
    }
}
