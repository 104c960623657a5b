/*
 * Whenever the card payment view becomes visible, focus lands in the payment reference box with
 * the caret after its text, so a reference can be typed without clicking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    public partial class PaymentCardView : UserControl
    {
        public PaymentCardView()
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
                    // The focus is deferred to ContextIdle so it comes after pending layout and
                    // input work rather than during the visibility change.
                    PaymentRefTextBox.Focus();
                    PaymentRefTextBox.CaretIndex = PaymentRefTextBox.Text.Length;
                }));
            }
        }
    }
}
