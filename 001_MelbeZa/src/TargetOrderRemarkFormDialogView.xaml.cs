/*
 * Code-behind for the order remark dialog. Each time the dialog becomes visible, it focuses the
 * remark box and puts the caret after the existing text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for TargetOrderRemarkFormDialogView.xaml
    /// </summary>
    public partial class TargetOrderRemarkFormDialogView : UserControl
    {
        public TargetOrderRemarkFormDialogView()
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
                    txtRemark.Focus();
                    // Setting CaretIndex to the text length places the caret at the end without
                    // selecting anything. The user appends to an existing remark instead of
                    // replacing it.
                    txtRemark.CaretIndex = txtRemark.Text.Length;
                }));
            }
        }
    }
}
