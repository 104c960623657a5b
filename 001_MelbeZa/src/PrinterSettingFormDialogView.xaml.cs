using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for PrinterSettingFormDialogView.xaml
    /// </summary>
    public partial class PrinterSettingFormDialogView : UserControl
    {
        public PrinterSettingFormDialogView()
        {
            InitializeComponent();
        }
    }
}
