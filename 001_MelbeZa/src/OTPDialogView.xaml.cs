using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The supervisor's one-time code, or the pass key instead.
    /// </summary>
    public partial class OTPDialogView : UserControl
    {
        public OTPDialogView()
        {
            InitializeComponent();
        }
    }
}
