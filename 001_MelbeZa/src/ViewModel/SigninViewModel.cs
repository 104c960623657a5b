using Bugsnag.Clients;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Properties;
using MelbeZa.RestResult;
using RestSharp;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model for the sign-in window: signs in by email or by store code, saves the session,
    /// and opens the main window once one store is settled.
    /// </summary>
    public class SigninViewModel : ViewModelBase
    {
        public RelayCommand SigninCommand { get; set; }
        public RelayCommand SignupCommand { get; set; }
        public RelayCommand SwitchSigninCommand { get; set; }
        public RelayCommand SelectStoreCommand { get; set; }

        // Screen Variables
        private string _appVersion;
        private string _urlId;
        private string _email;
        private string _code;
        private string _password;
        private bool _isByEmail;
        private bool _isProcessing;
        private bool _isOpenStoreListBox;
        private string _snackbarBackground;
        private string _snackbarForeground;
        private object _dialogView;

        private User _loggedInUser;
        private UserToken _loggedInToken;
        private Store _selStore;

        public SigninViewModel()
        {
            // A session restored from a previous run skips the form and opens the main window
            // straight away; the rest of the constructor still runs on this window before it
            // closes.
            if (DataAccess.Instance.User != null)
            {
                if (GlobalVars.IsProduction)
                {
                    // Sends the user id, store id and name with error reports, and only on
                    // production builds.
                    Bugsnag.Clients.WPFClient.Config.SetUser(DataAccess.Instance.User.Id.ToString(), DataAccess.Instance.Store.Id.ToString(), DataAccess.Instance.User.Name);
                }

                MainWindow w = new MainWindow();
                w.Show();
                CloseWindow(true);
            }

            IsByEmail = true;
            Stores = new System.Collections.ObjectModel.ObservableCollection<Store>();
            SigninCommand = new RelayCommand(DoSignin);
            SwitchSigninCommand = new RelayCommand(DoSwitchSignin);
            SelectStoreCommand = new RelayCommand(DoSelectStore);
            SignupCommand = new RelayCommand(DoSignup);

            String copyright = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute), false)).Copyright;
            AppVersion = string.Format("Ver. {0} ({1}) {2}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), GlobalVars.AppPlatform(), GlobalVars.ServerStatus());
            AppVersion += "\n" + copyright;
        }

        // Screen Properties

        public System.Collections.ObjectModel.ObservableCollection<Store> Stores { get; set; }

        public string AppVersion
        {
            get { return _appVersion; }
            set { this.MutateVerbose(ref _appVersion, value, RaisePropertyChanged()); }
        }

        public string UrlId
        {
            get { return _urlId; }
            set { this.MutateVerbose(ref _urlId, value, RaisePropertyChanged()); }
        }

        public string Email
        {
            get { return _email; }
            set { this.MutateVerbose(ref _email, value, RaisePropertyChanged()); }
        }

        public string Code
        {
            get { return _code; }
            set { this.MutateVerbose(ref _code, value, RaisePropertyChanged()); }
        }

        public string Password
        {
            get { return _password; }
            set { this.MutateVerbose(ref _password, value, RaisePropertyChanged()); }
        }

        public string PCUniqueNo
        {
            get
            {
                return MacAddress.GetPCUniqueNo();
            }
        }

        public bool IsByEmail
        {
            get { return _isByEmail; }
            set
            {
                // IsByStaffCode is derived from the same field, so it is raised by hand here or
                // bindings on it would not refresh.
                this.MutateVerbose(ref _isByEmail, value, RaisePropertyChanged());
                RaisePropertyChanged("IsByStaffCode");
            }
        }

        public bool IsByStaffCode
        {
            get { return !_isByEmail; }
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                // IsProcessingInverse has no setter of its own and depends on this raise to
                // update.
                this.MutateVerbose(ref _isProcessing, value, RaisePropertyChanged());
                RaisePropertyChanged("IsProcessingInverse");
                
            }
        }

        public bool IsProcessingInverse
        {
            get { return !_isProcessing; }
        }

        public bool IsOpenStoreListBox
        {
            get { return _isOpenStoreListBox; }
            set { this.MutateVerbose(ref _isOpenStoreListBox, value, RaisePropertyChanged()); }
        }

        public string SnackbarBackground
        {
            get { return _snackbarBackground; }
            set { this.MutateVerbose(ref _snackbarBackground, value, RaisePropertyChanged()); }
        }

        public string SnackbarForeground
        {
            get { return _snackbarForeground; }
            set { this.MutateVerbose(ref _snackbarForeground, value, RaisePropertyChanged()); }
        }

        public object DialogView
        {
            get { return _dialogView; }
            set { this.MutateVerbose(ref _dialogView, value, RaisePropertyChanged()); }
        }

        public User LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; }
        }

        public UserToken LoggedInToken
        {
            get { return _loggedInToken; }
            set { _loggedInToken = value; }
        }

        public Store SelStore
        {
            get { return _selStore; }
            set { this.MutateVerbose(ref _selStore, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Shows the first missing field only: for staff code the url id is checked before the
        /// code, and the password is checked last, only when the fields before it passed.
        /// </summary>
        private bool ValidateSignin()
        {
            String msg = "";

            if (IsByEmail)
            {
                if (Email == null || Email.Length == 0)
                {
                    msg = Resources.invalid_email_address;
                }
            }
            else
            {
                if (UrlId == null || UrlId.Length == 0)
                {
                    msg = String.Format(Resources.field_required, "Url Id");
                }
                else if (Code == null || Code.Length == 0)
                {
                    msg = String.Format(Resources.field_required, Resources.code);
                }
            }

            if (msg.Length == 0)
            {
                if (Password == null || Password.Length == 0)
                {
                    msg = String.Format(Resources.field_required, Resources.password);
                }
            }

            if (msg.Length > 0)
            {
                ShowError(msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Async void so it can serve as a command; any exception is caught below and shown, never
        /// rethrown.
        /// </summary>
        private async void DoSignin(object parameter)
        {
            try
            {
                // Stops a second tap from sending another login while one is still in flight.
                if (IsProcessing) { return; }

                if (!ValidateSignin()) { return; }

                IsProcessing = true;

                GPS location = Utility.GetLocation();
                string baseUrl = GlobalVars.GetApiUrlV4("");
                string pcUniqueNo = MacAddress.GetPCUniqueNo();

                RestClient client = new RestClient(baseUrl);
                RestRequest request = new RestRequest(GlobalVars.GetApiUrlPathV4("account/login"), Method.POST);
                // The login endpoint is sent multipart form fields rather than a JSON body.
                request.AlwaysMultipartFormData = true;

                if (IsByEmail)
                {
                    request.AddParameter("email", Email);
                }
                else
                {
                    request.AddParameter("code", Code);
                    // The url id is lowercased before sending; the code and the email are sent as
                    // typed.
                    request.AddParameter("url_id", UrlId.ToLower());
                }
                request.AddParameter("password", Password);
                request.AddParameter("device_id", pcUniqueNo);
                // Device details go with every login, both sign-in modes, so the server can tie
                // the session to this machine.
                request.AddParameter("device_type", "WIN");
                request.AddParameter("device_name", Environment.MachineName);
                request.AddParameter("latitude", location.Latitude);
                request.AddParameter("longitude", location.Longitude);

                var response = await client.ExecuteTaskAsync<SigninResult>(request);

                // Cleared before any result is checked, so each early return below leaves the form
                // usable again.
                IsProcessing = false;

                if (response.Data == null)
                {
                    // A transport failure carries its own message; a response with no parsable
                    // body and no exception gets the generic connection error.
                    if (response.ErrorException != null)
                    {
                        ShowError(response.ErrorMessage);
                        return;
                    }

                    ShowError(Resources.error_connect_to_server);
                    return;
                }

                if (response.Data.Error != null)
                {
                    ShowError(response.Data.Error);
                    return;
                }

                // A login with no stores is refused even though the server gave no error, and
                // nothing is saved.
                if (response.Data.Stores == null || response.Data.Stores.Count == 0)
                {
                    ShowError(Resources.no_store_found);
                    return;
                }

                IsProcessing = false;
                LoggedInUser = response.Data.User;
                LoggedInToken = response.Data.Token;

                // With exactly one store there is nothing to pick, so the frozen check and session
                // save happen right here.
                if (response.Data.Stores.Count == 1)
                {
                    Store store = response.Data.Stores[0];

                    // A frozen franchise store is refused before anything is saved, so no session
                    // is stored for it.
                    if (store.Franchisee != null && store.Franchisee.Indicator != null && store.Franchisee.Indicator.FreezeStore)
                    {
                        // The franchisor name may be null and falls back to an empty string; the
                        // franchisee name goes in as it is.
                        ShowError(String.Format(Resources.freeze_message, store.Franchisee.Franchisor.Name ?? "", store.Franchisee.Name));
                        return;
                    }

                    Settings.Default.User = JsonConvert.SerializeObject(LoggedInUser);
                    Settings.Default.Store = JsonConvert.SerializeObject(store);
                    Settings.Default.Token = JsonConvert.SerializeObject(response.Data.Token);
                    // The lock PIN is reset on each new login, so a PIN from an earlier session
                    // does not carry over.
                    Settings.Default.LockPIN = "";
                    // The settings are written before the in-memory session is set, so the next
                    // start finds the same user, store and token that the constructor checks.
                    Settings.Default.Save();

                    DataAccess.Instance.User = LoggedInUser;
                    DataAccess.Instance.Store = store;
                    DataAccess.Instance.Token = LoggedInToken;

                    MainWindow newWin = new MainWindow();
                    newWin.Show();
                    CloseWindow(true);
                }
                else
                {
                    Stores.Clear();
                    // The counter starts at 1 and gives each store its place in the list, which
                    // GetStoreColor is given with the store.
                    int counter = 1;
                    foreach (Store store in response.Data.Stores)
                    {
                        store.BackgroundColor = Utility.GetStoreColor(store, counter);
                        Stores.Add(store);
                        ++counter;
                    }

                    IsOpenStoreListBox = true;
                    // Cleared so a store picked during an earlier attempt is not taken as the
                    // current choice.
                    SelStore = null;
                    // The store dialog binds to this view model, so its picks arrive through
                    // SelectStoreCommand.
                    DialogView = new StoreDialogView() { DataContext = this };
                }
            }
            catch (Exception ex)
            {
                IsProcessing = false;
                ShowError(ex.Message);
            }
        }

        private void DoSwitchSignin(object parameter)
        {
            IsByEmail = Convert.ToBoolean(parameter);
        }

        /// <summary>
        /// A store passed as the parameter replaces the current selection; with a null parameter
        /// the store already selected is used, and with none selected it does nothing.
        /// </summary>
        private void DoSelectStore(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelStore = (Store)parameter;
                }

                if (SelStore == null) { return; }

                // Same frozen check as the single-store path; the dialog stays open so another
                // store can be picked.
                if (SelStore.Franchisee != null && SelStore.Franchisee.Indicator != null && SelStore.Franchisee.Indicator.FreezeStore)
                {
                    ShowError(String.Format(Resources.freeze_message, SelStore.Franchisee.Franchisor.Name ?? "", SelStore.Franchisee.Name));
                    return;
                }

                Settings.Default.User = JsonConvert.SerializeObject(LoggedInUser);
                Settings.Default.Store = JsonConvert.SerializeObject(SelStore);
                Settings.Default.Token = JsonConvert.SerializeObject(LoggedInToken);
                Settings.Default.LockPIN = "";
                Settings.Default.Save();

                DataAccess.Instance.User = LoggedInUser;
                DataAccess.Instance.Store = SelStore;
                DataAccess.Instance.Token = LoggedInToken;

                IsOpenStoreListBox = false;

                if (GlobalVars.IsProduction)
                {
                    // Unlike the single-store path, this path reports the user to Bugsnag before
                    // opening the main window.
                    Bugsnag.Clients.WPFClient.Config.SetUser(LoggedInUser.Id.ToString(), SelStore.Id.ToString(), LoggedInUser.Name);
                }

                MainWindow newWin = new MainWindow();
                newWin.Show();
                CloseWindow(true);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Any caught error text reaches staff through the snackbar, always drawn in red with white
        /// text.
        /// </summary>
        public void ShowError(String message)
        {
            SnackbarBackground = "#D32F2F";
            SnackbarForeground = "#FFFFFF";
            MessageQueue.Enqueue(message);
        }

        private void DoSignup(object parameter)
        {
            Process.Start(GlobalVars.GetSignUpUrl());
        }

        internal override void ValidatePassKey() { }
    }
}
