/*
 * WPF user control whose constructor only builds the visual tree declared in its markup.
 */
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for RestoLayoutItemActionDialogView.xaml
    /// </summary>
    public partial class RestoLayoutItemActionDialogView : UserControl
    {
        public RestoLayoutItemActionDialogView()
        {
            // Named child elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
