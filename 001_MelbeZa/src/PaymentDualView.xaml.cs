using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The payment split over two modes, with an amount and a reference for each.
    /// </summary>
    public partial class PaymentDualView : UserControl
    {
        public PaymentDualView()
        {
            InitializeComponent();
        }
    }
}
