using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The product's ready-made notes, to add to the line.
    /// </summary>
    public partial class OrderItemNotesDialogView : UserControl
    {
        public OrderItemNotesDialogView()
        {
            InitializeComponent();
        }
    }
}
