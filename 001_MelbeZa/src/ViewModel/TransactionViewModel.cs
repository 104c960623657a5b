/*
 * Holds the bindable state of the transaction screen. That state covers date filters, the selected
 * sales order or sales return, collection-form fields, refund, return and receipt lists,
 * online-order filters and QR payment fields, and most properties notify through MutateVerbose
 * with RaisePropertyChanged(). The constructor takes MainViewModel and MessageQueue from the main
 * view model, creates the collections, binds each RelayCommand to a handler method, sets the dates
 * to today and fills the fixed option lists and a time list. OnResume runs when the screen is
 * shown again: it reloads payment modes, product groups, printers and transactions, then rebuilds
 * SelTransactionDTO from the selected order or return. If neither is selected, it constructs new
 * ones. The class also implements EDCDelegate, owns an EDCManager and declares a Socket.IO socket
 * with two string fields next to it.
 */
using MessagingToolkit.QRCode.Codec;
using MessagingToolkit.QRCode.Codec.Data;
using Newtonsoft.Json.Linq;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using Quobject.SocketIoClientDotNet.Client;

using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Documents;

using Microsoft.PointOfService;
using System.Net.WebSockets;
using System.Timers;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelbeZa.ViewModel
{
    public partial class TransactionViewModel : ViewModelBase, EDCDelegate
    {        
        /// <summary>
        /// Socket from the Socket.IO client library; it and the two strings below are only declared
        /// here, with no connection made in the constructor or in OnResume.
        /// </summary>
        Socket mSocket;
        string mSocketUrl;
        string mSocketOnEvent;

        #region get set
        /// <summary>
        /// Set inside a try with an empty catch in the constructor, so it stays null when
        /// PosExplorer construction throws; any code using it has to allow for null.
        /// </summary>
        public PosExplorer POSDeviceExplorer { get; set; }
        public ObservableCollection<PaymentMode> PaymentModes { get; set; }
        public ObservableCollection<PaymentMode> CreditPaymentModes { get; set; }
        public ObservableCollection<LocalProductGroup> LocalProductGroups { get; set; }
        /// <summary>
        /// Unlike the kitchen printer lists, this list is not created in the constructor, so it is
        /// null until something assigns it.
        /// </summary>
        public List<PrinterSetting> ActivePrinters { get; set; }
        public ObservableCollection<PrinterSetting> KitchenPrinters { get; set; }
        public ObservableCollection<PrinterSetting> FailedKitchenPrinters { get; set; }
        /// <summary>
        /// A plain List rather than an ObservableCollection, so adding or removing printers here
        /// does not notify bound views.
        /// </summary>
        public List<PrinterSetting> SelKitchenPrinters { get; set; }
        public ObservableCollection<PrintingStatusDTO> PrintedStatusKitchenPrinters { get; set; }
        private DateTime _selStartDate;
        public DateTime SelStartDate
        {
            get
            {
                return _selStartDate;
            }
            set
            {
                // SelDatesTitle is derived from this value but is not notified here; the
                // constructor raises "SelDatesTitle" by name after setting both dates, and any
                // other writer must do the same for the title to refresh.
                this.MutateVerbose(ref _selStartDate, value, RaisePropertyChanged());
            }
        }
        private DateTime _selEndDate;
        public DateTime SelEndDate
        {
            get
            {
                return _selEndDate;
            }
            set
            {
                // Same as SelStartDate: changing this value does not by itself refresh
                // SelDatesTitle.
                this.MutateVerbose(ref _selEndDate, value, RaisePropertyChanged());
            }
        }
        private DateTime _selCalendarStartDate;
        public DateTime SelCalendarStartDate
        {
            get
            {
                return _selCalendarStartDate;
            }
            set
            {
                this.MutateVerbose(ref _selCalendarStartDate, value, RaisePropertyChanged());

                // Keeps the calendar range ordered by pulling the end date forward. For example,
                // with the end on the 10th, setting the start to the 12th moves the end to the
                // 12th; the end setter then tests 12 < 12, which is false, so the two setters do
                // not call each other endlessly.
                if (value > SelCalendarEndDate)
                {
                    SelCalendarEndDate = value;
                }
            }
        }
        private DateTime _selCalendarEndDate;
        public DateTime SelCalendarEndDate
        {
            get
            {
                return _selCalendarEndDate;
            }
            set
            {
                this.MutateVerbose(ref _selCalendarEndDate, value, RaisePropertyChanged());

                // Mirror of the start setter: with the start on the 12th, setting the end to the
                // 10th moves the start back to the 10th; the start setter then tests 10 > 10,
                // which is false, and stops there.
                if (value < SelCalendarStartDate)
                {
                    SelCalendarStartDate = value;
                }
            }
        }
        public string SelDatesTitle
        {
            get
            {
                var startDate = SelStartDate;
                var endDate = SelEndDate;

                // Compares the full DateTime values, time of day included; the constructor uses
                // DateTime.Today for both, so equal days at midnight give the single-day form with
                // the weekday (format "ddd, dd MMM yyyy").
                if (SelStartDate == SelEndDate)
                {
                    return SelStartDate.ToString("ddd, dd MMM yyyy");
                }
                else
                {
                    // For a range, both ends use "dd MMM yyyy" joined by " - ", without weekdays;
                    // month and day names follow the current culture.
                    return string.Format("{0} - {1}", startDate.ToString("dd MMM yyyy"), endDate.ToString("dd MMM yyyy"));
                }
            }
        }
        private PaymentMode _selPaymentMode;
        /// <summary>
        /// When this is still null, OnResume sets it to the first loaded payment mode, so a choice
        /// already made is kept across resumes.
        /// </summary>
        public PaymentMode SelPaymentMode
        {
            get
            {
                return _selPaymentMode;
            }
            set
            {
                this.MutateVerbose(ref _selPaymentMode, value, RaisePropertyChanged());
            }
        }
        private PaymentMode _selCreditPaymentMode;
        public PaymentMode SelCreditPaymentMode
        {
            get
            {
                return _selCreditPaymentMode;
            }
            set
            {
                this.MutateVerbose(ref _selCreditPaymentMode, value, RaisePropertyChanged());
            }
        }
        /// <summary>
        /// List of transactions shown on the screen, refreshed by OnResume through
        /// LoadTransactions(true).
        /// </summary>
        public ObservableCollection<TransactionDTO> TransactionDTOs { get; set; }

        private TransactionDTO _selTransactionDTO;
        /// <summary>
        /// Rebuilt in OnResume from SelSalesOrder when that is set, else from SelSalesReturn, so it
        /// follows whichever of the two is selected.
        /// </summary>
        public TransactionDTO SelTransactionDTO
        {
            get
            {
                return _selTransactionDTO;
            }
            set
            {
                this.MutateVerbose(ref _selTransactionDTO, value, RaisePropertyChanged());
            }
        }
        private SalesOrder _selSalesOrder;
        public SalesOrder SelSalesOrder
        {
            get
            {
                return _selSalesOrder;
            }
            set
            {
                this.MutateVerbose(ref _selSalesOrder, value, RaisePropertyChanged());
            }
        }
        /// <summary>
        /// Backing fields for the collection form. The three times are TimeTextDTO entries picked
        /// from TimeTextDTOs and are kept apart from the nullable dates they go with.
        /// </summary>
        private string _receivedFrom;
        private DateTime? _receivedDate;
        private TimeTextDTO _selReceivedTime;
        private TimeTextDTO _selCollectedTime;
        private TimeTextDTO _selCompletedTime;
        private string _collectedBy;
        private DateTime? _collectedDate;
        private DateTime? _completedDate;
        private string _collectionNotes;
        private bool _collectionIsOnline;
        private CollectionStatus _selCollectionStatus;
        public string ReceivedFrom
        {
            get
            {
                return _receivedFrom;
            }
            set
            {
                this.MutateVerbose(ref _receivedFrom, value, RaisePropertyChanged());
            }
        }
        public DateTime? ReceivedDate
        {
            get
            {
                return _receivedDate;
            }
            set
            {
                this.MutateVerbose(ref _receivedDate, value, RaisePropertyChanged());
            }
        }
        public TimeTextDTO SelReceivedTime
        {
            get
            {
                return _selReceivedTime;
            }
            set
            {
                this.MutateVerbose(ref _selReceivedTime, value, RaisePropertyChanged());
            }
        }
        public TimeTextDTO SelCollectedTime
        {
            get
            {
                return _selCollectedTime;
            }
            set
            {
                this.MutateVerbose(ref _selCollectedTime, value, RaisePropertyChanged());
            }
        }
        public TimeTextDTO SelCompletedTime
        {
            get
            {
                return _selCompletedTime;
            }
            set
            {
                this.MutateVerbose(ref _selCompletedTime, value, RaisePropertyChanged());
            }
        }
        public string CollectedBy
        {
            get
            {
                return _collectedBy;
            }
            set
            {
                this.MutateVerbose(ref _collectedBy, value, RaisePropertyChanged());
            }
        }
        public DateTime? CollectedDate
        {
            get
            {
                return _collectedDate;
            }
            set
            {
                this.MutateVerbose(ref _collectedDate, value, RaisePropertyChanged());
            }
        }
        public DateTime? CompletedDate
        {
            get
            {
                return _completedDate;
            }
            set
            {
                this.MutateVerbose(ref _completedDate, value, RaisePropertyChanged());
            }
        }
        public string CollectionNotes
        {
            get
            {
                return _collectionNotes;
            }
            set
            {
                this.MutateVerbose(ref _collectionNotes, value, RaisePropertyChanged());
            }
        }
        public bool CollectionIsOnline
        {
            get
            {
                return _collectionIsOnline;
            }
            set
            {
                this.MutateVerbose(ref _collectionIsOnline, value, RaisePropertyChanged());
            }
        }

        /// <summary>
        /// Picked from CollectionStatuses, which the constructor fills with four fixed entries.
        /// </summary>
        public CollectionStatus SelCollectionStatus
        {
            get
            {
                return _selCollectionStatus;
            }
            set
            {
                this.MutateVerbose(ref _selCollectionStatus, value, RaisePropertyChanged());
            }
        }
        /// <summary>
        /// Filled once in the constructor with one entry per five minutes of a day.
        /// </summary>
        public ObservableCollection<TimeTextDTO> TimeTextDTOs { set; get; }
        public ObservableCollection<CollectionStatus> CollectionStatuses { set; get; }
        public ObservableCollection<OrderItemDTO> OrderItemDTOs { get; set; }
        public ObservableCollection<TitleDescriptionDTO> TransLogDTOs { get; set; }
        public ObservableCollection<IconTextDTO> RefundOptionDTOs { get; set; }
        public ObservableCollection<ReturnItemDTO> ReturnItemDTOs { get; set; }
        public ObservableCollection<RefundableItemDTO> RefundableItemDTOs { get; set; }

        public ObservableCollection<String> ReceiptCustomOptions { get; set; }
        public ObservableCollection<String> SendReceiptOptions { get; set; }

        private long _selSalesReturnPaymentModeId;
        public long SelSalesReturnPaymentModeId
        {
            get
            {
                return _selSalesReturnPaymentModeId;
            }
            set
            {
                this.MutateVerbose(ref _selSalesReturnPaymentModeId, value, RaisePropertyChanged());
            }
        }
        private string _selSalesReturnPaymentModeName;
        public string SelSalesReturnPaymentModeName
        {
            get
            {
                return _selSalesReturnPaymentModeName;
            }
            set
            {
                this.MutateVerbose(ref _selSalesReturnPaymentModeName, value, RaisePropertyChanged());
            }
        }
        private SalesReturn _selSalesReturn;
        public SalesReturn SelSalesReturn
        {
            get
            {
                return _selSalesReturn;
            }
            set
            {
                this.MutateVerbose(ref _selSalesReturn, value, RaisePropertyChanged());
            }
        }
        private ReturnItemDTO _selReturnItemDTO;
        private bool _isSalesOrder;
        private bool _isSalesReturn;
        /// <summary>
        /// Starts false; the constructor also sets HasTransaction to false.
        /// </summary>
        private bool _hasTransaction = false;
        private bool _noTransaction;
        /// <summary>
        /// Starts true, unlike the other flags in this group.
        /// </summary>
        private bool mIsReprint = true;

        private string _receiptEmail;
        private string _receiptMobile;
        private decimal _refundItemQty;
        private string _refundItemName;
        private decimal _refundItemAmount;

        private bool _canLoadMore;
        private bool _isPrinting;
        private bool _isEDCProcessing;

        /// <summary>
        /// Created once in the constructor; the class itself implements EDCDelegate.
        /// </summary>
        public EDCManager EDCManager { get; set; }
        private string _EDCBCAPortName;
        private decimal _creditPaymentAmount;
        private string _creditPaymentRef;

        private bool _isSendToKichen;
        private bool _isShowPosting = false;

        #endregion


        #region Online Order View

        /// <summary>
        /// Both flags start false.
        /// </summary>
        private bool _IsOpenOnlineTransactionsView = false;
        private bool _IsOpenQRISTransactionView = false;

        public ObservableCollection<TransactionDTO> OnlineTransactionDTOs { get; set; }

        public ObservableCollection<OrderItemDTO> OnlineOrderItemDTOs { get; set; }
        public ObservableCollection<ReturnItemDTO> OnlineReturnItemDTOs { get; set; }
        private bool _onlineCanLoadMore;
        private bool _IsOpenVoidAlertView;
        private DateTime _onlineSelStartDate;
        private DateTime _onlineSelEndDate;
        /// <summary>
        /// The constructor sets this to an entry whose Name is Resources.all_transactions.
        /// </summary>
        private OrderStatusDTO _onlineSelStatus;

        private int _onlineCurrentPage;
        private decimal _onlineTotalAmount;
        private string _onlineFTotalAmount;
        private bool _onlineHasTransaction;
        private bool _onlineNoTransaction;

        private string _onlineSearchText;
        private TransactionDTO _onlineSelTransactionDTO;
        private bool _onlineIsSalesOrder;
        private bool _onlineIsSalesReturn;
        private SalesOrder _onlineSelSalesOrder;
        private bool _isPartialRefund;
        private SalesReturn _onlineSelSalesReturn;
        #endregion

        /// <summary>
        /// Each command is assigned once in the constructor and wraps a method of this class; the
        /// setters are public, so replacing a command afterwards changes what the bound control
        /// runs.
        /// </summary>
        public RelayCommand ShowPaymentModeDialogCommand { get; set; }
        public RelayCommand SelectPaymentModeCommand { get; set; }
        public RelayCommand SelectDateOptionsCommand { get; set; }
        public RelayCommand SelectCalendarDatesCommand { get; set; }
        public RelayCommand SearchTransactionCommand { get; set; }

        public RelayCommand ShowTransactionDetailCommand { get; set; }
        public RelayCommand SelectTransactionOptionsCommand { get; set; }
        public RelayCommand SelectRefundOptionCommand { get; set; }
        public RelayCommand SelectRefundItemCommand { get; set; }
        public RelayCommand ProceedVoidOrderCommand { get; set; }
        public RelayCommand ProceedPartialRefundCommand { get; set; }
        public RelayCommand ProceedFullRefundCommand { get; set; }
        public RelayCommand ConfirmRefundCommand { get; set; }

        public RelayCommand ProceedSendReceiptCommand { get; set; }
        public RelayCommand ProceedSendSMSReceiptCommand { get; set; }
        public RelayCommand HideReturnDetailViewCommand { get; set; }
        public RelayCommand ProceedConfirmDialogCommand { get; set; }
        public RelayCommand UpdateSalesReturnItemQtyCommand { get; set; }
        public RelayCommand UpdateRefundItemOthersCommand { get; set; }
        public RelayCommand ShowPartialRefundOrderReasonCommand { get; set; }
        public RelayCommand SendToKitchenCommand { get; set; }
        public RelayCommand RetrySendToKitchenCommand { get; set; }
        public RelayCommand LoadMoreTransactionsCommand { get; set; }
        public RelayCommand ShowCreditPaymentModeDialogCommand { get; set; }
        public RelayCommand AddCreditPaymentCommand { get; set; }
        public RelayCommand PrintCustomReceiptCommand { get; set; }
        public RelayCommand SaveCollectionFormCommand { get; set; }
        public RelayCommand ShowSendReceiptOptionDialogCommand { get; set; }
        public RelayCommand SelectSendReceiptOptionCommand { get; set; }
        public RelayCommand ShowOnlineTransactionsViewCommand { get; set; }
        public RelayCommand OnlineLoadMoreTransactionsCommand { get; set; }
        public RelayCommand OnlineSelectDateOptionsCommand { get; set; }
        public RelayCommand OnlineSelectStatusOptionsCommand { get; set; }
        public RelayCommand OnlineSearchTransactionCommand { get; set; }
        public RelayCommand OnlineShowTransactionDetailCommand { get; set; }
        public RelayCommand OnlineHideReturnDetailViewCommand { get; set; }
        public RelayCommand OnlineSelectTransactionOptionsCommand { get; set; }
        public RelayCommand CheckEldezaQrisPaymentCommand { get; set; }
        public RelayCommand CloseQRISCommand { get; set; }
        public RelayCommand PrintPaymentQRCodeCommand { get; set; }
        /// <summary>
        /// Takes MainViewModel and MessageQueue from the main view model before anything else, so
        /// later steps and handlers can use them.
        /// </summary>
        public TransactionViewModel(MainWindowViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            this.MessageQueue = mainViewModel.MessageQueue;

            // The collections are created up front so that bindings and OnResume find non-null
            // instances; ActivePrinters and TimeTextDTOs are the exceptions handled elsewhere.
            PaymentModes = new ObservableCollection<PaymentMode>();
            CreditPaymentModes = new ObservableCollection<PaymentMode>();
            LocalProductGroups = new ObservableCollection<LocalProductGroup>();
            TransactionDTOs = new ObservableCollection<TransactionDTO>();
            OrderItemDTOs = new ObservableCollection<OrderItemDTO>();
            TransLogDTOs = new ObservableCollection<TitleDescriptionDTO>();
            RefundOptionDTOs = new ObservableCollection<IconTextDTO>();
            ReturnItemDTOs = new ObservableCollection<ReturnItemDTO>();
            RefundableItemDTOs = new ObservableCollection<RefundableItemDTO>();
            KitchenPrinters = new ObservableCollection<PrinterSetting>();
            FailedKitchenPrinters = new ObservableCollection<PrinterSetting>();
            SelKitchenPrinters = new List<PrinterSetting>();
            PrintedStatusKitchenPrinters = new ObservableCollection<PrintingStatusDTO>();
            ReceiptCustomOptions = new ObservableCollection<string>();
            SendReceiptOptions = new ObservableCollection<string>();
            CollectionStatuses = new ObservableCollection<CollectionStatus>();

            ShowPaymentModeDialogCommand = new RelayCommand(ShowPaymentModeDialog);
            SelectPaymentModeCommand = new RelayCommand(SelectPaymentMode);
            SelectDateOptionsCommand = new RelayCommand(SelectDateOptions);
            SelectCalendarDatesCommand = new RelayCommand(SelectCalendarDates);
            SearchTransactionCommand = new RelayCommand(SearchTransaction);

            ShowTransactionDetailCommand = new RelayCommand(ShowTransactionDetail);
            SelectTransactionOptionsCommand = new RelayCommand(SelectTransactionOptions);
            SelectRefundOptionCommand = new RelayCommand(SelectRefundOption);
            SelectRefundItemCommand = new RelayCommand(SelectRefundItem);
            ProceedVoidOrderCommand = new RelayCommand(ProceedVoidOrder);
            ProceedFullRefundCommand = new RelayCommand(ProceedFullRefund);
            ProceedPartialRefundCommand = new RelayCommand(ProceedPartialRefund);
            ConfirmRefundCommand = new RelayCommand(ConfirmRefund);

            PressPassKeyPadCommand = new RelayCommand(PressPassKeyPad);
            ProceedSendReceiptCommand = new RelayCommand(ProceedSendReceipt);
            ProceedSendSMSReceiptCommand = new RelayCommand(ProceedSendSMSReceipt);
            HideReturnDetailViewCommand = new RelayCommand(HideReturnDetailView);
            ProceedConfirmDialogCommand = new RelayCommand(ProceedConfirmDialog);
            UpdateSalesReturnItemQtyCommand = new RelayCommand(UpdateSalesReturnItemQty);
            UpdateRefundItemOthersCommand = new RelayCommand(UpdateRefundItemOthers);
            ShowPartialRefundOrderReasonCommand = new RelayCommand(ShowPartialRefundOrderReason);

            SendToKitchenCommand = new RelayCommand(SendToKitchen);
            RetrySendToKitchenCommand = new RelayCommand(RetrySendToKitchen);
            LoadMoreTransactionsCommand = new RelayCommand(LoadMoreTransactions);

            ShowCreditPaymentModeDialogCommand = new RelayCommand(ShowCreditPaymentModeDialog);
            AddCreditPaymentCommand = new RelayCommand(AddCreditPayment);
            PrintCustomReceiptCommand = new RelayCommand(PrintCustomReceipt);
            ShowSendReceiptOptionDialogCommand = new RelayCommand(ShowSendReceiptOptionDialog);
            SelectSendReceiptOptionCommand = new RelayCommand(SelectSendReceiptOption);

            SaveCollectionFormCommand = new RelayCommand(SaveCollectionForm);
            
            OnlineTransactionDTOs = new ObservableCollection<TransactionDTO>();
            OnlineOrderItemDTOs = new ObservableCollection<OrderItemDTO>();
            OnlineReturnItemDTOs = new ObservableCollection<ReturnItemDTO>();
            
            ShowOnlineTransactionsViewCommand = new RelayCommand(ShowOnlineTransactionsView);
            OnlineSelectDateOptionsCommand = new RelayCommand(OnlineSelectDateOptions);
            OnlineSelectStatusOptionsCommand = new RelayCommand(OnlineSelectStatusOptions);
            OnlineLoadMoreTransactionsCommand = new RelayCommand(OnlineLoadMoreTransactions);
            OnlineSearchTransactionCommand = new RelayCommand(OnlineSearchTransaction);
            OnlineShowTransactionDetailCommand = new RelayCommand(OnlineShowTransactionDetail);
            OnlineHideReturnDetailViewCommand = new RelayCommand(OnlineHideReturnDetailView);
            OnlineSelectTransactionOptionsCommand = new RelayCommand(OnlineSelectTransactionOptions);

            CheckEldezaQrisPaymentCommand = new RelayCommand(CheckEldezaQrisPayment);
            CloseQRISCommand = new RelayCommand(CloseQRISC);
            PrintPaymentQRCodeCommand = new RelayCommand(PrintPaymentQRCode);

            // One EDCManager per view model instance.
            EDCManager = new EDCManager();

            // Any exception from the PosExplorer constructor is swallowed here, and construction
            // of the view model carries on with POSDeviceExplorer left null.
            try
            {
                POSDeviceExplorer = new PosExplorer();
            }
            catch { }

            SelStartDate = DateTime.Today;
            SelEndDate = DateTime.Today;
            // When this line runs, SelCalendarEndDate still holds default(DateTime), which is the
            // minimum value, so the start setter also sets the end to today. The next line then
            // sets the same value again.
            SelCalendarStartDate = DateTime.Today;
            SelCalendarEndDate = DateTime.Today;

            // Both SelStartDate and SelEndDate are set by now, so the title can be raised once for
            // the pair.
            HasTransaction = false;
            RaisePropertyChanged("SelDatesTitle");

            OnlineSelStartDate = DateTime.Today;
            OnlineSelEndDate = DateTime.Today;
            // The online filter starts on today's date and on the entry labelled with
            // Resources.all_transactions.
            OnlineSelStatus = new OrderStatusDTO() { Id = "", Name = Resources.all_transactions };
            RaisePropertyChanged("OnlineSelDatesTitle");

            // These two labels come from Resources, while the send-receipt labels below are fixed
            // English strings.
            ReceiptCustomOptions.Add(Resources.invoice);
            ReceiptCustomOptions.Add(Resources.delivery_order);

            SendReceiptOptions.Add("By SMS");
            SendReceiptOptions.Add("By WhatsApp");

            // Four statuses with single-letter Ids and resource-based names, added in this order,
            // which is the order a bound list shows them.
            CollectionStatuses.Add(new CollectionStatus() { Id = "A", Name = Resources.received });
            CollectionStatuses.Add(new CollectionStatus() { Id = "S", Name = Resources.on_progress });
            CollectionStatuses.Add(new CollectionStatus() { Id = "T", Name = Resources.ready_for_collection });
            CollectionStatuses.Add(new CollectionStatus() { Id = "Z", Name = Resources.collected });

            TimeTextDTOs = new ObservableCollection<TimeTextDTO>();
            // 24 hours - 12 of 5 menit
            for (int H = 0; H < 24; H++)
            {
                // 24 hours times 12 steps gives 288 entries. For example, H = 13 and M = 7 give M5
                // = 35 and the text "13:35".
                for (int M = 0; M < 12; M++)
                {
                    int M5 = (M * 5);

                    // The date is fixed so that only the time of day differs between entries;
                    // "HH:mm" gives 24-hour text with leading zeros, such as "09:05".
                    DateTime time = new DateTime(1900, 1, 1, H, M5, 0);
                    TimeTextDTOs.Add(new TimeTextDTO() { Time = time, Text = time.ToString("HH:mm") });
                }
            }

        }

        /// <summary>
        /// Reloads the lists and restores the selection each time the screen comes back, with every
        /// step inside one try, so a failure stops the remaining steps and only its message is
        /// shown.
        /// </summary>
        public void OnResume()
        {
            try
            {
                LoadPaymentModes();
                LoadLocalProductGroups();

                // This relies on LoadPaymentModes having run first. With no payment modes,
                // PaymentModes[0] throws, the catch below shows the message, and the printer and
                // transaction loading after it does not run.
                if (SelPaymentMode == null)
                {
                    SelPaymentMode = PaymentModes[0];
                }

                LoadPrinters();

                LoadTransactions(true);

                // The sales order is checked first, so when both a sales order and a sales return
                // are selected, the return is ignored here.
                if (SelSalesOrder != null)
                {
                    // Matches the order's PaymentModeId against the loaded modes. FirstOrDefault
                    // yields null when none matches, and that null is what FromSalesOrder
                    // receives.
                    PaymentMode paymentMode = PaymentModes.Where(X => X.Id == SelSalesOrder.PaymentModeId).FirstOrDefault();
                    SelTransactionDTO = TransactionDTO.FromSalesOrder(Store, paymentMode, SelSalesOrder);
                }
                else if (SelSalesReturn != null)
                {
                    SelTransactionDTO = TransactionDTO.FromSalesReturn(Store, SelSalesReturn);
                }
                else
                {
                    // Reached only when neither a sales order nor a sales return is selected; both
                    // are set to null through their setters before the new ones are constructed.
                    SelSalesOrder = null;
                    SelSalesReturn = null;

                    ConstructSalesOrder();
                    ConstructSalesReturn();
                }
            }
            catch (Exception e)
            {
                // Shows only the exception message; the stack trace and the type are not shown.
                showError(e.Message);
            }
        }


        #region Qris
        /// <summary>
        /// State for the QR payment display, with the code kept both as a WriteableBitmap and as an
        /// ImageSource next to their string and URL fields.
        /// </summary>
        private object _paymentFormView;
        private WriteableBitmap _paymentQRCode;
        private ImageSource _newPaymentQRCode;

        private string _newPaymentQRCodeUrl;

        private string _socketCustomerDisplayIPAddress;
        private string _paymentQRString;
        private string _paymentQRUrl;
        private DateTime _startTime;
        /// <summary>
        /// Starts false, like the Eldeza QRIS visibility flags below.
        /// </summary>
        private bool _OnQrisPay = false;
        private string _qrisCheckstr;
        private string _eldezaQrisPaymentInfo;
        private string _eldezaQrisCheckstr;

        private string _paymentModeEldezaQrisReady;
        private bool _paymentModeEldezaQrisVisible;
        private bool _paymentModeEldezaQrisQRCodeVisible;
        private string _fTotalAmountWithExtraCharge;

        #endregion
    }
}
