/*
 * Builds the point-of-sale view model in one constructor, which takes the main window's view model
 * and fills in everything the sale screen binds to before any data loads. It first creates every
 * bound collection as an empty observable collection, then connects each command to its handler
 * method in the partial class, then fills fixed pick lists (quantities, guest counts, genders,
 * shipping modes, collection statuses, time slots, receipt options). After that it sets default
 * flag values. It starts the timers and the kiosk window, and finally loads country codes and
 * units of measurement. The fields declared around the constructor are shared state that handlers
 * in other parts of the partial class can read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Dapper;
using De.TorstenMandelkow.MetroChart;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding;
using MaterialDesignThemes.Wpf;
using MessagingToolkit.QRCode.Codec;
using Microsoft.PointOfService;
using Microsoft.VisualBasic.Logging;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using MelbeZa.RestResult;
using RestSharp;
using Customer = MelbeZa.Model.db.Customer;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Printing;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {

        /// <summary>
        /// Country code list, created empty at declaration so it is never null, even before the
        /// constructor's final steps run.
        /// </summary>
        private List<CountryCode> _countryCodeRest = new List<CountryCode>();
        /// <summary>
        /// Fixed event-name string held in a field. The constructor does not read it, so its use
        /// lies with the partial class's other members.
        /// </summary>
        private string gosendSocketOnEvent = "gosend-eldeza";
        /// <summary>
        /// Starts as the localized "discount" resource text, so the item discount voucher selection
        /// has a label before any voucher is chosen.
        /// </summary>
        private string _fselItemDiscountVoucher = Resources.discount;
        /// <summary>
        /// Needs a non-null main view model, because its MessageQueue is read right away.
        /// Everything below runs on the calling thread before the instance is returned, including
        /// opening the kiosk window.
        /// </summary>
        public PointOfSaleViewModel(MainWindowViewModel mainViewModel)
        {
            // Keeps a reference back to the main window's view model so handlers in this class can
            // reach shared application state.
            MainViewModel = mainViewModel;

            // Shares the main view model's message queue instead of making a new one, so messages
            // raised here show in the same queue the main window uses.
            MessageQueue = mainViewModel.MessageQueue;

            // Every collection is created before any command or loader runs, so bindings and
            // handlers always find an empty collection rather than null. Location lists (country,
            // state, city, subdistrict) and customer lists come first.
            Countries = new ObservableCollection<Country>();
            States = new ObservableCollection<State>();
            Cities = new ObservableCollection<City>();
            Subdistricts = new ObservableCollection<Subdistrict>();
            CustomerTypes = new ObservableCollection<CustomerType>();
            Customers = new ObservableCollection<Customer>();

            ServedBys = new ObservableCollection<ServedBy>();

            // Product catalogue collections: remote product groups, local product groups, products
            // and their variants. Also the payment-mode lists, including a second list for dual
            // (split) payment.
            ProductGroupDTOs = new ObservableCollection<ProductGroupDTO>();
            LocalProductGroups = new ObservableCollection<LocalProductGroup>();
            ProductDTOs = new ObservableCollection<ProductDTO>();
            ProductVariants = new ObservableCollection<ProductVariant>();
            PaymentModes = new ObservableCollection<PaymentMode>();
            DualPaymentModes = new ObservableCollection<PaymentMode>();

            RestoLayouts = new ObservableCollection<RestoLayout>();
            RestoLayoutItemActions = new ObservableCollection<RestoLayoutItemAction>();

            // Collections describing the order being built: items, their products, add-ons, serial
            // numbers, note choices and dual-payment options.
            OrderItemDTOs = new ObservableCollection<OrderItemDTO>();
            OrderItemProducts = new ObservableCollection<SalesOrderItemProduct>();
            OrderItemAddOns = new ObservableCollection<SalesOrderItemAddOn>();
            OrderItemSerials = new ObservableCollection<string>();
            OrderItemNoteDTOs = new ObservableCollection<TextSelectDTO>();
            DualPaymentModeOptionDTOs = new ObservableCollection<DualPaymentModeOptionDTO>();

            ProductAddOns = new ObservableCollection<ProductAddOn>();
            ProductComboItems = new ObservableCollection<ProductComboItem>();

            // Held orders come in remote and local sets, and each set has its own filtered copy. A
            // search can then narrow the filtered copy while the full list stays intact.
            HeldOrders = new ObservableCollection<HeldOrderDTO>();
            FilteredHeldOrders = new ObservableCollection<HeldOrderDTO>();
            LocalHeldOrders = new ObservableCollection<HeldOrderDTO>();
            FilteredLocalHeldOrders = new ObservableCollection<HeldOrderDTO>();

            // Orders that can receive split items, and held orders grouped for one table.
            SplitTargetOrders = new ObservableCollection<HeldOrderDTO>();
            HeldOrdersByTable = new ObservableCollection<HeldOrderDTO>();

            DiscountVouchers = new ObservableCollection<DiscountVoucher>();

            CustomItems = new ObservableCollection<CustomItem>();
            FilteredCustomItems = new ObservableCollection<CustomItem>();

            PaymentCreditTerms = new ObservableCollection<PaymentCreditTermDTO>();
            ShippingCostCalculationModes = new ObservableCollection<ShippingCostCalculationMode>();
            CollectionStatuses = new ObservableCollection<CollectionStatus>();
            ShippingTariffs = new ObservableCollection<ShippingTariff>();
            MasterDeposits = new ObservableCollection<MasterDeposit>();
            RedeemOptions = new ObservableCollection<RedeemOption>();

            CustomerTransactionDTOs = new ObservableCollection<TransactionDTO>();
            CustomerOrderItemDTOs = new ObservableCollection<OrderItemDTO>();

            // Kitchen printer state. FailedKitchenPrinters, KitchenPrinters and
            // PrintedStatusKitchenPrinters are observable for the UI. SelKitchenPrinters is a
            // plain List, so adding to it raises no collection-change notice to bindings.
            FailedKitchenPrinters = new ObservableCollection<PrinterSetting>();
            KitchenPrinters = new ObservableCollection<PrinterSetting>();
            SelKitchenPrinters = new List<PrinterSetting>();
            PrintedStatusKitchenPrinters = new ObservableCollection<PrintingStatusDTO>();

            InAwayOptions = new ObservableCollection<string>();
            ReceiptCustomOptions = new ObservableCollection<string>();
            RestoTables = new ObservableCollection<string>();

            SplitOrderItems = new ObservableCollection<SplitOrderItemDTO>();

            SendReceiptOptions = new ObservableCollection<string>();

            SendingStatusLogDTOs = new ObservableCollection<SendingStatusLogDTO>();

            // From here each command wraps one handler method of this partial class. Only
            // AddSelectedCustomItemsCommand below passes a second, can-execute argument; the
            // others pass the handler alone.
            ShowCustomerViewCommand = new RelayCommand(ShowCustomerView);
            CloseCustomerViewCommand = new RelayCommand(CloseCustomerView);
            ShowProductGroupDialogCommand = new RelayCommand(ShowProductGroupDialog);
            ShowServedByDialogCommand = new RelayCommand(ShowServedByDialog);
            ShowRestoLayoutViewCommand = new RelayCommand(ShowRestoLayoutView);
            RefreshRestoLayoutViewCommand = new RelayCommand(RefreshRestoLayoutView);
            CloseRestoLayoutViewCommand = new RelayCommand(CloseRestoLayoutView);
            ShowRestoLayoutDialogCommand = new RelayCommand(ShowRestoLayoutDialog);
            ShowRestoLayoutItemActionDialogCommand = new RelayCommand(ShowRestoLayoutItemActionDialog);
            SelectProductGroupCommand = new RelayCommand(SelectProductGroup);
            SelectProductCommand = new RelayCommand(SelectProduct);
            SelectProductVariantCommand = new RelayCommand(SelectProductVariant);
            SelectFreeProductVariantCommand = new RelayCommand(SelectFreeProductVariant);
            SelectServedByCommand = new RelayCommand(SelectServedBy);
            SearchProductCommand = new RelayCommand(SearchProduct);
            SearchBarcodeCommand = new RelayCommand(SearchBarcode);
            SearchCustomerCommand = new RelayCommand(SearchCustomer);
            SelectCustomerCommand = new RelayCommand(SelectCustomer);
            SelectRestoLayoutCommand = new RelayCommand(SelectRestoLayout);
            CloseOrderItemViewCommand = new RelayCommand(CloseOrderItemView);
            ProceedConfirmDialogCommand = new RelayCommand(ProceedConfirmDialog);
            ProceedConfirmChangeServiceChargeDialogCommand = new RelayCommand(ProceedConfirmChangeServiceChargeDialog);
            ProceedConfirmChangeServedByDialogCommand = new RelayCommand(ProceedConfirmChangeServedByDialog);
            ProceedConfirmNewOrderSendKitchenDialogCommand = new RelayCommand(ProceedConfirmNewOrderSendKitchenDialog);
            ProceedConfirmOVOPaymentDialogCommand = new RelayCommand(ProceedConfirmOVOPaymentDialog);
            ShowOrderItemViewCommand = new RelayCommand(ShowOrderItemView);
            ShowOrderItemDetailViewCommand = new RelayCommand(ShowOrderItemDetailView);
            ShowOrderItemComboItemsViewCommand = new RelayCommand(ShowOrderItemComboItemsView);
            ShowOrderItemAddOnsViewCommand = new RelayCommand(ShowOrderItemAddOnsView);
            ShowOrderItemNotesDialogCommand = new RelayCommand(ShowOrderItemNotesDialog);
            RemoveOrderItemAddOnCommand = new RelayCommand(RemoveOrderItemAddOn);
            UpdateOrderItemNotesCommand = new RelayCommand(UpdateOrderItemNotes);
            UpdateOrderItemCommand = new RelayCommand(UpdateOrderItem);
            ShowProductAddOnDialogCommand = new RelayCommand(ShowProductAddOnDialog);
            ShowComboItemReplacementsDialogCommand = new RelayCommand(ShowComboItemReplacementsDialog);
            AddOrderItemAddOnsCommand = new RelayCommand(AddOrderItemAddOns);
            AddOrderItemByCustomCommand = new RelayCommand(AddOrderItemByCustom);
            SelectComboItemProductReplacementCommand = new RelayCommand(SelectComboItemProductReplacement);
            PressPassKeyPadCommand = new RelayCommand(PressPassKeyPad);
            PressNumberKeyPadCommand = new RelayCommand(PressNumberKeyPad);
            SetSuggestPaymentAmountCommand = new RelayCommand(SetSuggestPaymentAmount);
            UpdatePaymentCashCommand = new RelayCommand(UpdatePaymentCash);
            UpdatePaymentCardCommand = new RelayCommand(UpdatePaymentCard);
            UpdatePaymentCreditCommand = new RelayCommand(UpdatePaymentCredit);
            UpdatePaymentDualCommand = new RelayCommand(UpdatePaymentDual);
            UpdatePaymentOtherCommand = new RelayCommand(UpdatePaymentOther);
            UpdateDiscountCommand = new RelayCommand(UpdateDiscount);
            UpdateServiceChargeRateCommand = new RelayCommand(UpdateServiceChargeRate);
            ProceedVoidOrderItemCommand = new RelayCommand(ProceedVoidOrderItem);
            ProceedVoidOrderCommand = new RelayCommand(ProceedVoidOrder);
            NewOrderCommand = new RelayCommand(NewOrder);
            NewOrderWithResetCommand = new RelayCommand(NewOrderWithReset);
            SaveOrderRemarkCommand = new RelayCommand(SaveOrderRemark);
            SaveOrderCustomRemarkCommand = new RelayCommand(SaveOrderCustomRemark);
            SaveKitchenRemarkCommand = new RelayCommand(SaveKitchenRemark);
            SaveTargetOrderRemarkCommand = new RelayCommand(SaveTargetOrderRemark);
            ShowOrderNotesCommand = new RelayCommand(ShowOrderNotes);
            SaveOrderNotesCommand = new RelayCommand(SaveOrderNotes);
            ShowCollectionFormCommand = new RelayCommand(ShowCollectionForm);
            SaveCollectionFormCommand = new RelayCommand(SaveCollectionForm);
            ShowDiscountVoucherDialogCommand = new RelayCommand(ShowDiscountVoucherDialog);
            ShowItemDiscountVoucherDialogCommand = new RelayCommand(ShowItemDiscountVoucherDialog);
            SelectDiscountVoucherCommand = new RelayCommand(SelectDiscountVoucher);
            SelectItemDiscountVoucherCommand = new RelayCommand(SelectItemDiscountVoucher);
            ShowCustomItemDialogCommand = new RelayCommand(ShowCustomItemDialog);
            ShowVoidOrderDialogCommand = new RelayCommand(ShowVoidOrderDialog);
            ShowVoidOrderItemDialogCommand = new RelayCommand(ShowVoidOrderItemDialog);
            ShowInAwayOptionDialogCommand = new RelayCommand(ShowInAwayOptionDialog);
            SelectCustomItemCommand = new RelayCommand(SelectCustomItem);
            // The command's availability follows SelectedCustomItemsCount. With zero custom items
            // selected the predicate returns false and the add action is disabled; with one or
            // more it is enabled.
            AddSelectedCustomItemsCommand = new RelayCommand(
                AddSelectedCustomItems,
                p => SelectedCustomItemsCount > 0);
            CancelCustomItemDialogCommand = new RelayCommand(CancelCustomItemDialog);
            SelectPaymentModeCommand = new RelayCommand(SelectPaymentMode);
            OpenPaymentModesCommand = new RelayCommand(OpenPaymentModes);
            ClosePaymentModesCommand = new RelayCommand(ClosePaymentModes);

            // Discount pad, layout item action, held-order search and selection commands,
            // including choosing a held order for a table change.
            CloseDiscountPadCommand = new RelayCommand(CloseDiscountPad);
            SelectRestoLayoutItemActionCommand = new RelayCommand(SelectRestoLayoutItemAction);
            ShowHeldOrdersDialogCommand = new RelayCommand(ShowHeldOrdersDialog);
            SearchHeldOrdersCommand = new RelayCommand(SearchHeldOrders);
            SelectHeldOrderCommand = new RelayCommand(SelectHeldOrder);
            SelectHeldOrderForChangeTableCommand = new RelayCommand(SelectHeldOrderForChangeTable);
            SelectChangeTableCommand = new RelayCommand(SelectChangeTable);
            SearchLocalHeldOrdersCommand = new RelayCommand(SearchLocalHeldOrders);
            SelectLocalHeldOrderCommand = new RelayCommand(SelectLocalHeldOrder);
            ShowDualPaymentModeFormCommand = new RelayCommand(ShowDualPaymentModeForm);
            LoadDiscountVoucherCommand = new RelayCommand(LoadDiscountVoucher);
            LoadCustomerPointsCommand = new RelayCommand(LoadCustomerPoints);
            // The property name says "WithOptions" but it is bound to
            // CheckCustomerPointAndOptions. Renaming either side means keeping this pairing in
            // step.
            CheckCustomerPointWithOptionsCommand = new RelayCommand(CheckCustomerPointAndOptions);
            UpdateRedeemPointsCommand = new RelayCommand(UpdateRedeemPoints);
            // Customer record commands (view, new, edit, save, delete, close confirm), then
            // shipping, deposit, redeem and split-order commands.
            ViewCustomerCommand = new RelayCommand(ViewCustomer);
            NewCustomerCommand = new RelayCommand(NewCustomer);
            EditCustomerCommand = new RelayCommand(EditCustomer);
            SaveCustomerCommand = new RelayCommand(SaveCustomer);
            DeleteCustomerCommand = new RelayCommand(DeleteCustomer);
            CloseConfirmCustomerCommand = new RelayCommand(CloseConfirmCustomer);
            ShowShippingCostDialogCommand = new RelayCommand(ShowShippingCostDialog);
            SaveShippingInfoCommand = new RelayCommand(SaveShippingInfo);
            SaveShippingCostCommand = new RelayCommand(SaveShippingCost);
            SelectShippingTariffCommand = new RelayCommand(SelectShippingTariff);
            ShowMasterDepositsCommand = new RelayCommand(ShowMasterDeposits);
            SelectMasterDepositCommand = new RelayCommand(SelectMasterDeposit);
            SelectRedeemOptionCommand = new RelayCommand(SelectRedeemOption);
            UpdateTableNoAndTotalGuestCommand = new RelayCommand(UpdateTableNoAndTotalGuest);
            ShowSplitItemsDialogCommand = new RelayCommand(ShowSplitItemsDialog);
            ShowSplitQtyFormDialogCommand = new RelayCommand(ShowSplitQtyFormDialog);
            ShowSplitTargetOrderDialogCommand = new RelayCommand(ShowSplitTargetOrderDialog);
            SelectSplitTargetOrderCommand = new RelayCommand(SelectSplitTargetOrder);
            ProceedSplitOrderItemsCommand = new RelayCommand(ProceedSplitOrderItems);
            SelectPayHeldOrdersByTableCommand = new RelayCommand(SelectPayHeldOrdersByTable);
            // Kitchen sending, shift start, receipt sending and printing, and paging commands for
            // products and customers.
            SendToKitchenCommand = new RelayCommand(SendToKitchen);
            RetrySendToKitchenCommand = new RelayCommand(RetrySendToKitchen);
            ShowKitchenDisplayWindowCommand = new RelayCommand(ShowKitchenDisplayWindow);
            ProceedStartShiftCommand = new RelayCommand(ProceedStartShift);
            ProceedSendReceiptCommand = new RelayCommand(ProceedSendReceipt);
            ProceedSendSMSReceiptCommand = new RelayCommand(ProceedSendSMSReceipt);
            OpenCustomerHistoryItemViewCommand = new RelayCommand(OpenCustomerHistoryItemView);
            CloseCustomerHistoryItemViewCommand = new RelayCommand(CloseCustomerHistoryItemView);
            PrintCheckCommand = new RelayCommand(PrintCheck);
            PrintReceiptCommand = new RelayCommand(PrintReceipt);
            PrintCustomReceiptCommand = new RelayCommand(PrintCustomReceipt);
            PrintPaymentQRCodeCommand = new RelayCommand(PrintPaymentQRCode);
            LoadMoreProductsCommand = new RelayCommand(LoadMoreProducts);
            LoadMoreCustomersCommand = new RelayCommand(LoadMoreCustomers);

            // Payment flows. The card terminal has a single proceed command. Several wallet and QR
            // payment methods each get a pair of commands: one to start the payment and one to
            // check its status afterwards.
            ProceedEDCPaymentCommand = new RelayCommand(ProceedEDCPayment);
            ProceedOVOPaymentCommand = new RelayCommand(ProceedOVOPayment);
            ProceedTCashPaymentCommand = new RelayCommand(ProceedTCashPayment);
            CheckTCashPaymentCommand = new RelayCommand(CheckTCashPayment);
            ProceedOvoQrisPaymentCommand = new RelayCommand(ProceedOvoQrisPayment);
            CheckOvoQrisPaymentCommand = new RelayCommand(CheckOvoQrisPayment);
            ProceedJakpreneurPaymentCommand = new RelayCommand(ProceedJakpreneurPayment);
            CheckJakpreneurPaymentCommand = new RelayCommand(CheckJakpreneurPayment);
            ProceedEldezaQrisPaymentCommand = new RelayCommand(ProceedEldezaQrisPayment);
            CheckEldezaQrisPaymentCommand = new RelayCommand(CheckEldezaQrisPayment);
            ProceedShopeepayPaymentCommand = new RelayCommand(ProceedShopeepayPayment);
            CheckShopeepayPaymentCommand = new RelayCommand(CheckShopeepayPayment);
            ProceedDanaPaymentCommand = new RelayCommand(ProceedDanaPayment);
            CheckDanaPaymentCommand = new RelayCommand(CheckDanaPayment);

            // Take-away or dine-in option, remark input, customer lookup by code, and the OTP
            // option.
            SelectInAwayOptionCommand = new RelayCommand(SelectInAwayOption);
            ShowRemarkInputDialogCommand = new RelayCommand(ShowRemarkInputDialog);
            SelectCustomerByCodeCommand = new RelayCommand(SelectCustomerByCode);
            OTPOptionCommand = new RelayCommand(OTPOption);

            ShowSendReceiptOptionDialogCommand = new RelayCommand(ShowSendReceiptOptionDialog);
            SelectSendReceiptOptionCommand = new RelayCommand(SelectSendReceiptOption);

            #region self order

            // Self-order transactions and their items get their own collections, apart from the
            // cashier's order lists above.
            SelfOrderTransactionDTOs = new ObservableCollection<TransactionDTO>();
            SelfOrderOrderItemDTOs = new ObservableCollection<OrderItemDTO>();

            ShowSelfOrderTransactionsViewCommand = new RelayCommand(ShowSelfOrderTransactionsView);
            SelfOrderSelectStatusOptionsCommand = new RelayCommand(SelfOrderSelectStatusOptions);
            SelfOrderLoadMoreTransactionsCommand = new RelayCommand(SelfOrderLoadMoreTransactions);
            SelfOrderSearchTransactionCommand = new RelayCommand(SelfOrderSearchTransaction);
            SelfOrderShowTransactionDetailCommand = new RelayCommand(SelfOrderShowTransactionDetail);
            SelfOrderSelectTransactionOptionsCommand = new RelayCommand(SelfOrderSelectTransactionOptions);
            SelfOrderAcceptOrderCommand = new RelayCommand(SelfOrderAcceptOrder);
            SelfOrderProceedCancelOrderCommand = new RelayCommand(SelfOrderProceedCancelOrder);
            SelfOrderReceivePaymentCommand = new RelayCommand(SelfOrderReceivePayment);
            SelfOrderSendToKitchenCommand = new RelayCommand(SelfOrderSendToKitchen);
            SelfOrderRetrySendToKitchenCommand = new RelayCommand(SelfOrderRetrySendToKitchen);
            SelfOrderSendLaterCommand = new RelayCommand(SelfOrderSendLater);
            SelfOrderSetGetDriverCommand = new RelayCommand(SelfOrderSetGetDriver);
            SelectGosendTransactionOptionCommand = new RelayCommand(SelectGosendTransactionOption);
            SelectCancelGosendCommand = new RelayCommand(SelectCancelGosend);
            #endregion

            // Add-on quantity adjust, order combining, the MenuLainShow handler, referral show and
            // delete, and BeginWSO.
            MinusQtyAddonCommand = new RelayCommand(MinusQtyAddon);
            AddQtyAddonCommand = new RelayCommand(AddQtyAddon);
            CombineOrderCommand = new RelayCommand(CombineOrder);
            MenuLainCommand = new RelayCommand(MenuLainShow);
            ShowRefferalCommand = new RelayCommand(ShowRefferal);
            DeleteRefferalCommand = new RelayCommand(DeleteRefferal);
            BeginWSOCommand = new RelayCommand(BeginWSO);

            // Default self-order status filter. The empty Id paired with the "all transactions"
            // label is the unfiltered choice the status picker starts on.
            SelfOrderSelStatus = new OrderStatusDTO { Id = "", Name = Properties.Resources.all_transactions };

            // Both views are created once with this view model as DataContext, so they read and
            // write the same state as the main screen. They are not rebuilt per order.
            DiscountPadView = new DiscountPadView { DataContext = this };
            PaymentCompletedView = new PaymentCompletedView { DataContext = this };

            // Creates the card terminal manager up front. This class implements EDCDelegate, so it
            // is set up to receive callbacks of that kind.
            EDCManager = new EDCManager();

            // Any exception from creating the point-of-service device explorer is swallowed. The
            // constructor then carries on and POSDeviceExplorer is left unassigned here, so later
            // device code has to allow for that.
            try
            {
                POSDeviceExplorer = new PosExplorer();
            }
            catch (Exception)
            {
            }

            
            // appversion
            AppVersion = string.Format("Ver. {0} ({1}) {2}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), GlobalVars.AppPlatform(), GlobalVars.ServerStatus());
            // Quantity choices 1 through 1000 as decimals, giving 1000 entries. Index 0 holds 1
            // and the last index, 999, holds 1000.
            ListQtyOptions = new List<decimal>();
            for (int i = 1; i <= 1000; i++)
            {
                ListQtyOptions.Add(i);
            }

            // Split quantity choices start empty. Nothing here bounds them, unlike the quantity
            // list above.
            ListSplitQtyOptions = new List<decimal>();

            // Guest count choices 1 through 100, 100 entries in all.
            ListTotalGuestOptions = new List<int>();
            for (int i = 1; i <= 100; i++)
            {
                ListTotalGuestOptions.Add(i);
            }

            // Gender codes "M" and "F", each paired with its localized display text. The code is
            // the value stored on a customer.
            CustomerGenders = new List<Gender>();
            CustomerGenders.Add(new Gender("M", Resources.gender_male)); // Male
            CustomerGenders.Add(new Gender("F", Resources.gender_female)); // Female

            // Shipping cost modes: Id 0 means manual calculation and Id 1 means automatic. Code
            // that compares against these ids depends on this numbering.
            ShippingCostCalculationModes.Add(new ShippingCostCalculationMode
            {
                Id = 0,
                Name = Resources.manual_calculation
            });
            ShippingCostCalculationModes.Add(new ShippingCostCalculationMode
            {
                Id = 1,
                Name = Resources.auto_calculation
            });
            // Collection statuses in display order: "A" received, "S" in progress, "T" ready for
            // collection, "Z" collected. The single-letter ids are the stored values; the names
            // are only labels.
            CollectionStatuses.Add(new CollectionStatus
            {
                Id = "A",
                Name = Resources.received
            });
            CollectionStatuses.Add(new CollectionStatus
            {
                Id = "S",
                Name = Resources.on_progress
            });
            CollectionStatuses.Add(new CollectionStatus
            {
                Id = "T",
                Name = Resources.ready_for_collection
            });
            CollectionStatuses.Add(new CollectionStatus
            {
                Id = "Z",
                Name = Resources.collected
            });

            // Builds 24 × 12 = 288 time slots at five-minute steps, from 00:00 to 23:55. For
            // example, hh = 13 and mmI = 7 give mm = 35, labelled "13:35". The date part is always
            // 1 January 1900, so only the time of day in Time matters.
            TimeTextDTOs = new ObservableCollection<TimeTextDTO>();
            for (int hh = 0; hh < 24; hh++)
            {
                for (int mmI = 0; mmI < 12; mmI++)
                {
                    var mm = mmI * 5;
                    // mm never passes 55 (11 × 5), so the DateTime constructor never gets an
                    // out-of-range minute.
                    DateTime time = new DateTime(1900, 1, 1, hh, mm, 0);
                    TimeTextDTOs.Add(new TimeTextDTO
                    {
                        Time = time,
                        Text = time.ToString("HH:mm")
                    });
                }
            }

            // Custom receipt kinds, invoice and delivery order, taken from localized resources.
            ReceiptCustomOptions.Add(Resources.invoice);
            ReceiptCustomOptions.Add(Resources.delivery_order);

            // Send-receipt choices are plain English literals rather than resource strings, so
            // they stay the same in every language. Any handler that matches on this text must use
            // the same wording.
            SendReceiptOptions.Add("By SMS");
            SendReceiptOptions.Add("By WhatsApp");

            // Stock checking with the kitchen is on by default for each new view model.
            IsRequiredVerifyStockWithKitchen = true;

            // Timers are set up and the kiosk window is opened inside the constructor, after all
            // collections and commands above exist. Anything these calls touch is therefore
            // already initialized.
            InitDispatcherTimers();
            OpenKioskWindow();

            // Default state of the bill-payment and top-up panel: active, no confirmation shown,
            // history panels closed, deposit treated as not empty.
            PPOBNotActivated = false;
            IsPPOBActive = true;
            NotOnConfirmed = true;
            ShowConfirmed = false;
            // The numeric deposit and its display text are set separately. "100.000" is 100000
            // written with a dot as the thousands separator, so changing one value means changing
            // the other by hand.
            DepositPPOB = 100000;
            StrDepositPPOB = "100.000";
            IsPPOBPointAvailable = true;
            IsDepositEmpty = false;
            ShowTopupHistory = false;
            ShowDetailTopupHistory = false;
            IsTagihanSelected = false;
            ViewNumberOn = false;
            // Whether the product view is shown comes from the saved user setting, so it persists
            // between runs.
            IsViewProduct = Settings.Default.ViewProduct;

            // No printer update is pending at start.
            HasPrinterUpdate = false;
            
            // Country codes and units of measurement load last, after every collection and default
            // above is in place.
            GetCountryCode();
            InitializeUnitMeasurement();
        }

        /// <summary>
        /// Double initialized to 3600, which is 60 × 60 when counted in seconds.
        /// </summary>
        private double countTime = 3600; // 1 jam
        /// <summary>
        /// Custom item selection allows picking several items by default. The add command above
        /// then enables once at least one is selected.
        /// </summary>
        private bool _isCustomItemMultiSelect = true;
    }
}
