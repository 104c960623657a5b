/*
 * Focuses the group menu height combo box whenever this dialog is shown, and stops the combo box's
 * selection changes from travelling further up the element tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelbeZa.Model;
using MelbeZa.Helper;
using MelbeZa.ViewModel;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for GroupMenuHeightSettingFormDialogView.xaml
    /// </summary>
    public partial class GroupMenuHeightSettingFormDialogView : UserControl
    {
        public GroupMenuHeightSettingFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true) 
            {
                // Deferred to ContextIdle so the combo box receives focus after layout and
                // rendering work for the now-visible dialog has run.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                new Action(delegate ()
                {
                    UserGroupMenuHeightComboBox.Focus();
                }));
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so marking it handled keeps ancestor
        /// controls from reacting to this combo box's selection.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
