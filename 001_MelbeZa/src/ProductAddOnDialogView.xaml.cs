using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The add-ons of the open line's product, to tick and add.
    /// </summary>
    public partial class ProductAddOnDialogView : UserControl
    {
        public ProductAddOnDialogView()
        {
            InitializeComponent();
        }
    }
}
