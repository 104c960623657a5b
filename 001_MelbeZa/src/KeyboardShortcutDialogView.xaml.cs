using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The keyboard shortcuts of the till (MainWindowViewModel.ListKeyboardShortcut).
    /// </summary>
    public partial class KeyboardShortcutDialogView : UserControl
    {
        public KeyboardShortcutDialogView()
        {
            InitializeComponent();
        }
    }
}
