using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The order types: dine-in, take-away, the delivery platforms or a typed one.
    /// </summary>
    public partial class InAwayOptionDialogView : UserControl
    {
        public InAwayOptionDialogView()
        {
            InitializeComponent();
        }
    }
}
