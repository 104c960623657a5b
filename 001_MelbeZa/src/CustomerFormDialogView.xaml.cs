using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Creating or editing a customer.
    /// </summary>
    public partial class CustomerFormDialogView : UserControl
    {
        public CustomerFormDialogView()
        {
            InitializeComponent();
        }
    }
}
