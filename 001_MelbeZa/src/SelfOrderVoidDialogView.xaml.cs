/*
 * Focuses the reason text box whenever the control becomes visible and places the caret after any
 * existing text, so typing appends to it. Both steps are posted at ContextIdle priority and run
 * after pending layout and render work completes.
 */
using MelbeZa.Model;
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for SelfOrderVoidDialogView.xaml
    /// </summary>
    public partial class SelfOrderVoidDialogView : UserControl
    {
        public SelfOrderVoidDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtReason.Focus();
                    txtReason.CaretIndex = txtReason.Text.Length;

                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
