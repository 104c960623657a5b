/*
 * Builds the sign-in window with a fresh SigninViewModel and focuses the email box once loaded. It
 * also offers the same copy-to-clipboard behaviour for the PC unique number as the settings
 * screen.
 */
using MaterialDesignThemes.Wpf;
using MelbeZa.Helper;
using MelbeZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for SigninWindow.xaml
    /// </summary>
    public partial class SigninWindow : Window
    {
        public SigninWindow()
        {
            InitializeComponent();

            var viewmodel = new ViewModel.SigninViewModel();
            // The snackbar's queue is handed to the view model before it becomes the DataContext,
            // so messages it enqueues appear in this window.
            viewmodel.MessageQueue = MainSnackbar.MessageQueue;

            this.DataContext = viewmodel;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Focus();
        }

        private void tbMAC_Copy(object sender, MouseButtonEventArgs e)
        {
            Clipboard.SetText(MacAddress.GetPCUniqueNo());
        }

        private void tbMAC_Enter(object sender, MouseEventArgs e)
        {
            bool isClipboardContainMac = Clipboard.GetText() == MacAddress.GetPCUniqueNo();
            tbMAC.ToolTip = isClipboardContainMac ? "copied" : "copy";
        }
    }
}
