/*
 * Runs the main point-of-sale window. The constructor builds the menu of views, wires the commands
 * and starts three DispatcherTimers that keep the local database in step with the server. The sync
 * timer drives a chain of async steps. Each step POSTs to one sync endpoint, saves the returned
 * rows with their last-sync time and calls the next step: account, payment modes, in/out types,
 * paged discount vouchers, product groups, restaurant layouts in resto mode, customer types, then
 * paged customers, products and combos. The stock timer runs a separate paged chain for product
 * stock and then variant stock, and the posting timer loads unposted local records on a worker
 * thread and uploads them one at a time. Each chain stops its own timer while it runs; when it
 * ends or fails it restarts the timer, starts a new round, or switches the sync dialog to its
 * retry state. Every dialog this class opens shares DialogView, IsDialogOpen and
 * IsDialogCloseOnClickAway, so opening one replaces whatever was shown.
 */
using De.TorstenMandelkow.MetroChart;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Model.posting;
using MelbeZa.Properties;
using MelbeZa.RestResult;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// Root view model of the main window. It owns the timers and the sync and posting chains.
    /// Child view models in the menu receive this instance in their constructors. Because the
    /// constructor assigns the base MainViewModel to this instance, calls made through
    /// MainViewModel inside the class act on the same object.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Network state values exposed to bindings through MyNet.
        /// </summary>
        public enum NetStatus
        {
            IsOnline,
            IsOffline,
            IsLoading
        } 

        /// <summary>
        /// Display-only list of shortcut keys and their actions, filled once by
        /// PopulateKeyboardShortcuts and shown by the keyboard shortcut dialog.
        /// </summary>
        public ObservableCollection<KeyboardShortcut> ListKeyboardShortcut { get; set; }
        /// <summary>
        /// The five Unposted lists are replaced on every posting round by ResetPosting's worker
        /// thread, then read by index in the Posting methods. An index passed along a chain refers
        /// to the list loaded in that same round. The Pending24 list is only posted when the other
        /// four are all empty.
        /// </summary>
        public List<SalesOrder> UnpostedSalesOrders { get; set; }
        public List<SalesReturn> UnpostedSalesReturns { get; set; }
        public List<ShiftBalance> UnpostedShiftBalances { get; set; }
        public List<InExTrans> UnpostedInExTrans { get; set; }
        public List<SalesOrder> UnpostedPending24 { get; set; }
        /// <summary>
        /// Cashiers the current user can switch to. SwitchOperator clears it and refills it from
        /// Store.Cashiers, leaving out the signed-in user.
        /// </summary>
        public ObservableCollection<Cashier> ServedBys { get; set; }
        /// <summary>
        /// All commands are created in the constructor after the menu is built. A constructor that
        /// returns early for a missing user or store leaves them null.
        /// </summary>
        public RelayCommand SyncDialogCommand { get; set; }
        public RelayCommand SyncCancelCommand { get; set; }
        public RelayCommand SettingsCommand { get; set; }
        public RelayCommand SwitchOperatorCommand { get; set; }
        public RelayCommand CheckPriceCommand { get; set; }
        public RelayCommand LockScreenCommand { get; set; }
        public RelayCommand KeyboardShortcutCommand { get; set; }
        public RelayCommand ShowCustomerFacingCommand { get; set; }
        public RelayCommand SelectServedByCommand { get; set; }
        public RelayCommand ProceedSwitchOperatorCommand { get; set; }
        public RelayCommand AttendanceCommand { get; set; }
        public RelayCommand LogoutCommand { get; set; }
        public RelayCommand ShowExpiringInfoCommand { get; set; }

        /// <summary>
        /// Starts SyncAccount in background mode, with no dialog and not from the UI, every
        /// Store.SyncSecs seconds. Every sync step stops this timer while its request is in flight,
        /// so a tick cannot start a second chain. The chain restarts the timer when it finishes or
        /// fails.
        /// </summary>
        private DispatcherTimer _syncDispatcherTimer;
        /// <summary>
        /// Starts the stock chain every Store.SyncStockSecs seconds, but the tick does nothing for
        /// a store without inventory-tracked products. The stock steps stop and restart this timer
        /// on their own, apart from the sync timer.
        /// </summary>
        private DispatcherTimer _syncStockDispatcherTimer;
        /// <summary>
        /// Fires ResetPosting every 10 seconds. Logout and operator switch set this field to null;
        /// ResetPosting and most Posting methods then return at once, which ends any posting chain
        /// still in progress.
        /// </summary>
        private DispatcherTimer _postingDispatcherTimer;

        /// <summary>
        /// Built once in the constructor. Entries whose view or view model threw are left out, so
        /// positions are not fixed; this is why ShowPointOfSale and ShowSettings search by content
        /// type rather than index.
        /// </summary>
        public MenuItem[] MenuItems { get; }
        
        /// <summary>
        /// Shared connection from the DataAccess singleton; the constructor uses it only to create
        /// the store's StoreInfo row.
        /// </summary>
        public System.Data.SQLite.SQLiteConnection DbConn { get { return DataAccess.Instance.DbConn; } }

        private bool _isViewAttendanceBrowser;
        /// <summary>
        /// Set once in the constructor to the inverse of the ViewBrowser setting.
        /// </summary>
        public bool isViewAttendanceBrowser
        {
            get { return _isViewAttendanceBrowser; }
            set { this.MutateVerbose(ref _isViewAttendanceBrowser, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Holds the MenuItem whose Content is the visible view. Many methods cast it to MenuItem
        /// and test the Content type to decide which view to refresh, so it must hold a MenuItem
        /// once the constructor has run.
        /// </summary>
        private object _selectedMenuItem;
        public object SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set { this.MutateVerbose(ref _selectedMenuItem, value, RaisePropertyChanged()); }
        }

        private bool _isNoProduct;
        public bool IsNoProduct
        {
            get { return _isNoProduct; }
            set { this.MutateVerbose(ref _isNoProduct, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Shared by every dialog this class opens. Closing it dismisses whatever DialogView
        /// currently holds, which may be a different dialog from the one the caller opened.
        /// </summary>
        private bool _isDialogOpen;
        public bool IsDialogOpen
        {
            get { return _isDialogOpen; }
            set { this.MutateVerbose(ref _isDialogOpen, value, RaisePropertyChanged()); }
        }

        private bool _isEndShiftPadOpen;
        public bool IsEndShiftPadOpen
        {
            get { return _isEndShiftPadOpen; }
            set
            {
                this.MutateVerbose(ref _isEndShiftPadOpen, value, RaisePropertyChanged());
                // Keeps the inverse flag in step for bindings that need the negation. That field
                // starts true to match this one's default of false.
                IsNotEndShiftPadOpen = !value;
            }
        }

        private bool _isNotEndShiftPadOpen = true;
        public bool IsNotEndShiftPadOpen
        {
            get { return _isNotEndShiftPadOpen; }
            set { this.MutateVerbose(ref _isNotEndShiftPadOpen, value, RaisePropertyChanged()); }
        }

        private bool _isSyncDialogRetry;
        public bool IsSyncDialogRetry
        {
            get { return _isSyncDialogRetry; }
            set
            {
                this.MutateVerbose(ref _isSyncDialogRetry, value, RaisePropertyChanged());
                // IsSyncDialogRun is computed from this field and has no setter, so its change is
                // announced here; the sync dialog can then swap between its progress and retry
                // states.
                RaisePropertyChanged("IsSyncDialogRun");
            }
        }
        public bool IsSyncDialogRun { get { return !_isSyncDialogRetry; } }

        /// <summary>
        /// False for the sync, lock and loading dialogs so they cannot be dismissed by clicking
        /// outside; true for informational dialogs and the operator dialogs.
        /// </summary>
        private bool _isDialogCloseOnClickAway;
        public bool IsDialogCloseOnClickAway
        {
            get { return _isDialogCloseOnClickAway; }
            set { this.MutateVerbose(ref _isDialogCloseOnClickAway, value, RaisePropertyChanged()); }
        }

        private object _dialogView;
        public object DialogView
        {
            get { return _dialogView; }
            set { this.MutateVerbose(ref _dialogView, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Kept as a string because the paged steps report values such as 19.6% once their page
        /// count outgrows the step's band.
        /// </summary>
        private string _syncProgressPercent;
        public string SyncProgressPercent
        {
            get { return _syncProgressPercent; }
            set { this.MutateVerbose(ref _syncProgressPercent, value, RaisePropertyChanged()); }
        }

        private string _syncProgressText;
        public string SyncProgressText
        {
            get { return _syncProgressText; }
            set { this.MutateVerbose(ref _syncProgressText, value, RaisePropertyChanged()); }
        }
        
        private string _snackbarBackground;
        public string SnackbarBackground
        {
            get { return _snackbarBackground; }
            set { this.MutateVerbose(ref _snackbarBackground, value, RaisePropertyChanged()); }
        }

        private string _snackbarForeground;
        public string SnackbarForeground
        {
            get { return _snackbarForeground; }
            set { this.MutateVerbose(ref _snackbarForeground, value, RaisePropertyChanged()); }
        }

        private string _loginAsInfo;
        public string LoginAsInfo
        {
            get { return _loginAsInfo; }
            set { this.MutateVerbose(ref _loginAsInfo, value, RaisePropertyChanged()); }
        }

        private bool _isProcessingLogin;
        public bool IsProcessingLogin
        {
            get { return _isProcessingLogin; }
            set { this.MutateVerbose(ref _isProcessingLogin, value, RaisePropertyChanged()); }
        }
        
        /// <summary>
        /// Days left before the store's package expires, recomputed by RefreshExpiringInfo at
        /// start-up and after every successful account sync.
        /// </summary>
        private int _expiryLeftDays;
        public int ExpiryLeftDays
        {
            get { return _expiryLeftDays; }
            set { this.MutateVerbose(ref _expiryLeftDays, value, RaisePropertyChanged()); }
        }

        private string _expiryLeftDaysText;
        public string ExpiryLeftDaysText
        {
            get { return _expiryLeftDaysText; }
            set { this.MutateVerbose(ref _expiryLeftDaysText, value, RaisePropertyChanged()); }
        }

        private string _expiryLeftDaysInfo;
        public string ExpiryLeftDaysInfo
        {
            get { return _expiryLeftDaysInfo; }
            set { this.MutateVerbose(ref _expiryLeftDaysInfo, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// True when ExpiryLeftDays is between 0 and 5 inclusive, as set by RefreshExpiringInfo.
        /// </summary>
        private bool _isExpiring;
        public bool IsExpiring
        {
            get { return _isExpiring; }
            set { this.MutateVerbose(ref _isExpiring, value, RaisePropertyChanged()); }
        }

        private bool _mainMenuEnable;
        public bool MainMenuEnable
        {
            get { return _mainMenuEnable; }
            set { this.MutateVerbose(ref _mainMenuEnable, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// LockPINHint and LockPINBackground tell the lock dialog which step it is in: entering a
        /// new PIN, confirming it, or unlocking with the saved one. LockScreen and ValidatePassKey
        /// always set the two together.
        /// </summary>
        private string _lockPINHint;
        public string LockPINHint
        {
            get { return _lockPINHint; }
            set { this.MutateVerbose(ref _lockPINHint, value, RaisePropertyChanged()); }
        }

        private string _lockPINBackground;
        public string LockPINBackground
        {
            get { return _lockPINBackground; }
            set { this.MutateVerbose(ref _lockPINBackground, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// The first entry of a new lock PIN, kept until the second entry confirms it.
        /// </summary>
        public string LockPINTemp { get; set; }

        /// <summary>
        /// Cashier picked in the served-by list. ProceedSwitchOperator reads its Code, or its Email
        /// when the code is empty.
        /// </summary>
        private Cashier _selOperator;
        public Cashier SelOperator
        {
            get { return _selOperator; }
            set { this.MutateVerbose(ref _selOperator, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Password typed in the switch-operator form. SelectServedBy clears it each time a cashier
        /// is picked, and ProceedSwitchOperator does nothing while it is empty.
        /// </summary>
        private string _operatorPassword;
        public string OperatorPassword
        {
            get { return _operatorPassword; }
            set { this.MutateVerbose(ref _operatorPassword, value, RaisePropertyChanged()); }
        }

        private byte _isOnline;
        public byte IsOnline
        {
            get { return _isOnline; }
            set { this.MutateVerbose(ref _isOnline, value, RaisePropertyChanged()); }
        }

        private MainWindowViewModel.NetStatus _mynet;

        public MainWindowViewModel.NetStatus MyNet
        {
            get { return _mynet; }
            set { this.MutateVerbose(ref _mynet, value, RaisePropertyChanged()); }
        }    


        public MainWindowViewModel(SnackbarMessageQueue messageQueue)
        {
            try
            {
                // Assigned first, so that every later use of MainViewModel in this class reaches
                // this instance, including uses during the rest of construction.
                MainViewModel = this;
                MessageQueue = messageQueue;
                
                // Without a signed-in user the constructor opens the sign-in window, closes this
                // one and stops. MenuItems and the commands stay null; the menu methods guard
                // against that.
                if (User == null)
                {
                    SigninWindow signinWindow = new SigninWindow();
                    signinWindow.Show();
                    CloseWindow(true);
                    return;
                }

                // A store without SKey is treated like no store. DoLogout(null) clears the saved
                // user and store and returns to sign-in.
                if (Store == null || Store.SKey == null)
                {
                    DoLogout(null);
                    return;
                }

                // Each menu entry is built inside its own try. A view or view model that throws
                // only drops its own entry and shows the error, and the remaining entries still
                // load.
                List<MenuItem> menuItems = new List<MenuItem>();
                
                try
                {
                    // The first argument is an icon name and the second the resource label. The
                    // view's DataContext is a new view model given this instance.
                    menuItems.Add(new MenuItem("Airballoon", Resources.point_of_sale, new PointOfSale() { DataContext = new PointOfSaleViewModel(this) }));
                }
                catch (Exception ex) { showError(ex); }

                try
                {
                    menuItems.Add(new MenuItem("CalendarMultipleCheck", Resources.transactions, new Transaction() { DataContext = new TransactionViewModel(this) }));
                }
                catch (Exception ex) { showError(ex); }

                try
                {
                    menuItems.Add(new MenuItem("PackageVariant", Resources.inventory, new Inventory() { DataContext = new InventoryViewModel(this) }));
                }
                catch (Exception ex) { showError(ex); }

                try
                {
                    // A store that works with shifts gets the Shift view; any other store gets the
                    // cash in/out view in the same slot, never both.
                    if (DataAccess.Instance.Store.WithShift)
                    { 
                        menuItems.Add(new MenuItem("CalendarClock", Resources.shift, new Shift() { DataContext = new ShiftViewModel(this) }));
                    }
                    else
                    {
                        menuItems.Add(new MenuItem("CashMultiple", Resources.cash_in_out, new CashInOut() { DataContext = new CashInOutViewModel(this) }));
                        
                    }
                }
                catch (Exception ex) { showError(ex); }

                try
                {
                    // The reports dashboard is only added for supervisors or senior staff.
                    if (DataAccess.Instance.IsSupervisorOrSeniorStaff())
                    {
                        menuItems.Add(new MenuItem("ChartAreaspline", Resources.reports, new Dashboard() { DataContext = new DashboardViewModel(this) }));
                    }
                }
                catch (Exception ex) { showError(ex); }

                try
                {
                    menuItems.Add(new MenuItem("Settings", Resources.settings, new POSSettings() { DataContext = new SettingsViewModel(this) }));
                }
                catch (Exception ex) { showError(ex); }

                // Freezes the surviving entries in insertion order: point of sale first, settings
                // last, when both were built.
                MenuItems = menuItems.ToArray();
                ListKeyboardShortcut = new ObservableCollection<KeyboardShortcut>();
                ServedBys = new ObservableCollection<Cashier>();
                SyncDialogCommand = new RelayCommand(ShowSyncDialog);
                SyncCancelCommand = new RelayCommand(CloseSyncDialog);
                SettingsCommand = new RelayCommand(ShowSettings);
                LockScreenCommand = new RelayCommand(LockScreen);
                CheckPriceCommand = new RelayCommand(CheckPrice);
                SwitchOperatorCommand = new RelayCommand(SwitchOperator);
                KeyboardShortcutCommand = new RelayCommand(KeyboardShortcut);
                ShowCustomerFacingCommand = new RelayCommand(ShowCustomerFacing);
                PressPassKeyPadCommand = new RelayCommand(PressPassKeyPad);
                SelectServedByCommand = new RelayCommand(SelectServedBy);
                ProceedSwitchOperatorCommand = new RelayCommand(ProceedSwitchOperator);
                AttendanceCommand = new RelayCommand(this.ShowAttendance);
                LogoutCommand = new RelayCommand(DoLogout);
                ShowExpiringInfoCommand = new RelayCommand(ShowExpiringInfo);
                PopulateKeyboardShortcuts();

                // Selects the point-of-sale entry before anything reads SelectedMenuItem.
                // InitDispatcherTimers and ShowSyncDialog cast it straight away.
                ShowPointOfSale(null);
                // Fills the expiry fields from the saved store before any sync has run.
                RefreshExpiringInfo(Store);

                // Creates the timers without starting them, and may already open the sync dialog
                // for a store with inventory-tracked products.
                InitDispatcherTimers();

                StoreInfo storeInfo = new StoreInfo() { Id = Store.Id };
                // Ensures the local StoreInfo row for this store exists. The StoreInfo property
                // read elsewhere relies on it.
                if (!storeInfo.ExistsInDb(DbConn))
                {
                    storeInfo.Save(DbConn);
                }

                // A store with no local products cannot sell yet. The full sync dialog runs
                // instead of the background timer, and the timer is started later by
                // CloseSyncDialog.
                IsNoProduct = !DataAccess.Instance.HasProduct(Store.Id);

                if (IsNoProduct)
                {
                    ShowSyncDialog(null);
                }
                else
                {
                    StartSyncTimer();

                    // A non-empty LockPIN is only cleared by unlocking in ValidatePassKey. A lock
                    // that was set and never unlocked is therefore shown again as soon as the
                    // window opens.
                    if (Settings.Default.LockPIN.Length > 0)
                    {
                        LockScreen(null);
                    }

                    else if (Store != null && Store.WindowsVersion != null)
                    {

                        // Version of the running assembly, for example 1.2.0.0.
                        string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                        if (String.Compare(version, Store.WindowsVersion) < 0)
                        {
                            ShowUpdateAppDialog();

                        }
                    }
                }

                // The stock and posting timers start whatever branch was taken above, including
                // while the first full sync is still in progress.
                StartSyncStockTimer();
                StartPostingTimer();

                // Reads the ViewBrowser setting for the attendance menu and then enables the main
                // menu, which stays disabled if construction fails earlier.
                isViewAttendanceBrowser = !Settings.Default.ViewBrowser;
                MainMenuEnable = true;

                // Allows TLS 1.1 and 1.2 for connections made through ServicePointManager from
                // here on. This setting applies to the whole process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                // Any failure not caught per menu entry lands here. It is shown to the user and
                // the window keeps whatever state was reached.
                showError(ex);
            }
        }

        /// <summary>
        /// Runs without being awaited by the constructor. The two-second delay lets the window
        /// finish appearing before the modal message box blocks it.
        /// </summary>
        private async void ShowUpdateAppDialog()
        {
   
            await Task.Delay(2000);

            if (MessageBox.Show(Resources.new_version_info, Resources.new_version,MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // A Yes answer hands a fixed download address to the shell, so the system's
                // default browser opens it.
                Process.Start("https://www.pos-vendor.example/id/pos/windows");
            }

        }

        /// <summary>
        /// Adds one entry per listed key, with key text and action text both taken from resources.
        /// It only fills the list; it does not register any key handling.
        /// </summary>
        private void PopulateKeyboardShortcuts()
        {
            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_F1,
                Action = Resources.Key_F1_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_F2,
                Action = Resources.Key_F2_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_F3,
                Action = Resources.Key_F3_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_F4,
                Action = Resources.Key_F4_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_F5,
                Action = Resources.Key_F5_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_A,
                Action = Resources.Key_Ctrl_A_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_B,
                Action = Resources.Key_Ctrl_B_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_C,
                Action = Resources.Key_Ctrl_C_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_F,
                Action = Resources.Key_Ctrl_F_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_P,
                Action = Resources.Key_Ctrl_P_Action,
            });

            ListKeyboardShortcut.Add(new KeyboardShortcut
            {
                Key = Resources.Key_Ctrl_Z,
                Action = Resources.Key_Ctrl_Z_Action,
            });
        }

        /// <summary>
        /// Falls back to the first menu entry when the point-of-sale view failed to build. With an
        /// empty or null menu it leaves the selection unchanged.
        /// </summary>
        private void ShowPointOfSale(object parameter)
        {
            if (MenuItems == null || MenuItems.Length == 0) return;

            foreach (var item in MenuItems)
            {
                if (item.Content is PointOfSale)
                {
                    SelectedMenuItem = item;
                    return;
                }
            }

            SelectedMenuItem = MenuItems[0];
        }

        /// <summary>
        /// Same search as ShowPointOfSale, but for the settings view, falling back to the last
        /// entry.
        /// </summary>
        private void ShowSettings(object parameter)
        {
            if (MenuItems == null || MenuItems.Length == 0) return;

            foreach (var item in MenuItems)
            {
                if (item.Content is POSSettings)
                {
                    SelectedMenuItem = item;
                    return;
                }
            }

            SelectedMenuItem = MenuItems[MenuItems.Length - 1];
        }

        /// <summary>
        /// With the customer display activated in the local store info, the display page opens
        /// externally. Otherwise an information dialog explains the feature.
        /// </summary>
        private void ShowCustomerFacing(object parameter)
        {
            var storeInfo = StoreInfo;
            if (storeInfo.CustomerDisplayActivated)
            {
                string tok = Store.RlToken;
                // The query carries the store id and Store.RlToken. The base address and path come
                // from GlobalVars using the configured display IP. Process.Start hands the address
                // to the shell, which opens it in the default browser.
                var pa = $"{GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.CustomerDisplayIP)}/{GlobalVars.GetWebUrlPathLocal(storeInfo.CustomerDisplayIP, "custdisplay")}?sid={Store.Id}&token={tok}";
                Process.Start(pa);
            }
            else
            {
                if (IsDialogOpen) // sementara bisa buka 1 di view nya aja
                {
                    return;
                }
                else
                {
                    // The info dialog binds to this view model and, unlike the sync dialog, can be
                    // dismissed by clicking outside it.
                    DialogView = new CustomerFacingDisplayInfoDialogView() { DataContext = this };

                    IsDialogOpen = true;
                    IsDialogCloseOnClickAway = true;
                }
            }
        }

        /// <summary>
        /// Creates the three timers and their Tick handlers only. Intervals are set, and the timers
        /// started, by the Start methods, because the sync intervals come from the store and may
        /// change after an account sync.
        /// </summary>
        private void InitDispatcherTimers()
        {
            _syncDispatcherTimer = new DispatcherTimer();
            _syncDispatcherTimer.Tick += (sender, e) => {
                SyncAccount(false, false);
            };

            _syncStockDispatcherTimer = new DispatcherTimer();
            _syncStockDispatcherTimer.Tick += (sender, e) => {
                // Passes callFromUI false and callFromProduct false, so the stock chain uses the
                // stored sync times, shows no progress and closes no dialog.
                if (Store != null && DataAccess.Instance.HasProductTrackInventory(Store.Id)) SyncProductStock(false, 1, null, false);
            };

            _postingDispatcherTimer = new DispatcherTimer();
            _postingDispatcherTimer.Tick += (sender, e) => {
                // Each posting tick starts a fresh round, which reloads the unposted lists from
                // the database.
                ResetPosting();
            };

            // The non-null parameter makes ShowSyncDialog call SyncAccount with callFromUI true.
            // With the point-of-sale entry selected, as the constructor leaves it, this takes the
            // account branch, so the chain ends by running the stock sync with progress shown.
            if (Store != null && DataAccess.Instance.HasProductTrackInventory(Store.Id)) ShowSyncDialog(true);
        }

        private void StopSyncTimer()
        {
            // The timer fields are null before InitDispatcherTimers runs and after logout or
            // operator switch. The null checks make every Stop and Start a no-op in those states.
            if (_syncDispatcherTimer == null) return;
            _syncDispatcherTimer.Stop();
        }

        private void StartSyncTimer()
        {
            if (_syncDispatcherTimer == null) return;
            if (Store != null)
            {
                // The interval is whole seconds taken from the current store. For example, a
                // SyncSecs of 300 gives a five-minute tick. Calling Start again after Stop
                // restarts the countdown from the full interval.
                _syncDispatcherTimer.Interval = new TimeSpan(0, 0, Store.SyncSecs);
                _syncDispatcherTimer.Start();
            }
        }

        private void StopPostingTimer()
        {
            if (_postingDispatcherTimer == null) return;
            _postingDispatcherTimer.Stop();
        }

        private void StartPostingTimer()
        {
            // Posting only re-arms while a store is signed in; after logout the field is null and
            // nothing restarts.
            if (_postingDispatcherTimer == null) return;
            if (Store != null)
            {
                // Posting uses a fixed 10-second interval, independent of the store settings.
                _postingDispatcherTimer.Interval = new TimeSpan(0, 0, 10);
                _postingDispatcherTimer.Start();
            }
        }

        private void StopSyncStockTimer()
        {
            if (_syncStockDispatcherTimer == null) return;
            _syncStockDispatcherTimer.Stop();
        }

        private void StartSyncStockTimer()
        {
            if (_syncStockDispatcherTimer == null) return;
            if (Store != null)
            {
                // Uses the store's separate stock interval, so stock can refresh on a different
                // period from the master data.
                _syncStockDispatcherTimer.Interval = new TimeSpan(0, 0, Store.SyncStockSecs);
                _syncStockDispatcherTimer.Start();
            }
        }
        

        /// <summary>
        /// Opens the progress dialog and starts a sync that reports into it. The dialog cannot be
        /// dismissed by clicking outside, because the chain closes it or switches it to retry.
        /// </summary>
        private void ShowSyncDialog(object parameter)
        {
            DialogView = new SynchronizeDialogView() { DataContext = this };
            IsDialogOpen = true;
            IsSyncDialogRetry = false;
            IsDialogCloseOnClickAway = false;
            
            // On the inventory view only stock is refreshed. Otherwise the whole master-data chain
            // runs, starting from the account.
            if (((MenuItem)SelectedMenuItem).Content is Inventory)
            {
                if (Store != null && DataAccess.Instance.HasProductTrackInventory(Store.Id))
                {
                    SyncProgressPercent = "";
                    SyncProgressText = Resources.sync_inventory_;
                    // callFromUI true sends the fixed literal instead of the stored stock time and
                    // closes the dialog at the end. callFromProduct true shows the 98%/99%
                    // progress and ends through CloseSyncDialog.
                    SyncProductStock(true, 1, null, true);
                }
                else
                {
                    // A store without inventory-tracked products has nothing to refresh here, so
                    // the dialog just closes again.
                    IsDialogOpen = false;
                }
            }
            else
            {
                SyncProgressPercent = "0%";
                SyncProgressText = Resources.account_verification_;

                // Any non-null parameter, from the command binding or from InitDispatcherTimers,
                // marks the sync as started by the user. Errors are then shown, and the chain ends
                // by refreshing stock.
                if (parameter != null)
                {
                    SyncAccount(true, true);
                }
                else
                {
                    SyncAccount(true, false);
                }
            }
        }

        private void UpdateSyncDialog(string progressPercent, string progressText)
        {
            SyncProgressPercent = progressPercent;
            SyncProgressText = progressText;
        }

        /// <summary>
        /// Only switches the dialog to its retry state. The sync timer is not restarted until the
        /// user closes the dialog through CloseSyncDialog.
        /// </summary>
        private void RetrySyncDialog()
        {
            IsSyncDialogRetry = true;
        }

        /// <summary>
        /// Bound to the sync dialog's cancel command and also called at the end of dialog-driven
        /// chains.
        /// </summary>
        private void CloseSyncDialog(object parameter)
        {
            // While a lock PIN is stored, the dialog is left open. The lock dialog shares
            // IsDialogOpen, and a sync ending in the background must not dismiss it.
            if (Settings.Default.LockPIN.Length == 0)
            {
                IsDialogOpen = false;
            }

            IsSyncDialogRetry = false;
            StartSyncTimer();
            // Closing the sync dialog is the point where the package expiry alert gets its chance
            // to show. It may replace DialogView with the alert.
            MainViewModel.ShowPackageAlert();
        }
        
        /// <summary>
        /// First sync step. It refreshes the signed-in user and store from the server, then hands
        /// over to SyncPaymentMode. Server-side rejections end the session here instead of
        /// retrying.
        /// </summary>
        private async void SyncAccount(bool withDialog, bool callFromUI)
        {
            try
            {
                // Stopped before the request so a background tick cannot start a second chain
                // while this one awaits the network.
                StopSyncTimer();
                if (Store == null) return;
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("account/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("device_type", "WIN");
                
                var response = await client.ExecuteTaskAsync(request);

                // The body is first read into a type whose Store has nullable flags. Missing
                // AlwaysPassKey, PassKeyDelay and VerifyProductSerial get defaults of false, 0 and
                // false before the result is used.
                SyncAccountDebug debugResult = JsonConvert.DeserializeObject<SyncAccountDebug>(response.Content);
                if(debugResult?.Store != null)
                {
                    if(!debugResult.Store.AlwaysPassKey.HasValue) debugResult.Store.AlwaysPassKey = false;
                    if(!debugResult.Store.PassKeyDelay.HasValue) debugResult.Store.PassKeyDelay = 0;
                    if(!debugResult.Store.VerifyProductSerial.HasValue) debugResult.Store.VerifyProductSerial = false;
                }

                // When a store was present, the patched object is serialized and read again as
                // SyncAccountResult, so that type sees the filled-in defaults. Otherwise the raw
                // body is parsed directly.
                SyncAccountResult syncResult = JsonConvert.DeserializeObject<SyncAccountResult>(
                    (debugResult?.Store != null ? JsonConvert.SerializeObject(debugResult): response.Content)
                );
                // A null result means an empty or unparsable body, including network failures. The
                // message is only shown when the user started the sync; background syncs fail
                // silently and just re-arm the timer.
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        } else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    } else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    DoLogout(null);
                    return;
                }
                else if (syncResult.User == null || syncResult.Store == null)
                {
                    DoLogout(null);
                    return;
                }

                Store storex = syncResult.Store;
                if (storex == null)
                {
                    DoLogout(null);
                    return;
                }

                // A franchisee flagged to freeze the store shows the freeze message with the
                // franchisor and franchisee names, then logs out.
                if (storex.Franchisee != null && storex.Franchisee.Indicator != null && storex.Franchisee.Indicator.FreezeStore == true)
                {
                    showError(String.Format(Resources.freeze_message, storex.Franchisee.Franchisor.Name ?? "", storex.Franchisee.Name));
                    DoLogout(null);
                    return;
                }
                
                // The local order and return counters are read from the store kept in memory
                // before the server copy replaces it.
                string flOrderNo = Store.FlastOrderNo;
                int lastOrderNo = Store.LastOrderNo;
                int lastReturnNo = Store.LastReturnNo;

                // sambil keluar handle fake order number
                if (lastOrderNo > 0)
                {
                    storex.FlastOrderNo = flOrderNo;
                    storex.LastOrderNo = lastOrderNo;
                    storex.LastReturnNo = lastReturnNo;
                }

                if (DataAccess.Instance.User != null)
                {
                    // The saved user is only updated when the server returns the same user id. A
                    // sync without any user in memory ends in logout.
                    if(DataAccess.Instance.User.Id == syncResult.User.Id)
                    {
                        Settings.Default.User = JsonConvert.SerializeObject(syncResult.User);
                    }
                }
                else
                {
                    DoLogout(null);
                    return;
                }

                // The store is saved with the restored counters, so they survive a restart.
                Settings.Default.Store = JsonConvert.SerializeObject(storex);
                Settings.Default.Save();
                
                // The in-memory user and store are replaced here. Every later step reads Store and
                // User through DataAccess, so they use the refreshed values.
                DataAccess.Instance.User = syncResult.User;
                DataAccess.Instance.Store = storex;
                // The header shows the store's name and performance, which the sync may change.
                RaisePropertyChanged("Store");
                RefreshExpiringInfo(storex);

                // Next step. withDialog and callFromUI are passed down unchanged so every step
                // handles failure the same way.
                SyncPaymentMode(withDialog, callFromUI);
            }
            catch (Exception ex)
            {
                showError(ex);
                // Any exception ends the chain at this step. With the dialog open the user sees
                // the retry state; otherwise the timer re-arms for the next round.
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Computes the expiry fields shown in the header and in the expiring-info dialog. For
        /// example, 3 days left sets IsExpiring, while 6 days or -1 do not.
        /// </summary>
        private void RefreshExpiringInfo(Store store)
        {
            ExpiryLeftDays = Utility.GetExpiryLeftDays(store);
            if(ExpiryLeftDays >= 0 && ExpiryLeftDays <= 5)
            {
                IsExpiring = true;
            }
            else
            {
                IsExpiring = false;
            }
            ExpiryLeftDaysText = string.Format(Resources.expiry_in_days, ExpiryLeftDays);
            // The info text gets the expiry date formatted as day, short month name and four-digit
            // year, plus the same day count.
            ExpiryLeftDaysInfo= string.Format(Resources.expiry_in_days_info, Convert.ToDateTime(store.Expiry).ToString("dd-MMM-yyyy"), ExpiryLeftDays);
        }

        /// <summary>
        /// Second step, and the pattern the later unpaged steps share. It reads the last sync time
        /// stored for this table, POSTs it as lsync, saves the returned rows together with the
        /// server's LastSync so the next round asks only for what is newer, then calls the next
        /// step.
        /// </summary>
        private async void SyncPaymentMode(bool withDialog, bool callFromUI)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    // Each step owns a fixed progress value; payment modes report 5%.
                    UpdateSyncDialog("5%", Resources.sync_payment_mode_);
                }

                string lsync = DataAccess.Instance.GetPaymentModeSyncTime(Store.Id);

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("paymentmode/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                
                var response = await client.ExecuteTaskAsync(request);

                // Unlike the account step, a server error here is shown even in background mode
                // and does not log out. The step retries or re-arms like a network failure.
                SyncResult<PaymentMode> syncResult = JsonConvert.DeserializeObject<SyncResult<PaymentMode>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    // Rows and the new sync time are saved only when Data is present. A response
                    // without data moves on without changing the stored sync time.
                    DataAccess.Instance.SavePaymentModes(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                SyncInExTransType(withDialog, callFromUI);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Third step, same pattern as SyncPaymentMode, for income and expense transaction types,
        /// at 10% progress. It hands over to the first page of discount vouchers.
        /// </summary>
        private async void SyncInExTransType(bool withDialog, bool callFromUI)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    UpdateSyncDialog("10%", Resources.sync_in_out_type);
                }

                string lsync = DataAccess.Instance.GetInExTransTypeSyncTime(Store.Id);

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("inextranstype/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<InExTransType> syncResult = JsonConvert.DeserializeObject<SyncResult<InExTransType>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveInExTransTypes(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                // Page 1 with a null sync time makes the voucher step read its stored time itself.
                SyncDiscountVoucher(withDialog, callFromUI,1, null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Paged step. It calls itself with page + 1 until CurrentPage reaches LastPage, then moves
        /// to product groups.
        /// </summary>
        private async void SyncDiscountVoucher(bool withDialog, bool callFromUI, int page, string lastSyncTime)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    // Progress runs from 15% at page 1 up to 19% at page 5. From page 6 the value
                    // is pinned to 19 and the page number is appended as a fraction: page 6 shows
                    // 19.6% and page 12 shows 19.12%.
                    var percent = 14 + page;
                    if(percent >= 20)
                    {
                        percent = 19;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_discount_);
                    } 
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_discount_);
                    }
                }

                // Only page 1 reads the stored sync time. Later pages receive that same value, not
                // the LastSync saved by earlier pages, so every page asks the server for the same
                // set of changes.
                string lsync = lastSyncTime;
                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetDiscountVoucherSyncTime(Store.Id);
                    
                }
                
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("discountvoucher/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<DiscountVoucherSync> syncResult = JsonConvert.DeserializeObject<SyncResult<DiscountVoucherSync>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {

                    List<DiscountVoucher> dvouchers = new List<DiscountVoucher>();
                    foreach (var item in syncResult.Data)
                    {
                        // Each synced entry is converted to the local DiscountVoucher type before
                        // the page is saved in one call.
                        dvouchers.Add(item.GetDiscountVoucher());
                    }
                    DataAccess.Instance.SaveDiscountVouchers(Store.Id, dvouchers, syncResult.LastSync);
                }

                // When the server reports that the current page is the last one, or that there are
                // no pages, the chain moves on.
                if (syncResult.CurrentPage < syncResult.LastPage)
                {
                    SyncDiscountVoucher(withDialog, callFromUI, page + 1, lsync);
                }
                else
                {
                    SyncProductGroup(withDialog, callFromUI);
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Fourth step, same pattern as SyncPaymentMode, for product groups at 20%. It is also
        /// where the chain branches on resto mode.
        /// </summary>
        private async void SyncProductGroup(bool withDialog, bool callFromUI)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    UpdateSyncDialog($"{20}%", Resources.sync_product_group_);
                }

                string lsync = DataAccess.Instance.GetProductGroupSyncTime(Store.Id);

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("productgroup/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<ProductGroup> syncResult = JsonConvert.DeserializeObject<SyncResult<ProductGroup>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveProductGroups(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                // Restaurant layouts are only synced in resto mode. Other stores skip the 30% step
                // and go straight to customer types.
                if (Store.RestoMode)
                {
                    SyncRestoLayout(withDialog, callFromUI);
                } else
                {
                    SyncCustomerType(withDialog, callFromUI);
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if(withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Resto-mode step, same pattern as SyncPaymentMode, for restaurant layouts at 30%. It
        /// always continues with customer types.
        /// </summary>
        private async void SyncRestoLayout(bool withDialog, bool callFromUI)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    UpdateSyncDialog($"{30}%", Resources.sync_resto_layout_);
                }

                string lsync = DataAccess.Instance.GetRestoLayoutSyncTime(Store.Id);

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("restolayout/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<RestoLayout> syncResult = JsonConvert.DeserializeObject<SyncResult<RestoLayout>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveRestoLayouts(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                SyncCustomerType(withDialog, callFromUI);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Same pattern as SyncPaymentMode, for customer types at 40%. It ends by starting the
        /// paged customer sync at page 1.
        /// </summary>
        private async void SyncCustomerType(bool withDialog, bool callFromUI)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    UpdateSyncDialog($"{40}%", Resources.sync_customer_type_);
                }

                string lsync = DataAccess.Instance.GetCustomerTypeSyncTime(Store.Id);

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customertype/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<CustomerType> syncResult = JsonConvert.DeserializeObject<SyncResult<CustomerType>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveCustomerTypes(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                SyncCustomer(withDialog, callFromUI, 1, null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Paged customer step with the same paging and shared sync time as SyncDiscountVoucher. It
        /// continues with the first product page.
        /// </summary>
        private async void SyncCustomer(bool withDialog, bool callFromUI, int page, string lastSyncTime)
        {
            try
            {
                StopSyncTimer();
                if (Store == null) return;

                if (withDialog)
                {
                    // Page 1 shows 50% and page 20 shows 69%. From page 21 the value is pinned at
                    // 69 with the page appended, for example 69.21%.
                    var percent = 49 + page;
                    if (percent >= 70)
                    {
                        percent = 69;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_customer_);
                    }
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_customer_);
                    }
                }

                string lsync = lastSyncTime;

                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetCustomerSyncTime(Store.Id);
                }
                
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<Customer> syncResult = JsonConvert.DeserializeObject<SyncResult<Customer>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    // The fourth argument is passed as null for this sync.
                    DataAccess.Instance.SaveCustomers(Store.Id, syncResult.Data, syncResult.LastSync, null);
                }

                if (syncResult.CurrentPage < syncResult.LastPage)
                {
                    SyncCustomer(withDialog, callFromUI, page + 1, lsync);
                }
                else
                {
                    SyncProduct(withDialog, callFromUI, 1, null);
                }
                
            }
            catch (Exception ex)
            {
                showError(ex);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Paged product step, same paging rules as SyncDiscountVoucher. It continues with product
        /// combos. Here the Store check comes before the timer is stopped.
        /// </summary>
        private async void SyncProduct(bool withDialog, bool callFromUI, int page, string lastSyncTime)
        {
            try
            {
                if (Store == null) return;

                StopSyncTimer();

                if (withDialog)
                {
                    // Page 1 shows 70% and page 20 shows 89%. Page 21 becomes 89.21% because the
                    // value is pinned at 89.
                    var percent = 69 + page;
                    if (percent >= 90)
                    {
                        percent = 89;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_product_);
                    }
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_product_);
                    }
                }

                string lsync = lastSyncTime;

                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetProductSyncTime(Store.Id);
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("product/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<Product> syncResult = JsonConvert.DeserializeObject<SyncResult<Product>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveProducts(Store.Id, syncResult.Data, syncResult.LastSync);
                }
                
                if (syncResult.CurrentPage < syncResult.LastPage)
                {
                    SyncProduct(withDialog, callFromUI, page + 1, lsync);
                }
                else
                {
                    SyncProductCombo(withDialog, callFromUI, 1, null);
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Last paged master-data step, for product combos. Its final page decides how the whole
        /// sync ends, depending on how it was started.
        /// </summary>
        private async void SyncProductCombo(bool withDialog, bool callFromUI, int page, string lastSyncTime)
        {
            try
            {
                if (Store == null) return;

                StopSyncTimer();

                if (withDialog)
                {
                    // Page 1 shows 90% and page 8 shows 97%. Page 9 would reach 98, so it is shown
                    // as 97.9%.
                    var percent = 89 + page;
                    if (percent >= 98)
                    {
                        percent = 97;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_product_combo_);
                    }
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_product_combo_);
                    }
                }

                string lsync = lastSyncTime;

                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetProductComboSyncTime(Store.Id);
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("productcombo/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);

                SyncResult<ProductCombo> syncResult = JsonConvert.DeserializeObject<SyncResult<ProductCombo>>(response.Content);
                if (syncResult == null)
                {
                    if (callFromUI)
                    {
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                        }
                    }

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }
                else if (syncResult.Error != null)
                {
                    showError(syncResult.Error);

                    if (withDialog)
                    {
                        RetrySyncDialog();
                    }
                    else
                    {
                        StartSyncTimer();
                    }

                    return;
                }

                if (syncResult.Data != null)
                {
                    DataAccess.Instance.SaveProductCombos(Store.Id, syncResult.Data, syncResult.LastSync);
                }

                if (syncResult.CurrentPage < syncResult.LastPage)
                {
                    SyncProductCombo(withDialog, callFromUI, page + 1, lsync);
                }
                else
                {
                    // The timer-driven background sync (no dialog, not from the UI) ends here
                    // and restarts the sync timer for its next round.
                    if (!callFromUI && !withDialog) StartSyncTimer();
                    // A sync started by the user continues into the stock chain, which later
                    // closes the dialog and restarts the sync timer through CloseSyncDialog. A
                    // dialog sync not started by the user, the constructor's first full sync,
                    // resumes the point-of-sale view and closes the dialog here.
                    if (callFromUI || withDialog)
                    {
                        // callFromUI false makes the stock step use the stored stock time.
                        // callFromProduct true keeps reporting progress into the open dialog.
                        if (callFromUI) SyncProductStock(false, 1, null, true);
                        else
                        {
                            if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                            {
                                ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                            }

                            if (withDialog) CloseSyncDialog(null);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                if (withDialog)
                {
                    RetrySyncDialog();
                }
                else
                {
                    StartSyncTimer();
                }
            }
        }

        /// <summary>
        /// Stock chain, run by the stock timer or at the end of a dialog sync. It pages through
        /// product stock, then hands over to variant stock, using the stock timer rather than the
        /// sync timer.
        /// </summary>
        private async void SyncProductStock(bool callFromUI, int page, string lastSyncTime, bool callFromProduct)
        {
            try
            {
                // Stopped for the same reason as the sync timer: a tick during the awaits must not
                // start a second stock chain.
                StopSyncStockTimer();

                if (Store == null) return;

                if (callFromProduct)
                {
                    // 98 + page is already 99 on page 1, so the value is always pinned to 98 with
                    // the page appended: page 1 shows 98.1% and page 3 shows 98.3%.
                    var percent = 98 + page;
                    if (percent >= 99)
                    {
                        percent = 98;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_product_stock_);
                    }
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_product_stock_);
                    }
                }

                string lsync = lastSyncTime;

                if (lsync == null)
                {
                    if (callFromUI)
                    {
                        // When started from the UI, a fixed literal replaces the stored stock sync
                        // time. Later pages reuse whichever value page 1 sent.
                        lsync = "0000-00-00 00:00:00";
                    }
                    else
                    {
                        lsync = DataAccess.Instance.GetProductStockSyncTime(Store.Id);
                    }
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("product/stock/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                
                var response = await client.ExecuteTaskAsync(request);

                var Data = JsonConvert.DeserializeObject<SyncResult<StockSyncDTO>>(response.Content);
                // On failure the stock chain ends at once. It closes the dialog it belongs to,
                // resumes the point-of-sale view when that is selected, and shows the error, even
                // in background mode. It then re-arms the stock timer and reloads the inventory
                // view.
                if (Data == null)
                {
                    if(callFromUI) IsDialogOpen = false;
                    if(callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }

                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }

                    StartSyncStockTimer();

                    // The inventory reload is queued on the UI dispatcher at Background priority,
                    // so it runs after pending UI work; the stock data saved so far is shown
                    // either way.
                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Inventory)
                        {
                            ((InventoryViewModel)((Inventory)((MenuItem)SelectedMenuItem).Content).DataContext).LoadInventories(true);
                        }
                    }));
                    return;
                }
                else if (Data.Error != null)
                {
                    if(callFromUI) IsDialogOpen = false;
                    if (callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }

                    showError(Data.Error);
                    
                    StartSyncStockTimer();
                    
                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Inventory)
                        {
                            ((InventoryViewModel)((Inventory)((MenuItem)SelectedMenuItem).Content).DataContext).LoadInventories(true);
                        }
                    }));
                    return;
                }

                // Each page is saved with the server's LastSync, which later background runs read
                // as their starting point.
                if (Data.Data != null)
                {
                    DataAccess.Instance.SaveProductStocks(Store.Id, Data.Data, Data.LastSync);
                }
                if(Data.CurrentPage < Data.LastPage)
                {
                    SyncProductStock(callFromUI, page + 1, lsync, callFromProduct);
                }
                else
                {
                    // Variant stock starts at page 1 with a null time, so it picks its own stored
                    // time, or the same literal when called from the UI.
                    SyncProductVariantStock(callFromUI, 1, null, callFromProduct);
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                StartSyncStockTimer();
            }
        }

        /// <summary>
        /// Second half of the stock chain, for product variants. Its last page is where the stock
        /// timer restarts and any dialog opened for the sync closes.
        /// </summary>
        private async void SyncProductVariantStock(bool callFromUI, int page, string lastSyncTime, bool callFromProduct)
        {
            try
            {
                StopSyncStockTimer();

                if(Store == null) return;
                
                if (callFromProduct)
                {
                    // 99 + page is 100 on page 1, so the value is pinned to 99 with the page
                    // appended: page 1 shows 99.1% and page 2 shows 99.2%.
                    var percent = 99 + page;
                    if (percent >= 100)
                    {
                        percent = 99;
                        UpdateSyncDialog($"{percent}.{page}%", Resources.sync_product_variant_stock_);
                    }
                    else
                    {
                        UpdateSyncDialog($"{percent}%", Resources.sync_product_variant_stock_);
                    }
                }

                string lsync = lastSyncTime;

                if (lsync == null)
                {
                    if (callFromUI)
                    {
                        lsync = "0000-00-00 00:00:00";
                    }
                    else
                    {
                        lsync = DataAccess.Instance.GetProductVariantStockSyncTime(Store.Id);
                    }
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("productvariant/stock/sync"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var response = await client.ExecuteTaskAsync(request);
                
                // A response body containing a "class" key ends the stock chain here: the stock
                // timer restarts and any dialog opened by the sync is closed; the check runs
                // before deserialization.
                if (response.Content.Contains("\"class\":"))
                {
                    if (callFromUI) IsDialogOpen = false;
                    if (callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }

                    StartSyncStockTimer();
                    return;
                }

                // Reached only when the body has no "class" key. Failure handling from here on
                // matches SyncProductStock.
                var Data = JsonConvert.DeserializeObject<SyncResult<StockSyncDTO>>(response.Content);

                if (Data == null)
                {
                    if (callFromUI) IsDialogOpen = false;
                    if (callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }

                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }

                    StartSyncStockTimer();

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Inventory)
                        {
                            ((InventoryViewModel)((Inventory)((MenuItem)SelectedMenuItem).Content).DataContext).LoadInventories(true);
                        }

                    }));
                    return;
                }
                else if (Data.Error != null)
                {
                    if (callFromUI) IsDialogOpen = false;
                    if (callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }

                    showError(Data.Error);
                    StartSyncStockTimer();

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Inventory)
                        {
                            ((InventoryViewModel)((Inventory)((MenuItem)SelectedMenuItem).Content).DataContext).LoadInventories(true);
                        }
                    }));
                    return;
                }

                if (Data.Data != null)
                {
                    DataAccess.Instance.SaveProductVariantStocks(Store.Id, Data.Data, Data.LastSync);
                }
                if (Data.CurrentPage < Data.LastPage)
                {
                    SyncProductVariantStock(callFromUI, page + 1, lsync, callFromProduct);
                }
                else
                {
                    // After the last variant page the stock timer re-arms, the dialog closes
                    // through the path it was opened by, and the inventory view reloads if it is
                    // selected.
                    StartSyncStockTimer();
                    if (callFromUI)
                    {
                        IsDialogOpen = false;
                    }
                    if (callFromProduct)
                    {
                        if (((MenuItem)SelectedMenuItem).Content is PointOfSale)
                        {
                            ((PointOfSaleViewModel)((PointOfSale)((MenuItem)SelectedMenuItem).Content).DataContext).OnResume();
                        }

                        CloseSyncDialog(null);
                    }
                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Inventory)
                        {
                            ((InventoryViewModel)((Inventory)((MenuItem)SelectedMenuItem).Content).DataContext).LoadInventories(true);
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                StartSyncStockTimer();
            }
        }

        /// <summary>
        /// Posting timer tick. It stops the timer for the duration of the round, then loads the
        /// pending records and starts at most one posting chain. The chain re-arms the timer or
        /// starts another round when it ends.
        /// </summary>
        private void ResetPosting()
        {
            try
            {
                if (_postingDispatcherTimer == null) return;
                StopPostingTimer();
                // After logout the store is null and the round ends with the timer stopped.
                if (Store == null) return;
                
                // start thread
                Thread myThread = new Thread(() => {

                    // Orders and returns fetched as failed and unposted are passed back through
                    // the Reset methods before the unposted lists are reloaded, so the reset
                    // applies to this round's queries.
                    List<SalesOrder> ls = DataAccess.Instance.GetFailedUnpostedConfirmedOrders(Store.Id);
                    if (ls != null && ls.Count > 0)
                    {
                        foreach (var item in ls)
                        {
                            DataAccess.Instance.ResetOrderFailedPosted(item);
                        }
                    }

                    List<SalesReturn> lsr = DataAccess.Instance.GetFailedUnpostedConfirmedReturns(Store.Id);
                    if (lsr != null && lsr.Count > 0)
                    {
                        foreach (var item in lsr)
                        {
                            DataAccess.Instance.ResetReturnFailedPosted(item);
                        }

                    }

                    // The Posting methods read these five properties. They are assigned from the
                    // worker thread before any Posting method starts.
                    UnpostedSalesOrders = DataAccess.Instance.GetUnpostedConfirmedOrders(Store.Id,false);
                    UnpostedSalesReturns = DataAccess.Instance.GetUnpostedConfirmedReturns(Store.Id,false);
                    UnpostedShiftBalances = DataAccess.Instance.GetUnpostedShiftBalances(Store.Id);
                    UnpostedInExTrans = DataAccess.Instance.GetUnpostedInExTransactions(Store.Id);
                    UnpostedPending24 =  DataAccess.Instance.GetHeldOrders24(Store.Id);

                    // The first non-empty list wins, in the order sales orders, returns, shift
                    // balances, in/out transactions, held orders. With all five empty the timer
                    // just re-arms.
                    if (UnpostedSalesOrders == null || UnpostedSalesOrders.Count == 0)
                    {
                        if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                        {
                            if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                            {
                                if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                                {
                                    if (UnpostedPending24 == null || UnpostedPending24.Count == 0)
                                    {
                                        StartPostingTimer();
                                    }
                                    else
                                    {
                                        PostingPending24(0);
                                    }
                                }
                                else
                                {
                                    PostingInExTrans(0);
                                }
                            }
                            else
                            {
                                PostingShiftBalance(0);
                            }
                        }
                        else
                        {
                            PostingSalesReturn(0);
                        }
                    }
                    else
                    {
                        PostingSalesOrder(0);
                    }

                });

                // Start the thread.
                myThread.Start();

            }
            catch (Exception ex)
            {
                showError(ex.Message);
                // Failures while setting up the thread show the message and start the round again.
                ResetPosting();
            }
        }

        /// <summary>
        /// Posts held orders, one per call, then calls itself with the next index. It stops at the
        /// first item that is not accepted and waits for the next tick.
        /// </summary>
        private async void PostingPending24(int index)
        {
            try
            {

                if (_postingDispatcherTimer == null) return;

                if (UnpostedPending24 == null || UnpostedPending24.Count <= index)
                {
                    StartPostingTimer();
                    return;
                }

                // Reloads the full order from the database by id. The boolean arguments are passed
                // as true for both the pending and the posting uploads.
                SalesOrder based = DataAccess.Instance.GetSalesOrderById(UnpostedPending24[index].Id, true, true);
                StoreInfo storeInfo = StoreInfo;
                
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("salesorder/pending"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                // The pending and sales order uploads also send the device number and OS version
                // as headers.
                request.AddHeader("pos-device", MacAddress.GetPCUniqueNo());
                request.AddHeader("pos-os", GlobalVars.OSVersion());

                based.Uid = User.Id;
                based.DeviceId = MacAddress.GetPCUniqueNo();

                var settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", };

                string json = "";
                // Only the date format string of the settings object is used. Dates in the body
                // are written in year-month-day hour:minute:second form.
                json = JsonConvert.SerializeObject(based, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = settings.DateFormatString });

                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                // Execute is synchronous and blocks the calling thread, which is the worker thread
                // when this is the first item of a round.
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (response.Content == null)
                    {
                        StartPostingTimer();
                        return;
                    }

                    Pending24PostingResult postingResult = JsonConvert.DeserializeObject<Pending24PostingResult>(response.Content);
                    
                    if(postingResult == null)
                    {
                        StartPostingTimer();
                        return;
                    } 
                    else if (!postingResult.Id.HasValue && !postingResult.Succeed.HasValue)
                    {
                        StartPostingTimer();
                        return;
                    }
                    else if (!postingResult.Succeed.Value)
                    {
                        StartPostingTimer();
                        return;
                    }
                    // The returned Id is narrowed to int before being stored against the order.
                    DataAccess.Instance.UpdateOrderSuccessPostedPending(based, (int)postingResult.Id.Value);

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Transaction)
                        {
                            TransactionViewModel vm = (TransactionViewModel)((Transaction)((MenuItem)SelectedMenuItem).Content).DataContext;
                            // The transaction list is reloaded only when it is showing and its
                            // selected date range contains this order's date.
                            if (vm.SelStartDate <= based.OrderDate && vm.SelEndDate >= based.OrderDate)
                            {
                                vm.LoadTransactions(true);
                            }
                        }
                    }));

                    // Count - 1 > index means another item follows. For example, with 3 items
                    // index 1 continues to index 2, and index 2 ends the chain.
                    if (UnpostedPending24 != null && UnpostedPending24.Count - 1 > index)
                    {
                        PostingPending24(index + 1);
                    }
                    else
                    {
                        StartPostingTimer();
                    }
                }
                else
                {
                    StartPostingTimer();
                }
            } catch(Exception ex)
            {
                showError(ex.Message);
                ResetPosting();
            }
        }

        /// <summary>
        /// Posts unposted sales orders in order. A rejected order moves posting on to the next
        /// non-empty category instead of trying the remaining orders, and a fully successful run
        /// re-arms the timer.
        /// </summary>
        private async void PostingSalesOrder(int index)
        {
            try
            {

                if (_postingDispatcherTimer == null) return;

                if (UnpostedSalesOrders == null || UnpostedSalesOrders.Count <= index)
                {
                    StartPostingTimer();
                    return;
                }

                SalesOrder so = DataAccess.Instance.GetSalesOrderById(UnpostedSalesOrders[index].Id, true, true);
                StoreInfo storeInfo = StoreInfo;
                if (so == null)
                {
                    return;
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("salesorder/posting"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddHeader("pos-device", MacAddress.GetPCUniqueNo());
                request.AddHeader("pos-os", GlobalVars.OSVersion());

                so.Uid = User.Id;
                so.DeviceId = MacAddress.GetPCUniqueNo();

                var settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", };

                string json = "";

                if(so != null) { 

                    var logLs = new List<TransLogPosting>();

                    // Collects this order's transaction logs for every order-level log type,
                    // flagged as not item logs, and for every item-level log type, flagged as item
                    // logs, so the server receives the whole history with the order.
                    foreach (ArchieveOrderLogType i in Enum.GetValues(typeof(ArchieveOrderLogType)))
                        logLs.AddRange(TransLogPosting.FromTransLog(DataAccess.Instance.GetTransLogsByObjectId(Store.Id, so.Id, TransLogObjectType.SALES_ORDER, i.ToString()), false));

                    foreach (ArchieveItemLogType j in Enum.GetValues(typeof(ArchieveItemLogType)))
                        logLs.AddRange(TransLogPosting.FromTransLog(DataAccess.Instance.GetTransLogsByObjectId(Store.Id, so.Id, TransLogObjectType.SALES_ORDER, j.ToString()), true));             
                
                    if (logLs != null && logLs.Count > 0)
                    {
                        var ordlogs = new List<TransLogPosting>();
                        // Order-level logs replace any Logger already in the order's Extra. An
                        // empty Extra starts from a new SalesOrderExtra.
                        foreach (var xr in logLs.FindAll(x => !x.IsItem))
                        {
                            if(xr.ObjectId == so.Id)
                                ordlogs.Add(xr);
                        }

                        if (ordlogs != null)
                        {
                            SalesOrderExtra extra = (so.Extra == null || so.Extra.Length == 0) ? new SalesOrderExtra() : JsonConvert.DeserializeObject<SalesOrderExtra>(so.Extra);
                            extra.Logger = new List<TransLogPosting>();
                            extra.Logger.AddRange(ordlogs);
 
                            so.Extra = JsonConvert.SerializeObject(extra);
                        }

                        // Item logs are matched to order items by parsing each log's Extra as a
                        // TransLogObjectId and comparing its sales order item id. For example,
                        // logs for item ids 11, 11 and 12 give item 11 two entries and item 12
                        // one, and items with no match keep their Extra unchanged.
                        foreach (var it in so.OrderItems)
                        {
                            var ilogs = new List<TransLogPosting>();

                            foreach (var xr in logLs.FindAll(x => x.IsItem))
                            {
                                if(xr.Extra != null && xr.Extra.Length > 0) 
                                {
                                    try
                                    {
                                        TransLogObjectId itemDet = JsonConvert.DeserializeObject<TransLogObjectId>(xr.Extra);
                                        if (itemDet != null && it.Id == itemDet.ObjectSalesOrderItemId) {
                                            ilogs.Add(xr);
                                        }
                                    } catch
                                    {
                                    }
                                }
                            }

                            if (ilogs.Count > 0)
                            {
                                SalesOrderItemExtra extra = null;
                                if(it.Extra != null && it.Extra.Length > 0) extra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(it.Extra);
                                if(extra == null) extra = new SalesOrderItemExtra();

                                extra.Logger = new List<TransLogPosting>();
                                extra.Logger.AddRange(ilogs);
                                // Item extras are written with a month-name date format, which
                                // differs from the format used for the request body.
                                it.Extra = JsonConvert.SerializeObject(extra, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "MMM dd, yyyy HH:mm:ss" });
                            }
                        }
                        
                    }

                    // Extras without a tax summary are passed through SalesOrderExtraOLD. Under
                    // Json.NET's default settings, members that type does not declare are dropped
                    // when it is read, so they are left out when it is written back.
                    if (so.ExtraDeserialize.SummaryTax == null)
                    {
                        SalesOrderExtraOLD ex = JsonConvert.DeserializeObject<SalesOrderExtraOLD>(so.Extra);
                        so.Extra = JsonConvert.SerializeObject(ex);
                    }

                    json = JsonConvert.SerializeObject(so, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = settings.DateFormatString });
                }

                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = client.Execute(request);

                // No response or no body leaves the order unmarked and moves straight to the next
                // category, in the order returns, shift balances, in/out transactions, or re-arms
                // the timer.
                if (response == null || response.Content == null)
                {
                    if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                    {
                        if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                        {
                            if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                            {
                                StartPostingTimer();
                            }
                            else
                            {
                                PostingInExTrans(0);
                            }
                        }
                        else
                        {
                            PostingShiftBalance(0);
                        }
                    }
                    else
                    {
                        PostingSalesReturn(0);
                    }
                    return;
                }
                else if (response.Content.Contains("\"class\":"))
                {
                    StartPostingTimer();
                    return;
                }

                PostingResult postingResult = JsonConvert.DeserializeObject<PostingResult>(response.Content);
                // Only a missing result or an explicit error text marks the order as failed. The
                // later rejection cases move on without marking it.
                if (postingResult == null || (postingResult.Error != null && postingResult.Error.Length > 0))
                {
                    DataAccess.Instance.UpdateOrderFailedPosted(so);
                    if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                    {
                        if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                        {
                            if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                            {
                                StartPostingTimer();
                            }
                            else
                            {
                                PostingInExTrans(0);
                            }
                        }
                        else
                        {
                            PostingShiftBalance(0);
                        }
                    }
                    else
                    {
                        PostingSalesReturn(0);
                    }
                }
                else if (postingResult.Id == null || postingResult.Id <= 0)
                {
                    if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                    {
                        if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                        {
                            if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                            {
                                StartPostingTimer();
                            }
                            else
                            {
                                PostingInExTrans(0);
                            }
                        }
                        else
                        {
                            PostingShiftBalance(0);
                        }
                    }
                    else
                    {
                        PostingSalesReturn(0);
                    }
                }
                else if (postingResult.DbId != null && postingResult.DbId <= 0)
                {
                    if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                    {
                        if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                        {
                            if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                            {
                                StartPostingTimer();
                            }
                            else
                            {
                                PostingInExTrans(0);
                            }
                        }
                        else
                        {
                            PostingShiftBalance(0);
                        }
                    }
                    else
                    {
                        PostingSalesReturn(0);
                    }
                }
                else if (so != null && so.OrderNo != null && so.OrderNo != "" && postingResult.OrderNo != null && postingResult.OrderNo != so.OrderNo)
                {
                    if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count == 0)
                    {
                        if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                        {
                            if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                            {
                                StartPostingTimer();
                            }
                            else
                            {
                                PostingInExTrans(0);
                            }
                        }
                        else
                        {
                            PostingShiftBalance(0);
                        }
                    }
                    else
                    {
                        PostingSalesReturn(0);
                    }
                }
                else
                {
                    // Success stores the server id against the local order, refreshes the
                    // transaction list if this order falls in its range, and continues with the
                    // next order.
                    DataAccess.Instance.UpdateOrderSuccessPosted(so, postingResult.Id.Value);

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Transaction)
                        {
                            TransactionViewModel vm = (TransactionViewModel)((Transaction)((MenuItem)SelectedMenuItem).Content).DataContext;
                            if (vm.SelStartDate <= so.OrderDate && vm.SelEndDate >= so.OrderDate)
                            {
                                vm.LoadTransactions(true);
                            }
                        }
                    }));

                    if (UnpostedSalesOrders != null && UnpostedSalesOrders.Count - 1 > index)
                    {
                        PostingSalesOrder(index + 1);
                    }
                    else
                    {
                        StartPostingTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                ResetPosting();
            }
        }

        /// <summary>
        /// Posts unposted sales returns one at a time. A missing or rejected result moves on to
        /// shift balances, in/out transactions or the timer, and a full run re-arms the timer.
        /// </summary>
        private async void PostingSalesReturn(int index)
        {
            try
            {
                if (_postingDispatcherTimer == null) return;

                if (UnpostedSalesReturns == null || UnpostedSalesReturns.Count <= index)
                {
                    StartPostingTimer();
                    return;
                }

                SalesReturn salesReturn = DataAccess.Instance.GetSalesReturnById(UnpostedSalesReturns[index].Id, true);
                StoreInfo storeInfo = StoreInfo;

                // Each add-on's Extra gets its quantity per unit of the returned item. For
                // example, an add-on quantity of 4 on an item quantity of 2 stores 2.
                foreach(var i in salesReturn.ReturnItems)
                {
                    foreach(var j in i.ReturnItemAddons)
                    {
                        SalesOrderItemAddOnExtra jx = j.ExtraDeserialize;
                        jx.Qty = j.Qty / i.Qty;
                        j.Extra = JsonConvert.SerializeObject(jx);
                    }
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("salesreturn/posting"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");

                salesReturn.Uid = User.Id;
                salesReturn.DeviceId = MacAddress.GetPCUniqueNo();

                var settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", };
                string json = "";
                if(salesReturn != null) { 
                    json = JsonConvert.SerializeObject(salesReturn, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = settings.DateFormatString });
                }

                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                // The typed call lets RestSharp parse the body. Data is null when the body is
                // missing or cannot be read as the result type, and that return is then left
                // unmarked.
                var response = await client.ExecuteTaskAsync<SalesReturnPostingResult>(request);
                if (response.Data == null)
                {
                    if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                    {
                        if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                        {
                            StartPostingTimer();
                        }
                        else
                        {
                            PostingInExTrans(0);
                        }
                    }
                    else
                    {
                        PostingShiftBalance(0);
                    }
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    DataAccess.Instance.UpdateReturnFailedPosted(salesReturn);
                    if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count == 0)
                    {
                        if (UnpostedInExTrans == null || UnpostedInExTrans.Count == 0)
                        {
                            StartPostingTimer();
                        }
                        else
                        {
                            PostingInExTrans(0);
                        }
                    }
                    else
                    {
                        PostingShiftBalance(0);
                    }
                }
                else
                {
                    // The transaction list is reloaded whenever it is showing, without the
                    // date-range check used for orders.
                    DataAccess.Instance.UpdateReturnSuccessPosted(salesReturn, response.Data.Id);

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (((MenuItem)SelectedMenuItem).Content is Transaction)
                        {
                            ((TransactionViewModel)((Transaction)((MenuItem)SelectedMenuItem).Content).DataContext).LoadTransactions(true);
                        }
                    }));

                    if (UnpostedSalesReturns != null && UnpostedSalesReturns.Count - 1 > index)
                    {
                        PostingSalesReturn(index + 1);
                    }
                    else
                    {
                        StartPostingTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                ResetPosting();
            }
        }

        /// <summary>
        /// Posts unposted shift balances one at a time. Every outcome ends with another item or a
        /// new ResetPosting round, rather than waiting for the next tick.
        /// </summary>
        private async void PostingShiftBalance(int index)
        {
            try
            {
                if (_postingDispatcherTimer == null) return;

                if (UnpostedShiftBalances == null || UnpostedShiftBalances.Count <= index)
                {
                    StartPostingTimer();
                    return;
                }

                ShiftBalance shiftBalance = DataAccess.Instance.GetShiftBalanceById(UnpostedShiftBalances[index].Id, true);
                StoreInfo storeInfo = StoreInfo;
                
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shiftbalance/posting"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");

                shiftBalance.Uid = User.Id;
                shiftBalance.DeviceId = MacAddress.GetPCUniqueNo();

                var settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", };
                string json = "";
                if(shiftBalance != null) { 
                    json = JsonConvert.SerializeObject(shiftBalance, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = settings.DateFormatString });
                }

                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = await client.ExecuteTaskAsync<ShiftBalancePostingResult>(request);
                // Anything but an explicit Succeed of true marks the balance as failed and starts
                // a new round at once.
                if (response == null || response.Data?.Succeed != true)
                {
                    DataAccess.Instance.UpdateShiftBalanceFailedPosted(shiftBalance);
                    ResetPosting();
                }
                else
                {
                    DataAccess.Instance.UpdateShiftBalanceSuccessPosted(shiftBalance, response.Data.Id);

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // The Shift view, when showing, refreshes its history list after each
                        // accepted balance.
                        if (((MenuItem)SelectedMenuItem).Content is Shift)
                        {
                            ((ShiftViewModel)((Shift)((MenuItem)SelectedMenuItem).Content).DataContext).RefreshHistories();
                        }
                    }));

                    if (UnpostedShiftBalances != null && UnpostedShiftBalances.Count - 1 > index)
                    {
                        PostingShiftBalance(index + 1);
                    }
                    else
                    {
                        ResetPosting();
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                ResetPosting();
            }
        }

        /// <summary>
        /// Posts in/out transactions taken straight from the unposted list, without reloading them
        /// from the database, and without checking whether the posting timer still exists.
        /// </summary>
        private async void PostingInExTrans(int index)
        {
            try
            { 
                if (UnpostedInExTrans == null || UnpostedInExTrans.Count <= index)
                {
                    StartPostingTimer();
                    return;
                }

                InExTrans inExTrans = UnpostedInExTrans[index];
                StoreInfo storeInfo = StoreInfo;
                
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("inextrans/posting"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                
                inExTrans.Uid = User.Id;
                inExTrans.DeviceId = MacAddress.GetPCUniqueNo();

                var settings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss", };
                string json = "";
                if(inExTrans != null) {
                    // For a transaction that belongs to a shift balance, the balance id is cleared
                    // on the list object itself before serialization.
                    if (inExTrans.HasShiftBalance)
                    {
                        inExTrans.ShiftBalanceId = null;
                    }

                    json = JsonConvert.SerializeObject(inExTrans, Newtonsoft.Json.Formatting.None, new IsoDateTimeConverter { DateTimeFormat = settings.DateFormatString });
                }

                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = await client.ExecuteTaskAsync(request);
                InExTransPostingResult postingResult = JsonConvert.DeserializeObject<InExTransPostingResult>(response.Content);
                // Only an explicit Succeed of true stores the server id. Anything else marks the
                // transaction as failed, and either way the chain ends by starting a new round.
                if (postingResult!=null && postingResult.Succeed == true)
                {
                    DataAccess.Instance.UpdateInExTransSuccessPosted(inExTrans, postingResult.Id);

                    await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // The refresh goes to whichever of the two views the store uses: Shift for
                        // stores with shifts, cash in/out otherwise.
                        var view = ((MenuItem)SelectedMenuItem).Content;
                        if (view is Shift)
                        {
                            ((ShiftViewModel)((Shift)view).DataContext).RefreshCurrentShiftBalance();
                        }
                        else if (view is CashInOut)
                        {
                            ((CashInOutViewModel)((CashInOut)view).DataContext).RefreshData();
                        }
                    }));

                    if (UnpostedInExTrans != null && UnpostedInExTrans.Count - 1 > index)
                    {
                        PostingInExTrans(index + 1);
                    }
                    else
                    {
                        ResetPosting();
                    }
                }
                else
                {
                    DataAccess.Instance.UpdateInExTransFailedPosted(inExTrans);
                    ResetPosting();
                }
            }
            catch (Exception ex)
            {
                showError(ex);
                showError(ex.Message);
                ResetPosting();
            }
        }

        /// <summary>
        /// Opens the attendance page for the signed-in user. It does nothing without a user and
        /// shows an error in waiter mode.
        /// </summary>
        public void ShowAttendance(object parameter)
        {
            if (DataAccess.Instance.User == null) return;

            var storeInfo = DataAccess.Instance.GetStoreInfo(DataAccess.Instance.Store.Id);
            if(storeInfo != null && storeInfo.WaiterMode)
            {
                showError(Resources.not_authorized_info);
                return;
            }

            string locale = GlobalVars.GetLocale();
            // The address carries the store id, user id, store SKey, the current locale and the
            // device number, and is built by GlobalVars.
            string url = GlobalVars.GetAttendanceUrl(Store.Id, User.Id, Store.SKey, locale, MacAddress.GetPCUniqueNo());
            

            // The command parameter chooses where the page opens: in an in-app web view window or
            // through the external opener. Any other string opens nothing.
            switch ((string)parameter)
            {
                case "BUILT_IN":
                    WvWindow window = new WvWindow(url);
                    window.Show();
                    break;
                case "BROWSER":
                    Utility.openit(url);
                    break;
            }
        }

        public void ShowExpiringInfo(object parameter)
        {
            // Opens the expiring-info dialog only when no other dialog is showing, so it never
            // replaces one.
            if (!IsDialogOpen) // sementara bisa buka 1 di view nya aja
            {
                DialogView = new StoreExpiringInfoDialogView() { DataContext = this };

                IsDialogOpen = true;
                IsDialogCloseOnClickAway = true;
            }
        }
        /// <summary>
        /// A non-null parameter, from the logout command, first tells the server through
        /// ProceedLogout, which calls back here with null. A null parameter performs the local
        /// teardown.
        /// </summary>
        public void DoLogout(object parameter)
        {
            if (parameter != null)
            {
                ProceedLogout();
            } else
            {
                
                // Clearing the saved user and store makes the next start go to sign-in, because
                // the constructor needs both.
                Settings.Default.User = string.Empty;
                Settings.Default.Store = string.Empty;
                Settings.Default.Save();


                DataAccess.Instance.User = null;
                DataAccess.Instance.Store = null;
                StopSyncTimer();
                StopSyncStockTimer();
                StopPostingTimer();

                // Nulling the timers after stopping them turns every later Start and Stop into a
                // no-op. Chains still awaiting a response therefore cannot re-arm a timer for the
                // closed window.
                _postingDispatcherTimer = null;
                _syncDispatcherTimer = null;
                _syncStockDispatcherTimer = null;

                SigninWindow signinWindow = new SigninWindow();
                signinWindow.Show();
                CloseWindow(true);
            }
        }

        /// <summary>
        /// Opens the PIN pad as a dialog that cannot be dismissed by clicking outside. With no
        /// saved PIN the pad collects a new one, which takes two matching entries; with a saved PIN
        /// it unlocks.
        /// </summary>
        public void LockScreen(object parameter)
        {
            PassKeyPadText = null;
            DialogView = new LockPINDialogView() { DataContext = this };
            IsDialogOpen = true;
            IsDialogCloseOnClickAway = false;
            LockPINTemp = null;
            PassKeyPadText = null;
            // The hint and background show whether the pad is in new-PIN mode or unlock mode.
            // ValidatePassKey moves between the two.
            if(Settings.Default.LockPIN.Length == 0)
            {
                LockPINHint = Resources.new_pin;
                LockPINBackground = "#4CAF50";
            } else
            {
                LockPINHint = Resources.lock_pin;
                LockPINBackground = "#1976D2";
            }
        }

        /// <summary>
        /// Locks the main window with the store's pass key and opens the separate price check
        /// window on top of it.
        /// </summary>
        private async void CheckPrice(object parameter)
        {
            if (Store.IsBasic)
            {
                showError(Resources.only_available_for_premium);
                return;
            }

            // Without a store pass key a fixed default PIN is used. Either way it is saved as the
            // lock PIN, so unlocking needs that value.
            string lockPIN = "000000";
            if (Store.PassKey != null && Store.PassKey.Length > 0)
            {
                lockPIN = Store.PassKey;
            }
            Settings.Default.LockPIN = lockPIN;
            Settings.Default.Save();

            
            // Locking first and waiting one second lets the lock dialog appear before the price
            // check window opens.
            MainViewModel.LockScreen(null);
            await Task.Delay(1000);
            CheckPriceWindow checkPrice = new CheckPriceWindow();
            checkPrice.Show();
        }

        private void SwitchOperator(object parameter)
        {
            // Cleared before the checks, so an early return leaves an empty list rather than the
            // previous one.
            ServedBys.Clear();
            if (User == null) return;
            if (Store.Cashiers == null) return;

            // Store.Cashiers holds the cashier list as JSON text.
            List<Cashier> data = JsonConvert.DeserializeObject<List<Cashier>>(Store.Cashiers);
            foreach (var item in data)
            {
                if (item.Id == User.Id)
                {
                    continue;
                }

                ServedBys.Add(item);
            }

            // The served-by dialog can be dismissed by clicking outside; picking an entry runs
            // SelectServedByCommand.
            MainViewModel.DialogView = new ServedByDialogView() { DataContext = this };
            DialogTitle = Resources.switch_operator;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        private void SelectServedBy(object parameter)
        {
            try
            {
                // The parameter is the Cashier picked in the served-by list; a null pick is
                // ignored.
                if (parameter == null) return;
                SelOperator = (Cashier)parameter;
                // The list dialog closes before the password form replaces it, so the password
                // field starts empty for every pick.
                MainViewModel.IsDialogOpen = false;
                OperatorPassword = null;
                LoginAsInfo = $"{Resources.login_as} : {SelOperator.Name} ({SelOperator.CodeEmail})";
                MainViewModel.DialogView = new SwitchOperatorFormDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            } catch(Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Signs in as the selected cashier on the same device. When the server returns exactly one
        /// store, the whole window is rebuilt for the new user.
        /// </summary>
        private async void ProceedSwitchOperator(object parameter)
        {
            try
            {
                // IsProcessingLogin blocks a second submit while a request is in flight, and an
                // empty password is ignored.
                if (IsProcessingLogin) return;
                if (OperatorPassword == null || OperatorPassword.Length == 0) return;

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.login_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string urlId = Store.UrlId;
                string code = SelOperator.Code;
                string email = "";

                // A cashier without a code signs in by email; the code is then sent empty.
                if (code == null || code.Length == 0)
                {
                    code = "";
                    email = SelOperator.Email;
                }

                string deviceId = MacAddress.GetPCUniqueNo();

                var client = new RestClient(GlobalVars.GetApiUrlV4(urlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("account/switchuser"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                request.AddParameter("code", code);
                request.AddParameter("email", email);
                request.AddParameter("password", OperatorPassword);
                request.AddParameter("device_id", deviceId);
                request.AddParameter("device_type", "WIN");

                IsProcessingLogin = true;
                var response = await client.ExecuteTaskAsync<SigninResult>(request);
                // The loading dialog closes and the flag clears as soon as the response arrives,
                // whether it succeeded or not.
                MainViewModel.IsDialogOpen = false;
                IsProcessingLogin = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }

                    return;
                }
                else if (response.Data.Error != null)
                {
                    showError(response.Data.Error);
                    return;
                }
                else if (response.Data.Stores == null || response.Data.Stores.Count == 0)
                {
                    showError(Resources.no_store_found);
                    return;
                }

                IsProcessingLogin = false;

                if (response.Data.Stores.Count == 1)
                {
                    // only one store
                    Model.Store s = response.Data.Stores[0];
                    // The new user, store and token replace the saved ones. The lock PIN is
                    // cleared, so the new window does not open locked.
                    Settings.Default.User = JsonConvert.SerializeObject(response.Data.User);
                    Settings.Default.Store = JsonConvert.SerializeObject(s);
                    Settings.Default.Token = JsonConvert.SerializeObject(response.Data.Token);
                    Settings.Default.LockPIN = "";
                    Settings.Default.Save();

                    DataAccess.Instance.User = response.Data.User;
                    DataAccess.Instance.Store = s;
                    DataAccess.Instance.Token = response.Data.Token;
                    // Timers are stopped and nulled as in DoLogout, so chains from this window
                    // cannot keep running against the new session.
                    StopSyncTimer();
                    StopSyncStockTimer();
                    StopPostingTimer();

                    _postingDispatcherTimer = null;
                    _syncDispatcherTimer = null;
                    _syncStockDispatcherTimer = null;

                    // The new MainWindow builds a fresh view model, which runs the constructor
                    // again with the new user and store.
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    CloseWindow(true);

                    return;
                }

            } catch(Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Shows a loading dialog, sends the logout request, then performs the local logout. The
        /// response is not inspected, so the local logout follows whatever the server answers.
        /// </summary>
        public async void ProceedLogout()
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.logout__;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string deviceId = MacAddress.GetPCUniqueNo();
                // The base address is requested with an empty store url id, unlike the
                // store-specific calls elsewhere.
                var client = new RestClient(GlobalVars.GetApiUrlV4(""));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("account/logout"), Method.GET);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                
                var response = await client.ExecuteTaskAsync<SigninResult>(request);
                MainViewModel.IsDialogOpen = false;

                DoLogout(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Shows the shortcut list built by PopulateKeyboardShortcuts in a dialog that can be
        /// dismissed by clicking outside.
        /// </summary>
        private void KeyboardShortcut(object parameter)
        {
            DialogView = new KeyboardShortcutDialogView() { DataContext = this };
            IsDialogOpen = true;
            IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Checks the digits typed on the pass-key pad, read from PassKeyPadText. On the lock
        /// dialog it handles setting, confirming and unlocking the lock PIN; on any other dialog it
        /// compares them with the store's supervisor pass key.
        /// </summary>
        internal override void ValidatePassKey()
        {
            if (DialogView is LockPINDialogView)
            {
                if (Settings.Default.LockPIN.Length == 0)
                {
                    // Setting a new PIN takes two entries. The first is kept in LockPINTemp and
                    // the pad switches to the confirm step.
                    if (LockPINTemp == null)
                    {
                        LockPINTemp = PassKeyPadText;
                        LockPINHint = Resources.confirm_pin;
                        LockPINBackground = "#FF9800";
                        PassKeyPadText = null;
                    } else if (LockPINTemp != null && LockPINTemp.Equals(PassKeyPadText))
                    {
                        Settings.Default.LockPIN = PassKeyPadText;
                        Settings.Default.Save();
                        LockPINHint = Resources.lock_pin;
                        LockPINBackground = "#1976D2";
                        PassKeyPadText = null;
                    } else
                    {
                        // A mismatch clears only the pad; LockPINTemp keeps the first entry. For
                        // example, 1234 then 1243 shows an error, and a third entry of 1234 is
                        // then accepted.
                        showError(Resources.invalid_lock_pin);
                        PassKeyPadText = null;
                    }
                } else if (Settings.Default.LockPIN.Equals(PassKeyPadText))
                {
                    Settings.Default.LockPIN = "";
                    Settings.Default.Save();
                    IsDialogOpen = false;
                }
                else
                {
                    showError(Resources.invalid_lock_pin);
                    PassKeyPadText = null;
                }
            }
            else
            {
                // On any other dialog using the pad, the entry must equal Store.PassKey; on a
                // match the dialog closes.
                if (PassKeyPadText.Equals(Store.PassKey))
                {
                    IsDialogOpen = false;
                }
                else
                {
                    showError(Resources.invalid_supervisor_pin);
                    PassKeyPadText = null;
                }
            }
        }

        /// <summary>
        /// Shows the package expiry alert when the store asks for a warning, choosing the title and
        /// message by days left.
        /// </summary>
        public void ShowPackageAlert()
        {
            try
            {
                // A store without an ExpiryWarning value throws into this method's own catch,
                // which shows the error instead of an alert.
                if (Store.ExpiryWarning == null) throw new Exception("ShowPackageAlert : null date");

                if (Store.ExpiryWarning != true) return;

                int? d = Store.ExpiryDays;
                if (d != null)
                {
                    // Days are grouped in three bands: 4 to 7, 2 to 3, and 0 to 1. For example, 5
                    // uses the first band's title with 5 in the message. Other values keep
                    // whatever title and message were set before, and the dialog still opens.
                    switch (d)
                    {
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            AlertTitle = Resources.olserapackage_alerttitle7;
                            AlertMessage = string.Format(Resources.olserapackage_alertmessage7, d);
                            break;
                        case 3:
                        case 2:
                            AlertTitle = Resources.olserapackage_alerttitle3;
                            AlertMessage = string.Format(Resources.olserapackage_alertmessage3, d);
                            break;
                        case 1:
                        case 0:
                            AlertTitle = Resources.olserapackage_alerttitle1;
                            AlertMessage = string.Format(Resources.olserapackage_alertmessage1, d);
                            break;
                        default:
                            break;
                    }
                }

                // The alert replaces whatever DialogView held and opens it;
                // IsDialogCloseOnClickAway keeps its current value.
                DialogView = new PackageAlert() { DataContext = this };
                IsDialogOpen = true;

            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }
    }
}
