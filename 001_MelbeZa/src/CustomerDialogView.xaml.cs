/*
 * Puts keyboard focus in the customer search box, with its text selected, each time this view
 * becomes visible; becoming hidden does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for CustomerDialogView.xaml
    /// </summary>
    public partial class CustomerDialogView : UserControl
    {
        public CustomerDialogView()
        {
            InitializeComponent();

            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Deferred to ContextIdle so the box is laid out and can take focus before Focus
                // and SelectAll run.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => {
                    SearchCustomerBox.Focus();
                    SearchCustomerBox.SelectAll();
                }));
            }
            
        }
    }
}
