/*
 * Code-behind for the shift view, which defers to ShiftViewModel. Each time the control becomes
 * visible, it asks the view model to reload through OnResume. Escape closes the shared main dialog
 * only when that dialog is open and allows closing by clicking away.
 */
using MelbeZa.ViewModel;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for Shift.xaml
    /// </summary>
    public partial class Shift : UserControl
    {
        public Shift()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // ContextIdle queues the refresh behind rendering and input work, so the view
                // appears first and DataContext is in place before OnResume runs.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    ShiftViewModel dc = (ShiftViewModel)this.DataContext;
                    dc.OnResume();
                }));
            }
        }
        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The cast happens before the key is checked. Any keystroke throws if DataContext is
            // not a ShiftViewModel, and a null DataContext throws when Escape is pressed.
            ShiftViewModel dc = (ShiftViewModel)this.DataContext;
            if (e.Key == Key.Escape)
            {
                // The same flag that controls click-away closing also controls Escape, so both
                // ways of dismissing the dialog stay consistent.
                if (dc.MainViewModel.IsDialogOpen && dc.MainViewModel.IsDialogCloseOnClickAway)
                {
                    dc.MainViewModel.IsDialogOpen = false;
                }
            }
        }

        private void CurrentShiftBalanceInExTransListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnDetailCashin_Click(object sender, RoutedEventArgs e)
        {

        }
    }

}
