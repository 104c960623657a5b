/*
 * Code-behind for a search box over local held orders. Pressing Return passes the box text to the
 * PointOfSaleViewModel in the DataContext. Focus changes select the box's whole text, so the next
 * entry replaces the old query.
 */
namespace MelbeZa {
    
    
    public partial class LocalHeldOrderDialogView : System.Windows.Controls.UserControl {
        
        public LocalHeldOrderDialogView() {
            InitializeComponent();
        }
        
        private void SearchLocalHeldOrderBox_GotFocus(
                    object sender, 
                    System.Windows.RoutedEventArgs e) {
            // Queued at ContextIdle so the selection runs after the focus change and pending input
            // settle, not inside the GotFocus handler itself.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() => { 
                this.SearchLocalHeldOrderBox.SelectAll();
            }));
        }
        
        private void SearchLocalHeldOrderBox_KeyDown(
                    object sender, 
                    System.Windows.Input.KeyEventArgs e) {
            // Only Return triggers a search; other keys pass through unhandled.
            if ((e.Key == System.Windows.Input.Key.Return)) {
                // Requires DataContext to be a PointOfSaleViewModel; any other type makes this
                // cast throw.
                MelbeZa.ViewModel.PointOfSaleViewModel vm = ((MelbeZa.ViewModel.PointOfSaleViewModel)(this.DataContext));
                vm.SearchLocalHeldOrders(this.SearchLocalHeldOrderBox.Text);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() => { 
                    this.SearchLocalHeldOrderBox.SelectAll();
                }));
            }
        }
        
        private void ButtonSearchLocalHeldOrder_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The click itself runs no search here; it moves focus back to the box, whose GotFocus
            // handler then selects its text.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() => {
                this.SearchLocalHeldOrderBox.Focus();
            }));
        }
    }
}
