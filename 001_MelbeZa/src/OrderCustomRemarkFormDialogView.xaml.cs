/*
 * Code-behind for a custom order remark dialog: whenever it turns visible, the visibility handler
 * queues a call that focuses txtRemark and places the caret at the end of its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for OrderCustomRemarkFormDialogView.xaml
    /// </summary>
    public partial class OrderCustomRemarkFormDialogView : UserControl
    {
        public OrderCustomRemarkFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        /// <summary>
        /// Auto focus txtRemark when this dialog appears
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                    txtRemark.Focus();
                    // The caret goes after the last character so typing appends; with empty text
                    // Length is 0 and the caret sits at the start.
                    txtRemark.CaretIndex = txtRemark.Text.Length;
                }));
            }
        }
    }
}
