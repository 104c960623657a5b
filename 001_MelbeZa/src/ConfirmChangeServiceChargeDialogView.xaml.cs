using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Applying or removing the service charge, or changing its rate.
    /// </summary>
    public partial class ConfirmChangeServiceChargeDialogView : UserControl
    {
        public ConfirmChangeServiceChargeDialogView()
        {
            InitializeComponent();
        }
    }
}
