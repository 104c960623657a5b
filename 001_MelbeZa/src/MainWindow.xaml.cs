/*
 * Hosts the main window, whose content area shows one page at a time: point of sale, transactions,
 * shift, cash in/out or settings. Key presses are passed on to whichever page is showing, and
 * closing is blocked while the end-shift pad is open. Changes to the performance text box redraw a
 * badge that shows profit or loss, or a connection state, using the view model's online flag and
 * the franchisor's thresholds.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using MelbeZa.Helper;
using MelbeZa.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the view model of the point-of-sale page by taking it from the DataContext of the
        /// page held in the content area.
        /// </summary>
        private ViewModel.PointOfSaleViewModel POS_CTX => (ViewModel.PointOfSaleViewModel)(ContentControl.Content as PointOfSale).DataContext;
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // The view model gets the snackbar's message queue so that it can post messages to
                // the window's snackbar.
                this.DataContext = new ViewModel.MainWindowViewModel(MainSnackbar.MessageQueue);
            }
            catch (Exception ex)
            {
                ((ViewModel.MainWindowViewModel)this.DataContext).showError(ex);
            }
        }

        private void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the element that holds mouse capture. A release on any part of a
            // scrollbar leaves the menu open. When nothing holds capture, the loop is skipped and
            // the menu closes.
            var dependencyObject = Mouse.Captured as DependencyObject;
            while (dependencyObject != null)
            {
                if (dependencyObject is ScrollBar) return;
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            MenuToggleButton.IsChecked = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DataContext is ViewModel.MainWindowViewModel mainWindowVM)
            {
                if (mainWindowVM.IsEndShiftPadOpen)
                {
                    // Cancelling here keeps the window open while the end-shift pad is showing.
                    e.Cancel = true;
                }
            }
        }

        // KeyDown Event from All Pages
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Passes the key to the handler of the page now showing. Content of any other type
            // gets no page handler.
            if (ContentControl.Content is PointOfSale)
            {
                ((PointOfSale)ContentControl.Content).UserControl_KeyDown(sender, e);
            }
            else if (ContentControl.Content is Transaction)
            {
                ((Transaction)ContentControl.Content).UserControl_KeyDown(sender, e);
            }
            else if (ContentControl.Content is Shift)
            {
                ((Shift)ContentControl.Content).UserControl_KeyDown(sender, e);
            }
            else if (ContentControl.Content is CashInOut)
            {
                ((CashInOut)ContentControl.Content).UserControl_KeyDown(sender, e);
            }
            else if (ContentControl.Content is POSSettings)
            {
                ((POSSettings)ContentControl.Content).UserControl_KeyDown(sender, e);
            }

            // Check Handled Key
            if (e.Key == Key.F1 || e.Key == Key.F2 || e.Key == Key.F3 || e.Key == Key.F4 || e.Key == Key.F5)
            {
                // F1–F5 are marked handled after dispatch, whatever the page did with them, so
                // they go no further.
                e.Handled = true;
            }
        }

        
        private void ThumbRules(string txt_store)
        {
            // Check Not Empty
            if (txt_store != "")
            {
                // Local Variable
                ViewModel.MainWindowViewModel POS_CTX = (ViewModel.MainWindowViewModel)this.DataContext;

                // Check Perform
                decimal dec_val = 0;
                // The figure is drawn only when the online flag is 0 and the text parses as a
                // decimal in the current culture. Every other case shows a connection state
                // instead.
                bool perform_check = (POS_CTX.IsOnline == 0 && decimal.TryParse(txt_store, out dec_val));
                Brush brush_white = Utility.BrushString("#FFFFFF");
                Brush brush_black = Utility.BrushString("#000000");
                // Icon and label are white on a coloured badge and black on the white status
                // badge.
                icoThumb.Foreground = txtThumb.Foreground = (perform_check ? brush_white : brush_black);
                if (perform_check)
                {
                    // Remove Dot
                    bool state_profit = true;

                    // Drops everything from the last '.' (or, if there is none, the last ',') so
                    // only the whole part is parsed. For example, "12.75" becomes "12" and "-63.4"
                    // becomes "-63". A separator at index 0 is not stripped.
                    if (txt_store.LastIndexOf('.') > 0)
                        txt_store = txt_store.Substring(0, txt_store.LastIndexOf('.'));
                    else if (txt_store.LastIndexOf(',') > 0)
                        txt_store = txt_store.Substring(0, txt_store.LastIndexOf(','));

                    decimal _Light = decimal.Parse(txt_store, new System.Globalization.CultureInfo("en-US"));

                    // Zero counts as a loss, so "0" shows an orange "Loss 0 %".
                    if (_Light > 0)
                    {
                        // check profit
                        string _MaxLight = "";

                        if (POS_CTX.Store.Franchisee.Franchisor.Indicator.UseDefaultOutletPerformance)
                        {
                            // With the default setting, the threshold is 50 for both profit and
                            // loss.
                            _MaxLight = "50";
                        }
                        else
                        {
                            _MaxLight = POS_CTX.Store.Franchisee.Franchisor.Indicator.ProfitIndicator;
                        }

                        var iMax = decimal.Parse(_MaxLight);

                        // Profit above the threshold shows blue, otherwise green. For example, 12
                        // against 50 gives green "Profit 12 %".
                        borThumb.Background = _Light > iMax ? Utility.BrushString("#0080FF") : Utility.BrushString("#1FAD1F");
                        icoThumb.Kind = MaterialDesignThemes.Wpf.PackIconKind.TrendingUp;
                        // state_profit is always true here, so the "Profit "/"Loss " prefix is
                        // always added.
                        txtThumb.Text = (state_profit == true ? "Profit " : "");
                        txtThumb.Text += string.Format("{0:0} %", Math.Floor(_Light));
                    }
                    else
                    {
                        // CHECK LOSS INDICATOR
                        string _MaxLight = "";
                        if (POS_CTX.Store.Franchisee.Franchisor.Indicator.UseDefaultOutletPerformance)
                        {
                            _MaxLight = "50";
                        }
                        else
                        {
                            _MaxLight = POS_CTX.Store.Franchisee.Franchisor.Indicator.LossIndicator;
                        }

                        var iMax = decimal.Parse(_MaxLight);

                        // The size of the loss is compared with the threshold. For example, -63
                        // against 50 gives red "Loss 63 %", while -20 gives orange "Loss 20 %".
                        borThumb.Background = Math.Abs(_Light) > iMax ? Utility.BrushString("#F44336") : Utility.BrushString("#FF931E");
                        icoThumb.Kind = MaterialDesignThemes.Wpf.PackIconKind.TrendingDown;
                        txtThumb.Text = (state_profit == true ? "Loss " : "");
                        txtThumb.Text += string.Format("{0:0} %", Math.Floor(Math.Abs(_Light)));
                    }
                }
                else
                {
                    // Check First Time Open
                    bool first_time = POS_CTX.IsOnline > 1;

                    // A flag above 1 shows "Offline". A flag of 1, or a flag of 0 with text that
                    // does not parse, shows "Loading".
                    icoThumb.Kind = (first_time ? PackIconKind.WifiOff : PackIconKind.SignalDistanceVariant);
                    txtThumb.Text = (first_time ? "Offline" : "Loading");
                    borThumb.Background = brush_white;
                }
            }
        }

        private void borThumb_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void borThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void txtStatus_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both text handlers redraw from txtPerformance, so a status change also refreshes the
            // badge.
            ThumbRules(txtPerformance.Text);
        }

        private void txtPerformance_TextChanged(object sender, TextChangedEventArgs e)
        {
            ThumbRules(txtPerformance.Text);
        }

        private void txtStoreName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void txtStoreName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
