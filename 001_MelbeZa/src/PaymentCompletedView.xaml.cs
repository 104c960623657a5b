using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The end of a sale: what was paid and the change, printing and sending the receipt, and a
    /// new order.
    /// </summary>
    public partial class PaymentCompletedView : UserControl
    {
        public PaymentCompletedView()
        {
            InitializeComponent();
        }
    }
}
