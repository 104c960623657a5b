using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Asks whether to charge the OVO account again after the last charge was reversed.
    /// </summary>
    public partial class AskContinueOVOPaymentDialogView : UserControl
    {
        public AskContinueOVOPaymentDialogView()
        {
            InitializeComponent();
        }
    }
}
