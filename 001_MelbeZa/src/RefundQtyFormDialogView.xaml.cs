/*
 * Code-behind for the refund quantity dialog. Each time the dialog is shown it moves keyboard
 * focus to the quantity combo box, and it stops that box's selection changes from bubbling to
 * parent controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for RefundQtyFormDialogView.xaml
    /// </summary>
    public partial class RefundQtyFormDialogView : UserControl
    {
        public RefundQtyFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    // Only Focus is called here. Unlike the text-box dialogs, a combo box has no
                    // text to select.
                    QtyComboBox.Focus();
                }));
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handling the routed event keeps an ancestor Selector from treating this combo box's
            // change as its own.
            e.Handled = true;
        }
    }
}
