/*
 * Code-behind for a point-of-sale screen that forwards lifecycle, keyboard and input events to the
 * PointOfSaleViewModel held in DataContext, and moves focus between search boxes, lists and tabs.
 * Every handler casts DataContext directly, so it must already be a PointOfSaleViewModel when any
 * event fires. Visibility changes drive OnResume and OnPause. Loaded hands the view model the
 * layout scroll viewer and this view before it shows a banner alert. Most focus and selection
 * changes are posted to the dispatcher at ContextIdle so they run after layout and input
 * processing have settled.
 */
using MelbeZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for PointOfSale.xaml
    /// </summary>
    public partial class PointOfSale : UserControl
    {
        public PointOfSale()
        {
            InitializeComponent();

            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        /// <summary>
        /// Resume is posted to run once the dispatcher is idle, while OnPause is called at once
        /// inside the event, so pausing never waits behind queued work.
        /// </summary>
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => 
                {
                    ((PointOfSaleViewModel)DataContext).OnResume();
                }));

            }
            else
            {
                ((PointOfSaleViewModel)DataContext).OnPause();
            }
        }


        /// <summary>
        /// Gives the view model direct references to view elements; ShowBannerAlert is called last,
        /// after both references are set.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((PointOfSaleViewModel)this.DataContext).ScrollViewerRestoLayout = ScrollViewerRestoLayout;
            ((PointOfSaleViewModel)this.DataContext).SelfOrderTransactionView = this;
            ((PointOfSaleViewModel)this.DataContext).ShowBannerAlert();
        }

        private void OrderItemListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Brings the newly selected order line into view so selection changes made from the
            // keyboard or by the view model stay visible.
            ListView listView = (ListView)sender;
            listView.ScrollIntoView(listView.SelectedItem);
        }

        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            PointOfSaleViewModel viewModel = (PointOfSaleViewModel)this.DataContext;
            // Escape closes one layer per press, checked in this order: an open dialog that allows
            // click-away closing, payment modes, the completed-payment view, the order-item form,
            // the discount pad, the customer view and the resto layout view; only the first match
            // is closed.
            if (e.Key == Key.Escape)
            {
                // A dialog that does not allow click-away closing is skipped here, so Escape falls
                // through to the next open panel instead.
                if(viewModel.MainViewModel.IsDialogOpen && viewModel.MainViewModel.IsDialogCloseOnClickAway)
                {
                    viewModel.MainViewModel.IsDialogOpen = false;
                }
                else if (viewModel.IsOpenPaymentModesView)
                {
                    viewModel.ClosePaymentModes(null);
                }
                else if (viewModel.IsOpenPaymentCompletedView)
                {
                    // After a completed payment the current sales order is cleared before NewOrder
                    // starts the next one.
                    viewModel.SalesOrder = null;
                    viewModel.NewOrder(null);
                }
                else if (viewModel.IsOpenOrderItemView)
                {
                    viewModel.IsOpenOrderItemView = false;
                    // Focus returns to the product list so keyboard work can continue after the
                    // order-item form closes.
                    ProductListBox.Focus();
                }
                else if (viewModel.IsOpenDiscountPadView)
                {
                    viewModel.CloseDiscountPad(null);

                }
                else if (viewModel.IsOpenCustomerView)
                {
                    viewModel.IsOpenCustomerView = false;
                }
                else if (viewModel.IsOpenRestoLayoutView)
                {
                    viewModel.IsOpenRestoLayoutView = false;
                }
            }
            else if (e.Key == Key.F1)
            {
                // F1 to F5 jump to the order list, the product list, the customer view toggle,
                // product search on the first tab and barcode entry on the second tab.
                OrderItemListBox.Focus();
            }
            else if (e.Key == Key.F2)
            {
                ProductListBox.Focus();
            }
            else if (e.Key == Key.F3)
            {
                // F3 toggles the customer view; when opening it, focus goes to the customer list.
                if (viewModel.IsOpenCustomerView)
                {
                    viewModel.CloseCustomerView(null);
                }
                else
                {
                    viewModel.ShowCustomerView(null);
                    CustomerListBox.Focus();
                }
            }
            else if (e.Key == Key.F4)
            {
                // The product search box is reached through tab 0, so that tab is selected before
                // focusing it.
                if (TabControlCategory.SelectedIndex != 0)
                {
                    TabControlCategory.SelectedIndex = 0;
                }
                SearchProductBox.Focus();
            }
            else if (e.Key == Key.F5)
            {
                // Selecting tab 1 also raises TabControlCategory_SelectionChanged, which posts a
                // deferred focus and select-all on the barcode box after this direct Focus call.
                if (TabControlCategory.SelectedIndex != 1)
                {
                    TabControlCategory.SelectedIndex = 1;
                }

                BarcodeTextBox.Focus();
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                // Modifiers must equal Control exactly, so Ctrl combined with Shift or Alt matches
                // none of these branches; Ctrl+A, B and C select tabs 0, 1 and 2.
                if (e.Key == Key.A)
                {
                    TabControlCategory.SelectedIndex = 0;
                }
                else if (e.Key == Key.B)
                {
                    TabControlCategory.SelectedIndex = 1;
                }
                else if (e.Key == Key.C)
                {
                    TabControlCategory.SelectedIndex = 2;
                }
                else if (e.Key == Key.F)
                {
                    // Ctrl+F targets the search box that fits the current state: customer search
                    // while the customer view is open, product search otherwise.
                    if (viewModel.IsOpenCustomerView == true)
                    {
                        SearchCustomerBox.Focus();
                        SearchCustomerBox.SelectAll();
                    }
                    else
                    {
                        SearchProductBox.Focus();
                        SearchProductBox.SelectAll();
                    }
                }
                else if (e.Key == Key.P)
                {
                    // Ctrl+P prints the receipt and Ctrl+Z opens the payment modes, both through
                    // view model methods called with null.
                    viewModel.PrintReceipt(null);
                }
                else if (e.Key == Key.Z)
                {
                    viewModel.OpenPaymentModes(null);
                }
            }
        }

        private void TabControlCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus goes to the first input of the newly selected tab: the barcode box on tab 1
            // and the custom item name box on tab 2; tab 0 gets no focus change here. The work is
            // deferred so the tab content is in place before Focus is called.
            Dragablz.TabablzControl tabablzControl = (Dragablz.TabablzControl)sender;

            if (tabablzControl.SelectedIndex == 1)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    {

                        BarcodeTextBox.Focus();
                        BarcodeTextBox.SelectAll();
                    }));
            }
            else if (tabablzControl.SelectedIndex == 2)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        CustomItemNameTextBox.Focus();
                        CustomItemNameTextBox.SelectAll();
                    }));
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
   
            // SelectionChanged is a bubbling routed event, so marking it handled keeps this combo
            // box's selection from reaching ancestor handlers such as a tab control's
            // SelectionChanged.
            e.Handled = true;

        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the sender is the grid named GridOrderItem and it has just become
            // visible; the quantity combo box is then focused once layout settles.
            if (sender is Grid && ((Grid)sender).Name == "GridOrderItem" && (bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    OrderItemQtyComboBox.Focus();
                }));
            }
        }

        private void OrderItemForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter inside the order-item form commits the edit through UpdateOrderItem.
            if (e.Key == Key.Enter)
            {
                ((PointOfSaleViewModel)this.DataContext).UpdateOrderItem(null);
            }
        }

        /// <summary>
        /// Selects the whole value so the next typed input replaces it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox) sender).SelectAll();
        }

        private void CustomerButton_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchCustomerBox.Focus();
            }));
        }

        private void SearchProductBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ((PointOfSaleViewModel)this.DataContext).SearchProduct(SearchProductBox.Text);
                // Selecting the query after the search means the next typed query or scan replaces
                // it instead of appending.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    SearchProductBox.SelectAll();
                }));
            }
        }

        private void SearchCustomerBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ((PointOfSaleViewModel)this.DataContext).SearchCustomer(SearchCustomerBox.Text);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    SearchCustomerBox.SelectAll();
                }));
            }
        }

        private void ButtonSearchProduct_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchProductBox.Focus();
                SearchProductBox.SelectAll();
            }));
        }

        private void ButtonSearchCustomer_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchCustomerBox.Focus();
                SearchCustomerBox.SelectAll();
            }));
        }

        private void SearchProductBox_GotFocus(object sender, RoutedEventArgs e)
        {
             // SelectAll is deferred because a mouse click that gives focus would otherwise reset
             // the selection to the caret right after this handler returns.
             this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchProductBox.SelectAll();
            }));
        }

        private void SearchCustomerBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((PointOfSaleViewModel)this.DataContext).SearchCustomerText = "";
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchCustomerBox.Clear();
            }));
        }

        private void BarcodeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                BarcodeTextBox.SelectAll();
            }));
        }

        private void SelfOrderSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ((PointOfSaleViewModel)this.DataContext).SelfOrderSearchTransaction(SelfOrderSearchBox.Text);
                // Same pattern as product search: run the self-order transaction search with the
                // typed text, then select it for the next entry.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    SelfOrderSearchBox.SelectAll();
                }));
            }
        }

        private void SelfOrderSearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SelfOrderSearchBox.Focus();
                SelfOrderSearchBox.SelectAll();
            }));
        }

        private void SelfOrderSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SelfOrderSearchBox.SelectAll();
            }));
        }

        /// <summary>
        /// Any typed character in the item discount box marks the discount as manually entered in
        /// the view model; the input itself is not blocked.
        /// </summary>
        private void OrderItemDiscountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ((PointOfSaleViewModel)this.DataContext).IsItemDiscountManual = true;
        }
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image img = sender as Image;
            // When an image fails to load, its source is replaced with a placeholder image packed
            // into the application resources.
            BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/Images/driver_none.png"));

            img.Source = bitmap;
        }
    }
}
