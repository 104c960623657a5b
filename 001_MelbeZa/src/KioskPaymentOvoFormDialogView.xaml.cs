/*
 * Gives the mobile text box keyboard focus each time this control becomes visible. Focus is
 * requested through the dispatcher at ContextIdle priority, so it happens after pending layout and
 * render work for the shown view has completed.
 */
using MelbeZa.Model;
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for KioskPaymentOvoFormDialogView.xaml
    /// </summary>
    public partial class KioskPaymentOvoFormDialogView : UserControl
    {
        public KioskPaymentOvoFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtMobile.Focus();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
