/*
 * Each time the dialog becomes visible, keyboard focus moves into the local server IP box and the
 * caret goes after any text already there, so typing continues from the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    public partial class CustomerFacingDisplayFormDialogView : UserControl
    {
        public CustomerFacingDisplayFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // ContextIdle runs the action only after queued layout, render and input work, so
                // focus goes to a box that is already laid out.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    txtLocalServerIP.Focus();
                    txtLocalServerIP.CaretIndex = txtLocalServerIP.Text.Length;
                }));
            }
        }
    }
}
