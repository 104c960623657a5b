/*
 * Moves keyboard focus to the code text box each time the control becomes visible. The focus call
 * is queued at ContextIdle priority, so it runs only after the dispatcher finishes pending layout
 * and render work for the newly shown view.
 */
using MelbeZa.Model;
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for KioskCustomerFormDialogView.xaml
    /// </summary>
    public partial class KioskCustomerFormDialogView : UserControl
    {
        public KioskCustomerFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtCode.Focus();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
