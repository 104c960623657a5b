/*
 * Code-behind for a refund dialog for an item that is not in the list. It focuses the name box and
 * selects its text each time the dialog becomes visible, so typing starts a new name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for RefundItemOtherFormDialogView.xaml
    /// </summary>
    public partial class RefundItemOtherFormDialogView : UserControl
    {
        public RefundItemOtherFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // ContextIdle defers focusing until the newly shown box has been laid out and
                // rendered. Otherwise Focus may have no effect.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    txtName.Focus();
                    txtName.SelectAll();
                }));
            }
        }
    }
}
