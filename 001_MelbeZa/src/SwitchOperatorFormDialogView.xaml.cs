using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The chosen operator's password, to sign in as that operator.
    /// </summary>
    public partial class SwitchOperatorFormDialogView : UserControl
    {
        public SwitchOperatorFormDialogView()
        {
            InitializeComponent();
        }
    }
}
