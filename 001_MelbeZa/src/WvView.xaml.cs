/*
 * Runs OnResume on the SettingsViewModel held in DataContext each time the view becomes visible,
 * deferred at ContextIdle priority until pending layout and render work is done. DataContext must
 * hold that view model type. UserControl_KeyDown lets Escape close the main view model's dialog.
 */
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for WvView.xaml
    /// </summary>
    public partial class WvView : UserControl
    {
        public WvView()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    
                    SettingsViewModel vm = (SettingsViewModel)this.DataContext;
                    vm.OnResume();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            SettingsViewModel vm = (SettingsViewModel)this.DataContext;
            // Escape closes the dialog only while a dialog is open and is marked closable by
            // clicking away; every other key or state leaves it unchanged.
            if (e.Key == Key.Escape && vm.MainViewModel.IsDialogOpen && vm.MainViewModel.IsDialogCloseOnClickAway)
            {
                vm.MainViewModel.IsDialogOpen = false;
            }
        }
    }
}
