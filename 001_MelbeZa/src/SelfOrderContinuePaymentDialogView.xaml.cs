using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// After a resto self-order is accepted unpaid: take its payment now, or later.
    /// </summary>
    public partial class SelfOrderContinuePaymentDialogView : UserControl
    {
        public SelfOrderContinuePaymentDialogView()
        {
            InitializeComponent();
        }
    }
}
