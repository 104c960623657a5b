/*
 * Code-behind for the transaction screen, which has a local search box and an online search box
 * that behave alike. Enter runs the matching TransactionViewModel search with the box text and
 * then re-selects that text. Clicking a search button or focusing a box also selects all its text
 * once the dispatcher is idle, so typing replaces the previous query. Becoming visible calls
 * OnResume, and Escape closes the main view model's dialog when click-away closing is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MelbeZa.Helper;
using PrinterLibrary;
using MelbeZa.ViewModel;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using RestSharp;
using System.Printing;
using System.Security.Policy;
using MelbeZa.Model;
using System.Windows.Controls.Primitives;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for Transaction.xaml
    /// </summary>
    public partial class Transaction : UserControl
    {
        public Transaction()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                // Deferred to ContextIdle so OnResume runs after the screen's pending layout work
                // rather than inside the visibility change.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    ((TransactionViewModel)this.DataContext).OnResume();
                }));
            }
        }

        public void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The cast throws if DataContext is not a TransactionViewModel.
            var viewmodel = (TransactionViewModel)this.DataContext;

            // Escape closes a dialog only when it is open and also marked as closable by clicking
            // away.
            if (e.Key == Key.Escape && viewmodel.MainViewModel.IsDialogOpen && viewmodel.MainViewModel.IsDialogCloseOnClickAway)
            {
                viewmodel.MainViewModel.IsDialogOpen = false;
            }
        }

        private void SearchBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((TransactionViewModel)this.DataContext).SearchTransaction(SearchBox.Text);

                // Wait until the searched list is updated before selecting
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    SearchBox.SelectAll();
                }));
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Deferred so focus and selection are applied after the button click has been fully
            // handled.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                SearchBox.Focus();
                SearchBox.SelectAll();
            }));
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting directly inside GotFocus can be undone when the mouse click that gave
            // focus places the caret, so the selection is queued for ContextIdle instead.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                SearchBox.SelectAll();
            }));
        }

        private void OnlineSearchBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Same flow as SearchBox_KeyDown but calls OnlineSearchTransaction; other keys pass
            // through untouched.
            if (e.Key == Key.Return)
            {
                ((TransactionViewModel)this.DataContext).OnlineSearchTransaction(OnlineSearchBox.Text);

                // Wait until the searched list is updated before selecting
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    OnlineSearchBox.SelectAll();
                }));
            }
        }

        private void OnlineSearchButton_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                OnlineSearchBox.Focus();
                OnlineSearchBox.SelectAll();
            }));
        }

        private void OnlineSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                OnlineSearchBox.SelectAll();
            }));
        }
    }
}
