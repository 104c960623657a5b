/*
 * Focuses the PIN password box whenever the lock dialog is shown and routes the Enter key to the
 * view model's PressPassKeyPad.
 */
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for LockPINDialogView.xaml
    /// </summary>
    public partial class LockPINDialogView : UserControl
    {
        public LockPINDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                // Deferred to ContextIdle so focus is set only after pending layout and render
                // work for the newly shown dialog has run.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    LockPINPasswordBox.Focus();
                }));
            }
        }

        private void LockPINPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter is handled, and only when DataContext is a ViewModelBase; any other key
            // or data context is ignored.
            if (DataContext is ViewModelBase && e.Key == Key.Return)
            {
                ((ViewModelBase)DataContext).PressPassKeyPad("");
            }
        }
    }
}
