using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for ChangeServiceChargeRateDialogView.xaml
    /// </summary>
    public partial class ChangeServiceChargeRateDialogView : UserControl
    {
        public ChangeServiceChargeRateDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        /// <summary>
        /// Auto focus txtServiceChargePercent and select its text when this dialog appears
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true only when the dialog becomes visible.
            if ((bool)e.NewValue)
            {
                // Running after layout at ContextIdle lets Focus succeed on a box that has just
                // become visible.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                    txtServiceChargePercent.Focus();
                    // Selecting all means the first keystroke replaces the previous percent.
                    txtServiceChargePercent.SelectAll();
                }));
            }
        }
    }
}
