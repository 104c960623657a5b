using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The tables an order can move to.
    /// </summary>
    public partial class RestoTableDialogView : UserControl
    {
        public RestoTableDialogView()
        {
            InitializeComponent();
        }
    }
}
