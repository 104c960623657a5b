/*
 * Moves keyboard focus to the received-from text box each time this dialog becomes visible, with
 * the caret placed after any text it already holds.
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
    /// Interaction logic for CollectionFormDialogView.xaml
    /// </summary>
    public partial class CollectionFormDialogView : UserControl
    {
        public CollectionFormDialogView()
        {
            InitializeComponent();
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true) 
            {
                // Queued at ContextIdle so the focus call runs only after the dispatcher has
                // finished higher-priority work such as layout and rendering for the newly visible
                // control.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                new Action(delegate ()
                {
                    txtReceivedFrom.Focus();
                    // Setting the caret to Text.Length puts it after the last character, so typing
                    // appends; with "Ana" the caret lands at index 3.
                    txtReceivedFrom.CaretIndex = txtReceivedFrom.Text.Length;  
                }));
            }
        }

    }
}
