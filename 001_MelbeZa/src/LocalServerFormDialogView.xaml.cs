/*
 * Moves keyboard focus into the local server IP box each time the dialog becomes visible, with the
 * caret after any existing text so the entry can be edited or extended.
 */
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for LocalServerFormDialogView.xaml
    /// </summary>
    public partial class LocalServerFormDialogView : UserControl
    {
        public LocalServerFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is the new IsVisible value, so hiding the dialog does nothing.
            if ((Boolean)e.NewValue)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    txtLocalServerIP.Focus();

                    // The caret goes to the end of the text: with 12 characters present,
                    // CaretIndex becomes 12.
                    txtLocalServerIP.CaretIndex = txtLocalServerIP.Text.Length;
                }));
            }
        }
    }
}
