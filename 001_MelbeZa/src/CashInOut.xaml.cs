using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelbeZa
{
    /// <summary>
    /// The Cash In/Out page, shown instead of the Shift page when the store works without shifts.
    /// </summary>
    public partial class CashInOut : UserControl
    {
        public CashInOut()
        {
            InitializeComponent();
            IsVisibleChanged += UserControl_IsVisibleChanged;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    ((CashInOutViewModel)DataContext).OnResume();
                }));
            }
        }

        public void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            CashInOutViewModel dc = (CashInOutViewModel)DataContext;
            // Escape closes an open dialog that may be closed by clicking away, as on the other pages.
            if (e.Key == Key.Escape && dc.MainViewModel.IsDialogOpen && dc.MainViewModel.IsDialogCloseOnClickAway)
            {
                dc.MainViewModel.IsDialogOpen = false;
            }
        }
    }
}
