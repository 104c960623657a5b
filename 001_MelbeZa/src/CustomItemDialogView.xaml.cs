using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The custom items used before, to add again.
    /// </summary>
    public partial class CustomItemDialogView : UserControl
    {
        public CustomItemDialogView()
        {
            InitializeComponent();
        }
    }
}
