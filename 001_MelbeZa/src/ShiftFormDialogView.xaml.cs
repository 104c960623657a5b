/*
 * Code-behind for a dialog control that builds its XAML content and fills the start-time field
 * with the current time when constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for ShiftFormDialogView.xaml
    /// </summary>
    public partial class ShiftFormDialogView : UserControl
    {
        public ShiftFormDialogView()
        {
            InitializeComponent();
            // Uses the local clock, formatted as month/day/year followed by 24-hour hours and
            // minutes.
            startTime.Text = DateTime.Now.ToString("MM/dd/yyyy HH:mm");
            this.IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
