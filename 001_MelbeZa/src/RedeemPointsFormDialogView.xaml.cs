/*
 * Code-behind for the redeem-points dialog. Each time the dialog becomes visible, it focuses the
 * points box and selects its contents, so the user can type a new value at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for RedeemPointsFormDialogView.xaml
    /// </summary>
    public partial class RedeemPointsFormDialogView : UserControl
    {
        public RedeemPointsFormDialogView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // The call is queued at ContextIdle so it runs after layout and rendering. A
                // control that is not yet ready would refuse focus.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    txtRedeemPoints.Focus();
                    txtRedeemPoints.SelectAll();
                }));
            }
        }
    }
}
