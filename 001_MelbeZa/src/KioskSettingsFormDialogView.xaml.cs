/*
 * Code-behind for a settings dialog user control; the constructor loads its XAML-defined content
 * and hooks IsVisibleChanged so the handler runs each time the control is shown or hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for KioskSettingsFormDialogView.xaml
    /// </summary>
    public partial class KioskSettingsFormDialogView : UserControl
    {
        public KioskSettingsFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }
    }
}
