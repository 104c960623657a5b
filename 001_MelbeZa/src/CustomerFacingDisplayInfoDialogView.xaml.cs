using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Shown when the customer-facing display is not set up: how to set it up.
    /// </summary>
    public partial class CustomerFacingDisplayInfoDialogView : UserControl
    {
        public CustomerFacingDisplayInfoDialogView()
        {
            InitializeComponent();
        }
    }
}
