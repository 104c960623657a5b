using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The order discount pad: an amount typed on the number pad, taken as money or as a percentage.
    /// </summary>
    public partial class DiscountPadView : UserControl
    {
        public DiscountPadView()
        {
            InitializeComponent();
        }
    }
}
