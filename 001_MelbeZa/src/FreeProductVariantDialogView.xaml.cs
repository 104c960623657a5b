using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The variants a free (promo) line may take, or removing it.
    /// </summary>
    public partial class FreeProductVariantDialogView : UserControl
    {
        public FreeProductVariantDialogView()
        {
            InitializeComponent();
        }
    }
}
