/*
 * Code-behind for the dashboard view, which hides the sales-by-date chart legend and hands data
 * work to its DashboardViewModel. Each time the control becomes visible it asks the view model to
 * refresh through OnResume, and the Escape key can close the shared main dialog.
 */
using De.TorstenMandelkow.MetroChart;
using MelbeZa.Model.db;
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : UserControl
    {
        public Dashboard()
        {
            InitializeComponent();

            ChartSalesByDate.ChartLegendVisibility = Visibility.Collapsed;
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // ContextIdle runs the refresh after the dispatcher's higher-priority work, such
                // as layout and rendering, so the view is drawn before OnResume starts.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    // The hard cast throws if DataContext holds another type. A null DataContext
                    // makes the next call throw.
                    DashboardViewModel dc = (DashboardViewModel)this.DataContext;
                    dc.OnResume();
                }));
            }
        }

        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            DashboardViewModel dc = (DashboardViewModel)this.DataContext;
            if (e.Key == Key.Escape)
            {
                // Escape closes the dialog only when both flags are true, so a dialog that must
                // not close by clicking away also ignores Escape.
                if (dc.MainViewModel.IsDialogOpen && dc.MainViewModel.IsDialogCloseOnClickAway)
                {
                    dc.MainViewModel.IsDialogOpen = false;
                }
            }
        }
    }
}
