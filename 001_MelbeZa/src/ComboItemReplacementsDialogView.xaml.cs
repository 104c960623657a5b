using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The products that may fill one slot of a combo line.
    /// </summary>
    public partial class ComboItemReplacementsDialogView : UserControl
    {
        public ComboItemReplacementsDialogView()
        {
            InitializeComponent();
        }
    }
}
