using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// How many days the store's subscription has left.
    /// </summary>
    public partial class StoreExpiringInfoDialogView : UserControl
    {
        public StoreExpiringInfoDialogView()
        {
            InitializeComponent();
        }
    }
}
