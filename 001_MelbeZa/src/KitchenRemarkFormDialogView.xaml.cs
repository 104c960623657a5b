/*
 * Code-behind for a remark dialog that, each time the control becomes visible, puts keyboard focus
 * in its remark text box with the caret after any existing text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for KitchenRemarkFormDialogView.xaml
    /// </summary>
    public partial class KitchenRemarkFormDialogView : UserControl
    {
        public KitchenRemarkFormDialogView()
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
                // ContextIdle ranks below Render and Loaded, so focus is set only after pending
                // layout and rendering work has run.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                    txtRemark.Focus();
                    txtRemark.CaretIndex = txtRemark.Text.Length;
                }));
            }
        }
    }
}
