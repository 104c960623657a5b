using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The deposit packages the customer can top up.
    /// </summary>
    public partial class MasterDepositDialogView : UserControl
    {
        public MasterDepositDialogView()
        {
            InitializeComponent();
        }
    }
}
