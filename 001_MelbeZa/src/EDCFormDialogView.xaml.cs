/*
 * Code-behind for a form dialog user control: InitializeComponent builds the XAML-defined content,
 * then a handler is attached to IsVisibleChanged, which is raised each time the control is shown
 * or hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for EDCFormDialogView.xaml
    /// </summary>
    public partial class EDCFormDialogView : UserControl
    {
        public EDCFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           
        }
    }
}
