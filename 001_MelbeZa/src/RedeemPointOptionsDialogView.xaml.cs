using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The ways the customer's points can be redeemed.
    /// </summary>
    public partial class RedeemPointOptionsDialogView : UserControl
    {
        public RedeemPointOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
