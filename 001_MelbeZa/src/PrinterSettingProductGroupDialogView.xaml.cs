using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for PrinterSettingProductGroupDialogView.xaml
    /// </summary>
    public partial class PrinterSettingProductGroupDialogView : UserControl
    {
        public PrinterSettingProductGroupDialogView()
        {
            InitializeComponent();
        }
    }
}
