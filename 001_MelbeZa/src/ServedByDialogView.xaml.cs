using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// The operators to switch to (MainWindowViewModel.ServedBys); picking one asks for its password.
    /// </summary>
    public partial class ServedByDialogView : UserControl
    {
        public ServedByDialogView()
        {
            InitializeComponent();
        }
    }
}
