/*
 * Drives the settings screen of a point-of-sale app: printers, a serial card terminal, kiosk,
 * local server, customer display, waiter mode, language and menu height. Show commands copy stored
 * values into the bound properties and set MainViewModel.DialogView. Save commands check those
 * properties, write them back through DataAccess, Settings.Default or StoreInfo, refresh the lists
 * and close the dialog. Guarded actions open a supervisor PIN dialog under a tag, and
 * ValidatePassKey replays them with a bool parameter that skips the check. Test prints, drawer
 * kicks and terminal requests run on background threads behind IsPrinting and IsEDCProcessing, and
 * terminal replies return through the EDCDelegate callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Threading;
using Dragablz;
using Gma.QrCodeNet.Encoding;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using PrinterLibrary;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// Implements EDCDelegate so that EDCManager, once TestEDC or ProceedEDCSettlement sets its
    /// EDCDelegate to this object, reports back through OnEDCBCAReceivedResult or OnEDCError. Those
    /// callbacks are what clear IsEDCProcessing and close the loading dialog.
    /// </summary>
    public class SettingsViewModel : ViewModelBase, EDCDelegate
    {
        private string _appVersion;
        private int _maxLengthItemName;
        private PaymentModeExtra _selPaymentModeExtra;
        private string _selKioskTableNo;
        private ColorNameDTO _selKioskColor;
        private PaymentMode _selKioskPaymentMode;
        private bool _selKioskActivated;
        private PaymentMode _selEDCPaymentMode;
        /// <summary>
        /// Holds the payment mode that carried the "BCA" terminal link when ShowEDCBCAFormDialog
        /// opened, or null if none did. SaveEDCSetting compares it with SelEDCPaymentMode so it can
        /// blank the old mode's link when the user moves the link to another mode.
        /// </summary>
        private PaymentMode _originalEDCPaymentMode;
        private string _selEDCBankId;
        private string _selEDCBank;
        private string _selEDCCOMPort;
        private bool _selEDCActivated;
        /// <summary>
        /// The EDCBCA fields mirror the saved link as RefreshEDCBCA last read it: the port, an
        /// activated flag and its negation. ProceedEDCSettlement uses these saved values, not the
        /// dialog's Sel* fields.
        /// </summary>
        private string _EDCBCAPortName;
        private bool _EDCBCAActivated;
        private bool _EDCBCADeactivated;
        /// <summary>
        /// RefreshKiosk keeps KioskDeactivated equal to the negation of KioskActivated, and
        /// defaults to deactivated when no kiosk is stored.
        /// </summary>
        private bool _KioskActivated;
        private bool _KioskDeactivated;
        private PrinterSetting _selPrinterSetting;
        private string _localServerIP;
        private bool _localServerActivated;
        private string _customerFacingDisplayIP;
        private bool _customerFacingDisplayActivated;
        private bool _waiterMode;
        private string _userLangName;
        private int _groupMenuHeight;
        private CultureDTO _selCultureDTO;
        /// <summary>
        /// KioskValidProductGroupIds is the comma-separated id list saved with the kiosk, where
        /// null means all products. FKioskValidProductGroups is its display text: a count such as 3
        /// followed by the product_groups resource, or the all_products resource.
        /// </summary>
        private string _FKioskValidProductGroups;
        private string _KioskValidProductGroupIds;
        private bool _hasOvoPaymentMode;
        private bool _hasTcashPaymentMode;
        private bool _isPaymentOvoActivated;
        private bool _isPaymentTcashActivated;
        /// <summary>
        /// Busy flags are set on the UI thread before a worker starts and cleared when the work
        /// ends. IsPrinting is shared by the test print and the drawer kick, so one blocks the
        /// other.
        /// </summary>
        private bool _isPrinting;
        private bool _isEDCProcessing;

        /// <summary>
        /// Takes the main window's view model because every dialog here is shown by assigning its
        /// DialogView and IsDialogOpen. It also reuses that view model's MessageQueue.
        /// </summary>
        public SettingsViewModel(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            MessageQueue = mainViewModel.MessageQueue;

            // The list holds two cultures. SelectCulture stores the chosen Code and LangCode, and
            // RefreshUserLang treats any LangCode other than "id" as English.
            CultureDTOs = new ObservableCollection<CultureDTO>
            {
                new CultureDTO {Code = "en", LangCode = "en", LangName = "English", Icon = "Images/ic_flag_usa.png"},
                new CultureDTO
                {
                    Code = "id-ID", LangCode = "id", LangName = "Bahasa Indonesia", Icon = "Images/ic_flag_indonesia.png"
                }
            };

            PrinterNames = new ObservableCollection<string>();
            CashDrawerNames = new ObservableCollection<string>();
            LineDisplayNames = new ObservableCollection<string>();
            COMPorts = new ObservableCollection<string>();
            TableNos = new ObservableCollection<string>();
            KioskColors = new ObservableCollection<ColorNameDTO>();
            PrinterSettings = new ObservableCollection<PrinterSetting>();
            PrinterSettingProductGroupDTOs = new ObservableCollection<ProductGroupDTO>();
            KioskSettingProductGroupDTOs = new ObservableCollection<ProductGroupDTO>();
            EDCPaymentModes = new ObservableCollection<PaymentMode>();
            KioskPaymentModes = new ObservableCollection<PaymentMode>();

            // Each command wraps a private handler that receives the bound parameter. Several
            // handlers read that parameter as a mode switch (null, a model object, or true after a
            // supervisor PIN), so the view must pass what they expect.
            ShowPrinterSettingFormDialogCommand = new RelayCommand(ShowPrinterSettingFormDialog);
            ShowPrinterSettingProductGroupDialogCommand = new RelayCommand(ShowPrinterSettingProductGroupDialog);
            ShowKioskSettingProductGroupDialogCommand = new RelayCommand(ShowKioskSettingProductGroupDialog);
            ShowLocalServerFormDialogCommand = new RelayCommand(ShowLocalServerFormDialog);
            ShowCustomerFacingDisplayFormDialogCommand = new RelayCommand(ShowCustomerFacingDisplayFormDialog);
            ShowEDCBCAFormDialogCommand = new RelayCommand(ShowEDCBCAFormDialog);
            ShowKioskSettingsFormDialogCommand = new RelayCommand(ShowKioskSettingsFormDialog);
            ShowWaiterModeFormDialogCommand = new RelayCommand(ShowWaiterModeFormDialog);
            ShowContactUsCommand = new RelayCommand(ShowContactUs);
            SavePrinterSettingCommand = new RelayCommand(SavePrinterSetting);
            SaveEDCSettingCommand = new RelayCommand(SaveEDCSetting);
            SaveKioskSettingCommand = new RelayCommand(SaveKioskSetting);
            SaveLocalServerCommand = new RelayCommand(SaveLocalServer);
            SaveWaiterModeCommand = new RelayCommand(SaveWaiterMode);
            SaveCustomerFacingDisplayCommand = new RelayCommand(SaveCustomerFacingDisplay);
            ShowCultureOptionDialogCommand = new RelayCommand(ShowCultureOptionDialog);
            ShowGroupMenuHeightDialogCommand = new RelayCommand(ShowGroupMenuHeightDialog);
            SelectCultureCommand = new RelayCommand(SelectCulture);
            SaveGroupMenuHeightCommand = new RelayCommand(SaveGroupMenuHeightSetting);
            DeletePrinterSettingCommand = new RelayCommand(DeletePrinterSetting);
            LogoutCommand = new RelayCommand(Logout);
            AboutCommand = new RelayCommand(About);
            ProceedConfirmDialogCommand = new RelayCommand(ProceedConfirmDialog);
            UpdatePrinterSettingProductGroupCommand = new RelayCommand(UpdatePrinterSettingProductGroup);
            UpdateKioskSettingProductGroupCommand = new RelayCommand(UpdateKioskSettingProductGroup);
            TestPrinterSettingCommand = new RelayCommand(TestPrinterSetting);
            TestEDCCommand = new RelayCommand(TestEDC);
            ProceedEDCSettlementCommand = new RelayCommand(ProceedEDCSettlement);
            RunKioskCommand = new RelayCommand(RunKiosk);
            PressPassKeyPadCommand = new RelayCommand(PressPassKeyPad);
            OpenCashDrawerCommand = new RelayCommand(OpenDrawer);
            // One EDCManager is shared by TestEDC and ProceedEDCSettlement, and each of them sets
            // its PortName and EDCDelegate again before opening the port.
            EDCManager = new EDCManager();

            string OSName;
            // ComputerInfo gives the full OS name. If it throws, GlobalVars.OSVersion supplies the
            // text instead, so the version line can still be built.
            try
            {
                var OSInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
                OSName = OSInfo.OSFullName;
            }
            catch (Exception ex)
            {
                OSName = GlobalVars.OSVersion();
            }

            // Fills four slots: the executing assembly's version, GlobalVars.AppPlatform,
            // GlobalVars.ServerStatus and the OS name found above. The text is built once here,
            // not on each resume.
            AppVersion = string.Format("Version {0} ({1}) {2} on {3}",
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                GlobalVars.AppPlatform(), GlobalVars.ServerStatus(),
                OSName);

            // If PosExplorer cannot be created, the exception is swallowed and POSDeviceExplorer
            // stays null. The device listing and the drawer lookup below check for null before
            // using it.
            try
            {
                POSDeviceExplorer = new PosExplorer();
            }
            catch (Exception ex)
            {
            }

            // Receipt widths run 24, 26, … 48, which gives 13 choices. The default NumberCols of
            // 44 for a new printer is one of them.
            ListReceiptColOption = new List<int>();
            for (var i = 24; i <= 48; i += 2)
                ListReceiptColOption.Add(i);

            // Print copies run from 1 to 3; SavePrinterSetting rejects anything below 1.
            ListReceiptPrintCopies = new List<int>();
            for (var i = 1; i < 4; i++)
                ListReceiptPrintCopies.Add(i);

            // Menu heights run from 130 to 1000 in steps of 10, which gives 88 choices.
            ListGroupMenuHeightOptions = new List<int>();
            for (var i = 130; i <= 1000; i += 10)
                ListGroupMenuHeightOptions.Add(i);

            // Each BooleanDTO list pairs a resource label with a value. The auto-print list puts
            // false first and the others put true first; for NoFormat, "without formatting" is the
            // true entry.
            ListAutoPrintOption = new List<BooleanDTO>();
            ListAutoPrintOption.Add(new BooleanDTO {Text = Resources.manual, Value = false});
            ListAutoPrintOption.Add(new BooleanDTO {Text = Resources.auto, Value = true});

            ListIsCashierPrinterOption = new List<BooleanDTO>();
            ListIsCashierPrinterOption.Add(new BooleanDTO {Text = Resources.yes, Value = true});
            ListIsCashierPrinterOption.Add(new BooleanDTO {Text = Resources.no, Value = false});

            ListPrintLogoOption = new List<BooleanDTO>();
            ListPrintLogoOption.Add(new BooleanDTO {Text = Resources.yes, Value = true});
            ListPrintLogoOption.Add(new BooleanDTO {Text = Resources.no1, Value = false});

            ListIsNoFormatOption = new List<BooleanDTO>();
            ListIsNoFormatOption.Add(new BooleanDTO {Text = Resources.without_formatting, Value = true});
            ListIsNoFormatOption.Add(new BooleanDTO {Text = Resources.with_formatting, Value = false});

            // Loads the saved height now, so UserGroupMenuHeight holds a value before OnResume
            // first runs.
            RefreshGroupMenuHeight();
        }

        /// <summary>
        /// Stays null when the constructor could not create it.
        /// </summary>
        private PosExplorer POSDeviceExplorer { get; set; }

        public IList<int> ListReceiptColOption { get; }

        public IList<int> ListReceiptPrintCopies { get; }

        public IList<int> ListGroupMenuHeightOptions { get; }

        public IList<BooleanDTO> ListAutoPrintOption { get; }

        public IList<BooleanDTO> ListPrintLogoOption { get; }

        public IList<BooleanDTO> ListIsCashierPrinterOption { get; }

        public IList<BooleanDTO> ListIsNoFormatOption { get; }


        /// <summary>
        /// Computed on every read, not cached.
        /// </summary>
        public string PCUniqueNo => MacAddress.GetPCUniqueNo();

        public string AppVersion
        {
            get => _appVersion;
            set => this.MutateVerbose(ref _appVersion, value, RaisePropertyChanged());
        }

        /// <summary>
        /// The item-name width edited in the printer form: 44 for a new printer, otherwise
        /// GetMaxLength of the chosen setting. SavePrinterSetting stores it with SaveMaxLength and,
        /// for names containing "[CHN]", also in Settings.Default.MaxCharPerLine.
        /// </summary>
        public int MaxLengthItemName
        {
            get => _maxLengthItemName;
            set => this.MutateVerbose(ref _maxLengthItemName, value, RaisePropertyChanged());
        }

        public PaymentModeExtra SelPaymentModeExtra
        {
            get => _selPaymentModeExtra;
            set => this.MutateVerbose(ref _selPaymentModeExtra, value, RaisePropertyChanged());
        }

        public string SelKioskTableNo
        {
            get => _selKioskTableNo;
            set => this.MutateVerbose(ref _selKioskTableNo, value, RaisePropertyChanged());
        }

        public ColorNameDTO SelKioskColor
        {
            get => _selKioskColor;
            set => this.MutateVerbose(ref _selKioskColor, value, RaisePropertyChanged());
        }

        public PaymentMode SelKioskPaymentMode
        {
            get => _selKioskPaymentMode;
            set => this.MutateVerbose(ref _selKioskPaymentMode, value, RaisePropertyChanged());
        }

        public bool SelKioskActivated
        {
            get => _selKioskActivated;
            set => this.MutateVerbose(ref _selKioskActivated, value, RaisePropertyChanged());
        }

        public PaymentMode SelEDCPaymentMode
        {
            get => _selEDCPaymentMode;
            set => this.MutateVerbose(ref _selEDCPaymentMode, value, RaisePropertyChanged());
        }

        public PaymentMode OriginalEDCPaymentMode
        {
            get => _originalEDCPaymentMode;
            set => this.MutateVerbose(ref _originalEDCPaymentMode, value, RaisePropertyChanged());
        }

        public string SelEDCBankId
        {
            get => _selEDCBankId;
            set => this.MutateVerbose(ref _selEDCBankId, value, RaisePropertyChanged());
        }

        public string SelEDCBank
        {
            get => _selEDCBank;
            set => this.MutateVerbose(ref _selEDCBank, value, RaisePropertyChanged());
        }

        public string SelEDCCOMPort
        {
            get => _selEDCCOMPort;
            set => this.MutateVerbose(ref _selEDCCOMPort, value, RaisePropertyChanged());
        }

        public bool SelEDCActivated
        {
            get => _selEDCActivated;
            set => this.MutateVerbose(ref _selEDCActivated, value, RaisePropertyChanged());
        }

        public string EDCBCAPortName
        {
            get => _EDCBCAPortName;
            set => this.MutateVerbose(ref _EDCBCAPortName, value, RaisePropertyChanged());
        }

        public bool EDCBCAActivated
        {
            get => _EDCBCAActivated;
            set => this.MutateVerbose(ref _EDCBCAActivated, value, RaisePropertyChanged());
        }

        public bool EDCBCADeactivated
        {
            get => _EDCBCADeactivated;
            set => this.MutateVerbose(ref _EDCBCADeactivated, value, RaisePropertyChanged());
        }

        public bool KioskActivated
        {
            get => _KioskActivated;
            set => this.MutateVerbose(ref _KioskActivated, value, RaisePropertyChanged());
        }

        public bool KioskDeactivated
        {
            get => _KioskDeactivated;
            set => this.MutateVerbose(ref _KioskDeactivated, value, RaisePropertyChanged());
        }

        public PrinterSetting SelPrinterSetting
        {
            get => _selPrinterSetting;
            set => this.MutateVerbose(ref _selPrinterSetting, value, RaisePropertyChanged());
        }

        public string LocalServerIP
        {
            get => _localServerIP;
            set => this.MutateVerbose(ref _localServerIP, value, RaisePropertyChanged());
        }

        public bool LocalServerActivated
        {
            get => _localServerActivated;
            set => this.MutateVerbose(ref _localServerActivated, value, RaisePropertyChanged());
        }

        public string CustomerFacingDisplayIP
        {
            get => _customerFacingDisplayIP;
            set => this.MutateVerbose(ref _customerFacingDisplayIP, value, RaisePropertyChanged());
        }

        public bool CustomerFacingDisplayActivated
        {
            get => _customerFacingDisplayActivated;
            set => this.MutateVerbose(ref _customerFacingDisplayActivated, value, RaisePropertyChanged());
        }

        public bool WaiterMode
        {
            get => _waiterMode;
            set => this.MutateVerbose(ref _waiterMode, value, RaisePropertyChanged());
        }

        public string UserLangName
        {
            get => _userLangName;
            set => this.MutateVerbose(ref _userLangName, value, RaisePropertyChanged());
        }

        public int UserGroupMenuHeight
        {
            get => _groupMenuHeight;
            set => this.MutateVerbose(ref _groupMenuHeight, value, RaisePropertyChanged());
        }

        public CultureDTO SelCultureDTO
        {
            get => _selCultureDTO;
            set => this.MutateVerbose(ref _selCultureDTO, value, RaisePropertyChanged());
        }

        public string FKioskValidProductGroups
        {
            get => _FKioskValidProductGroups;
            set => this.MutateVerbose(ref _FKioskValidProductGroups, value, RaisePropertyChanged());
        }

        public string KioskValidProductGroupIds
        {
            get => _KioskValidProductGroupIds;
            set => this.MutateVerbose(ref _KioskValidProductGroupIds, value, RaisePropertyChanged());
        }

        /// <summary>
        /// Set from the Store flags in LoadKioskPaymentModes. When a flag is false,
        /// ShowKioskSettingsFormDialog forces the matching activated flag to false whatever the
        /// saved kiosk says.
        /// </summary>
        public bool HasOvoPaymentMode
        {
            get => _hasOvoPaymentMode;
            set => this.MutateVerbose(ref _hasOvoPaymentMode, value, RaisePropertyChanged());
        }

        public bool HasTcashPaymentMode
        {
            get => _hasTcashPaymentMode;
            set => this.MutateVerbose(ref _hasTcashPaymentMode, value, RaisePropertyChanged());
        }

        public bool IsPaymentOvoActivated
        {
            get => _isPaymentOvoActivated;
            set => this.MutateVerbose(ref _isPaymentOvoActivated, value, RaisePropertyChanged());
        }

        public bool IsPaymentTcashActivated
        {
            get => _isPaymentTcashActivated;
            set => this.MutateVerbose(ref _isPaymentTcashActivated, value, RaisePropertyChanged());
        }

        public ObservableCollection<CultureDTO> CultureDTOs { get; set; }

        public ObservableCollection<PrinterSetting> PrinterSettings { get; set; }

        public ObservableCollection<string> PrinterNames { get; set; }

        public ObservableCollection<string> CashDrawerNames { get; set; }

        public ObservableCollection<string> LineDisplayNames { get; set; }

        public ObservableCollection<string> COMPorts { get; set; }

        public ObservableCollection<string> TableNos { get; set; }

        public ObservableCollection<ColorNameDTO> KioskColors { get; set; }

        public ObservableCollection<ProductGroupDTO> PrinterSettingProductGroupDTOs { get; set; }

        public ObservableCollection<ProductGroupDTO> KioskSettingProductGroupDTOs { get; set; }

        public ObservableCollection<PaymentMode> EDCPaymentModes { get; set; }

        public ObservableCollection<PaymentMode> KioskPaymentModes { get; set; }

        public bool IsPrinting
        {
            get => _isPrinting;
            set => this.MutateVerbose(ref _isPrinting, value, RaisePropertyChanged());
        }

        public bool IsEDCProcessing
        {
            get => _isEDCProcessing;
            set => this.MutateVerbose(ref _isEDCProcessing, value, RaisePropertyChanged());
        }


        #region Commands

        public RelayCommand ShowPrinterSettingFormDialogCommand { get; set; }

        public RelayCommand ShowPrinterSettingProductGroupDialogCommand { get; set; }

        public RelayCommand ShowKioskSettingProductGroupDialogCommand { get; set; }

        public RelayCommand ShowLocalServerFormDialogCommand { get; set; }

        public RelayCommand ShowWaiterModeFormDialogCommand { get; set; }

        public RelayCommand ShowCustomerFacingDisplayFormDialogCommand { get; set; }

        public RelayCommand ShowEDCBCAFormDialogCommand { get; set; }

        public RelayCommand ShowKioskSettingsFormDialogCommand { get; set; }

        public RelayCommand ShowContactUsCommand { get; set; }

        public RelayCommand SavePrinterSettingCommand { get; set; }

        public RelayCommand SaveEDCSettingCommand { get; set; }

        public RelayCommand SaveKioskSettingCommand { get; set; }

        public RelayCommand SaveLocalServerCommand { get; set; }

        public RelayCommand SaveWaiterModeCommand { get; set; }

        public RelayCommand SaveCustomerFacingDisplayCommand { get; set; }

        public RelayCommand ShowCultureOptionDialogCommand { get; set; }

        public RelayCommand ShowGroupMenuHeightDialogCommand { get; set; }

        public RelayCommand SelectCultureCommand { get; set; }

        public RelayCommand SaveGroupMenuHeightCommand { get; set; }

        public RelayCommand DeletePrinterSettingCommand { get; set; }

        public RelayCommand UpdatePrinterSettingProductGroupCommand { get; set; }

        public RelayCommand UpdateKioskSettingProductGroupCommand { get; set; }

        public RelayCommand LogoutCommand { get; set; }

        public RelayCommand AboutCommand { get; set; }

        public RelayCommand ProceedConfirmDialogCommand { get; set; }

        public RelayCommand TestPrinterSettingCommand { get; set; }

        public RelayCommand TestEDCCommand { get; set; }

        public RelayCommand ProceedEDCSettlementCommand { get; set; }

        public RelayCommand RunKioskCommand { get; set; }

        public RelayCommand OpenCashDrawerCommand { get; set; }

        public EDCManager EDCManager { get; set; }

        /// <summary>
        /// RefreshPrinterSettings fills this with the store's active printers. OpenDrawer picks the
        /// cashier printer from this list, so it reflects the last refresh rather than unsaved form
        /// edits.
        /// </summary>
        public List<PrinterSetting> ActivePrinters { get; set; }

        #endregion

        /// <summary>
        /// Reloads from storage, each time the screen resumes, the language label, menu height,
        /// printer lists, saved terminal link and kiosk status.
        /// </summary>
        public void OnResume()
        {
            RefreshUserLang();
            RefreshGroupMenuHeight();
            RefreshPrinterSettings();
            RefreshEDCBCA();
            RefreshKiosk();
        }

        /// <summary>
        /// Only "id" maps to the Indonesian label; any other saved code shows English.
        /// </summary>
        private void RefreshUserLang()
        {
            if (Settings.Default.LangCode.Equals("id"))
                UserLangName = "Bahasa Indonesia";
            else
                UserLangName = "English";
        }

        private void RefreshGroupMenuHeight()
        {
            UserGroupMenuHeight = Settings.Default.GroupMenuHeight;
        }

        /// <summary>
        /// Reads the saved terminal link from the JSON in each card payment mode's Extra, whose EDC
        /// value is a '|' list of bank, port and a 0/1 flag. For "BCA|COM3|1" the port becomes
        /// COM3, and the 1 converts through Int16 to true, so EDCBCAActivated is true and
        /// EDCBCADeactivated false. When several modes carry "BCA", the last one read wins.
        /// SelEDCPaymentMode is set to the first mode as a side effect.
        /// </summary>
        private void RefreshEDCBCA()
        {
            var paymentModes = DataAccess.Instance.GetActiveCardPaymentModes(Store.Id);
            if (paymentModes != null && paymentModes.Count > 0)
            {
                SelEDCPaymentMode = paymentModes[0];
                foreach (var paymentMode in paymentModes)
                {
                    if (paymentMode.Extra != null && paymentMode.Extra.Length > 0)
                    {
                        var extra = JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
                        {
                            if (extra.EDC != null && extra.EDC.Length > 0)
                            {
                                var items = extra.EDC.Split('|');
                                if (items[0].Equals("BCA"))
                                {
                                    EDCBCAPortName = items[1];
                                    EDCBCAActivated = Convert.ToBoolean(Convert.ToInt16(items[2]));
                                    EDCBCADeactivated = !EDCBCAActivated;
                                }
                            }
                        }
                    }

                    // Each card mode is added to EDCPaymentModes, whether or not it carries a
                    // link.
                    EDCPaymentModes.Add(paymentMode);
                }
            }
        }

        /// <summary>
        /// Starts from deactivated and takes the stored kiosk's Activated flag when DataAccess
        /// holds a kiosk.
        /// </summary>
        private void RefreshKiosk()
        {
            KioskActivated = false;
            KioskDeactivated = !KioskActivated;
            if (DataAccess.Instance.Kiosk != null)
            {
                KioskActivated = DataAccess.Instance.Kiosk.Activated;
                KioskDeactivated = !KioskActivated;
            }
        }

        /// <summary>
        /// The leading empty entry stands for no table; SaveKioskSetting turns a null selection
        /// into the same empty string.
        /// </summary>
        private void LoadTableNos()
        {
            TableNos.Clear();
            TableNos.Add("");
            var restoLayoutItems = DataAccess.Instance.GetActiveRestoLayoutItemsByStoreId(Store.Id);
            if (restoLayoutItems != null)
                foreach (var restoLayoutItem in restoLayoutItems)
                    TableNos.Add(restoLayoutItem.Name);
        }

        /// <summary>
        /// Fills the list once per view model, because later calls see a non-empty list.
        /// getKioskColor falls back to the first entry, so the order here matters.
        /// </summary>
        private void LoadKioskColors()
        {
            if (KioskColors.Count == 0)
            {
                KioskColors.Add(new ColorNameDTO {Name = "Red", Color = "#D32F2F"});
                KioskColors.Add(new ColorNameDTO {Name = "Pink", Color = "#E91E63"});
                KioskColors.Add(new ColorNameDTO {Name = "Purple", Color = "#9C27B0"});
                KioskColors.Add(new ColorNameDTO {Name = "Deep Purple", Color = "#673AB7"});
                KioskColors.Add(new ColorNameDTO {Name = "Indigo", Color = "#3F51B5"});
                KioskColors.Add(new ColorNameDTO {Name = "Blue", Color = "#2196F3"});
                KioskColors.Add(new ColorNameDTO {Name = "Light Blue", Color = "#03A9F4"});
                KioskColors.Add(new ColorNameDTO {Name = "Cyan", Color = "#00BCD4"});
                KioskColors.Add(new ColorNameDTO {Name = "Teal", Color = "#009688"});
                KioskColors.Add(new ColorNameDTO {Name = "Green", Color = "#4CAF50"});
                KioskColors.Add(new ColorNameDTO {Name = "Orange", Color = "#FF9800"});
                KioskColors.Add(new ColorNameDTO {Name = "Deep Orange", Color = "#FF5722"});
                KioskColors.Add(new ColorNameDTO {Name = "Brown", Color = "#795548"});
                KioskColors.Add(new ColorNameDTO {Name = "Grey", Color = "#616161"});
                KioskColors.Add(new ColorNameDTO {Name = "Blue Grey", Color = "#607D8B"});
                KioskColors.Add(new ColorNameDTO {Name = "Black", Color = "#212121"});
            }
        }

        /// <summary>
        /// Builds the kiosk payment choices: an entry with Id 0 for no payment, then the card modes
        /// whose Extra JSON has a non-empty EDC value. A saved id of 0 or less selects that first
        /// entry in ShowKioskSettingsFormDialog. It also sets SelEDCPaymentMode to the first card
        /// mode, which the EDC dialog overwrites when it opens.
        /// </summary>
        private void LoadKioskPaymentModes()
        {
            HasOvoPaymentMode = Store.OvoActivated;
            HasTcashPaymentMode = Store.TcashActivated;

            KioskPaymentModes.Clear();
            KioskPaymentModes.Add(new PaymentMode {Id = 0, Name = Resources.no_payment});
            var paymentModes = DataAccess.Instance.GetActiveCardPaymentModes(Store.Id);
            if (paymentModes != null && paymentModes.Count > 0)
            {
                SelEDCPaymentMode = paymentModes[0];
                foreach (var paymentMode in paymentModes)
                {
                    if (paymentMode.Extra != null && paymentMode.Extra.Length > 0)
                    {
                        var extra = JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
                        {
                            if (extra.EDC != null && extra.EDC.Length > 0) KioskPaymentModes.Add(paymentMode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ActivePrinters and the full PrinterSettings list are fetched separately. A failure in
        /// either shows its message instead of throwing out of the refresh.
        /// </summary>
        private void RefreshPrinterSettings()
        {
            try
            {
                ActivePrinters = DataAccess.Instance.GetActivePrinterSettings(Store.Id);
                PrinterSettings.Clear();

                var results = DataAccess.Instance.GetPrinterSettings(Store.Id);
                if (results != null)
                    foreach (var printerSetting in results)
                        PrinterSettings.Add(printerSetting);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Flattens the store's product groups two levels deep. A root with active children is
        /// replaced by those children, each with ParentName set to the root's name, so that root
        /// cannot be picked on its own; a root without children is listed itself. Then each listed
        /// group whose Id appears in SelPrinterSetting.ValidProductGroupIds is ticked, so for "3,7"
        /// the groups with Id 3 and 7 start selected. SelPrinterSetting must be set before this
        /// runs.
        /// </summary>
        private void LoadPrinterSettingProductGroups()
        {
            try
            {
                PrinterSettingProductGroupDTOs.Clear();
                foreach (var productGroup in DataAccess.Instance.GetActiveRootProductGroups(Store.Id))
                {
                    var foundSubGroups = false;
                    var subGroups = DataAccess.Instance.GetActiveProductGroupsByParent(Store.Id, productGroup.Id);
                    if (subGroups.Count > 0)
                    {
                        foundSubGroups = true;
                        foreach (var subGroup in subGroups)
                            PrinterSettingProductGroupDTOs.Add(new ProductGroupDTO
                                {Id = subGroup.Id, Name = subGroup.Name, ParentName = productGroup.Name});
                    }

                    if (!foundSubGroups)
                        PrinterSettingProductGroupDTOs.Add(
                            new ProductGroupDTO {Id = productGroup.Id, Name = productGroup.Name});
                }

                if (SelPrinterSetting.ValidProductGroupIds != null && SelPrinterSetting.ValidProductGroupIds.Length > 0)
                {
                    var items = SelPrinterSetting.ValidProductGroupIds.Split(',');
                    if (items != null)
                        foreach (var productGroupDto in PrinterSettingProductGroupDTOs)
                        foreach (var productGroupId in items)
                            if (productGroupDto.Id == Convert.ToInt64(productGroupId))
                            {
                                productGroupDto.IsSelected = true;
                                break;
                            }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same flattening as the printer list, preceded by two entries with Id -1
        /// (recommended) and -2 (combos) that are not product groups. Their negative ids are saved
        /// in KioskValidProductGroupIds alongside real ids. Selection is read from
        /// KioskValidProductGroupIds as ShowKioskSettingsFormDialog or an earlier
        /// UpdateKioskSettingProductGroup left it.
        /// </summary>
        private void LoadKioskSettingProductGroups()
        {
            try
            {
                KioskSettingProductGroupDTOs.Clear();
                KioskSettingProductGroupDTOs.Add(new ProductGroupDTO
                    {Id = -1, Name = Resources.recommended});
                KioskSettingProductGroupDTOs.Add(new ProductGroupDTO
                    {Id = -2, Name = Resources.combos});
                foreach (var productGroup in DataAccess.Instance.GetActiveRootProductGroups(Store.Id))
                {
                    var foundSubGroups = false;
                    var subGroups = DataAccess.Instance.GetActiveProductGroupsByParent(Store.Id, productGroup.Id);
                    if (subGroups.Count > 0)
                    {
                        foundSubGroups = true;
                        foreach (var subGroup in subGroups)
                            KioskSettingProductGroupDTOs.Add(new ProductGroupDTO
                                {Id = subGroup.Id, Name = subGroup.Name, ParentName = productGroup.Name});
                    }

                    if (!foundSubGroups)
                        KioskSettingProductGroupDTOs.Add(
                            new ProductGroupDTO {Id = productGroup.Id, Name = productGroup.Name});
                }

                if (KioskValidProductGroupIds != null && KioskValidProductGroupIds.Length > 0)
                {
                    var items = KioskValidProductGroupIds.Split(',');
                    if (items != null)
                        foreach (var productGroupDto in KioskSettingProductGroupDTOs)
                        foreach (var productGroupId in items)
                            if (productGroupDto.Id == Convert.ToInt64(productGroupId))
                            {
                                productGroupDto.IsSelected = true;
                                break;
                            }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The parameter picks the mode: null starts a new printer, a PrinterSetting edits that
        /// one, and true resumes after the supervisor PIN. With the PIN and PassKeyForDraft flags
        /// on, any non-bool call first stores the parameter in SelPrinterSetting so the replay with
        /// true can read it back. A null call therefore goes through the PIN and then, because
        /// SelPrinterSetting is null, still builds a new printer.
        /// </summary>
        private void ShowPrinterSettingFormDialog(object parameter)
        {
            try
            {
                if (!(parameter is bool) && Store.IsPassKeyRequired && Store.PassKeyForDraft)
                {
                    SelPrinterSetting = (PrinterSetting) parameter;

                    ShowSupervisorPINDialog(TAG_SPV_PIN_PRINTER_EDIT);
                    return;
                }

                if (parameter is bool) parameter = SelPrinterSetting;

                PrinterNames.Clear();
                CashDrawerNames.Clear();
                LineDisplayNames.Clear();
                // Each OPOS printer is listed by its first logical name as "name | OPOS", and each
                // local or connected Windows queue as "name | WINDOWS". SavePrinterSetting and
                // TestPrinterSetting split this text back on '|' into destination and driver type.
                if (POSDeviceExplorer != null)
                {
                    var printDevices = POSDeviceExplorer.GetDevices(DeviceType.PosPrinter);
                    if (printDevices != null && printDevices.Count > 0)
                        foreach (DeviceInfo di in printDevices)
                            if (di.LogicalNames != null && di.LogicalNames.Length > 0)
                                PrinterNames.Add(string.Format("{0} | {1}", di.LogicalNames[0], "OPOS"));
                }

                var printServer = new LocalPrintServer();
                PrintQueueCollection printQueueCollection;
                printQueueCollection = printServer.GetPrintQueues(new[]
                    {EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections});

                foreach (var printQueue in printQueueCollection)
                    PrinterNames.Add(string.Format("{0} | {1}", printQueue.Name, "WINDOWS"));

                if (POSDeviceExplorer != null)
                {
                    var drawerDevices = POSDeviceExplorer.GetDevices(DeviceType.CashDrawer);
                    if (drawerDevices != null && drawerDevices.Count > 0)
                        foreach (DeviceInfo di in drawerDevices)
                            if (di.LogicalNames != null && di.LogicalNames.Length > 0) CashDrawerNames.Add(di.LogicalNames[0]);
                }

                // The empty first entry lets a printer have no cash drawer; OpenCashDrawer returns
                // without doing anything when CashDrawerDestination is empty. Line displays follow
                // the same pattern below.
                CashDrawerNames.Insert(0, "");

                if (POSDeviceExplorer != null)
                {
                    var displayDevices = POSDeviceExplorer.GetDevices(DeviceType.LineDisplay);
                    if (displayDevices != null && displayDevices.Count > 0)
                        foreach (DeviceInfo di in displayDevices)
                            if (di.LogicalNames != null && di.LogicalNames.Length > 0) LineDisplayNames.Add(di.LogicalNames[0]);
                }

                LineDisplayNames.Insert(0, "");

                // A new printer is the cashier printer only when no printers exist yet. The name
                // uses DateTime.Now.Ticks so that repeated adds get different default names, and
                // 44 columns matches one of the ListReceiptColOption entries.
                if (parameter == null)
                {
                    var cashierPrinter = true;
                    if (PrinterSettings.Count > 0)
                        cashierPrinter = false;
                    SelPrinterSetting = new PrinterSetting
                    {
                        StoreId = Store.Id,
                        Name = string.Format("Printer #{0}", DateTime.Now.Ticks),
                        PrinterDriverType = "OPOS",
                        NumberCols = 44,
                        PrintCopies = 1,
                        ForCashier = cashierPrinter,
                        NoFormat = false, 
                        Extra = JsonConvert.SerializeObject(new PrinterSettingExtra())
                    };

                    MaxLengthItemName = 44;
                }
                else
                {
                    SelPrinterSetting = (PrinterSetting) parameter;
                    // Rebuilds the combined "destination | type" text from the stored fields, so
                    // the form shows the saved printer as selected.
                    SelPrinterSetting.PrinterDestinationAndType = string.Format("{0} | {1}",
                        SelPrinterSetting.PrinterDestination,
                        SelPrinterSetting.PrinterDriverType);

                    MaxLengthItemName = SelPrinterSetting.GetMaxLength();
                }

                // IsRestoMode follows Store.RestoModeNotBasic each time the form opens.
                SelPrinterSetting.IsRestoMode = Store.RestoModeNotBasic;

                MainViewModel.DialogView = new PrinterSettingFormDialogView {DataContext = this};
                MainViewModel.IsDialogOpen = true;
                MainViewModel.IsDialogCloseOnClickAway = true;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The list is rebuilt on every open, so the ticks start from
        /// SelPrinterSetting.ValidProductGroupIds as it currently stands.
        /// </summary>
        private void ShowPrinterSettingProductGroupDialog(object parameter)
        {
            LoadPrinterSettingProductGroups();

            MainViewModel.DialogView = new PrinterSettingProductGroupDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// The list is rebuilt on each open from KioskValidProductGroupIds as it stands, including
        /// changes already applied by UpdateKioskSettingProductGroup.
        /// </summary>
        private void ShowKioskSettingProductGroupDialog(object parameter)
        {
            LoadKioskSettingProductGroups();

            MainViewModel.DialogView = new KioskSettingProductGroupDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Copies the current StoreInfo values into the bound properties after the dialog is
        /// assigned; the view picks them up through property change notifications.
        /// </summary>
        private void ShowLocalServerFormDialog(object parameter)
        {
            MainViewModel.DialogView = new LocalServerFormDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;

            LocalServerIP = StoreInfo.LocalServerIP;
            LocalServerActivated = StoreInfo.LocalServerActivated;
        }

        #region passkey process

        /// <summary>
        /// Records which action is waiting for the PIN and clears the key pad. ValidatePassKey
        /// reads SupervisorPINTag to know what to replay.
        /// </summary>
        private void ShowSupervisorPINDialog(int tag)
        {
            SupervisorPINTag = tag;
            PassKeyPadText = null;

            MainViewModel.DialogView = new SupervisorPINDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// On a match, the PIN dialog closes and the waiting action is called again with true. Each
        /// of those methods treats a bool parameter as already authorised, and OpenDrawer treats
        /// any non-null one that way. On a mismatch, the pad is cleared so the PIN can be typed
        /// again, and the dialog stays open.
        /// </summary>
        internal override void ValidatePassKey()
        {
            if (PassKeyPadText.Equals(Store.PassKey))
            {
                MainViewModel.IsDialogOpen = false;

                if (SupervisorPINTag == TAG_SPV_PIN_WAITER_MODE)
                    ShowWaiterModeFormDialog(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_EDC_BCA)
                    ShowEDCBCAFormDialog(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_KIOSK)
                    ShowKioskSettingsFormDialog(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_OPEN_DRAWER)
                    OpenDrawer(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_PRINTER_EDIT)
                    ShowPrinterSettingFormDialog(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_PRINTER_SAVE)
                    SavePrinterSetting(true);
                else if (SupervisorPINTag == TAG_SPV_PIN_PRINTER_DELETE)
                    DeletePrinterSetting(true);
            }
            else
            {
                showError(Resources.invalid_supervisor_pin);
                PassKeyPadText = null;
            }
        }

        #endregion

        /// <summary>
        /// PIN tags matched in ValidatePassKey. They are kept apart from
        /// TAG_CONFIRM_DELETE_PRINTER, which travels through ConfirmTag instead, so the shared
        /// value 1 does not clash.
        /// </summary>
        private static int TAG_SPV_PIN_WAITER_MODE = 1;
        private static int TAG_SPV_PIN_EDC_BCA = 2;
        private static int TAG_SPV_PIN_KIOSK = 3;
        private static int TAG_SPV_PIN_OPEN_DRAWER = 4;
        private static int TAG_SPV_PIN_PRINTER_EDIT = 5;
        private static int TAG_SPV_PIN_PRINTER_SAVE = 6;
        private static int TAG_SPV_PIN_PRINTER_DELETE = 7;

        /// <summary>
        /// Any non-bool parameter, null included, goes through the supervisor PIN when the store
        /// requires one; the replay then passes true.
        /// </summary>
        private void ShowWaiterModeFormDialog(object parameter)
        {
            if (!(parameter is bool))
                if (Store.IsPassKeyRequired)
                {
                    ShowSupervisorPINDialog(TAG_SPV_PIN_WAITER_MODE);
                    return;
                }

            MainViewModel.DialogView = new WaiterModeFormDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;

            WaiterMode = StoreInfo.WaiterMode;
        }

        private void ShowCustomerFacingDisplayFormDialog(object parameter)
        {
            MainViewModel.DialogView = new CustomerFacingDisplayFormDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
            CustomerFacingDisplayIP = StoreInfo.CustomerDisplayIP;
            CustomerFacingDisplayActivated = StoreInfo.CustomerDisplayActivated;
        }


        /// <summary>
        /// Starts from defaults (bank "BCA", not activated, no original mode) and lists the serial
        /// ports with the first one preselected; with no ports, SelEDCCOMPort keeps whatever it
        /// held before. Every active card mode is then listed. A mode whose Extra EDC value starts
        /// with "BCA" overwrites the defaults: it becomes both OriginalEDCPaymentMode and the
        /// selection, and its port and flag fill the form, so "BCA|COM4|0" selects COM4 with
        /// activation off.
        /// </summary>
        private void ShowEDCBCAFormDialog(object parameter)
        {
            if (!(parameter is bool))
                if (Store.IsPassKeyRequired)
                {
                    ShowSupervisorPINDialog(TAG_SPV_PIN_EDC_BCA);
                    return;
                }

            SelEDCBankId = "BCA";
            SelEDCBank = "BCA - Bank Central Asia";
            SelEDCActivated = false;
            OriginalEDCPaymentMode = null;

            COMPorts.Clear();
            var portNames = SerialPort.GetPortNames();
            if (portNames != null && portNames.Length > 0)
            {
                SelEDCCOMPort = portNames[0];
                foreach (var portName in portNames) COMPorts.Add(portName);
            }

            EDCPaymentModes.Clear();
            var paymentModes = DataAccess.Instance.GetActiveCardPaymentModes(Store.Id);
            if (paymentModes != null && paymentModes.Count > 0)
            {
                SelEDCPaymentMode = paymentModes[0];
                foreach (var paymentMode in paymentModes)
                {
                    if (paymentMode.Extra != null && paymentMode.Extra.Length > 0)
                    {
                        var extra = JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
                        if (extra.EDC != null && extra.EDC.Length > 0)
                        {
                            var items = extra.EDC.Split('|');
                            if (items[0].Equals("BCA"))
                            {
                                OriginalEDCPaymentMode = paymentMode;
                                SelEDCPaymentMode = paymentMode;
                                SelEDCCOMPort = items[1];
                                SelEDCActivated = Convert.ToBoolean(Convert.ToInt16(items[2]));
                            }
                        }
                    }

                    EDCPaymentModes.Add(paymentMode);
                }
            }

            MainViewModel.DialogView = new EDCFormDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Matches the stored hex text exactly as written; an unknown or null color falls back to
        /// the first entry. KioskColors must already be loaded, or indexing the empty list throws.
        /// </summary>
        private ColorNameDTO getKioskColor(string color)
        {
            foreach (var colorNameDto in KioskColors)
                if (colorNameDto.Color.Equals(color))
                    return colorNameDto;

            return KioskColors[0];
        }

        /// <summary>
        /// Colors, payment modes and table numbers are loaded first because the saved kiosk values
        /// are matched against those lists.
        /// </summary>
        private void ShowKioskSettingsFormDialog(object parameter)
        {
            if (!(parameter is bool))
                if (Store.IsPassKeyRequired)
                {
                    ShowSupervisorPINDialog(TAG_SPV_PIN_KIOSK);
                    return;
                }


            LoadKioskColors();
            LoadKioskPaymentModes();
            LoadTableNos();

            if (DataAccess.Instance.Kiosk != null)
            {
                SelKioskColor = getKioskColor(DataAccess.Instance.Kiosk.PrimaryColor);
                // PaymentModeIds holds a single id as text. "12" selects the mode with Id 12 if it
                // is still in the list, and otherwise the previous selection is left. "0" or null,
                // which Convert.ToInt64 turns into 0, selects the no-payment entry.
                var paymentModeId = Convert.ToInt64(DataAccess.Instance.Kiosk.PaymentModeIds);
                if (paymentModeId > 0)
                {
                    foreach (var paymentMode in KioskPaymentModes)
                        if (paymentMode.Id == paymentModeId)
                        {
                            SelKioskPaymentMode = paymentMode;
                            break;
                        }
                }
                else
                {
                    SelKioskPaymentMode = KioskPaymentModes[0];
                }

                if (DataAccess.Instance.Kiosk.ProductGroupIds != null && DataAccess.Instance.Kiosk.ProductGroupIds.Length > 0)
                {
                    KioskValidProductGroupIds = DataAccess.Instance.Kiosk.ProductGroupIds;
                    // For "3,7,-1" the summary reads 3 followed by the product_groups text; the -1
                    // recommended entry counts like any group.
                    FKioskValidProductGroups = string.Format("{0} {1}",
                        DataAccess.Instance.Kiosk.ProductGroupIds.Split(',').Length,
                        Resources.product_groups);
                }
                else
                {
                    KioskValidProductGroupIds = null;
                    FKioskValidProductGroups = Resources.all_products;
                }

                SelKioskTableNo = DataAccess.Instance.Kiosk.TableNo;

                SelKioskActivated = DataAccess.Instance.Kiosk.Activated;

                // An activated flag from the saved kiosk counts only while the store still has
                // that payment mode.
                if (HasOvoPaymentMode) IsPaymentOvoActivated = DataAccess.Instance.Kiosk.PaymentOvoActivated;
                else IsPaymentOvoActivated = false;

                if (HasTcashPaymentMode) IsPaymentTcashActivated = DataAccess.Instance.Kiosk.PaymentTcashActivated;
                else IsPaymentTcashActivated = false;
            }
            else
            {
                // With no saved kiosk, the form starts on the first color, no payment, all
                // products and the empty table entry, with every switch off.
                SelKioskColor = KioskColors[0];
                SelKioskPaymentMode = KioskPaymentModes[0];
                KioskValidProductGroupIds = null;
                FKioskValidProductGroups = Resources.all_products;
                SelKioskTableNo = null;
                // After LoadTableNos the list holds at least the empty entry, so this picks it.
                if (TableNos.Count > 0) SelKioskTableNo = TableNos[0];
                SelKioskActivated = false;
                IsPaymentOvoActivated = false;
                IsPaymentTcashActivated = false;
            }

            MainViewModel.DialogView = new KioskSettingsFormDialogView {DataContext = this};
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Hands the text from GlobalVars.GetContactUs to Process.Start, which opens it with the
        /// system's default handler.
        /// </summary>
        private void ShowContactUs(object parameter)
        {
            System.Diagnostics.Process.Start(GlobalVars.GetContactUs());
        }

        private void ShowCultureOptionDialog(object parameter)
        {
            MainViewModel.DialogView = new CultureOptionDialogView {DataContext = this};
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// The parameter, when given, becomes the selection; with neither a parameter nor a
        /// previous selection, nothing happens. The culture is only saved here, so the info message
        /// tells the user to restart for it to apply.
        /// </summary>
        private void SelectCulture(object parameter)
        {
            if (parameter != null) SelCultureDTO = (CultureDTO) parameter;

            if (SelCultureDTO == null) return;

            Settings.Default.CultureCode = SelCultureDTO.Code;
            Settings.Default.LangCode = SelCultureDTO.LangCode;
            Settings.Default.Save();

            RefreshUserLang();

            MainViewModel.IsDialogOpen = false;

            showInfo(Resources.restart_app_for_effect_info);
        }

        private void ShowGroupMenuHeightDialog(object parameter)
        {
            MainViewModel.DialogView = new GroupMenuHeightSettingFormDialogView {DataContext = this};
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Saves the bound height to Settings.Default and closes the dialog; RefreshGroupMenuHeight
        /// reads it back on the next resume.
        /// </summary>
        private void SaveGroupMenuHeightSetting(object parameter)
        {
            Settings.Default.GroupMenuHeight = UserGroupMenuHeight;
            Settings.Default.Save();

            MainViewModel.IsDialogOpen = false;
        }

        /// <summary>
        /// Writes the link as "bank|port|flag" onto the chosen payment mode, for example
        /// "BCA|COM4|1" with activation on. If the dialog opened on a mode that already carried the
        /// link and the user picked another, the old mode is first saved with an empty value, so
        /// the link moves rather than being copied. RefreshEDCBCA then re-reads the saved values
        /// that settlement uses.
        /// </summary>
        private void SaveEDCSetting(object parameter)
        {
            try
            {
                if (SelEDCPaymentMode == null) return;

                if (SelEDCPaymentMode == null)
                {
                    showError(string.Format(Resources.field_required, Resources.payment_mode));
                    return;
                }

                if (SelEDCCOMPort == null || SelEDCCOMPort.Length == 0)
                {
                    showError(string.Format(Resources.field_required, Resources.com_port));
                    return;
                }

                if (OriginalEDCPaymentMode != null && SelEDCPaymentMode.Id != OriginalEDCPaymentMode.Id)
                    DataAccess.Instance.SavePaymentModeExtra(OriginalEDCPaymentMode, "");

                DataAccess.Instance.SavePaymentModeExtra(SelEDCPaymentMode, string.Join("|", SelEDCBankId, SelEDCCOMPort,
                    Convert.ToInt16(SelEDCActivated).ToString()));

                RefreshEDCBCA();
                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The kiosk takes the store's id. It is serialized to Settings.Default.Kiosk and also set
        /// on DataAccess.Instance.Kiosk, so RunKiosk and the next opening of this form see it
        /// without a reload. A null table becomes "", matching the empty entry in TableNos.
        /// </summary>
        private void SaveKioskSetting(object parameter)
        {
            try
            {
                if (SelKioskColor == null) return;
                if (SelKioskTableNo == null) SelKioskTableNo = "";

                var kiosk = new Kiosk
                {
                    Id = Store.Id,
                    PrimaryColor = SelKioskColor.Color,
                    PaymentModeIds = SelKioskPaymentMode.Id.ToString(),
                    TableNo = SelKioskTableNo,
                    ProductGroupIds = KioskValidProductGroupIds,
                    PaymentOvoActivated = IsPaymentOvoActivated,
                    PaymentTcashActivated = IsPaymentTcashActivated,
                    Activated = SelKioskActivated
                };

                Settings.Default.Kiosk = JsonConvert.SerializeObject(kiosk);
                Settings.Default.Save();
                DataAccess.Instance.Kiosk = kiosk;

                RefreshKiosk();
                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The checks run in order: name, printer, columns, item-name width, then copies.
        /// Settings.Default is saved before the copies check, so a "[CHN]" width is kept even when
        /// the copies check then stops the save.
        /// </summary>
        private void SavePrinterSetting(object parameter)
        {
            try
            {
                if (SelPrinterSetting == null) return;
                if (SelPrinterSetting.Name == null || SelPrinterSetting.Name.Length == 0)
                {
                    showError(string.Format(Resources.field_required, Resources.name));
                    return;
                }

                if (SelPrinterSetting.PrinterDestinationAndType == null || SelPrinterSetting.PrinterDestinationAndType.Length == 0)
                {
                    showError(string.Format(Resources.field_required, Resources.printer));
                    return;
                }

                if (SelPrinterSetting.NumberCols < 1)
                {
                    showError(string.Format(Resources.field_required, Resources.receipt_columns));
                    return;
                }

                if (MaxLengthItemName < 1)
                {
                    showError(string.Format(Resources.field_required, Resources.receipt_max_length_text));
                    return;
                }

                // Only a printer whose name contains "[CHN]" writes its width into the global
                // MaxCharPerLine; every printer also keeps its own width through SaveMaxLength
                // below.
                if (SelPrinterSetting.Name.Contains("[CHN]"))
                    Settings.Default.MaxCharPerLine = MaxLengthItemName;
                Settings.Default.Save();

                if (SelPrinterSetting.PrintCopies < 1)
                {
                    showError(string.Format(Resources.field_required, Resources.receipt_print_copies));
                    return;
                }

                // For "Receipt1 | WINDOWS" the destination is "Receipt1" and the driver type
                // "WINDOWS". Saving marks the printer active and sets HasPrinterUpdate.
                SelPrinterSetting.PrinterDestination =
                    SelPrinterSetting.PrinterDestinationAndType.Split('|')[0].Trim();
                SelPrinterSetting.PrinterDriverType = SelPrinterSetting.PrinterDestinationAndType.Split('|')[1].Trim();
                SelPrinterSetting.Activated = true;
                HasPrinterUpdate = true;

                SelPrinterSetting.SaveMaxLength(MaxLengthItemName);

                DataAccess.Instance.SavePrinterSetting(SelPrinterSetting);

                // Reloading also refreshes ActivePrinters, so OpenDrawer sees the saved printer.
                RefreshPrinterSettings();

                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Turns the ticked rows into the comma list on SelPrinterSetting: Ids 3 and 7 give "3,7",
        /// and no ticks give null. The list reaches storage only when SavePrinterSetting runs.
        /// </summary>
        private void UpdatePrinterSettingProductGroup(object parameter)
        {
            try
            {
                var strIds = new List<string>();
                foreach (var productGroupDto in PrinterSettingProductGroupDTOs)
                    if (productGroupDto.IsSelected)
                        strIds.Add(productGroupDto.Id.ToString());

                SelPrinterSetting.ValidProductGroupIds = null;
                if (strIds.Count > 0) SelPrinterSetting.ValidProductGroupIds = string.Join(",", strIds);

                // Swaps the view inside the still-open dialog back to the printer form rather than
                // closing the dialog.
                MainViewModel.DialogView = new PrinterSettingFormDialogView {DataContext = this};
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Works like the printer version but for the kiosk list, keeping the negative recommended
        /// and combos ids in the list, then rebuilds the summary text from the count. Saving waits
        /// for SaveKioskSetting, and the view returns to the kiosk form inside the open dialog.
        /// </summary>
        private void UpdateKioskSettingProductGroup(object parameter)
        {
            try
            {
                var strIds = new List<string>();
                foreach (var productGroupDto in KioskSettingProductGroupDTOs)
                    if (productGroupDto.IsSelected)
                        strIds.Add(productGroupDto.Id.ToString());

                KioskValidProductGroupIds = null;
                if (strIds.Count > 0) KioskValidProductGroupIds = string.Join(",", strIds);

                if (KioskValidProductGroupIds != null && KioskValidProductGroupIds.Length > 0)
                {
                    FKioskValidProductGroups = string.Format("{0} {1}",
                        KioskValidProductGroupIds.Split(',').Length,
                        Resources.product_groups);
                }
                else
                {
                    FKioskValidProductGroups = Resources.all_products;
                }

                MainViewModel.DialogView = new KioskSettingsFormDialogView {DataContext = this};
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Splits the chosen "destination | type" text onto SelPrinterSetting as SavePrinterSetting
        /// does, without saving, then prints on a background thread.
        /// </summary>
        private void TestPrinterSetting(object parameter)
        {
            try
            {
                if (IsPrinting)
                {
                    showError(Resources.previous_printing_in_progress_);
                    return;
                }

                if (SelPrinterSetting.PrinterDestinationAndType == null || SelPrinterSetting.PrinterDestinationAndType.Length == 0)
                {
                    showError(string.Format(Resources.field_required, Resources.printer));
                    return;
                }

                SelPrinterSetting.PrinterDestination =
                    SelPrinterSetting.PrinterDestinationAndType.Split('|')[0].Trim();
                SelPrinterSetting.PrinterDriverType = SelPrinterSetting.PrinterDestinationAndType.Split('|')[1].Trim();

                // Set before the worker thread starts, so a second tap is rejected by the check
                // above. It is cleared when PrintTestReceipt returns, which shows its own errors.
                IsPrinting = true;
                var allowOpenDrawer = true;
                // A store setting can stop the test print from opening the drawer at all.
                if (Store.DisableReprintOpenDrawer) allowOpenDrawer = false;

                new Thread(() =>
                {
                    // A background thread does not keep the process alive at exit.
                    Thread.CurrentThread.IsBackground = true;

                    // The lambda reads SelPrinterSetting when it runs, not when the thread was
                    // created.
                    if (SelPrinterSetting.PrinterDriverType.Equals("OPOS"))
                    {
                        PrintTestReceipt(POSDeviceExplorer, SelPrinterSetting, true, allowOpenDrawer);
                    }
                    else
                    {
                        // On a Windows queue, the drawer may open only when the printer is the
                        // cashier printer.
                        if (!SelPrinterSetting.ForCashier) allowOpenDrawer = false;
                        PrintTestReceipt(POSDeviceExplorer, SelPrinterSetting, false, allowOpenDrawer);
                    }

                    IsPrinting = false;
                }).Start();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// A null parameter means a direct call, so a non-supervisor must enter the PIN first, and
        /// ValidatePassKey then calls again with true. Any non-null parameter skips the check.
        /// </summary>
        public void OpenDrawer(object parameter)
        {
            try
            {
                if (parameter == null)
                {
                    if (!Store.IsSupervisor)
                    {
                        ShowSupervisorPINDialog(TAG_SPV_PIN_OPEN_DRAWER);
                        return;
                    }
                }

                // Uses the cashier printer from ActivePrinters, the saved set as last refreshed.
                var printerSetting = Utility.GetCashierPrinter(ActivePrinters);
                if (printerSetting == null)
                {
                    showError(Resources.no_active_printer_for_cashier);
                    return;
                }

                if (IsPrinting)
                {
                    showError(Resources.previous_printing_in_progress_);
                    return;
                }

                // A printer name containing "[NCD]" makes the call end quietly, before IsPrinting
                // is set.
                if (printerSetting.Name.Contains("[NCD]"))
                {
                    return;
                }

                // Shares IsPrinting with the test print, so a drawer kick and a test page do not
                // run at once.
                IsPrinting = true;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    OpenCashDrawer(printerSetting);

                    IsPrinting = false;
                }).Start();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Prints a test page on the printer, as every other print goes (PrintJob: through POS for
        /// .NET for an OPOS printer, else raw to its Windows queue), opening its cash drawer with
        /// allowOpenDrawer; a failure is shown rather than thrown.
        /// </summary>
        private void PrintTestReceipt(PosExplorer posExplorer, PrinterSetting printerSetting, bool isOPOS, bool allowOpenDrawer)
        {
            PrintJob(posExplorer, printerSetting, "MelbeZa - Test", allowOpenDrawer, opos => PrintTestData(printerSetting, opos), null);
        }

        /// <summary>
        /// The test page: its title, then the item and amount columns between two rules as wide as
        /// the receipt. OPOS gets its escape sequences unless NoFormat, other printers ESC/POS.
        /// </summary>
        private string PrintTestData(PrinterSetting printerSetting, bool isOPOS)
        {
            var sb = new StringBuilder();
            if (isOPOS)
            {
                // With NoFormat on, the OPOS text carries no escape sequences at all; the non-OPOS
                // branch adds its sequences whatever NoFormat says.
                if (!printerSetting.NoFormat) sb.Append("\x1B|N\x1B|cA");
            }
            else
            {
                sb.Append("\x1B!\x00\x0D\x1B" + "c6\x01\x1BR3\x0D\x0A\x1B" + "a1");
            }

            sb.Append(Resources.test_print).Append("\n\n");
            if (isOPOS)
            {
                if (!printerSetting.NoFormat) sb.Append("\x1B|N");
            }
            else
            {
                sb.Append("\x1B" + "a0");
            }

            // Each rule is NumberCols dashes wide, so 44 columns give two lines of 44 dashes
            // around the item and amount header.
            var rule = new string('-', printerSetting.NumberCols);
            sb.Append("\n").Append(rule).Append("\n");
            sb.Append(Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
            sb.Append(Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
            sb.Append("\n").Append(rule).Append("\n\n\n");
            // "|fP" is OPOS's cut; on a raw queue the page ends as the receipts do.
            if (isOPOS) sb.Append("\x1B|fP");
            return sb.ToString();
        }

        /// <summary>
        /// Opens the cash drawer of the printer: an OPOS printer's drawer is the POS for .NET
        /// device named in CashDrawerDestination (none named, nothing to open); a Windows-queue
        /// printer kicks its drawer through a job of its own. Runs on a worker thread, so a
        /// failure is shown rather than thrown.
        /// </summary>
        private void OpenCashDrawer(PrinterSetting printerSetting)
        {
            try
            {
                if ("OPOS".Equals(printerSetting.PrinterDriverType))
                {
                    // No drawer configured means nothing to open and no error.
                    if (string.IsNullOrEmpty(printerSetting.CashDrawerDestination)) return;

                    // The ?. turns a missing explorer into the same not-found error as an unknown
                    // drawer name.
                    var deviceInfo = POSDeviceExplorer?.GetDevice(DeviceType.CashDrawer, printerSetting.CashDrawerDestination);
                    if (deviceInfo == null)
                        throw new Exception(string.Format(Resources.error_connect_to_printer_name, printerSetting.CashDrawerDestination));

                    KickCashDrawer(POSDeviceExplorer, deviceInfo);
                }
                else
                {
                    // For a Windows queue the drawer is reached through the printer's own queue,
                    // PrinterDestination, not CashDrawerDestination.
                    var winPrinter = new WinPrinter(printerSetting.PrinterDestination);
                    StartWinJob(winPrinter, printerSetting, "MelbeZa - Cash Drawer");
                    winPrinter.EndPrintOpenDrawer();
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Opens a new KioskWindow on each call while the stored kiosk is activated, and otherwise
        /// shows an error.
        /// </summary>
        private void RunKiosk(object parameter)
        {
            if (DataAccess.Instance.Kiosk != null && DataAccess.Instance.Kiosk.Activated)
            {
                KioskWindow kioskWindow = new KioskWindow();
                kioskWindow.Show();
            }
            else
            {
                showError(Resources.error_kiosk_not_activated);
            }
        }

        /// <summary>
        /// The parameter names the bank, and only "BCA" sends a settlement request; null does
        /// nothing. It uses the saved link from RefreshEDCBCA (EDCBCAPortName and EDCBCAActivated),
        /// so changes made in the EDC form count only after SaveEDCSetting.
        /// </summary>
        private void ProceedEDCSettlement(object parameter)
        {
            if (parameter == null) return;

            if (EDCBCAPortName == null || EDCBCAPortName.Length == 0)
            {
                showError(string.Format(Resources.field_required, Resources.com_port));
                return;
            }
            
            if (!EDCBCAActivated)
            {
                showError(Resources.error_edc_not_activated);
                return;
            }

            try
            {
                if (IsEDCProcessing)
                {
                    showError(Resources.edc_still_processing_);
                    return;
                }

                // The loading dialog cannot be clicked away; OnEDCBCAReceivedResult or OnEDCError
                // closes it and clears IsEDCProcessing.
                IsEDCProcessing = true;
                LoadingText = Resources.edc_processing_;
                MainViewModel.DialogView = new LoadingDialogView {DataContext = this};
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    // Port and delegate are set on the shared EDCManager before opening, because
                    // TestEDC may have pointed it at another port.
                    EDCManager.PortName = EDCBCAPortName;
                    EDCManager.EDCDelegate = this;
                    EDCManager.OpenPort();
                    if (((string) parameter).Equals("BCA"))
                        EDCManager.SendSettlementRequestToEDCBCA();
                }).Start();
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Tests with the values still in the EDC form, before they are saved. After the checks, it
        /// opens SelEDCCOMPort on a worker thread and sends a sale request with the argument 1. The
        /// reply arrives through the same callbacks as settlement.
        /// </summary>
        private void TestEDC(object parameter)
        {
            try
            {
                if (IsEDCProcessing)
                {
                    showError(Resources.edc_still_processing_);
                    return;
                }

                if (SelEDCPaymentMode == null)
                {
                    showError(string.Format(Resources.field_required, Resources.payment_mode));
                    return;
                }

                if (SelEDCCOMPort == null || SelEDCCOMPort.Length == 0)
                {
                    showError(string.Format(Resources.field_required, Resources.com_port));
                    return;
                }

                if (SelEDCBankId == null || SelEDCBankId.Length == 0)
                {
                    showError(string.Format(Resources.field_required, "Bank"));
                    return;
                }

                IsEDCProcessing = true;
                LoadingText = Resources.edc_processing_;
                MainViewModel.DialogView = new LoadingDialogView {DataContext = this};
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    EDCManager.PortName = SelEDCCOMPort;
                    EDCManager.EDCDelegate = this;
                    EDCManager.OpenPort();
                    EDCManager.SendSaleRequestToEDCBCA(1);
                }).Start();
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Closes the printer form and asks for confirmation; the delete happens only when
        /// ProceedConfirmDialog receives TAG_CONFIRM_DELETE_PRINTER.
        /// </summary>
        private void DeletePrinterSetting(object parameter)
        {
            if (SelPrinterSetting == null) return;
            MainViewModel.IsDialogOpen = false;

            ShowConfirmationDialog(TAG_CONFIRM_DELETE_PRINTER, Resources.delete_printer_setting,
                Resources.delete_printer_setting_info);
        }

        /// <summary>
        /// Deletes SelPrinterSetting, which is still the printer the form was opened on, then
        /// reloads both printer lists.
        /// </summary>
        private void ProceedDeletePrinterSetting()
        {
            try
            {
                if (SelPrinterSetting == null) return;

                DataAccess.Instance.DeletePrinterSetting(SelPrinterSetting);
                RefreshPrinterSettings();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Changes the shared StoreInfo object in place, writes it through MainViewModel.DbConn,
        /// then raises a change for "StoreInfo" so bindings to it re-read. The address is stored as
        /// typed.
        /// </summary>
        private void SaveLocalServer(object parameter)
        {
            try
            {

                var storeInfo = StoreInfo;
                storeInfo.LocalServerIP = LocalServerIP;
                storeInfo.LocalServerActivated = LocalServerActivated;
                storeInfo.UpdateLocalServer(MainViewModel.DbConn);

                RaisePropertyChanged("StoreInfo");

                MainViewModel.IsDialogOpen = false;

            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }


        private void SaveWaiterMode(object parameter)
        {
            try
            {
                var storeInfo = StoreInfo;
                storeInfo.WaiterMode = WaiterMode;
                storeInfo.UpdateWaiterMode(MainViewModel.DbConn);

                RaisePropertyChanged("StoreInfo");

                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// An empty or null address switches the display off, so an empty address is not saved as
        /// activated.
        /// </summary>
        private void SaveCustomerFacingDisplay(object parameter)
        {
            try
            {
                if (CustomerFacingDisplayIP == null || CustomerFacingDisplayIP.Length == 0)
                    CustomerFacingDisplayActivated = false;

                var storeInfo = StoreInfo;
                storeInfo.CustomerDisplayIP = CustomerFacingDisplayIP;
                storeInfo.CustomerDisplayActivated = CustomerFacingDisplayActivated;
                storeInfo.UpdateCustomerDisplay(MainViewModel.DbConn);

                RaisePropertyChanged("StoreInfo");

                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void Logout(object parameter)
        {
            MainViewModel.ProceedLogout();
        }

        /// <summary>
        /// The About resource is a format text with four slots: app version, platform, OS version
        /// and the machine's unique number.
        /// </summary>
        private void About(object parameter)
        {
            ShowAboutDialog("About MelbeZa", string.Format(Resources.About,
                GlobalVars.AppVersion(), GlobalVars.AppPlatform(), GlobalVars.OSVersion(),
                MacAddress.GetPCUniqueNo()));
        }

        /// <summary>
        /// Reuses ConfirmTitle and ConfirmMessage for its text but sets no ConfirmTag.
        /// </summary>
        public void ShowAboutDialog(string title, string message)
        {
            MainViewModel.DialogView = new AboutDialogView {DataContext = this};

            ConfirmTitle = title;
            ConfirmMessage = message;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// ConfirmTag records what to do; ProceedConfirmDialog expects that tag back as its
        /// parameter.
        /// </summary>
        public void ShowConfirmationDialog(int tag, string title, string message)
        {
            MainViewModel.DialogView = new ConfirmDialogView {DataContext = this};

            ConfirmTag = tag;
            ConfirmTitle = title;
            ConfirmMessage = message;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// A null parameter does nothing and leaves the dialog open. The parameter must be a boxed
        /// int; anything else throws InvalidCastException, which the catch shows.
        /// </summary>
        private void ProceedConfirmDialog(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    MainViewModel.IsDialogOpen = false;

                    if ((int) parameter == TAG_CONFIRM_DELETE_PRINTER)
                        ProceedDeletePrinterSetting();
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private static int TAG_CONFIRM_DELETE_PRINTER = 1;

        /// <summary>
        /// Clears the busy flag and closes both the loading dialog and the port before reading the
        /// reply. The pair TransType "10" and RespCode "00" is reported as a completed settlement.
        /// Otherwise, a reply without an invoice number is a cancellation, shown with EDCManager's
        /// text for RespCode when one is given. A reply with an invoice number is a completed
        /// transaction and shows that number.
        /// </summary>
        public void OnEDCBCAReceivedResult(EDCBCAResponseMessage responseMessage)
        {
            IsEDCProcessing = false;
            MainViewModel.IsDialogOpen = false;

            EDCManager.ClosePort();

            if (responseMessage.TransType.Equals("10") && responseMessage.RespCode.Equals("00"))
            {
                showInfo(Resources.edc_settlement_completed);
            }
            else
            {
                if (responseMessage.InvoiceNumber == null || responseMessage.InvoiceNumber.Trim().Length == 0)
                {
                    if (responseMessage.RespCode != null && responseMessage.RespCode.Length > 0)
                        showError(string.Format("{0}. {1}", Resources.edc_transaction_cancelled,
                            EDCManager.GetErrorMesssage(responseMessage.RespCode)));
                    else
                        showError(Resources.edc_transaction_cancelled);
                }
                else
                {
                    showInfo(string.Format("{0}. Invoice No : {1}", Resources.edc_transaction_completed,
                        responseMessage.InvoiceNumber));
                }
            }
        }

        /// <summary>
        /// Clears the busy flag and closes the loading dialog so another request can start, then
        /// shows the message.
        /// </summary>
        public void OnEDCError(string errorMessage)
        {
            IsEDCProcessing = false;
            MainViewModel.IsDialogOpen = false;

            showError(errorMessage);
        }
    }
}
