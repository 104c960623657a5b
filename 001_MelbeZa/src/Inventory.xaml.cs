/*
 * Forwards events from the search box to the InventoryViewModel in DataContext. Showing the
 * control calls OnResume, and Return runs SearchInventory with the box's text. Focus and button
 * clicks reselect the query so the next keystrokes replace it.
 */
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeZa
{
    public partial class Inventory : UserControl
    {
        public Inventory()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // DataContext must hold an InventoryViewModel by now; with any other type the cast
                // throws.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                    ((InventoryViewModel)DataContext).OnResume();
                }));
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                ((InventoryViewModel)DataContext).SearchInventory(SearchBox.Text);

                // Selecting the whole query after the search lets the user type a new one without
                // clearing the old one first.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    SearchBox.SelectAll();
                }));
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                SearchBox.Focus();
                SearchBox.SelectAll();
            }));
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The deferral lets the selection outlast the mouse handling that would otherwise put
            // the caret where the box was clicked.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                SearchBox.SelectAll();
            }));
        }
    }
}
