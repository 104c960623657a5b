/*
 * Code-behind for the start-shift dialog. Each time the dialog is shown, it focuses the amount box
 * and selects its contents, so the first keystroke replaces any previous amount.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for StartShiftFormDialogView.xaml
    /// </summary>
    public partial class StartShiftFormDialogView : UserControl
    {
        public StartShiftFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // Deferring to ContextIdle lets the dialog finish layout and rendering first,
                // because focusing a control that is not yet shown may fail.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    txtAmount.Focus();
                    txtAmount.SelectAll();
                }));
            }
        }
    }
}
