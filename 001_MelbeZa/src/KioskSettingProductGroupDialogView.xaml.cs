using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for KioskSettingProductGroupDialogView.xaml
    /// </summary>
    public partial class KioskSettingProductGroupDialogView : UserControl
    {
        public KioskSettingProductGroupDialogView()
        {
            InitializeComponent();
        }
    }
}
