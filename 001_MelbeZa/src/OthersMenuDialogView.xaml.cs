using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The order actions the page has no room for.
    /// </summary>
    public partial class OthersMenuDialogView : UserControl
    {
        public OthersMenuDialogView()
        {
            InitializeComponent();
        }
    }
}
