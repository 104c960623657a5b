using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The package expiry alert that follows a sync (AlertTitle, AlertMessage).
    /// </summary>
    public partial class PackageAlert : UserControl
    {
        public PackageAlert()
        {
            InitializeComponent();
        }
    }
}
