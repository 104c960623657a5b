/*
 * Code-behind for the POS settings screen. Each time the screen becomes visible it calls the
 * SettingsViewModel's OnResume once the dispatcher is idle. Escape closes the shared main view
 * model's dialog when click-away closing is allowed. A MAC label copies the PC unique number to
 * the clipboard, and its tooltip shows whether that number is already there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MelbeZa.Helper;
using PrinterLibrary;
using MelbeZa.ViewModel;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using RestSharp;
using System.Printing;
using System.Security.Policy;
using MelbeZa.Model;
using Bugsnag;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for POSSettings.xaml
    /// </summary>
    public partial class POSSettings : UserControl
    {
        public POSSettings()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    ((SettingsViewModel)this.DataContext).OnResume();
                }));
            }
        }

        public void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The cast throws if DataContext is not a SettingsViewModel.
            var viewmodel = (SettingsViewModel)this.DataContext;

            // Escape closes a dialog only when it is open and also marked as closable by clicking
            // away.
            if (e.Key == Key.Escape && viewmodel.MainViewModel.IsDialogOpen && viewmodel.MainViewModel.IsDialogCloseOnClickAway)
            {
                viewmodel.MainViewModel.IsDialogOpen = false;
            }
        }

        private void tbMAC_Copy(object sender, MouseButtonEventArgs e)
        {
            Clipboard.SetText(MacAddress.GetPCUniqueNo());
        }

        private void tbMAC_Enter(object sender, MouseEventArgs e)
        {
            // The unique number is fetched again and compared with the clipboard text on every
            // mouse enter, so the tooltip reads "copied" only while the clipboard still holds that
            // exact value.
            bool isClipboardContainMac = Clipboard.GetText() == MacAddress.GetPCUniqueNo();
            tbMAC.ToolTip = isClipboardContainMac ? "copied" : "copy";
        }
    }
}
