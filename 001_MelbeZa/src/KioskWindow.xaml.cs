using MelbeZa.Data;
using MelbeZa.Model;
using MelbeZa.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MelbeZa
{
    /// <summary>
    /// The self-service window of kiosk mode. It sells through the till's PointOfSaleViewModel: the
    /// one that opens it as its DataContext, else the one of the main window's Point of Sale page.
    /// It wears the kiosk's colour, logo and banner, lists only the kiosk's product groups, puts its
    /// orders on the kiosk's table and takes payment with the kiosk's payment mode. Alt+F4 leaves
    /// it and brings the till back.
    /// </summary>
    public partial class KioskWindow : Window
    {
        private MainWindow mainWindow;
        private object mainWindowContent;

        public KioskWindow()
        {
            InitializeComponent();
        }

        private PointOfSaleViewModel POS => DataContext as PointOfSaleViewModel;

        private static Kiosk Kiosk => DataAccess.Instance.Kiosk;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (DataContext == null && mainWindow?.DataContext is MainWindowViewModel main && main.MenuItems != null)
                DataContext = main.MenuItems.Select(m => m.Content).OfType<PointOfSale>().FirstOrDefault()?.DataContext;
            if (POS == null || Kiosk == null)
            {
                Close();
                return;
            }

            // The till is put away while the kiosk runs. Taking its content out also takes its
            // dialog host away, so the view model's dialogs show in this window's host alone.
            if (mainWindow != null)
            {
                mainWindowContent = mainWindow.Content;
                mainWindow.Content = null;
                mainWindow.Hide();
            }

            HeaderBorder.Background = (Brush)new BrushConverter().ConvertFromString(Kiosk.PrimaryColor);
            // A view of its own, so the till's product group list keeps every group.
            ProductGroupList.ItemsSource = new ListCollectionView(POS.ProductGroupDTOs) { Filter = IsKioskProductGroup };
            OvoButton.Visibility = Kiosk.PaymentOvoActivated ? Visibility.Visible : Visibility.Collapsed;
            TcashButton.Visibility = Kiosk.PaymentTcashActivated ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (mainWindowContent == null) return;
            mainWindow.Content = mainWindowContent;
            mainWindow.Show();
        }

        /// <summary>
        /// The groups whose ids the kiosk settings list; with none listed, every group ("all
        /// products").
        /// </summary>
        private static bool IsKioskProductGroup(object item)
        {
            return string.IsNullOrEmpty(Kiosk.ProductGroupIds)
                || Kiosk.ProductGroupIds.Split(',').Contains(((ProductGroupDTO)item).Id.ToString());
        }

        private void ShowKioskDialog(UserControl dialogView)
        {
            dialogView.DataContext = POS;
            POS.MainViewModel.DialogView = dialogView;
            POS.MainViewModel.IsDialogCloseOnClickAway = true;
            POS.MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Starts a customer's order: the store may ask for the member code first, else for the
        /// customer's initial.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            StartButton.Visibility = Visibility.Collapsed;
            if (POS.Store.KioskOnStartInputCustomer)
                ShowKioskDialog(new KioskCustomerFormDialogView());
            else if (POS.Store.KioskOnStartInputInitial)
                ShowKioskDialog(new KioskInitialFormDialogView());
        }

        private void CustomerButton_Click(object sender, RoutedEventArgs e)
        {
            ShowKioskDialog(new KioskCustomerFormDialogView());
        }

        private void InitialButton_Click(object sender, RoutedEventArgs e)
        {
            ShowKioskDialog(new KioskInitialFormDialogView());
        }

        // The wallet's payment mode is selected first, as the till does: paying reads its charge rate.
        private void OvoButton_Click(object sender, RoutedEventArgs e)
        {
            POS.SelectPaymentModeCommand.Execute(DataAccess.Instance.GetPaymentModeById(3));
            ShowKioskDialog(new KioskPaymentOvoFormDialogView());
        }

        private void TcashButton_Click(object sender, RoutedEventArgs e)
        {
            POS.SelectPaymentModeCommand.Execute(DataAccess.Instance.GetPaymentModeById(4));
            POS.ProceedTCashPaymentCommand.Execute(null);
        }

        /// <summary>
        /// Pays with the kiosk's payment mode, an EDC card mode, through the terminal. Without one
        /// ("no payment") the order goes to the kitchen and is paid at the till.
        /// </summary>
        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (POS.SalesOrder == null) return;

            // The kiosk's table, when its settings name one, goes on every order it takes.
            if (!string.IsNullOrEmpty(Kiosk.TableNo)) DataAccess.Instance.SetTableNo(POS.SalesOrder, Kiosk.TableNo);

            // PaymentModeIds holds the one id that SaveKioskSetting writes.
            var paymentModeId = Convert.ToInt64(Kiosk.PaymentModeIds);
            if (paymentModeId > 0)
            {
                POS.SelectPaymentModeCommand.Execute(DataAccess.Instance.GetPaymentModeById(paymentModeId));
                POS.ProceedEDCPaymentCommand.Execute(null);
            }
            else
            {
                POS.SendToKitchenCommand.Execute(null);
            }
        }

        private void NewOrderButton_Click(object sender, RoutedEventArgs e)
        {
            POS.NewOrderCommand.Execute(null);
            POS.PaymentModeTCashQRCodeVisible = false;
            StartButton.Visibility = Visibility.Visible;
        }
    }
}
