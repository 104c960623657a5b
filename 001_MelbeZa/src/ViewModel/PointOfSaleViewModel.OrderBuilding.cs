using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using RestSharp;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using MelbeZa.RestResult;
using Customer = MelbeZa.Model.db.Customer;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// Building an order on the POS page: browsing and adding products, editing lines, discounts,
    /// service charge and tax, order attributes, voids, held orders, split and combine, customers
    /// with their points, deposits and referral, and the table layout.
    /// </summary>
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        #region Tags

        // Supervisor PIN tags: the action ValidatePassKey resumes once the PIN is accepted.
        private const int TAG_SPV_PIN_VOID_ORDER = 1;
        private const int TAG_SPV_PIN_VOID_ORDER_ITEM = 2;
        private const int TAG_SPV_PIN_NEW_CUSTOMER = 3;
        private const int TAG_SPV_PIN_EDIT_CUSTOMER = 4;
        private const int TAG_SPV_PIN_DELETE_CUSTOMER = 5;
        private const int TAG_SPV_PIN_ORDER_DISCOUNT = 6;
        private const int TAG_SPV_PIN_ORDER_ITEM_DISCOUNT = 7;
        private const int TAG_SPV_PIN_ORDER_ITEM_EDIT_QTY = 8;
        private const int TAG_SPV_PIN_APPLY_REMOVE_TAX = 9;
        private const int TAG_SPV_PIN_APPLY_REMOVE_SERVICE_CHARGE = 10;
        private const int TAG_SPV_PIN_CHANGE_SERVICE_CHARGE = 11;
        private const int TAG_SPV_PIN_PRINT_CHECK = 12;
        private const int TAG_SPV_PIN_RELOAD_SELF_ORDER = 13;
        private const int TAG_SPV_PIN_ORDER_REDEEMPOINT = 14;
        private const int TAG_SPV_PIN_ORDER_ITEM_REDEEMPOINT = 15;

        // Confirmation tags: the action ProceedConfirmDialog runs when the dialog is accepted.
        private const int TAG_CONFIRM_ADD_ORDERITEM = 101;
        private const int TAG_CONFIRM_UPDATE_ORDERITEM = 102;
        private const int TAG_CONFIRM_REMOVE_ORDERITEM_ADDON = 103;
        private const int TAG_CONFIRM_SET_CUSTOMER = 104;
        private const int TAG_CONFIRM_SELECT_CUSTOMER_FOR_SHIPPING = 105;
        private const int TAG_CONFIRM_DELETE_CUSTOMER = 106;
        private const int TAG_CONFIRM_APPLY_REMOVE_TAX = 107;
        private const int TAG_CONFIRM_SAVE_SHIPPING_INFO = 108;
        private const int TAG_CONFIRM_RELOAD_SELF_ORDER = 109;

        #endregion

        #region Fields

        private const int ProductLimit = 100;
        private const int CustomerLimit = 100;

        private DateTime _startTime;
        private CountryCode _countryCodeSelected;
        private bool _messageValid;

        private int _productPage;
        private int _comboItemIndex;
        private readonly List<CustomItem> _selectedCustomItems = new List<CustomItem>();

        private bool _isOpenOrderItemView;
        private bool _isOpenCustomerView;
        private bool _isOpenCustomerHistoryItemView;
        private bool _isOpenDiscountPadView;
        private bool _isOpenRestoLayoutView;
        private bool _isConfirmCustomer;
        private bool _isSavingCustomer;
        private bool _isCustomerOnline;
        private bool _orderItemIsDiscountPct;
        private bool _orderItemIsTakeAway;
        private int _barcodeQty = 1;
        private int _totalGuest;
        private int _selectedCustomItemsCount;
        private string _barcode;
        private string _confirmText;
        private string _searchCustomerText;
        private string _orderItemQty;
        private string _orderItemPrice;
        private string _orderItemDiscount;
        private string _orderItemSerialNo;
        private string _orderItemNotes;
        private string _splitQty;
        private string _localHeldOrderTitle;
        private string _strOTPHeader;
        private string _userSPV;
        private string _userSPVEmail;
        private string _customerName;
        private string _customerMemberNo;
        private string _customerEmail;
        private string _customerPhone;
        private string _customerAddress;
        private string _customerPostalCode;
        private string _customerNotes;
        private DateTime _customerDOB = DateTime.Today;
        private Gender _selCustomerGender;
        private CustomerType _selCustomerType;
        private Customer _selCustomer;
        private string _shippingTo;
        private string _shippingPhone;
        private string _shippingAddress;
        private string _shippingPostalCode;
        private string _dropshipSenderName;
        private string _dropshipStoreName;
        private string _dropshipPhone;
        private decimal _shippingCostFormAmount;
        private Country _selCountry;
        private State _selState;
        private City _selCity;
        private Subdistrict _selSubdistrict;
        private ShippingCostCalculationMode _selShippingCostCalculationMode;
        private ProductGroupDTO _selProductGroupDTO;
        private RestoLayout _selRestoLayout;
        private DiscountVoucher _selItemDiscountVoucher;

        #endregion

        #region Properties

        public string AppVersion { get; set; }
        public PosExplorer POSDeviceExplorer { get; set; }
        public DiscountPadView DiscountPadView { get; set; }
        public ScrollViewer ScrollViewerRestoLayout { get; set; }
        private RestClient RestClient => new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

        public RelayCommand ShowRefferalCommand { get; set; }
        public RelayCommand DeleteRefferalCommand { get; set; }
        public RelayCommand ShowLocalHeldOrdersDialogCommand => new RelayCommand(p => LoadLocalHeldOrders(false, true));

        public ObservableCollection<ProductVariant> ProductVariants { get; set; }
        public List<decimal> ListQtyOptions { get; set; }
        public List<decimal> ListSplitQtyOptions { get; set; }
        public List<int> ListTotalGuestOptions { get; set; }
        public List<Gender> CustomerGenders { get; set; }

        public bool IsViewProduct { get; set; }
        public bool ViewNumberOn { get; set; }
        public bool NotOnConfirmed { get; set; }
        public bool ShowConfirmed { get; set; }
        public bool IsDepositEmpty { get; set; }
        public bool IsSearchCustomerOnline { get; set; }
        public bool IsRefferal { get; set; }
        public bool ByBarcode { get; set; }
        public bool IsItemDiscountManual { get; set; }
        public bool OrderItemUpdateWithClose { get; set; }
        public bool IsNewTargetOrder { get; set; }
        public string SearchText { get; set; }
        public decimal SelQty { get; set; }
        public decimal CustomerPointBalance { get; set; }

        public ProductDTO SelProductDTO { get; set; }
        public Product SelProduct { get; set; }
        public ProductVariant SelProductVariant { get; set; }
        public ProductCombo SelProductCombo { get; set; }
        public ServedBy SelServedBy { get; set; }
        public SalesOrderItemAddOn SalesOrderItemAddOn { get; set; }
        public TransactionDTO SelCustomerTransactionDTO { get; set; }
        public HeldOrderDTO SelHeldOrder { get; set; }
        public HeldOrderDTO SelLocalHeldOrder { get; set; }
        public HeldOrderDTO SelHeldOrderForChangeTable { get; set; }
        public HeldOrderDTO SelSplitTargetOrder { get; set; }
        public SalesOrder TargetOrder { get; set; }
        public RestoLayoutItem SelRestoLayoutItem { get; set; }
        public ShippingTariff SelShippingTariff { get; set; }

        /// <summary>
        /// Held orders other than the open one, as LoadHeldOrders last found them.
        /// </summary>
        public int HeldOrderCount => HeldOrders.Count;

        public bool IsOpenOrderItemView
        {
            get { return _isOpenOrderItemView; }
            set { this.MutateVerbose(ref _isOpenOrderItemView, value, RaisePropertyChanged()); }
        }

        public bool IsOpenCustomerView
        {
            get { return _isOpenCustomerView; }
            set { this.MutateVerbose(ref _isOpenCustomerView, value, RaisePropertyChanged()); }
        }

        public bool IsOpenCustomerHistoryItemView
        {
            get { return _isOpenCustomerHistoryItemView; }
            set { this.MutateVerbose(ref _isOpenCustomerHistoryItemView, value, RaisePropertyChanged()); }
        }

        public bool IsOpenDiscountPadView
        {
            get { return _isOpenDiscountPadView; }
            set { this.MutateVerbose(ref _isOpenDiscountPadView, value, RaisePropertyChanged()); }
        }

        public bool IsOpenRestoLayoutView
        {
            get { return _isOpenRestoLayoutView; }
            set { this.MutateVerbose(ref _isOpenRestoLayoutView, value, RaisePropertyChanged()); }
        }

        public bool IsConfirmCustomer
        {
            get { return _isConfirmCustomer; }
            set { this.MutateVerbose(ref _isConfirmCustomer, value, RaisePropertyChanged()); }
        }

        public bool IsSavingCustomer
        {
            get { return _isSavingCustomer; }
            set { this.MutateVerbose(ref _isSavingCustomer, value, RaisePropertyChanged()); }
        }

        public bool IsCustomerOnline
        {
            get { return _isCustomerOnline; }
            set { this.MutateVerbose(ref _isCustomerOnline, value, RaisePropertyChanged()); }
        }

        public string ConfirmText
        {
            get { return _confirmText; }
            set { this.MutateVerbose(ref _confirmText, value, RaisePropertyChanged()); }
        }

        public string Barcode
        {
            get { return _barcode; }
            set { this.MutateVerbose(ref _barcode, value, RaisePropertyChanged()); }
        }

        public int BarcodeQty
        {
            get { return _barcodeQty; }
            set { this.MutateVerbose(ref _barcodeQty, value, RaisePropertyChanged()); }
        }

        public int TotalGuest
        {
            get { return _totalGuest; }
            set { this.MutateVerbose(ref _totalGuest, value, RaisePropertyChanged()); }
        }

        public int SelectedCustomItemsCount
        {
            get { return _selectedCustomItemsCount; }
            set { this.MutateVerbose(ref _selectedCustomItemsCount, value, RaisePropertyChanged()); }
        }

        public string SearchCustomerText
        {
            get { return _searchCustomerText; }
            set { this.MutateVerbose(ref _searchCustomerText, value, RaisePropertyChanged()); }
        }

        public string OrderItemQty
        {
            get { return _orderItemQty; }
            set { this.MutateVerbose(ref _orderItemQty, value, RaisePropertyChanged()); }
        }

        public string OrderItemPrice
        {
            get { return _orderItemPrice; }
            set { this.MutateVerbose(ref _orderItemPrice, value, RaisePropertyChanged()); }
        }

        public string OrderItemDiscount
        {
            get { return _orderItemDiscount; }
            set { this.MutateVerbose(ref _orderItemDiscount, value, RaisePropertyChanged()); }
        }

        public bool OrderItemIsDiscountPct
        {
            get { return _orderItemIsDiscountPct; }
            set { this.MutateVerbose(ref _orderItemIsDiscountPct, value, RaisePropertyChanged()); }
        }

        public string OrderItemSerialNo
        {
            get { return _orderItemSerialNo; }
            set { this.MutateVerbose(ref _orderItemSerialNo, value, RaisePropertyChanged()); }
        }

        public string OrderItemNotes
        {
            get { return _orderItemNotes; }
            set { this.MutateVerbose(ref _orderItemNotes, value, RaisePropertyChanged()); }
        }

        public bool OrderItemIsTakeAway
        {
            get { return _orderItemIsTakeAway; }
            set { this.MutateVerbose(ref _orderItemIsTakeAway, value, RaisePropertyChanged()); }
        }

        public DiscountVoucher SelItemDiscountVoucher
        {
            get { return _selItemDiscountVoucher; }
            set { this.MutateVerbose(ref _selItemDiscountVoucher, value, RaisePropertyChanged()); }
        }

        public string SplitQty
        {
            get { return _splitQty; }
            set { this.MutateVerbose(ref _splitQty, value, RaisePropertyChanged()); }
        }

        public string LocalHeldOrderTitle
        {
            get { return _localHeldOrderTitle; }
            set { this.MutateVerbose(ref _localHeldOrderTitle, value, RaisePropertyChanged()); }
        }

        public string StrOTPHeader
        {
            get { return _strOTPHeader; }
            set { this.MutateVerbose(ref _strOTPHeader, value, RaisePropertyChanged()); }
        }

        public string UserSPV
        {
            get { return _userSPV; }
            set { this.MutateVerbose(ref _userSPV, value, RaisePropertyChanged()); }
        }

        public string UserSPVEmail
        {
            get { return _userSPVEmail; }
            set { this.MutateVerbose(ref _userSPVEmail, value, RaisePropertyChanged()); }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { this.MutateVerbose(ref _customerName, value, RaisePropertyChanged()); }
        }

        public string CustomerMemberNo
        {
            get { return _customerMemberNo; }
            set { this.MutateVerbose(ref _customerMemberNo, value, RaisePropertyChanged()); }
        }

        public string CustomerEmail
        {
            get { return _customerEmail; }
            set { this.MutateVerbose(ref _customerEmail, value, RaisePropertyChanged()); }
        }

        public string CustomerPhone
        {
            get { return _customerPhone; }
            set { this.MutateVerbose(ref _customerPhone, value, RaisePropertyChanged()); }
        }

        public string CustomerAddress
        {
            get { return _customerAddress; }
            set { this.MutateVerbose(ref _customerAddress, value, RaisePropertyChanged()); }
        }

        public string CustomerPostalCode
        {
            get { return _customerPostalCode; }
            set { this.MutateVerbose(ref _customerPostalCode, value, RaisePropertyChanged()); }
        }

        public string CustomerNotes
        {
            get { return _customerNotes; }
            set { this.MutateVerbose(ref _customerNotes, value, RaisePropertyChanged()); }
        }

        public DateTime CustomerDOB
        {
            get { return _customerDOB; }
            set { this.MutateVerbose(ref _customerDOB, value, RaisePropertyChanged()); }
        }

        public Gender SelCustomerGender
        {
            get { return _selCustomerGender; }
            set { this.MutateVerbose(ref _selCustomerGender, value, RaisePropertyChanged()); }
        }

        public CustomerType SelCustomerType
        {
            get { return _selCustomerType; }
            set { this.MutateVerbose(ref _selCustomerType, value, RaisePropertyChanged()); }
        }

        public Customer SelCustomer
        {
            get { return _selCustomer; }
            set { this.MutateVerbose(ref _selCustomer, value, RaisePropertyChanged()); }
        }

        public string ShippingTo
        {
            get { return _shippingTo; }
            set { this.MutateVerbose(ref _shippingTo, value, RaisePropertyChanged()); }
        }

        public string ShippingPhone
        {
            get { return _shippingPhone; }
            set { this.MutateVerbose(ref _shippingPhone, value, RaisePropertyChanged()); }
        }

        public string ShippingAddress
        {
            get { return _shippingAddress; }
            set { this.MutateVerbose(ref _shippingAddress, value, RaisePropertyChanged()); }
        }

        public string ShippingPostalCode
        {
            get { return _shippingPostalCode; }
            set { this.MutateVerbose(ref _shippingPostalCode, value, RaisePropertyChanged()); }
        }

        public string DropshipSenderName
        {
            get { return _dropshipSenderName; }
            set { this.MutateVerbose(ref _dropshipSenderName, value, RaisePropertyChanged()); }
        }

        public string DropshipStoreName
        {
            get { return _dropshipStoreName; }
            set { this.MutateVerbose(ref _dropshipStoreName, value, RaisePropertyChanged()); }
        }

        public string DropshipPhone
        {
            get { return _dropshipPhone; }
            set { this.MutateVerbose(ref _dropshipPhone, value, RaisePropertyChanged()); }
        }

        public decimal ShippingCostFormAmount
        {
            get { return _shippingCostFormAmount; }
            set { this.MutateVerbose(ref _shippingCostFormAmount, value, RaisePropertyChanged()); }
        }

        public ShippingCostCalculationMode SelShippingCostCalculationMode
        {
            get { return _selShippingCostCalculationMode; }
            set { this.MutateVerbose(ref _selShippingCostCalculationMode, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Picking a country lists its states, a state its cities, a city its subdistricts; each
        /// pick clears the levels below, so the shipping and customer forms never mix places.
        /// </summary>
        public Country SelCountry
        {
            get { return _selCountry; }
            set
            {
                this.MutateVerbose(ref _selCountry, value, RaisePropertyChanged());
                States.Clear();
                if (value != null)
                    DataAccess.Instance.GetActiveStates(value.Id).ForEach(States.Add);
            }
        }

        public State SelState
        {
            get { return _selState; }
            set
            {
                this.MutateVerbose(ref _selState, value, RaisePropertyChanged());
                Cities.Clear();
                if (value != null)
                    DataAccess.Instance.GetActiveCities(value.Id).ForEach(Cities.Add);
            }
        }

        public City SelCity
        {
            get { return _selCity; }
            set
            {
                this.MutateVerbose(ref _selCity, value, RaisePropertyChanged());
                Subdistricts.Clear();
                if (value != null)
                    DataAccess.Instance.GetActiveSubdistricts(value.Id).ForEach(Subdistricts.Add);
            }
        }

        public Subdistrict SelSubdistrict
        {
            get { return _selSubdistrict; }
            set { this.MutateVerbose(ref _selSubdistrict, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Picking a group ends a product search, so the group's products are listed next.
        /// </summary>
        public ProductGroupDTO SelProductGroupDTO
        {
            get { return _selProductGroupDTO; }
            set
            {
                this.MutateVerbose(ref _selProductGroupDTO, value, RaisePropertyChanged());
                SearchText = null;
            }
        }

        public RestoLayout SelRestoLayout
        {
            get { return _selRestoLayout; }
            set { this.MutateVerbose(ref _selRestoLayout, value, RaisePropertyChanged()); }
        }

        #endregion

        #region Page life

        /// <summary>
        /// The page is shown again (or a sync finished): reload what the sync may have changed,
        /// the open order included, and resume polling for self-orders.
        /// </summary>
        public void OnResume()
        {
            try
            {
                LoadProductGroups();
                LoadProducts(true, false);
                if (SalesOrder != null)
                    SalesOrder = DataAccess.Instance.GetSalesOrderById(SalesOrder.Id);
                LoadHeldOrders();
                RefreshOrderView(false);
                StartSelfOrderSyncTimer();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        public void OnPause()
        {
            StopSelfOrderSyncTimer();
        }

        /// <summary>
        /// The page's one timer polls for self-orders; OnPause stops it and OnResume starts it again.
        /// </summary>
        private void InitDispatcherTimers()
        {
            StartSelfOrderSyncTimer();
        }

        private void InitializeUnitMeasurement()
        {
            UomComboxSelected = null;
        }

        public void showWarning(string message)
        {
            if (MainViewModel != null)
            {
                MainViewModel.SnackbarBackground = "#F57C00";
                MainViewModel.SnackbarForeground = "#FFFFFF";
            }
            MessageQueue?.Enqueue(message);
        }

        /// <summary>
        /// Redraws the order list from SalesOrder: one row per active line, then the summary rows
        /// (discount, service charge and tax rows open their own editors when tapped). SalesOrder,
        /// SalesOrderItem and the deposit balance are plain properties, so their bindings are
        /// refreshed here. syncFS also sends the order to the customer-facing screen.
        /// </summary>
        private void RefreshOrderView(bool syncFS)
        {
            OrderItemDTOs.Clear();
            if (SalesOrder != null)
            {
                int no = 0;
                foreach (SalesOrderItem item in SalesOrder.ActiveOrderItems)
                {
                    var additional = new List<string>();
                    if (item.OrderItemProducts != null)
                        additional.AddRange(item.OrderItemProducts.Select(p => $"- {p.ItemName}"));
                    if (item.OrderItemAddons != null)
                        additional.AddRange(item.OrderItemAddons.Select(a => $"+ {a.Name}"));
                    if (!string.IsNullOrEmpty(item.FNote))
                        additional.Add(item.FNote);
                    OrderItemDTOs.Add(new OrderItemDTO
                    {
                        No = (++no).ToString(),
                        IsViewNumber = ViewNumberOn,
                        ItemName = string.IsNullOrEmpty(item.ItemVariantName) ? item.ItemName : $"{item.ItemName} ({item.ItemVariantName})",
                        FQty = item.FQty,
                        FPrice = item.FPrice,
                        FAddOnPrice = item.HasAddOnPrice ? item.FAddOnPrice : null,
                        HasDiscount = item.DiscountAmount > 0,
                        FDiscount = item.DiscountAmount > 0 ? $"-{item.FDiscountAmount}" : null,
                        FAmount = item.FAmount,
                        Additional = string.Join("\n", additional),
                        UomMessage = item.UomError ?? "",
                        OrderItem = item
                    });
                }

                AddSummaryRow(Resources.subtotal, SalesOrder.FOrderAmount);
                OrderItemDTOs.Add(new OrderItemDTO
                {
                    ItemName = string.IsNullOrEmpty(SalesOrder.DiscountName) ? Resources.discount : SalesOrder.DiscountName,
                    FAmount = $"-{SalesOrder.FDiscountAmount}",
                    HasDiscount = true
                });
                if (SalesOrder.RedeemedAmount > 0)
                    AddSummaryRow(Resources.redeemed_points, $"-{SalesOrder.FRedeemedAmount}");
                if (Store.ServiceChargeOptional || SalesOrder.ServiceChargeRate > 0)
                    OrderItemDTOs.Add(new OrderItemDTO
                    {
                        ItemName = $"{(string.IsNullOrEmpty(Store.ServiceChargeName) ? Resources.service_charge : Store.ServiceChargeName)} ({SalesOrder.FServiceChargePercent}%)",
                        FAmount = SalesOrder.FServiceChargeAmount,
                        IsServiceCharge = true
                    });
                if (Store.TaxOptional || SalesOrder.TaxRate > 0)
                    OrderItemDTOs.Add(new OrderItemDTO
                    {
                        ItemName = $"{(string.IsNullOrEmpty(Store.TaxName) ? Resources.tax : Store.TaxName)} ({SalesOrder.FTaxPercent}%)",
                        FAmount = SalesOrder.FTaxAmount,
                        IsTax = true
                    });
                if (SalesOrder.ShippingCost > 0)
                    AddSummaryRow(Resources.shipping, SalesOrder.FShippingCost);
                if (SalesOrder.RoundedAmount != 0)
                    AddSummaryRow(Resources.rounding, SalesOrder.FRoundedAmount);
                AddSummaryRow(Resources.grand_total, SalesOrder.FTotalAmount);
            }

            RaisePropertyChanged(nameof(SalesOrder));
            RaisePropertyChanged(nameof(SalesOrderItem));
            RaisePropertyChanged(nameof(CustomerDepositBalance));

            if (syncFS)
                PostingToCustomerDisplaySocket();
        }

        private void AddSummaryRow(string title, string amount)
        {
            OrderItemDTOs.Add(new OrderItemDTO { ItemName = title, FAmount = amount });
        }

        #endregion

        #region New order and void

        /// <summary>
        /// Starts an empty order. In resto mode an open order whose lines have not gone to the
        /// kitchen yet asks first whether to send them.
        /// </summary>
        public void NewOrder(object parameter)
        {
            try
            {
                if (Store.RestoMode && SalesOrder != null && !SalesOrder.IsPaid &&
                    (SalesOrder.CreatedAt.CompareTo(SalesOrder.PostedAt) >= 0 ? SalesOrder.ActiveOrderItems.Count : SalesOrder.AdditionalOrderItems.Count) > 0)
                {
                    ShowConfirmNewOrderSendKitchenDialog();
                    return;
                }

                SalesOrder = null;
                SalesOrderItem = null;
                SelCustomer = null;
                SelCustomerDetail = null;
                IsOpenPaymentCompletedView = false;
                IsOpenPaymentModesView = false;
                IsOpenOrderItemView = false;
                IsOpenDiscountPadView = false;
                IsOpenCustomerView = false;
                VisibilityWSO = false;
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the current order as it is (held, or paid) and starts an empty one.
        /// </summary>
        private void NewOrderWithReset(object parameter)
        {
            SalesOrder = null;
            NewOrder(parameter);
        }

        private void ShowVoidOrderDialog(object parameter)
        {
            if (SalesOrder == null)
                return;

            if (!(parameter is bool) && Store.IsPassKeyUnpaidRequired)
            {
                ShowSupervisorPINDialog(TAG_SPV_PIN_VOID_ORDER);
                return;
            }

            DialogTitle = Resources.ask_void_order_reason;
            MainViewModel.DialogView = new VoidOrderDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void ProceedVoidOrder(object parameter)
        {
            try
            {
                string reason = parameter as string;
                if (string.IsNullOrWhiteSpace(reason))
                {
                    showError(string.Format(Resources.field_required, Resources.reason));
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                DataAccess.Instance.RemoveSalesOrder(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, reason);
                SalesOrder = null;
                NewOrder(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Voids SalesOrderItem. A line that was never saved (a serial item still being filled in)
        /// is only dropped from the item view.
        /// </summary>
        private void ShowVoidOrderItemDialog(object parameter)
        {
            if (SalesOrderItem == null)
                return;

            if (!SalesOrderItem.IsSaved)
            {
                CloseOrderItemView(null);
                return;
            }

            if (!(parameter is bool) && Store.IsPassKeyUnpaidRequired)
            {
                ShowSupervisorPINDialog(TAG_SPV_PIN_VOID_ORDER_ITEM);
                return;
            }

            DialogTitle = Resources.ask_void_item_reason;
            MainViewModel.DialogView = new VoidOrderItemDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void ProceedVoidOrderItem(object parameter)
        {
            try
            {
                string reason = parameter as string;
                if (string.IsNullOrWhiteSpace(reason))
                {
                    showError(string.Format(Resources.field_required, Resources.reason));
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                string orderId = SalesOrder.Id;
                // VoidOrderItem answers null when it rolled back; the order is then reloaded as
                // stored.
                SalesOrder = DataAccess.Instance.VoidOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SalesOrderItem, reason);
                if (SalesOrder == null)
                {
                    SalesOrder = DataAccess.Instance.GetSalesOrderById(orderId);
                    showError(Resources.error_unknown_error);
                }
                else if (SalesOrder.RedeemedPoints > 0)
                {
                    SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
                }
                ValidItemDiscountVouchers(true);
                SalesOrderItem = null;
                IsOpenOrderItemView = false;
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        #endregion

        #region Products

        /// <summary>
        /// The groups beside the product list: all products, the recommended (popular) ones and
        /// the combos as pseudo groups 0, -1 and -2, then each active group with its children
        /// listed under it in place of the parent.
        /// </summary>
        private void LoadProductGroups()
        {
            ProductGroupDTOs.Clear();
            ProductGroupDTOs.Add(new ProductGroupDTO { Id = 0, Name = Resources.all_categories });
            if (DataAccess.Instance.HasActiveProductPopular(Store.Id))
                ProductGroupDTOs.Add(new ProductGroupDTO { Id = -1, Name = Resources.recommended });
            if (DataAccess.Instance.HasActiveProductCombo(Store.Id))
                ProductGroupDTOs.Add(new ProductGroupDTO { Id = -2, Name = Resources.combos });

            int color = 0;
            foreach (ProductGroup root in DataAccess.Instance.GetActiveRootProductGroups(Store.Id))
            {
                var children = DataAccess.Instance.GetActiveProductGroupsByParent(Store.Id, root.Id);
                var groups = children.Count > 0 ? children : new List<ProductGroup> { root };
                foreach (ProductGroup group in groups)
                    ProductGroupDTOs.Add(new ProductGroupDTO
                    {
                        Id = group.Id,
                        Name = group.Name,
                        ParentName = children.Count > 0 ? root.Name : null,
                        IconContent = Utility.GetFirstTwoChars(root.Name),
                        IconBackground = Utility.GetMaterialColor(color++)
                    });
            }

            if (SelProductGroupDTO == null || !ProductGroupDTOs.Any(g => g.Id == SelProductGroupDTO.Id))
                _selProductGroupDTO = ProductGroupDTOs[0];
            RaisePropertyChanged(nameof(SelProductGroupDTO));
        }

        /// <summary>
        /// Fills the product tiles for the search text, or else for the selected group. A refresh
        /// starts again from the first page; otherwise the next page is appended.
        /// </summary>
        private void LoadProducts(bool refresh, bool showLoading)
        {
            try
            {
                if (showLoading)
                {
                    LoadingText = Resources.loading_product_data_;
                    MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                    MainViewModel.IsDialogCloseOnClickAway = false;
                    MainViewModel.IsDialogOpen = true;
                }

                if (refresh)
                {
                    ProductDTOs.Clear();
                    _productPage = 0;
                }
                else
                {
                    _productPage++;
                }

                int offset = _productPage * ProductLimit;
                bool hideQty = Store.HideStock;
                var products = new List<Product>();
                var variants = new List<ProductVariant>();
                var combos = new List<ProductCombo>();
                if (!string.IsNullOrEmpty(SearchText))
                {
                    products = DataAccess.Instance.GetActiveProductsBySearch(Store.Id, SearchText, ProductLimit, offset);
                    variants = DataAccess.Instance.GetActiveProductVariantsBySearch(Store.Id, SearchText, ProductLimit, offset);
                    combos = DataAccess.Instance.GetActiveProductCombosBySearch(Store.Id, SearchText, ProductLimit, offset);
                }
                else if (SelProductGroupDTO != null && SelProductGroupDTO.Id == -1)
                {
                    products = DataAccess.Instance.GetActiveProductsPopular(Store.Id, ProductLimit, offset);
                }
                else if (SelProductGroupDTO != null && SelProductGroupDTO.Id == -2)
                {
                    combos = DataAccess.Instance.GetActiveProductCombos(Store.Id, ProductLimit, offset);
                }
                else
                {
                    products = DataAccess.Instance.GetActiveProductsByGroup(Store.Id, SelProductGroupDTO?.Id ?? 0, ProductLimit, offset);
                }

                products.ForEach(p => ProductDTOs.Add(ProductDTO.FromProduct(p, hideQty, IsViewProduct)));
                variants.ForEach(v => ProductDTOs.Add(ProductDTO.FromProductVariant(v, hideQty, IsViewProduct)));
                combos.ForEach(c => ProductDTOs.Add(ProductDTO.FromProductCombo(c, hideQty, IsViewProduct)));
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
            finally
            {
                if (showLoading)
                    MainViewModel.IsDialogOpen = false;
            }
        }

        private void LoadMoreProducts(object parameter)
        {
            LoadProducts(false, false);
        }

        private void ShowProductGroupDialog(object parameter)
        {
            MainViewModel.DialogView = new ProductGroupDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void ShowProductVariantDialog()
        {
            ProductVariants.Clear();
            DataAccess.Instance.GetActiveProductVariants(SelProductDTO.Id).ForEach(ProductVariants.Add);
            DialogTitle = SelProductDTO.Name;
            MainViewModel.DialogView = new ProductVariantDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Adds qty of a product or variant after the stock check. A shortage either blocks with
        /// an alert or, where selling without stock is allowed, asks first; the add itself runs
        /// through ProceedConfirmDialog's TAG_CONFIRM_ADD_ORDERITEM branch in both cases. Products
        /// sold with a serial number reach the order through the line form instead, so serialNo
        /// is not stored here.
        /// </summary>
        private void ValidateAndAddOrderItemByProduct(Product product, ProductVariant productVariant, decimal qty, string serialNo, bool byBarcode)
        {
            ByBarcode = byBarcode;
            SelProduct = product;
            SelProductVariant = productVariant;
            SelProductCombo = null;
            ValidateStock validate = productVariant == null
                ? ValidateProductStock(product, qty)
                : ValidateOrderItemStock(DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), product, productVariant), qty);
            AddOrderItemAfterStockCheck(validate, qty);
        }

        private void ValidateAndAddOrderItemByProductCombo(ProductCombo productCombo, decimal qty, bool byBarcode)
        {
            ByBarcode = byBarcode;
            SelProduct = null;
            SelProductVariant = null;
            SelProductCombo = productCombo;
            var comboItem = DataAccess.Instance.InstantiateOrderItemByProductCombo(Store, MacAddress.GetPCUniqueNo(), productCombo, productCombo.ItemsDeserialize);
            AddOrderItemAfterStockCheck(ValidateOrderItemStock(comboItem, qty), qty);
        }

        private void AddOrderItemAfterStockCheck(ValidateStock validate, decimal qty)
        {
            if (SalesOrder != null && SalesOrder.IsPaid)
            {
                showError(Resources.error_add_item_to_paid_order);
                return;
            }

            SelQty = qty;
            if (validate == null || !validate.IsShortage)
            {
                ProceedConfirmDialog(TAG_CONFIRM_ADD_ORDERITEM);
            }
            else if (Store.DisallowSellNoStock)
            {
                ShowAlert(Resources.stock_not_enough, validate.Error ?? validate.Message);
            }
            else
            {
                ShowConfirmationDialog(TAG_CONFIRM_ADD_ORDERITEM, Resources.stock_not_enough, validate.Message);
            }
        }

        /// <summary>
        /// What is left of the stock shown in a shortage message: never below zero nor above what
        /// was asked for.
        /// </summary>
        private decimal Positive(decimal left, decimal asked)
        {
            return Math.Max(0, Math.Min(left, asked));
        }

        /// <summary>
        /// A product that keeps no stock of its own is limited by its materials (the variant's
        /// when it has any). Returns one line per material short for qty, or null when all suffice.
        /// </summary>
        private string ValidateProductMaterialByProduct(Product product, ProductVariant productVariant, decimal qty)
        {
            List<ProductMaterial> materials = productVariant?.ExtraDeserialize?.HasMaterial == true
                ? productVariant.ExtraDeserialize.Materials
                : product.ExtraDeserialize?.Materials;
            if (materials == null)
                return null;

            var errors = new List<string>();
            foreach (ProductMaterial material in materials)
            {
                Product materialProduct = DataAccess.Instance.GetProductById(material.MaterialProductId);
                if (materialProduct == null || !materialProduct.TrackInventory)
                    continue;

                ProductVariant materialVariant = material.MaterialProductVariantId > 0 ? DataAccess.Instance.GetProductVariantById(material.MaterialProductVariantId) : null;
                decimal left = materialVariant != null ? materialVariant.StockReady : materialProduct.StockReady;
                decimal needed = qty * (decimal)material.Qty;
                if (needed > left)
                    errors.Add(string.Format("{0} {1} {2} {3}", materialProduct.Name, materialVariant?.Name, Resources.left, NumberFormat.ToString(Positive(left, needed))));
            }
            return errors.Count > 0 ? string.Join("\n", errors) : null;
        }

        #endregion

        #region Custom items

        private void ShowCustomItemDialog(object parameter)
        {
            CustomItems.Clear();
            DataAccess.Instance.GetCustomItems(Store.Id).ForEach(CustomItems.Add);
            CancelCustomItemDialog(null);
            MainViewModel.DialogView = new CustomItemDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Toggles a remembered custom item in the selection; with single select the item fills
        /// the custom item form instead.
        /// </summary>
        private void SelectCustomItem(object parameter)
        {
            var customItem = (CustomItem)parameter;
            if (!_isCustomItemMultiSelect)
            {
                CustomItemName = customItem.Name;
                CustomItemPrice = customItem.Price;
                MainViewModel.IsDialogOpen = false;
                return;
            }

            if (!_selectedCustomItems.Remove(customItem))
                _selectedCustomItems.Add(customItem);
            SelectedCustomItemsCount = _selectedCustomItems.Count;
        }

        private void AddSelectedCustomItems(object parameter)
        {
            var customItems = _selectedCustomItems.ToList();
            CancelCustomItemDialog(null);
            foreach (CustomItem customItem in customItems)
            {
                CustomItemName = customItem.Name;
                CustomItemPrice = customItem.Price;
                AddOrderItemByCustom(null);
            }
        }

        /// <summary>
        /// Closes the dialog and clears its ticks and filter.
        /// </summary>
        private void CancelCustomItemDialog(object parameter)
        {
            MainViewModel.IsDialogOpen = false;
            _selectedCustomItems.Clear();
            SelectedCustomItemsCount = 0;
            FilteredCustomItems.Clear();
            foreach (CustomItem customItem in CustomItems)
                FilteredCustomItems.Add(customItem);
        }

        #endregion

        #region Order item

        /// <summary>
        /// Opens the editor for a line. A tapped summary row opens its own editor instead: the
        /// discount pad, or the service charge or tax options.
        /// </summary>
        private void ShowOrderItemView(object parameter)
        {
            if (parameter is OrderItemDTO dto)
            {
                if (dto.OrderItem == null)
                {
                    if (dto.IsServiceCharge)
                        ShowServiceChargeOptions();
                    else if (dto.IsTax)
                        ShowTaxOptions();
                    else if (dto.HasDiscount)
                        ShowDiscountPad();
                    return;
                }
                parameter = dto.OrderItem;
            }

            if (!(parameter is SalesOrderItem salesOrderItem))
                return;

            SalesOrderItem = salesOrderItem;
            // A promo's free line (its combo id is the promo's, negated) may take another variant.
            if (salesOrderItem.ProductComboId < 0 && !"REDEEMED".Equals(salesOrderItem.Note) && DataAccess.Instance.GetProductById(salesOrderItem.ProductId)?.HasVariant == true)
            {
                ProductVariants.Clear();
                DataAccess.Instance.GetActiveProductVariants(salesOrderItem.ProductId).ForEach(ProductVariants.Add);
                ProductVariants.Add(new ProductVariant { Id = 0, Name = Resources.remove_free_item });
                DialogTitle = salesOrderItem.ItemName;
                MainViewModel.DialogView = new FreeProductVariantDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
                return;
            }

            OrderItemNoteDTOs.Clear();
            OrderItemSerials.Clear();
            Product product = DataAccess.Instance.GetProductById(salesOrderItem.ProductId);
            if (product != null)
            {
                foreach (string note in (product.PredefinedOrderNotes ?? "").Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    OrderItemNoteDTOs.Add(new TextSelectDTO { Text = note.Trim() });
                foreach (string serial in (product.Serials ?? "").Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    OrderItemSerials.Add(serial.Trim());
            }

            ShowOrderItemDetailView(null);
            ShowOrderItemComboItemsView(null);
            ShowOrderItemAddOnsView(null);
            IsOpenCustomerView = false;
            IsOpenOrderItemView = true;
            RaisePropertyChanged(nameof(SalesOrderItem));
        }

        /// <summary>
        /// Fills the line form from SalesOrderItem; a percent discount shows as its percentage. The
        /// line's voucher is selected only while it is one of the POS's active vouchers (not an
        /// automatic promo or an expired one), where the line update looks it up.
        /// </summary>
        private void ShowOrderItemDetailView(object parameter)
        {
            if (SalesOrderItem == null)
                return;

            OrderItemQty = NumberFormat.ToString3(SalesOrderItem.Qty);
            OrderItemPrice = NumberFormat.ToString(SalesOrderItem.Price);
            OrderItemIsDiscountPct = SalesOrderItem.DiscountRate > 0;
            OrderItemDiscount = NumberFormat.ToString(OrderItemIsDiscountPct ? SalesOrderItem.DiscountRate * 100 : SalesOrderItem.DiscountAmount);
            OrderItemSerialNo = SalesOrderItem.SerialNo;
            OrderItemNotes = SalesOrderItem.FNote;
            OrderItemIsTakeAway = SalesOrderItem.IsTakeAway;
            long voucherId = SalesOrderItem.ExtraDeserialize.DiscountVoucherId;
            SelItemDiscountVoucher = voucherId != 0 ? DataAccess.Instance.GetActiveDiscountVouchers(Store.Id).FirstOrDefault(v => v.Id == voucherId) : null;
            IsItemDiscountManual = false;
        }

        private void ShowOrderItemComboItemsView(object parameter)
        {
            OrderItemProducts.Clear();
            SalesOrderItem?.OrderItemProducts?.ForEach(OrderItemProducts.Add);
        }

        private void ShowOrderItemAddOnsView(object parameter)
        {
            OrderItemAddOns.Clear();
            SalesOrderItem?.OrderItemAddons?.Where(a => !a.Deleted).ToList().ForEach(OrderItemAddOns.Add);
        }

        private void CloseOrderItemView(object parameter)
        {
            IsOpenOrderItemView = false;
        }

        /// <summary>
        /// Saves the line form. A changed discount or a lowered quantity of a saved line may need
        /// the supervisor PIN first; the PIN handler calls back with false.
        /// </summary>
        public void UpdateOrderItem(object parameter)
        {
            try
            {
                if (SalesOrderItem == null)
                    return;

                decimal qty = NumberFormat.ToDecimal(OrderItemQty);
                decimal price = NumberFormat.ToDecimal(OrderItemPrice);
                decimal discount = NumberFormat.ToDecimal(OrderItemDiscount);
                if (qty <= 0)
                {
                    showError(Resources.error_qty_zero);
                    return;
                }

                decimal discountRate = OrderItemIsDiscountPct ? discount / 100 : 0;
                decimal discountAmount = OrderItemIsDiscountPct ? 0 : discount;
                if (discountRate > 1 || discount < 0)
                {
                    showError(Resources.invalid_discount_percent);
                    return;
                }
                if (discountAmount > qty * (price + SalesOrderItem.AddonPrice))
                {
                    showError(Resources.invalid_discount_amount);
                    return;
                }

                if (!string.IsNullOrEmpty(OrderItemSerialNo) && SalesOrder != null &&
                    SalesOrder.ActiveOrderItems.Any(i => i.Id != SalesOrderItem.Id && OrderItemSerialNo.Equals(i.SerialNo)))
                {
                    showError(Resources.error_same_serial_no_added);
                    return;
                }

                if (!(parameter is bool))
                {
                    bool discountChanged = discountRate != SalesOrderItem.DiscountRate || (discountRate == 0 && discountAmount != SalesOrderItem.DiscountAmount);
                    if (discountChanged && Store.IsDiscountPassKeyRequired)
                    {
                        ShowSupervisorPassKeyDialog(TAG_SPV_PIN_ORDER_ITEM_DISCOUNT, Resources.discount_item);
                        return;
                    }
                    if (SalesOrderItem.IsSaved && qty < SalesOrderItem.Qty && Store.IsPassKeyUnpaidRequired)
                    {
                        ShowSupervisorPINDialog(TAG_SPV_PIN_ORDER_ITEM_EDIT_QTY);
                        return;
                    }
                }

                bool isTakeAway = Store.RestoMode && !Store.DisableDineIn && SalesOrder != null && "DINE-IN".Equals(SalesOrder.Remark) && OrderItemIsTakeAway;
                ValidateAndUpdateOrderItem(SalesOrderItem, price, qty, discountRate, discountAmount, OrderItemSerialNo, OrderItemNotes, isTakeAway, true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void UpdateOrderItemNotes(object parameter)
        {
            MainViewModel.IsDialogOpen = false;
            var notes = OrderItemNoteDTOs.Where(n => n.IsSelected).Select(n => n.Text).ToList();
            if (!string.IsNullOrEmpty(OrderItemNotes))
                notes.Insert(0, OrderItemNotes);
            OrderItemNotes = string.Join(", ", notes);
        }

        /// <summary>
        /// Offers the line's product add-ons; the checked ones are added by AddOrderItemAddOns.
        /// </summary>
        private void ShowProductAddOnDialog(object parameter)
        {
            Product product = SalesOrderItem == null ? null : DataAccess.Instance.GetProductById(SalesOrderItem.ProductId);
            if (product == null || !product.HasAddOn || string.IsNullOrEmpty(product.AddOns))
                return;

            ProductAddOns.Clear();
            product.ListAddOn.ForEach(ProductAddOns.Add);
            MainViewModel.DialogView = new ProductAddOnDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void AddOrderItemAddOns(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                var selected = ProductAddOns.Where(a => a.IsSelected).ToList();
                if (selected.Count == 0)
                    return;

                var order = SalesOrder;
                SalesOrderItem = DataAccess.Instance.AddOrderItemAddOns(Store, User, MacAddress.GetPCUniqueNo(), ref order, SalesOrderItem, selected);
                SalesOrder = order;
                ValidItemDiscountVouchers(true);
                ShowOrderItemAddOnsView(null);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void MinusQtyAddon(object parameter)
        {
            ChangeQtyAddon((SalesOrderItemAddOn)parameter, -1);
        }

        private void AddQtyAddon(object parameter)
        {
            ChangeQtyAddon((SalesOrderItemAddOn)parameter, 1);
        }

        /// <summary>
        /// A quantity of one cannot go lower here; removing the add-on is its own action.
        /// </summary>
        private void ChangeQtyAddon(SalesOrderItemAddOn addOn, int step)
        {
            try
            {
                decimal qty = (addOn.Qty > 0 ? addOn.Qty : 1) + step;
                if (qty < 1)
                    return;
                addOn.Qty = qty;
                var order = SalesOrder;
                SalesOrderItem = DataAccess.Instance.UpdateOrderItemAddOns(Store, User, MacAddress.GetPCUniqueNo(), ref order, SalesOrderItem, OrderItemAddOns.ToList());
                SalesOrder = order;
                ShowOrderItemAddOnsView(null);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void RemoveOrderItemAddOn(object parameter)
        {
            SalesOrderItemAddOn = (SalesOrderItemAddOn)parameter;
            ShowConfirmationDialog(TAG_CONFIRM_REMOVE_ORDERITEM_ADDON, Resources.remove, Resources.confirm_remove_item_);
        }

        /// <summary>
        /// Lists the choices for one slot of the combo line: the slot's own product and its
        /// replacements as the combo defines them.
        /// </summary>
        private void ShowComboItemReplacementsDialog(object parameter)
        {
            _comboItemIndex = OrderItemProducts.IndexOf((SalesOrderItemProduct)parameter);
            ProductCombo combo = DataAccess.Instance.GetProductComboById(SalesOrderItem.ProductComboId);
            List<ProductComboItem> slots = combo?.ItemsDeserialize;
            if (_comboItemIndex < 0 || slots == null || slots.Count <= _comboItemIndex)
                return;

            ProductComboItems.Clear();
            ProductComboItems.Add(slots[_comboItemIndex]);
            slots[_comboItemIndex].Replacements?.ForEach(ProductComboItems.Add);
            MainViewModel.DialogView = new ComboItemReplacementsDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SelectComboItemProductReplacement(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                var order = SalesOrder;
                SalesOrderItem = DataAccess.Instance.UpdateOrderItemComboItem(Store, User, MacAddress.GetPCUniqueNo(), ref order, SalesOrderItem, _comboItemIndex, (ProductComboItem)parameter);
                SalesOrder = order;
                ShowOrderItemComboItemsView(null);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        #endregion

        #region Discounts and vouchers

        /// <summary>
        /// The order discount pad, behind the discount pass key where the store asks for one.
        /// </summary>
        private void ShowDiscountPad()
        {
            if (SalesOrder == null)
                return;
            NumberKeyPadText = null;
            NumberKeyPadAmount = 0;
            if (Store.IsDiscountPassKeyRequired)
                ShowSupervisorPassKeyDialog(TAG_SPV_PIN_ORDER_DISCOUNT, Resources.discount_bill);
            else
                IsOpenDiscountPadView = true;
        }

        /// <summary>
        /// Discount approvals ask for the supervisor's OTP unless the store always uses the pass key.
        /// </summary>
        private void ShowSupervisorPassKeyDialog(int tag, string header)
        {
            if (Store.AlwaysPassKey)
                ShowSupervisorPINDialog(tag);
            else
                ShowSupervisorOTPDialog(tag, header);
        }

        /// <summary>
        /// Applies the amount typed on the discount pad: "%" takes it as a percentage of the
        /// order, anything else as an amount.
        /// </summary>
        private void UpdateDiscount(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;

                decimal value = NumberKeyPadAmount;
                decimal discountRate = 0;
                decimal discountAmount = 0;
                if ("%".Equals(parameter))
                {
                    if (value < 0 || value > 100)
                    {
                        showError(Resources.invalid_discount_percent);
                        return;
                    }
                    discountRate = value / 100;
                }
                else
                {
                    if (value < 0 || value > SalesOrder.OrderAmount)
                    {
                        showError(Resources.invalid_discount_amount);
                        return;
                    }
                    discountAmount = value;
                }

                SalesOrder = DataAccess.Instance.UpdateDiscount(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, discountRate, discountAmount);
                NumberKeyPadText = null;
                NumberKeyPadAmount = 0;
                IsOpenDiscountPadView = false;
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void LoadDiscountVoucher(object parameter)
        {
            DiscountVouchers.Clear();
            string code = parameter as string;
            foreach (DiscountVoucher voucher in DataAccess.Instance.GetActiveDiscountVouchers(Store.Id))
            {
                if (string.IsNullOrEmpty(code) || code.Equals(voucher.Code, StringComparison.OrdinalIgnoreCase))
                    DiscountVouchers.Add(voucher);
            }
        }

        private void ShowDiscountVoucherDialog(object parameter)
        {
            if (SalesOrder == null)
                return;
            LoadDiscountVoucher(null);
            DialogTitle = Resources.discount_voucher;
            MainViewModel.DialogView = new DiscountVoucherDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void ShowItemDiscountVoucherDialog(object parameter)
        {
            if (SalesOrderItem == null)
                return;
            LoadDiscountVoucher(null);
            DialogTitle = Resources.discount_item;
            MainViewModel.DialogView = new ItemDiscountVoucherDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// A percentage voucher takes its rate of the order, capped at its maximum; an amount
        /// voucher takes its amount, never more than the order.
        /// </summary>
        private void SelectDiscountVoucher(object parameter)
        {
            try
            {
                var voucher = (DiscountVoucher)parameter;
                string error = DiscountVoucherError(voucher, null);
                if (error != null)
                {
                    showError(error);
                    return;
                }

                decimal amount = voucher.DiscountRate > 0 ? SalesOrder.OrderAmount * voucher.DiscountRate : voucher.DiscountAmount;
                if (voucher.DiscountRate > 0 && voucher.MaxDiscountAmount > 0)
                    amount = Math.Min(amount, voucher.MaxDiscountAmount);
                amount = Math.Min(amount, SalesOrder.OrderAmount);

                MainViewModel.IsDialogOpen = false;
                IsOpenDiscountPadView = false;
                SalesOrder = DataAccess.Instance.UpdateDiscountVoucher(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, voucher, amount);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Applies the voucher to the open line as it stands; later edits of the line keep the
        /// voucher only while its discount is left as the voucher gave it.
        /// </summary>
        private void SelectItemDiscountVoucher(object parameter)
        {
            try
            {
                var voucher = (DiscountVoucher)parameter;
                string error = DiscountVoucherError(voucher, SalesOrderItem);
                if (error != null)
                {
                    showError(error);
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                string itemId = SalesOrderItem.Id;
                SalesOrder = DataAccess.Instance.UpdateOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SalesOrderItem, SalesOrderItem.Price, SalesOrderItem.Qty,
                    voucher.DiscountRate, voucher.DiscountRate > 0 ? 0 : voucher.DiscountAmount, SalesOrderItem.SerialNo, SalesOrderItem.FNote, SalesOrderItem.IsTakeAway, voucher);
                if (SalesOrder.RedeemedPoints > 0)
                    SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
                SalesOrderItem = SalesOrder.ActiveOrderItems.FirstOrDefault(i => i.Id == itemId) ?? SalesOrderItem;
                ShowOrderItemDetailView(null);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// After the customer or the lines change, item vouchers that no longer apply are taken
        /// off, and the order is recalculated.
        /// </summary>
        private void ValidItemDiscountVouchers(bool silent)
        {
            if (SalesOrder == null)
                return;

            string error = null;
            foreach (SalesOrderItem item in SalesOrder.ActiveOrderItems)
            {
                var extra = item.ExtraDeserialize;
                if (extra.DiscountVoucherId == 0 || extra.DiscountVoucherManually)
                    continue;
                DiscountVoucher voucher = DataAccess.Instance.GetDiscountVoucherById(extra.DiscountVoucherId);
                error = voucher == null ? Resources.discount_not_valid_type : DiscountVoucherError(voucher, item);
                if (error != null)
                    break;
            }

            if (error == null)
                return;
            SalesOrder = DataAccess.Instance.ResetDiscountVoucher(Store, SalesOrder, MacAddress.GetPCUniqueNo(), true);
            if (!silent)
                showWarning(error);
        }

        /// <summary>
        /// Why the voucher does not apply to the order (item null) or to one line, or null when it
        /// does: the customer it is meant for, the order type, the minimum order and, for a line,
        /// the product, combo and variant it covers.
        /// </summary>
        private string DiscountVoucherError(DiscountVoucher voucher, SalesOrderItem item)
        {
            if (!voucher.ValidForAllCustomers)
            {
                Customer customer = SalesOrder?.CustomerId > 0 ? DataAccess.Instance.GetCustomerById(SalesOrder.CustomerId) : null;
                if (customer == null || !(IdListContains(voucher.ValidCustomerIds, customer.Id) || IdListContains(voucher.ValidCustomerTypeIds, customer.CustomerTypeId)))
                    return $"{Resources.discount_not_valid_for_} {customer?.Name ?? Resources.customer}";
            }

            var extra = string.IsNullOrEmpty(voucher.Extra) ? new DiscountVoucherExtra() : JsonConvert.DeserializeObject<DiscountVoucherExtra>(voucher.Extra);
            if (extra.UseDineIn || extra.UseTakeAway || extra.UseDelivery || extra.UseReservation)
            {
                string remark = SalesOrder?.Remark ?? "";
                bool validType = remark == "DINE-IN" ? extra.UseDineIn
                    : remark == "TAKE-AWAY" ? extra.UseTakeAway
                    : remark == "RESERVATION" ? extra.UseReservation
                    : extra.UseDelivery;
                if (!validType)
                    return Resources.discount_not_valid_type;
            }

            if (item == null)
                return SalesOrder.OrderAmount < voucher.MinOrderAmount ? Resources.discount_min_purchase_error : null;

            if (item.ProductComboId > 0)
                return voucher.ValidForAllProductCombos || IdListContains(voucher.ValidProductComboIds, item.ProductComboId) ? null : $"{Resources.discount_not_valid_for_} {item.ItemName}";
            if (!voucher.ValidForAllProducts && !IdListContains(voucher.ValidProductIds, item.ProductId))
                return $"{Resources.discount_not_valid_for_} {item.ItemName}";
            if (item.ProductVariantId > 0 && !string.IsNullOrEmpty(extra.ValidProductVariantIds) && !IdListContains(extra.ValidProductVariantIds, item.ProductVariantId))
                return Resources.variant_not_meet_discount_criteria;
            return null;
        }

        /// <summary>
        /// The voucher's id lists are comma-separated.
        /// </summary>
        private static bool IdListContains(string ids, long id)
        {
            return ids != null && ids.Split(',').Any(s => s.Trim() == id.ToString());
        }

        #endregion

        #region Service charge and tax

        private void ShowServiceChargeOptions()
        {
            if (SalesOrder == null || !Store.ServiceChargeOptional)
                return;

            if (Store.ServiceChargeRate == 0)
            {
                if (Store.IsPassKeyUnpaidRequired)
                    ShowSupervisorPINDialog(TAG_SPV_PIN_CHANGE_SERVICE_CHARGE);
                else
                    ShowChangeServiceChargeDialog();
            }
            else if (Store.IsPassKeyUnpaidRequired)
            {
                ShowSupervisorPINDialog(TAG_SPV_PIN_APPLY_REMOVE_SERVICE_CHARGE);
            }
            else
            {
                ProceedApplyRemoveServiceCharge();
            }
        }

        private void ProceedApplyRemoveServiceCharge()
        {
            ShowConfirmChangeServiceChargeDialog(Resources.service_charge,
                SalesOrder.ServiceChargeRate > 0 ? Resources.confirm_remove_service_charge_ : Resources.confirm_apply_service_charge_);
        }

        private void ConfirmApplyRemoveServiceCharge()
        {
            try
            {
                SalesOrder = SalesOrder.ServiceChargeRate > 0
                    ? DataAccess.Instance.RemoveServiceCharge(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder)
                    : DataAccess.Instance.ApplyServiceCharge(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, Store.ServiceChargeRate);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowChangeServiceChargeDialog()
        {
            MainViewModel.DialogView = new ChangeServiceChargeRateDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// The rate is typed as a percentage, from 0 to 100.
        /// </summary>
        private void UpdateServiceChargeRate(object parameter)
        {
            try
            {
                decimal percent = NumberFormat.ToDecimal(parameter as string);
                if (percent < 0)
                {
                    showError($"{Resources.value_cannot_less_than} 0");
                    return;
                }
                if (percent > 100)
                {
                    showError($"{Resources.value_cannot_more_than} 100");
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.ApplyServiceCharge(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, percent / 100);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowTaxOptions()
        {
            if (SalesOrder == null || !Store.TaxOptional)
                return;
            if (Store.IsPassKeyUnpaidRequired)
                ShowSupervisorPINDialog(TAG_SPV_PIN_APPLY_REMOVE_TAX);
            else
                ProceedApplyRemoveTax();
        }

        private void ProceedApplyRemoveTax()
        {
            ShowConfirmationDialog(TAG_CONFIRM_APPLY_REMOVE_TAX, Resources.tax,
                SalesOrder.TaxRate > 0 ? Resources.confirm_remove_tax_ : Resources.confirm_apply_tax_);
        }

        private void ConfirmApplyRemoveTax()
        {
            SalesOrder = SalesOrder.TaxRate > 0
                ? DataAccess.Instance.RemoveTax(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder)
                : DataAccess.Instance.ApplyTax(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, Store.TaxRate);
            RefreshOrderView(true);
        }

        #endregion

        #region Order attributes

        private void ShowServedByDialog(object parameter)
        {
            ServedBys.Clear();
            if (!string.IsNullOrEmpty(Store.Servers))
                JsonConvert.DeserializeObject<List<ServedBy>>(Store.Servers).ForEach(ServedBys.Add);
            DialogTitle = Resources.served_by;
            MainViewModel.DialogView = new ServedByDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Dine-in (unless the store disables it), take-away and the delivery platforms that
        /// SetInAway prices, plus a typed order type.
        /// </summary>
        private void ShowInAwayOptionDialog(object parameter)
        {
            InAwayOptions.Clear();
            if (Store.EnableDineIn)
                InAwayOptions.Add("DINE-IN");
            foreach (string option in new[] { "TAKE-AWAY", "GOFOOD", "GRABFOOD", "SHOPEEFOOD", "TRAVELOKA-EATS", "MAXIMFOOD", Resources.custom })
                InAwayOptions.Add(option);
            DialogTitle = Resources.in_away;
            MainViewModel.DialogView = new InAwayOptionDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SelectInAwayOption(object parameter)
        {
            MainViewModel.IsDialogOpen = false;
            if (Resources.custom.Equals(parameter))
            {
                MainViewModel.DialogView = new OrderCustomRemarkFormDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
                return;
            }
            SaveOrderCustomRemark(parameter);
        }

        /// <summary>
        /// The order type, one of the options or typed, goes through SetInAway, which prices it.
        /// </summary>
        private void SaveOrderCustomRemark(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.SetInAway(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, (string)parameter);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowRemarkInputDialog(object parameter)
        {
            DialogTitle = Resources.input_order_remark_info;
            MainViewModel.DialogView = new OrderRemarkFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SaveOrderRemark(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.SetRemark(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, (string)parameter);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowOrderNotes(object parameter)
        {
            if (SalesOrder == null)
                return;
            MainViewModel.DialogView = new OrderNotesFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SaveOrderNotes(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.SetNotes(SalesOrder, (string)parameter);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Other actions on the order that the page has no room for.
        /// </summary>
        private void MenuLainShow(object parameter)
        {
            MainViewModel.DialogView = new OthersMenuDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Courier tariffs to the order's shipping subdistrict for its weight, from the backend.
        /// </summary>
        private async void LoadShippingTarif()
        {
            try
            {
                LoadingText = Resources.loading_shipping_cost_;
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shipping/tariff"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("subdistrict_id", SalesOrder.ShippingSubdistrictId);
                request.AddParameter("weight", SalesOrder.TotalWeight);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                IRestResponse<ShippingTariffResult> response = await RestClient.ExecuteTaskAsync<ShippingTariffResult>(request);

                MainViewModel.IsDialogOpen = false;
                if (ResponseFailed(response, r => r.Error))
                    return;

                ShippingTariffs.Clear();
                response.Data.Data?.ForEach(ShippingTariffs.Add);
                SelShippingTariff = null;
                DialogTitle = Resources.select_shipping_cost;
                MainViewModel.DialogView = new ShippingTariffDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The validatebuyprice call: a JSON request on the v4 API that gives up after timeout ms.
        /// </summary>
        private RestRequest RestBody(string path, Method method, int timeout)
        {
            var request = new RestRequest(GlobalVars.GetApiUrlPathV4(path), method) { Timeout = timeout };
            request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
            return request;
        }

        /// <summary>
        /// The envelope's content, or null when the call failed or the backend refused it.
        /// </summary>
        private DEMS<T> Validate<T>(IRestResponse<DEMS<T>> response)
        {
            if (response.Data == null || !string.IsNullOrEmpty(response.Data.Error))
                return null;
            return response.Data;
        }

        #endregion

        #region Held orders, split and combine

        /// <summary>
        /// Held orders are the store's unpaid drafts other than the open one.
        /// </summary>
        private void LoadHeldOrders()
        {
            HeldOrders.Clear();
            foreach (SalesOrder heldOrder in DataAccess.Instance.GetHeldOrders(Store.Id, SalesOrder?.Id))
                HeldOrders.Add(HeldOrderDTO.ConvertFrom(heldOrder));
            SearchHeldOrders(null);
            RaisePropertyChanged(nameof(HeldOrderCount));
        }

        private void SearchHeldOrders(object parameter)
        {
            FilterHeldOrders(HeldOrders, FilteredHeldOrders, parameter as string);
        }

        public void SearchLocalHeldOrders(object parameter)
        {
            FilterHeldOrders(LocalHeldOrders, FilteredLocalHeldOrders, parameter as string);
        }

        private static void FilterHeldOrders(IEnumerable<HeldOrderDTO> heldOrders, ObservableCollection<HeldOrderDTO> filtered, string search)
        {
            filtered.Clear();
            foreach (HeldOrderDTO heldOrder in heldOrders)
            {
                if (string.IsNullOrEmpty(search)
                    || (heldOrder.Title ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                    || (heldOrder.Description ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                    filtered.Add(heldOrder);
            }
        }

        /// <summary>
        /// Merges the ticked held orders and the open order into one.
        /// </summary>
        private void CombineOrder(object parameter)
        {
            try
            {
                var orders = new List<SalesOrder>();
                if (SalesOrder != null)
                    orders.Add(SalesOrder);
                foreach (HeldOrderDTO heldOrder in FilteredHeldOrders.Where(h => h.IsSelected && h.SalesOrder != null))
                    orders.Add(DataAccess.Instance.GetSalesOrderById(heldOrder.SalesOrder.Id));
                if (orders.Count < 2)
                {
                    showError(Resources.select_one_or_combine_orders);
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.CombineOrders(Store, User, MacAddress.GetPCUniqueNo(), orders, Resources.merged_into_one_order);
                ValidItemDiscountVouchers(false);
                LoadHeldOrders();
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The split-out quantity is moved into a target order that needed a remark to tell it
        /// apart from the others.
        /// </summary>
        private void SaveTargetOrderRemark(object parameter)
        {
            try
            {
                string remark = parameter as string;
                if (string.IsNullOrWhiteSpace(remark))
                {
                    showError(string.Format(Resources.field_required, Resources.remark));
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                TargetOrder.Remark = remark;
                SalesOrder = DataAccess.Instance.SplitOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SalesOrderItem, NumberFormat.ToDecimal(SplitQty), TargetOrder, remark, IsNewTargetOrder);
                LoadHeldOrders();
                ValidItemDiscountVouchers(true);
                RefreshOrderView(false);
                CloseOrderItemView(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        #endregion

        #region Local server

        /// <summary>
        /// A call on the local server's API, signed as the kitchen display's link is.
        /// </summary>
        private RestRequest LocalServerRequest(StoreInfo storeInfo, string path)
        {
            var request = new RestRequest(GlobalVars.GetApiUrlPathLocal(storeInfo.LocalServerIP, path), Method.POST);
            request.AddQueryParameter("sid", Store.Id.ToString());
            request.AddQueryParameter("uid", User.Id.ToString());
            request.AddQueryParameter("device_id", MacAddress.GetPCUniqueNo());
            request.AddQueryParameter("token", string.IsNullOrEmpty(storeInfo.LocalServerIP) ? Store.RcToken : Store.RlToken);
            return request;
        }

        /// <summary>
        /// The held orders and blocked tables as the local server has them. The local tables are
        /// blocked to match; the table layout is redrawn, and the list shown, when asked.
        /// </summary>
        private async void LoadLocalHeldOrders(bool refreshRestoLayout, bool showList = false)
        {
            try
            {
                StoreInfo storeInfo = StoreInfo;
                LoadingText = Resources.loading_orders_from_local_server_;
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.LocalServerIP));
                IRestResponse<LocalServerResult> response = await client.ExecuteTaskAsync<LocalServerResult>(LocalServerRequest(storeInfo, "salesorder/held"));
                MainViewModel.IsDialogOpen = false;
                if (ResponseFailed(response, r => r.Error))
                    return;

                LocalHeldOrders.Clear();
                foreach (SalesOrder heldOrder in response.Data.Data ?? new List<SalesOrder>())
                {
                    heldOrder.OrderItems = heldOrder.OrderItems ?? new List<SalesOrderItem>();
                    LocalHeldOrders.Add(HeldOrderDTO.ConvertFrom(heldOrder));
                }
                SearchLocalHeldOrders(null);
                DataAccess.Instance.ResetBlockedTables(Store, response.Data.BlockedTables, response.Data.LoadedTableNos);
                if (refreshRestoLayout && SelRestoLayout != null)
                    SelectRestoLayout(SelRestoLayout);
                if (showList)
                    ShowLocalHeldOrdersDialog(null);
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        private async void PostingBlockTable(RestoLayoutItem restoLayoutItem, bool block)
        {
            await PostTableChange(block ? Resources.blocking_ : Resources.unblocking_, block ? "restolayoutitem/block" : "restolayoutitem/unblock",
                request => request.AddParameter("id", restoLayoutItem.Id));
        }

        private async void PostingChangeTable(string salesOrderId, string tableNo)
        {
            await PostTableChange(Resources.loading_, "salesorder/changetable", request =>
            {
                request.AddParameter("id", salesOrderId);
                request.AddParameter("table_no", tableNo);
            });
        }

        /// <summary>
        /// A table change on the local server, then the held orders and layout as it now has them.
        /// </summary>
        private async Task PostTableChange(string loadingText, string path, Action<RestRequest> addParameters)
        {
            try
            {
                StoreInfo storeInfo = StoreInfo;
                LoadingText = loadingText;
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var request = LocalServerRequest(storeInfo, path);
                addParameters(request);
                var client = new RestClient(GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.LocalServerIP));
                IRestResponse<LocalServerResult> response = await client.ExecuteTaskAsync<LocalServerResult>(request);
                MainViewModel.IsDialogOpen = false;
                if (!ResponseFailed(response, r => r.Error))
                    LoadLocalHeldOrders(true);
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        #endregion

        #region Tables

        private void LoadRestoLayouts()
        {
            RestoLayouts.Clear();
            DataAccess.Instance.GetActiveRestoLayouts(Store.Id).OrderBy(l => l.ViewOrder).ToList().ForEach(RestoLayouts.Add);
        }

        /// <summary>
        /// Draws the layout's tables on its grid in the table view: each table shows its guests
        /// and time seated when it holds an order, is grey when blocked, and opens its actions
        /// when tapped.
        /// </summary>
        private void SelectRestoLayout(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                SelRestoLayout = (RestoLayout)parameter;
                if (SelRestoLayout == null)
                    return;

                SelRestoLayout.Items = DataAccess.Instance.GetActiveRestoLayoutItems(SelRestoLayout.Id);
                if (!StoreInfo.LocalServerActivated)
                    LoadHeldOrders();
                var heldOrders = StoreInfo.LocalServerActivated ? LocalHeldOrders : HeldOrders;
                DataAccess.Instance.LinkHeldOrdersIntoTable(SelRestoLayout, SalesOrder, heldOrders.ToArray());

                var grid = new Grid();
                for (int col = 0; col < Math.Max(1, SelRestoLayout.Cols); col++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
                for (int row = 0; row < Math.Max(1, SelRestoLayout.Rows); row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90) });

                foreach (RestoLayoutItem item in SelRestoLayout.Items)
                {
                    string info = item.Name;
                    if (item.HasOrder)
                    {
                        string duration = string.IsNullOrEmpty(item.Extra) ? null : JsonConvert.DeserializeObject<RestoLayoutItemExtra>(item.Extra).Duration;
                        info = $"{item.Name}\n{item.TotalGuest} {Resources.guest}\n{duration}";
                    }
                    var button = new Button
                    {
                        Margin = new Thickness(4),
                        Content = new TextBlock { Text = info, TextAlignment = TextAlignment.Center },
                        Background = item.IsBlocked ? Brushes.LightGray : item.HasOrder ? Brushes.Orange : Brushes.LightGreen,
                        Command = ShowRestoLayoutItemActionDialogCommand,
                        CommandParameter = item
                    };
                    Grid.SetColumn(button, Math.Min(item.Col, grid.ColumnDefinitions.Count - 1));
                    Grid.SetRow(button, Math.Min(item.Row, grid.RowDefinitions.Count - 1));
                    grid.Children.Add(button);
                }

                if (ScrollViewerRestoLayout != null)
                    ScrollViewerRestoLayout.Content = grid;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        #endregion

        #region Customers

        /// <summary>
        /// Customers matching SearchCustomerText, a page at a time. forceReload starts again from
        /// the first page; otherwise the next page is appended. Avatars come through each
        /// customer's PhotoUrl, so a reload shows the current ones.
        /// </summary>
        public void LoadCustomers(bool forceReload, bool forceToLoadMemberAvatar = false)
        {
            try
            {
                if (forceReload)
                    Customers.Clear();
                DataAccess.Instance.GetActiveCustomersBySearch(Store.Id, Store.ParentStoreId, SearchCustomerText, CustomerLimit, Customers.Count)
                    .ForEach(Customers.Add);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void LoadMoreCustomers(object parameter)
        {
            LoadCustomers(false);
        }

        public void SearchCustomer(object parameter)
        {
            SearchCustomerText = parameter as string;
            LoadCustomers(true, true);
        }

        /// <summary>
        /// A search for a given page: the first page starts the list again.
        /// </summary>
        public void SearchCustomer(string search, int page)
        {
            SearchCustomerText = search;
            LoadCustomers(page <= 1);
        }

        /// <summary>
        /// Puts the customer on the order after a confirmation, or, while a referral is being
        /// picked, records the customer as the order's referral.
        /// </summary>
        private void SelectCustomer(object parameter)
        {
            try
            {
                var customer = (Customer)parameter;
                if (!IsRefferal)
                {
                    SelCustomer = customer;
                    ShowConfirmationDialog(TAG_CONFIRM_SET_CUSTOMER, customer.Name, Resources.confirm_select_customer_);
                    return;
                }

                if (SalesOrder == null)
                    return;
                if (!Store.AllowSameCustomerAsReferral && customer.Id == SalesOrder.CustomerId)
                {
                    showError(Resources.customer_same_refferal);
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                IsRefferal = false;
                SetReferral(customer.Id, customer.Name);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void SetReferral(long referralId, string referralName)
        {
            SalesOrderExtra extra = SalesOrder.ExtraDeserialize;
            extra.ReferralId = referralId;
            extra.ReferralName = referralName;
            SalesOrder.Extra = JsonConvert.SerializeObject(extra, Formatting.None);
            SalesOrder = DataAccess.Instance.Update(Store, SalesOrder, MacAddress.GetPCUniqueNo());
            RefreshOrderView(true);
        }

        private void ShowRefferal(object parameter)
        {
            if (SalesOrder == null)
            {
                showError(Resources.please_select_customer);
                return;
            }
            IsRefferal = true;
            SearchCustomer(null);
            MainViewModel.DialogView = new CustomerDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void DeleteRefferal(object parameter)
        {
            try
            {
                if (SalesOrder != null)
                    SetReferral(0, null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowSearchCustomerByCode()
        {
            DialogTitle = Resources.input_member_code_mobile_info;
            MainViewModel.DialogView = new SearchCustomerByCodeDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SelectCustomerByCode(object parameter)
        {
            Customer customer = DataAccess.Instance.GetCustomerByCodeMobile(Store.Id, Store.ParentStoreId, parameter as string);
            if (customer == null)
            {
                showError(Resources.error_membership_not_found);
                return;
            }
            MainViewModel.IsDialogOpen = false;
            SelectCustomer(customer);
        }

        /// <summary>
        /// The customer's paid orders and refunds, newest last.
        /// </summary>
        private void ViewCustomer(object parameter)
        {
            try
            {
                SelCustomer = (Customer)parameter;
                IsOpenCustomerHistoryItemView = false;
                CustomerTransactionDTOs.Clear();
                List<PaymentMode> paymentModes = DataAccess.Instance.GetActivePaymentModes(Store.Id);
                foreach (SalesOrder order in DataAccess.Instance.GetConfirmedOrdersByCustomer(SelCustomer.Id))
                    CustomerTransactionDTOs.Add(TransactionDTO.FromSalesOrder(Store, paymentModes.FirstOrDefault(m => m.Id == order.PaymentModeId), order));
                foreach (SalesReturn salesReturn in DataAccess.Instance.GetSalesReturnsByCustomer(SelCustomer.Id))
                    CustomerTransactionDTOs.Add(TransactionDTO.FromSalesReturn(Store, salesReturn));
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void NewCustomer(object parameter)
        {
            if (!(parameter is bool) && Store.IsCustomerPassKeyRequired)
            {
                ShowSupervisorPINDialog(TAG_SPV_PIN_NEW_CUSTOMER);
                return;
            }
            SelCustomer = null;
            ShowCustomerForm(new Customer { DOB = DateTime.Today, CountryId = Store.CountryId });
        }

        private void EditCustomer(object parameter)
        {
            if (!(parameter is bool))
            {
                SelCustomer = (Customer)parameter;
                if (Store.IsCustomerPassKeyRequired)
                {
                    ShowSupervisorPINDialog(TAG_SPV_PIN_EDIT_CUSTOMER);
                    return;
                }
            }
            ShowCustomerForm(SelCustomer);
        }

        /// <summary>
        /// The customer form, filled from the customer; SaveCustomer sends it.
        /// </summary>
        private void ShowCustomerForm(Customer customer)
        {
            CustomerTypes.Clear();
            DataAccess.Instance.GetActiveCustomerTypes(Store.Id, Store.ParentStoreId).ForEach(CustomerTypes.Add);
            RefreshCountries(syncFS: true);

            CustomerName = customer.Name;
            CustomerMemberNo = customer.Code;
            CustomerEmail = customer.Email;
            CustomerPhone = customer.Phone;
            CustomerAddress = customer.Address;
            CustomerPostalCode = customer.PostalCode;
            CustomerNotes = customer.Notes;
            CustomerDOB = customer.DOB;
            SelCustomerGender = CustomerGenders.FirstOrDefault(g => g.Code == customer.ExtraDeserialize?.Gender?.Code);
            SelCustomerType = CustomerTypes.FirstOrDefault(t => t.Id == customer.CustomerTypeId);
            SelCountry = Countries.FirstOrDefault(c => c.Id == customer.CountryId);
            SelState = States.FirstOrDefault(s => s.Id == customer.StateId);
            SelCity = Cities.FirstOrDefault(c => c.Id == customer.CityId);
            SelSubdistrict = Subdistricts.FirstOrDefault(s => s.Id == customer.SubdistrictId);
            IsConfirmCustomer = false;

            MainViewModel.DialogView = new CustomerFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// The customer's details from the backend, with the deposit balances the payment guards
        /// need; null when they cannot be had. Without an id, the order's customer.
        /// </summary>
        private async Task<CustomerDetail> GetDetailCustomer(long customerId = 0)
        {
            try
            {
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/detail"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("id", customerId > 0 ? customerId : SalesOrder?.CustomerId ?? 0);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                IRestResponse<CustomerDetail> response = await RestClient.ExecuteTaskAsync<CustomerDetail>(request);
                return response.Data != null && string.IsNullOrEmpty(response.Data.Error) ? response.Data : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Points and deposits

        /// <summary>
        /// The order customer's point balance from the backend becomes the order's beginning
        /// points.
        /// </summary>
        private async void LoadCustomerPoints(object parameter)
        {
            try
            {
                if (SalesOrder == null || SalesOrder.CustomerId == 0)
                    return;
                CustomerPointBalance = await customerBalancePoint(SalesOrder.CustomerId.ToString());
                SalesOrder = DataAccess.Instance.UpdateCustomerPoints(Store, SalesOrder, CustomerPointBalance);
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private async void LoadCustomerDeposit(object parameter)
        {
            try
            {
                CustomerDepositBalance = SalesOrder == null || SalesOrder.CustomerId == 0 ? 0 : await customerBalanceDeposit(SalesOrder.CustomerId.ToString());
                RaisePropertyChanged(nameof(CustomerDepositBalance));
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Redeeming points for the order ("ITEM": for the open line), behind the discount pass key.
        /// </summary>
        private void CheckCustomerPointAndOptions(object parameter)
        {
            if (SalesOrder == null || SalesOrder.CustomerId == 0)
            {
                showError(Resources.please_select_customer);
                return;
            }
            if (Store.IsDiscountPassKeyRequired)
                ShowSupervisorPassKeyDialog("ITEM".Equals(parameter) ? TAG_SPV_PIN_ORDER_ITEM_REDEEMPOINT : TAG_SPV_PIN_ORDER_REDEEMPOINT, Resources.redeem_point);
            else
                ShowRedeemPointView(parameter);
        }

        /// <summary>
        /// Option 0 redeems points for money; any other option redeems them for the open line's
        /// product.
        /// </summary>
        private void SelectRedeemOption(object parameter)
        {
            try
            {
                var option = (RedeemOption)parameter;
                MainViewModel.IsDialogOpen = false;
                if (option.Id == 0)
                {
                    ShowRedeemPointsFormDialog();
                    return;
                }

                Product product = SalesOrderItem == null ? null : DataAccess.Instance.GetProductById(SalesOrderItem.ProductId);
                if (product == null)
                {
                    showError(Resources.error_product_not_found);
                    return;
                }
                ProductVariant variant = SalesOrderItem.ProductVariantId > 0 ? DataAccess.Instance.GetProductVariantById(SalesOrderItem.ProductVariantId) : null;
                SalesOrder = DataAccess.Instance.UpdateRedeemPointsWithProduct(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, option, product, variant);
                IsOpenOrderItemView = false;
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowRedeemPointsFormDialog()
        {
            DialogTitle = Resources.redeem_point;
            MainViewModel.DialogView = new RedeemPointsFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Points are worth LpointRedeemAmount per LpointRedeemPoint; no more than the balance is
        /// redeemed, nor more than LpointRedeemDiscountRate of the order when the store sets one.
        /// </summary>
        private void UpdateRedeemPoints(object parameter)
        {
            try
            {
                decimal points = NumberFormat.ToDecimal(parameter as string);
                if (points < 0 || points > SalesOrder.BeginningPoints)
                {
                    showError($"{Resources.max_redeemed_points_is} {NumberFormat.ToString(SalesOrder.BeginningPoints)}");
                    return;
                }

                decimal amount = Store.LpointRedeemPoint > 0 ? points / Store.LpointRedeemPoint * Store.LpointRedeemAmount : 0;
                decimal maxAmount = Store.LpointRedeemDiscountRate > 0 ? SalesOrder.OrderAmount * Store.LpointRedeemDiscountRate : SalesOrder.OrderAmount;
                if (amount > maxAmount)
                {
                    showError($"{Resources.max_redeemed_amount_is} {NumberFormat.ToString(maxAmount)}");
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.UpdateRedeemPoints(Store, SalesOrder, points, amount);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The deposit packages the customer can top up, from the backend.
        /// </summary>
        private async void ShowMasterDeposits(object parameter)
        {
            try
            {
                if (SalesOrder == null || SalesOrder.CustomerId == 0)
                {
                    showError(Resources.info_select_customer_before_deposit);
                    return;
                }

                LoadingText = Resources.loading_;
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("masterdeposit/list"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                IRestResponse<MasterDepositResult> response = await RestClient.ExecuteTaskAsync<MasterDepositResult>(request);
                MainViewModel.IsDialogOpen = false;
                if (ResponseFailed(response, r => r.Error))
                    return;

                MasterDeposits.Clear();
                response.Data.Data?.ForEach(MasterDeposits.Add);
                DialogTitle = Resources.select_deposit_type;
                MainViewModel.DialogView = new MasterDepositDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        /// <summary>
        /// A deposit top-up cannot share an order with products.
        /// </summary>
        private void SelectMasterDeposit(object parameter)
        {
            MainViewModel.IsDialogOpen = false;
            if (SalesOrder != null && SalesOrder.ActiveOrderItems.Any(i => !(i.ProductId == 1 && i.ProductVariantId > 0)))
            {
                showError(Resources.error_mixed_deposit_transaction);
                return;
            }
            SelMasterDeposit = (MasterDeposit)parameter;
            AddOrderItemByDeposit();
        }

        #endregion

        #region Self-order

        /// <summary>
        /// The selected self-order's items, and what it allows: accepting or rejecting while it
        /// waits, taking payment while it is confirmed or on its way, and sending a confirmed order
        /// to the kitchen.
        /// </summary>
        private void ConstructSelfSalesOrder()
        {
            string status = SelfOrderSelTransactionDTO.SalesOrder?.Status;
            SelfOrderSelOrderIsPending = status == "P";
            SelfOrderSelOrderIsNotPending = status == "A" || status == "S";
            SelfOrderSelOrderCanSendToKitchen = status == "A" && Store.RestoMode;
            SelfOrderOrderItemDTOs.Clear();
            foreach (var item in SelfOrderSelTransactionDTO.SalesOrder?.ActiveOrderItems ?? new List<SalesOrderItem>())
            {
                SelfOrderOrderItemDTOs.Add(new OrderItemDTO
                {
                    ItemName = string.IsNullOrEmpty(item.ItemVariantName) ? item.ItemName : item.ItemName + " - " + item.ItemVariantName,
                    FQty = item.FQty,
                    FPrice = item.FPrice,
                    FAmount = item.FAmount,
                    OrderItem = item
                });
            }
        }

        #endregion
    }
}
