/*
 * Code-behind for a payment view that, on becoming visible, focuses the payment reference text box
 * so typed or scanned input lands there, with the caret after any text already present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for PaymentOvoView.xaml
    /// </summary>
    public partial class PaymentOvoView : UserControl
    {
        public PaymentOvoView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        /// <summary>
        /// Auto focus PaymentRefTextBox to enable barcode scanner
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible (NewValue true) acts; hiding the view leaves focus where
            // it is.
            if ((bool)e.NewValue)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                    PaymentRefTextBox.Focus();
                    PaymentRefTextBox.CaretIndex = PaymentRefTextBox.Text.Length;
                }));
            }
        }
    }
}
