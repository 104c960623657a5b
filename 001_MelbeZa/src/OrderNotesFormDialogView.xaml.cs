/*
 * Whenever the dialog turns visible, focus moves to the notes box and the caret goes to the end of
 * its text, so existing notes are extended rather than overwritten.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    public partial class OrderNotesFormDialogView : UserControl
    {
        public OrderNotesFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    // The work is queued at ContextIdle so pending layout and input finish before
                    // focus is taken.
                    txtNotes.Focus();
                    txtNotes.CaretIndex = txtNotes.Text.Length;
                }));
            }
        }
    }
}
