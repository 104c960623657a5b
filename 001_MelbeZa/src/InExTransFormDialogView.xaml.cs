/*
 * Code-behind for a transaction entry dialog that puts the cursor in the amount box with its text
 * selected each time the dialog is shown. It also keeps the dialog's combo box selection changes
 * from travelling further up the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for InExTransFormDialogView.xaml
    /// </summary>
    public partial class InExTransFormDialogView : UserControl
    {
        public InExTransFormDialogView(Model.db.InExTrans inExTrans = null)
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // Waiting for ContextIdle lets the box finish rendering, so Focus can succeed.
                // Selecting all means typing replaces the old amount.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    txtAmount.Focus();
                    txtAmount.SelectAll();
                }));
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event. Marking it handled keeps ancestor
            // Selector handlers from reacting to this combo box.
            e.Handled = true;
        }
    }
}
