using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Media;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// The Transactions page: the local history by dates, payment mode and search, the selected
    /// order or return, refunds, void, credit repayment, reprints and the kitchen, and the online
    /// history with the QRIS re-check of an unpaid online order.
    /// </summary>
    public partial class TransactionViewModel
    {
        /// <summary>
        /// Orders asked of the local list per page; a full page means more may follow.
        /// </summary>
        private const int PAGE_SIZE = 50;
        private static int QRIS_WIDTH = 98;

        private static int TAG_SPV_PIN_REFUND = 1;

        /// <summary>
        /// What the reason dialog, or the confirmation, resumes in ProceedConfirmDialog.
        /// </summary>
        private static int TAG_CONFIRM_FULL_REFUND = 1;
        private static int TAG_CONFIRM_PARTIAL_REFUND = 2;
        private static int TAG_CONFIRM_VOID = 3;
        private static int TAG_CONFIRM_REFUND = 4;

        private string mSearchText;

        #region get set
        public ReturnItemDTO SelReturnItemDTO { get => _selReturnItemDTO; set => this.MutateVerbose(ref _selReturnItemDTO, value, RaisePropertyChanged()); }
        public bool IsSalesOrder { get => _isSalesOrder; set => this.MutateVerbose(ref _isSalesOrder, value, RaisePropertyChanged()); }
        public bool IsSalesReturn { get => _isSalesReturn; set => this.MutateVerbose(ref _isSalesReturn, value, RaisePropertyChanged()); }
        public bool HasTransaction { get => _hasTransaction; set => this.MutateVerbose(ref _hasTransaction, value, RaisePropertyChanged()); }
        public bool NoTransaction { get => _noTransaction; set => this.MutateVerbose(ref _noTransaction, value, RaisePropertyChanged()); }
        public string ReceiptEmail { get => _receiptEmail; set => this.MutateVerbose(ref _receiptEmail, value, RaisePropertyChanged()); }
        public string ReceiptMobile { get => _receiptMobile; set => this.MutateVerbose(ref _receiptMobile, value, RaisePropertyChanged()); }
        public decimal RefundItemQty { get => _refundItemQty; set => this.MutateVerbose(ref _refundItemQty, value, RaisePropertyChanged()); }
        public string RefundItemName { get => _refundItemName; set => this.MutateVerbose(ref _refundItemName, value, RaisePropertyChanged()); }
        public decimal RefundItemAmount { get => _refundItemAmount; set => this.MutateVerbose(ref _refundItemAmount, value, RaisePropertyChanged()); }
        public bool CanLoadMore { get => _canLoadMore; set => this.MutateVerbose(ref _canLoadMore, value, RaisePropertyChanged()); }
        public bool IsPrinting { get => _isPrinting; set => this.MutateVerbose(ref _isPrinting, value, RaisePropertyChanged()); }
        public bool IsEDCProcessing { get => _isEDCProcessing; set => this.MutateVerbose(ref _isEDCProcessing, value, RaisePropertyChanged()); }
        public string EDCBCAPortName { get => _EDCBCAPortName; set => this.MutateVerbose(ref _EDCBCAPortName, value, RaisePropertyChanged()); }
        public decimal CreditPaymentAmount { get => _creditPaymentAmount; set => this.MutateVerbose(ref _creditPaymentAmount, value, RaisePropertyChanged()); }
        public string CreditPaymentRef { get => _creditPaymentRef; set => this.MutateVerbose(ref _creditPaymentRef, value, RaisePropertyChanged()); }
        public bool IsShowPosting { get => _isShowPosting; set => this.MutateVerbose(ref _isShowPosting, value, RaisePropertyChanged()); }
        public bool IsPartialRefund { get => _isPartialRefund; set => this.MutateVerbose(ref _isPartialRefund, value, RaisePropertyChanged()); }

        public bool IsOpenOnlineTransactionsView { get => _IsOpenOnlineTransactionsView; set => this.MutateVerbose(ref _IsOpenOnlineTransactionsView, value, RaisePropertyChanged()); }
        public bool IsOpenQRISTransactionView { get => _IsOpenQRISTransactionView; set => this.MutateVerbose(ref _IsOpenQRISTransactionView, value, RaisePropertyChanged()); }
        public bool OnlineCanLoadMore { get => _onlineCanLoadMore; set => this.MutateVerbose(ref _onlineCanLoadMore, value, RaisePropertyChanged()); }
        public DateTime OnlineSelStartDate { get => _onlineSelStartDate; set => this.MutateVerbose(ref _onlineSelStartDate, value, RaisePropertyChanged()); }
        public DateTime OnlineSelEndDate { get => _onlineSelEndDate; set => this.MutateVerbose(ref _onlineSelEndDate, value, RaisePropertyChanged()); }
        public OrderStatusDTO OnlineSelStatus { get => _onlineSelStatus; set => this.MutateVerbose(ref _onlineSelStatus, value, RaisePropertyChanged()); }
        public string OnlineFTotalAmount { get => _onlineFTotalAmount; set => this.MutateVerbose(ref _onlineFTotalAmount, value, RaisePropertyChanged()); }
        public bool OnlineHasTransaction { get => _onlineHasTransaction; set => this.MutateVerbose(ref _onlineHasTransaction, value, RaisePropertyChanged()); }
        public bool OnlineNoTransaction { get => _onlineNoTransaction; set => this.MutateVerbose(ref _onlineNoTransaction, value, RaisePropertyChanged()); }
        public TransactionDTO OnlineSelTransactionDTO { get => _onlineSelTransactionDTO; set => this.MutateVerbose(ref _onlineSelTransactionDTO, value, RaisePropertyChanged()); }
        public bool OnlineIsSalesOrder { get => _onlineIsSalesOrder; set => this.MutateVerbose(ref _onlineIsSalesOrder, value, RaisePropertyChanged()); }
        public bool OnlineIsSalesReturn { get => _onlineIsSalesReturn; set => this.MutateVerbose(ref _onlineIsSalesReturn, value, RaisePropertyChanged()); }
        public SalesOrder OnlineSelSalesOrder { get => _onlineSelSalesOrder; set => this.MutateVerbose(ref _onlineSelSalesOrder, value, RaisePropertyChanged()); }
        public SalesReturn OnlineSelSalesReturn { get => _onlineSelSalesReturn; set => this.MutateVerbose(ref _onlineSelSalesReturn, value, RaisePropertyChanged()); }

        /// <summary>
        /// Like SelDatesTitle, for the online range; raised by hand when the dates change.
        /// </summary>
        public string OnlineSelDatesTitle
        {
            get
            {
                return OnlineSelStartDate == OnlineSelEndDate ? OnlineSelStartDate.ToString("ddd, dd MMM yyyy")
                    : string.Format("{0} - {1}", OnlineSelStartDate.ToString("dd MMM yyyy"), OnlineSelEndDate.ToString("dd MMM yyyy"));
            }
        }

        public ImageSource NewPaymentQRCode { get => _newPaymentQRCode; set => this.MutateVerbose(ref _newPaymentQRCode, value, RaisePropertyChanged()); }
        public string EldezaQrisPaymentInfo { get => _eldezaQrisPaymentInfo; set => this.MutateVerbose(ref _eldezaQrisPaymentInfo, value, RaisePropertyChanged()); }
        public string FTotalAmountWithExtraCharge { get => _fTotalAmountWithExtraCharge; set => this.MutateVerbose(ref _fTotalAmountWithExtraCharge, value, RaisePropertyChanged()); }
        #endregion

        private void ShowDialog(object view, bool closeOnClickAway)
        {
            MainViewModel.DialogView = view;
            MainViewModel.IsDialogCloseOnClickAway = closeOnClickAway;
            MainViewModel.IsDialogOpen = true;
        }

        #region load
        /// <summary>
        /// The payment filter lists "all payment types" first (Id 0, which the order query reads
        /// as every mode), then the active modes; a credit is repaid in cash or by card.
        /// </summary>
        private void LoadPaymentModes()
        {
            PaymentModes.Clear();
            PaymentModes.Add(new PaymentMode { Id = 0, Name = Resources.all_payment_types });
            foreach (var paymentMode in DataAccess.Instance.GetActivePaymentModes(Store.Id))
                PaymentModes.Add(paymentMode);

            CreditPaymentModes.Clear();
            foreach (var paymentMode in DataAccess.Instance.GetActiveCashCardPaymentModes(Store.Id))
                CreditPaymentModes.Add(paymentMode);
        }

        /// <summary>
        /// The active product groups as a tree: each root with its active children.
        /// </summary>
        private void LoadLocalProductGroups()
        {
            LocalProductGroups.Clear();
            foreach (var root in DataAccess.Instance.GetActiveRootProductGroups(Store.Id))
            {
                var children = DataAccess.Instance.GetActiveProductGroupsByParent(Store.Id, root.Id)
                    .Select(c => new LocalProductGroup { Id = c.Id, Name = c.Name, Children = new List<LocalProductGroup>() }).ToList();
                LocalProductGroups.Add(new LocalProductGroup { Id = root.Id, Name = root.Name, WithChildren = children.Count > 0, Children = children });
            }
        }

        /// <summary>
        /// Every active printer that is neither the cashier's nor a label printer can be sent the
        /// kitchen ticket again.
        /// </summary>
        private void LoadPrinters()
        {
            ActivePrinters = DataAccess.Instance.GetActivePrinterSettings(Store.Id);
            KitchenPrinters.Clear();
            foreach (var printerSetting in ActivePrinters.Where(p => !p.ForCashier && !p.IsLabelPrinter))
                KitchenPrinters.Add(printerSetting);
        }

        /// <summary>
        /// Loads the confirmed orders of the selected dates and payment mode that match the search,
        /// a page at a time: a refresh starts again from the first page and adds the returns of the
        /// same dates (only with every payment mode, since a return keeps no mode of its own), any
        /// other call appends the next page of orders.
        /// </summary>
        public void LoadTransactions(bool refresh)
        {
            try
            {
                if (refresh)
                    TransactionDTOs.Clear();

                int offset = TransactionDTOs.Count(t => t.IsSalesOrder);
                long paymentModeId = SelPaymentMode == null ? 0 : SelPaymentMode.Id;
                var salesOrders = DataAccess.Instance.GetConfirmedOrdersByDates(Store.Id, SelStartDate, SelEndDate, paymentModeId, mSearchText, PAGE_SIZE, offset, IsShowPosting);
                foreach (var salesOrder in salesOrders)
                    TransactionDTOs.Add(TransactionDTO.FromSalesOrder(Store, PaymentModes.FirstOrDefault(x => x.Id == salesOrder.PaymentModeId), salesOrder));
                CanLoadMore = salesOrders.Count == PAGE_SIZE;

                if (refresh && paymentModeId == 0)
                {
                    foreach (var salesReturn in DataAccess.Instance.GetSalesReturnsByDates(Store.Id, SelStartDate, SelEndDate))
                    {
                        if (string.IsNullOrEmpty(mSearchText) || salesReturn.ReturnNo.Contains(mSearchText) || salesReturn.OrderNo.Contains(mSearchText))
                            TransactionDTOs.Add(TransactionDTO.FromSalesReturn(Store, salesReturn));
                    }
                }

                HasTransaction = TransactionDTOs.Count > 0;
                NoTransaction = !HasTransaction;
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        private void LoadMoreTransactions(object parameter)
        {
            LoadTransactions(false);
        }

        /// <summary>
        /// Searches the list by order number, customer code or name; an order number typed in full
        /// also opens that order when it lies outside the selected dates.
        /// </summary>
        public void SearchTransaction(object parameter)
        {
            mSearchText = parameter as string;
            LoadTransactions(true);
            if (string.IsNullOrEmpty(mSearchText))
                return;

            var salesOrder = DataAccess.Instance.GetSalesOrderByOrderNo(Store.Id, mSearchText.Trim(), true, true);
            if (salesOrder != null)
                ShowSalesOrder(salesOrder);
        }

        /// <summary>
        /// The first and last day of a date option: TODAY, YESTERDAY, LAST_WEEK (the seven days up
        /// to today), THIS_MONTH or LAST_MONTH; null for any other option.
        /// </summary>
        private static Tuple<DateTime, DateTime> GetDateOptionRange(object option)
        {
            var today = DateTime.Today;
            var firstOfMonth = new DateTime(today.Year, today.Month, 1);
            switch (option as string)
            {
                case "TODAY": return Tuple.Create(today, today);
                case "YESTERDAY": return Tuple.Create(today.AddDays(-1), today.AddDays(-1));
                case "LAST_WEEK": return Tuple.Create(today.AddDays(-6), today);
                case "THIS_MONTH": return Tuple.Create(firstOfMonth, today);
                case "LAST_MONTH": return Tuple.Create(firstOfMonth.AddMonths(-1), firstOfMonth.AddDays(-1));
            }
            return null;
        }

        private void SelectDateOptions(object parameter)
        {
            var range = GetDateOptionRange(parameter);
            if (range == null)
                return;
            SelCalendarStartDate = range.Item1;
            SelCalendarEndDate = range.Item2;
            SelectCalendarDates(null);
        }

        /// <summary>
        /// Applies the range picked on the calendar to the list.
        /// </summary>
        private void SelectCalendarDates(object parameter)
        {
            SelStartDate = SelCalendarStartDate.Date;
            SelEndDate = SelCalendarEndDate.Date;
            RaisePropertyChanged("SelDatesTitle");
            LoadTransactions(true);
        }

        private void ShowPaymentModeDialog(object parameter)
        {
            ShowDialog(new PaymentModeDialogView { DataContext = this }, true);
        }

        /// <summary>
        /// The payment filter picked in the payment mode dialog.
        /// </summary>
        private void SelectPaymentMode(object parameter)
        {
            if (!(parameter is PaymentMode paymentMode))
                return;
            SelPaymentMode = paymentMode;
            MainViewModel.IsDialogOpen = false;
            LoadTransactions(true);
        }
        #endregion

        #region selected transaction
        private void ShowTransactionDetail(object parameter)
        {
            try
            {
                if (!(parameter is TransactionDTO transactionDTO))
                    return;
                SelTransactionDTO = transactionDTO;
                if (transactionDTO.IsSalesOrder)
                {
                    ShowSalesOrder(DataAccess.Instance.GetSalesOrderById(transactionDTO.Id, true, true));
                }
                else
                {
                    SelSalesOrder = null;
                    SelSalesReturn = DataAccess.Instance.GetSalesReturnById(transactionDTO.Id, true);
                    ConstructSalesOrder();
                    ConstructSalesReturn();
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        private void ShowSalesOrder(SalesOrder salesOrder)
        {
            SelSalesOrder = salesOrder;
            SelSalesReturn = null;
            IsPartialRefund = false;
            ConstructSalesOrder();
            ConstructSalesReturn();
            ShowCreditPaymentModeDialog(null);
        }

        /// <summary>
        /// Builds the order pane from SelSalesOrder: its active lines, then the discount, service
        /// charge and tax as summary rows; empty when no order is selected.
        /// </summary>
        private void ConstructSalesOrder()
        {
            IsSalesOrder = SelSalesOrder != null;
            FillOrderItemDTOs(OrderItemDTOs, SelSalesOrder);
        }

        private static void FillOrderItemDTOs(ObservableCollection<OrderItemDTO> orderItemDTOs, SalesOrder salesOrder)
        {
            orderItemDTOs.Clear();
            if (salesOrder == null)
                return;

            foreach (var orderItem in salesOrder.ActiveOrderItems)
            {
                var addons = orderItem.OrderItemAddons == null ? "" : string.Join(", ", orderItem.OrderItemAddons.Select(a => a.Name));
                orderItemDTOs.Add(new OrderItemDTO
                {
                    ItemName = orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0 ? string.Format("{0} - {1}", orderItem.ItemName, orderItem.ItemVariantName) : orderItem.ItemName,
                    FQty = orderItem.FQty,
                    FPrice = orderItem.FPrice,
                    FDiscount = orderItem.DiscountAmount > 0 ? orderItem.FDiscountAmount : null,
                    HasDiscount = orderItem.DiscountAmount > 0,
                    FAmount = orderItem.FAmount,
                    Additional = addons,
                    OrderItem = orderItem
                });
            }
            if (salesOrder.DiscountAmount > 0)
                orderItemDTOs.Add(new OrderItemDTO { ItemName = Resources.discount, FAmount = salesOrder.FDiscountAmount, HasDiscount = true });
            if (salesOrder.ServiceChargeAmount > 0)
                orderItemDTOs.Add(new OrderItemDTO { ItemName = Resources.service_charge, FAmount = salesOrder.FServiceChargeAmount, IsServiceCharge = true });
            if (salesOrder.TaxAmount > 0)
                orderItemDTOs.Add(new OrderItemDTO { ItemName = Resources.tax, FAmount = salesOrder.FTaxAmount, IsTax = true });
        }

        /// <summary>
        /// Builds the return pane from SelSalesReturn: its lines, then the "others" amount as the
        /// summary row that a draft refund edits; empty when no return is selected.
        /// </summary>
        private void ConstructSalesReturn()
        {
            IsSalesReturn = SelSalesReturn != null;
            FillReturnItemDTOs(ReturnItemDTOs, SelSalesReturn);
        }

        private static void FillReturnItemDTOs(ObservableCollection<ReturnItemDTO> returnItemDTOs, SalesReturn salesReturn)
        {
            returnItemDTOs.Clear();
            if (salesReturn == null)
                return;

            if (salesReturn.ReturnItems != null)
            {
                foreach (var returnItem in salesReturn.ReturnItems)
                {
                    returnItemDTOs.Add(new ReturnItemDTO
                    {
                        ItemName = returnItem.ItemName,
                        FQty = returnItem.FQty,
                        FPrice = returnItem.FPrice,
                        FDiscount = returnItem.DiscountAmount > 0 ? NumberFormat.ToString(returnItem.DiscountAmount) : null,
                        HasDiscount = returnItem.DiscountAmount > 0,
                        FAmount = NumberFormat.ToString(returnItem.Amount),
                        ReturnItem = returnItem
                    });
                }
            }
            returnItemDTOs.Add(new ReturnItemDTO { ItemName = salesReturn.AdditionalDescription, FAmount = NumberFormat.ToString(salesReturn.AdditionalAmount) });
        }

        private void HideReturnDetailView(object parameter)
        {
            SelSalesReturn = null;
            ConstructSalesReturn();
        }

        /// <summary>
        /// PRINT reprints the shown receipt, REFUND opens the refund and void options, TRANSLOG the
        /// log of the selected order, HISTORY the log of the selected dates and COLLECTION the
        /// collection form of the order.
        /// </summary>
        private void SelectTransactionOptions(object parameter)
        {
            try
            {
                switch (parameter as string)
                {
                    case "PRINT":
                        if (SelSalesReturn != null && SelSalesReturn.Status.Equals("A"))
                            PrintTransactionReceipt(null, SelSalesReturn, true);
                        else if (SelSalesOrder != null && SelSalesReturn == null)
                            PrintTransactionReceipt(SelSalesOrder, null, mIsReprint);
                        break;
                    case "REFUND":
                        ShowRefundOptionDialog(null);
                        break;
                    case "TRANSLOG":
                        if (SelSalesOrder != null)
                            ShowTransLogs(new TransLogDialogView { DataContext = this }, DataAccess.Instance.GetTransLogsByObjectId(Store.Id, SelSalesOrder.Id));
                        break;
                    case "HISTORY":
                        ShowTransLogs(new OrdereItemHistoryDialogView { DataContext = this },
                            DataAccess.Instance.GetTransLogsByDates(Store.Id, null, SelStartDate, SelEndDate.AddDays(1).AddTicks(-1)));
                        break;
                    case "COLLECTION":
                        ShowCollectionForm();
                        break;
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        private void ShowTransLogs(object view, List<TransLog> transLogs)
        {
            if (transLogs == null || transLogs.Count == 0)
            {
                showError(Resources.no_history_found);
                return;
            }
            TransLogDTOs.Clear();
            foreach (var transLog in transLogs)
            {
                TransLogDTOs.Add(new TitleDescriptionDTO
                {
                    Title = string.Format("{0} {1} - {2}", transLog.ActionTime.ToString("dd MMM yyyy HH:mm"), transLog.ObjectRef, transLog.ActionType),
                    Description = string.Format("{0} ({1}){2}", transLog.Action, transLog.ActionByName,
                        string.IsNullOrEmpty(transLog.Reason) ? "" : " : " + transLog.Reason)
                });
            }
            ShowDialog(view, true);
        }

        /// <summary>
        /// Fills the collection form from the order's collection info and opens it.
        /// </summary>
        private void ShowCollectionForm()
        {
            if (SelSalesOrder == null)
                return;
            var info = SelSalesOrder.ExtraDeserialize?.CollectionInfo ?? new CollectionInfo();
            CollectionIsOnline = false;
            ReceivedFrom = info.ReceivedFrom;
            ReceivedDate = ToDate(info.ReceivedDate);
            SelReceivedTime = ToTime(info.ReceivedDate);
            CollectedBy = info.CollectedBy;
            CollectedDate = ToDate(info.CollectedDate);
            SelCollectedTime = ToTime(info.CollectedDate);
            CompletedDate = ToDate(info.CompletedDate);
            SelCompletedTime = ToTime(info.CompletedDate);
            CollectionNotes = info.Notes;
            SelCollectionStatus = CollectionStatuses.FirstOrDefault(x => x.Id == info.CollectionStatusId) ?? CollectionStatuses[0];
            ShowDialog(new CollectionFormDialogView { DataContext = this }, true);
        }

        private static DateTime? ToDate(string dateTime)
        {
            return DateTime.TryParse(dateTime, out DateTime value) ? value.Date : null;
        }

        private TimeTextDTO ToTime(string dateTime)
        {
            return DateTime.TryParse(dateTime, out DateTime value) ? TimeTextDTOs.FirstOrDefault(t => t.Text == value.ToString("HH:mm")) : null;
        }

        private static string FromDateTime(DateTime? date, TimeTextDTO time)
        {
            return date == null ? null : (date.Value.Date + (time == null ? TimeSpan.Zero : time.Time.TimeOfDay)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void SaveCollectionForm(object parameter)
        {
            try
            {
                if (SelSalesOrder == null)
                    return;
                var info = new CollectionInfo
                {
                    ReceivedFrom = ReceivedFrom,
                    ReceivedDate = FromDateTime(ReceivedDate, SelReceivedTime),
                    CollectedBy = CollectedBy,
                    CollectedDate = FromDateTime(CollectedDate, SelCollectedTime),
                    CompletedDate = FromDateTime(CompletedDate, SelCompletedTime),
                    Notes = CollectionNotes,
                    CollectionStatusId = SelCollectionStatus?.Id,
                    CollectionStatusName = SelCollectionStatus?.Name
                };
                SelSalesOrder = DataAccess.Instance.UpdateCollectionInfo(SelSalesOrder, info);
                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }
        #endregion

        #region refund and void
        private void ShowSupervisorPINDialog(int tag)
        {
            SupervisorPINTag = tag;
            PassKeyPadText = null;
            ShowDialog(new SupervisorPINDialogView { DataContext = this }, true);
        }

        internal override void ValidatePassKey()
        {
            if (PassKeyPadText.Equals(Store.PassKey))
            {
                MainViewModel.IsDialogOpen = false;
                if (SupervisorPINTag == TAG_SPV_PIN_REFUND)
                    ShowRefundOptionDialog(true);
            }
            else
            {
                showError(Resources.invalid_supervisor_pin);
                PassKeyPadText = null;
            }
        }

        /// <summary>
        /// Offers a full refund, a partial refund or the void of the selected order. A bool
        /// parameter is the call resumed after the supervisor PIN.
        /// </summary>
        private void ShowRefundOptionDialog(object parameter)
        {
            if (SelSalesOrder == null || SelSalesReturn != null || !SelSalesOrder.IsRefundable)
                return;
            if (!(parameter is bool) && Store.IsPassKeyRequired)
            {
                ShowSupervisorPINDialog(TAG_SPV_PIN_REFUND);
                return;
            }

            RefundOptionDTOs.Clear();
            RefundOptionDTOs.Add(new IconTextDTO { Id = "FULL", Text = Resources.full_refund });
            RefundOptionDTOs.Add(new IconTextDTO { Id = "PARTIAL", Text = Resources.partial_refund });
            RefundOptionDTOs.Add(new IconTextDTO { Id = "VOID", Text = Resources.void_order });
            ShowReasonDialog(0, Resources.refund_void);
        }

        /// <summary>
        /// The refund option dialog asks the reason; its OK resumes the action of the tag through
        /// ProceedConfirmDialog. With no options listed it is the reason dialog alone.
        /// </summary>
        private void ShowReasonDialog(int tag, string title)
        {
            ConfirmTag = tag;
            DialogTitle = title;
            ShowDialog(new RefundOptionDialogView { DataContext = this }, true);
        }

        private void SelectRefundOption(object parameter)
        {
            if (!(parameter is IconTextDTO option) || SelSalesOrder == null)
                return;

            if (option.Id.Equals("FULL"))
            {
                ConfirmTag = TAG_CONFIRM_FULL_REFUND;
                DialogTitle = option.Text;
            }
            else if (option.Id.Equals("PARTIAL"))
            {
                if (Store.WithJurnalId)
                {
                    showError(Resources.error_partial_refund_with_jurnal_not_allowed);
                    return;
                }
                RefundableItemDTOs.Clear();
                foreach (var orderItem in SelSalesOrder.ActiveOrderItems.Where(i => i.Qty > i.RefundedQty))
                    RefundableItemDTOs.Add(new RefundableItemDTO { Id = orderItem.Id, ItemName = orderItem.ItemName, Qty = orderItem.Qty - orderItem.RefundedQty, Price = orderItem.Price, OrderItem = orderItem });
                IsPartialRefund = true;
                MainViewModel.IsDialogOpen = false;
            }
            else if (option.Id.Equals("VOID"))
            {
                if (SelSalesOrder.ActiveOrderItems.Any(i => i.RefundedQty > 0))
                {
                    showError(Resources.error_void_refunded_item);
                    return;
                }
                if (Store.WithShift)
                {
                    var shift = DataAccess.Instance.GetOpenShift(Store.Id, User.Id, false);
                    if (shift == null || SelSalesOrder.OrderTime < shift.StartTime)
                    {
                        showError(Resources.error_void_order_of_previous_shift);
                        return;
                    }
                }
                ConfirmTag = TAG_CONFIRM_VOID;
                DialogTitle = option.Text;
            }
        }

        /// <summary>
        /// Ticks or unticks an item of the partial refund; a line of the draft refund opens its
        /// quantity, and its summary row the "others" amount.
        /// </summary>
        private void SelectRefundItem(object parameter)
        {
            if (parameter is RefundableItemDTO refundableItem)
            {
                refundableItem.IsSelected = !refundableItem.IsSelected;
            }
            else if (parameter is ReturnItemDTO returnItemDTO && SelSalesReturn != null && SelSalesReturn.Status.Equals("D"))
            {
                SelReturnItemDTO = returnItemDTO;
                if (returnItemDTO.ReturnItem != null)
                {
                    RefundItemQty = returnItemDTO.ReturnItem.Qty;
                    ShowDialog(new RefundQtyFormDialogView { DataContext = this }, true);
                }
                else
                {
                    RefundItemName = SelSalesReturn.AdditionalDescription;
                    RefundItemAmount = SelSalesReturn.AdditionalAmount;
                    ShowDialog(new RefundItemOtherFormDialogView { DataContext = this }, true);
                }
            }
        }

        private void ShowPartialRefundOrderReason(object parameter)
        {
            if (!RefundableItemDTOs.Any(x => x.IsSelected))
            {
                showError(Resources.error_select_refund_item);
                return;
            }
            RefundOptionDTOs.Clear();
            ShowReasonDialog(TAG_CONFIRM_PARTIAL_REFUND, Resources.partial_refund);
        }

        /// <summary>
        /// Resumes the action of ConfirmTag: a refund or void with the reason typed in the reason
        /// dialog (the parameter), or the saving of the confirmed refund.
        /// </summary>
        private void ProceedConfirmDialog(object parameter)
        {
            var reason = parameter as string ?? "";
            if (ConfirmTag == TAG_CONFIRM_FULL_REFUND)
                ProceedFullRefund(reason);
            else if (ConfirmTag == TAG_CONFIRM_PARTIAL_REFUND)
                ProceedPartialRefund(reason);
            else if (ConfirmTag == TAG_CONFIRM_VOID)
                ProceedVoidOrder(reason);
            else if (ConfirmTag == TAG_CONFIRM_REFUND)
                SaveRefund();
        }

        /// <summary>
        /// The refund goes back through the order's own payment mode.
        /// </summary>
        private void SetSalesReturnPaymentMode()
        {
            SelSalesReturnPaymentModeId = SelSalesOrder.PaymentModeId;
            SelSalesReturnPaymentModeName = SelSalesOrder.PaymentModeName;
        }

        private void ProceedFullRefund(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                if (SelSalesOrder == null)
                    return;
                SetSalesReturnPaymentMode();
                SelSalesReturn = DataAccess.Instance.GenerateFullReturn(Store, User, MacAddress.GetPCUniqueNo(), SelSalesOrder, parameter as string ?? "", SelSalesReturnPaymentModeId, SelSalesReturnPaymentModeName);
                ShowDraftReturn();
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        private void ProceedPartialRefund(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                var orderItems = RefundableItemDTOs.Where(x => x.IsSelected).Select(x => x.OrderItem).ToList();
                if (SelSalesOrder == null || orderItems.Count == 0)
                {
                    showError(Resources.error_select_refund_item);
                    return;
                }
                SetSalesReturnPaymentMode();
                SelSalesReturn = DataAccess.Instance.GeneratePartialReturn(Store, User, MacAddress.GetPCUniqueNo(), SelSalesOrder, orderItems, parameter as string ?? "", SelSalesReturnPaymentModeId, SelSalesReturnPaymentModeName, null);
                IsPartialRefund = false;
                ShowDraftReturn();
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Shows the generated refund as a draft whose quantities and "others" amount can still be
        /// changed before ConfirmRefund; a refund with nothing left to return is dropped.
        /// </summary>
        private void ShowDraftReturn()
        {
            if (SelSalesReturn.ReturnItems.Count == 0)
            {
                SelSalesReturn = null;
                showError(Resources.invalid_refund_qty);
            }
            ConstructSalesReturn();
        }

        /// <summary>
        /// Recomputes the draft's totals after an edit: the order's points are handed back again
        /// by the share of the order now refunded.
        /// </summary>
        private void RecalculateDraftReturn()
        {
            try
            {
                SelSalesReturn.RefundedPoints = DataAccess.Instance.InstantiateSalesReturn(Store, User, MacAddress.GetPCUniqueNo(), SelSalesOrder).RefundedPoints;
                SelSalesReturn = DataAccess.Instance.RecalculateSalesReturn(SelSalesReturn, SelSalesOrder);
                // The same return comes back with new totals, so its total is raised by hand.
                RaisePropertyChanged("SelSalesReturn");
                MainViewModel.IsDialogOpen = false;
                ConstructSalesReturn();
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// The quantity of a draft line, up to what is left to refund of it; its discount and
        /// amount follow the quantity as AddSalesReturnItem computes them.
        /// </summary>
        private void UpdateSalesReturnItemQty(object parameter)
        {
            var returnItem = SelReturnItemDTO?.ReturnItem;
            if (returnItem == null || SelSalesReturn == null)
                return;
            if (RefundItemQty <= 0 || RefundItemQty > returnItem.MaxQty)
            {
                showError(Resources.invalid_refund_qty);
                return;
            }
            returnItem.Qty = RefundItemQty;
            returnItem.DiscountAmount = returnItem.DiscountRate * (returnItem.Qty * (returnItem.Price + returnItem.AddonPrice));
            returnItem.Amount = returnItem.Qty * (returnItem.Price + returnItem.AddonPrice) - returnItem.DiscountAmount;
            returnItem.TotalLoyaltyPoints = returnItem.Qty * returnItem.LoyaltyPoints;
            RecalculateDraftReturn();
        }

        /// <summary>
        /// The "others" line of the draft; the refund total stays between zero and the order's
        /// total.
        /// </summary>
        private void UpdateRefundItemOthers(object parameter)
        {
            if (SelSalesReturn == null)
                return;
            var totalAmount = SelSalesReturn.SubtotalAmount + RefundItemAmount;
            if (totalAmount < 0 || totalAmount > SelSalesOrder.TotalAmount)
            {
                showError(Resources.incorrect_refund_amount);
                return;
            }
            SelSalesReturn.AdditionalDescription = RefundItemName;
            SelSalesReturn.AdditionalAmount = RefundItemAmount;
            RecalculateDraftReturn();
        }

        private void ConfirmRefund(object parameter)
        {
            if (SelSalesOrder == null || SelSalesReturn == null || !SelSalesReturn.Status.Equals("D"))
                return;
            ConfirmTag = TAG_CONFIRM_REFUND;
            ConfirmTitle = Resources.confirm_refund;
            ConfirmMessage = string.Format("{0}\n{1}", Resources.confirm_refund_info, SelSalesReturn.FConfirmTotalAmount);
            ShowDialog(new ConfirmDialogView { DataContext = this }, true);
        }

        /// <summary>
        /// Saves the confirmed refund with its number and log, puts the refunded quantities back in
        /// stock and prints the refund receipt on an auto-printing cashier printer.
        /// </summary>
        private void SaveRefund()
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                var salesOrder = SelSalesOrder;
                var deviceId = MacAddress.GetPCUniqueNo();
                var salesReturn = salesOrder.IsDepositTransaction
                    ? DataAccess.Instance.SaveSalesReturnByDeposit(Store, User, deviceId, salesOrder, SelSalesReturn)
                    : DataAccess.Instance.SaveSalesReturn(Store, User, deviceId, salesOrder, SelSalesReturn);

                DataAccess.Instance.UpdateStockBySalesReturn(new SalesOrder
                {
                    PaymentModeId = salesOrder.PaymentModeId,
                    OrderItems = salesOrder.ActiveOrderItems.Where(i => salesReturn.ReturnItems.Any(r => r.OrderItemId == i.Id)).Select(i => new SalesOrderItem
                    {
                        ProductId = i.ProductId,
                        ProductVariantId = i.ProductVariantId,
                        Extra = i.Extra,
                        OrderItemProducts = i.OrderItemProducts,
                        Qty = salesReturn.ReturnItems.Where(r => r.OrderItemId == i.Id).Sum(r => r.Qty)
                    }).ToList()
                });

                SelSalesOrder = DataAccess.Instance.GetSalesOrderById(salesOrder.Id, true, true);
                SelSalesReturn = salesReturn;
                LoadTransactions(true);
                ConstructSalesOrder();
                ConstructSalesReturn();

                if (Utility.GetAutoCashierPrinter(ActivePrinters) != null)
                    PrintTransactionReceipt(null, salesReturn, false);
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Voids the paid order with the reason given, cancels its credit payments and puts its
        /// items back in stock.
        /// </summary>
        private void ProceedVoidOrder(object parameter)
        {
            try
            {
                MainViewModel.IsDialogOpen = false;
                if (SelSalesOrder == null)
                    return;
                var salesOrder = DataAccess.Instance.RemoveSalesOrder(Store, User, MacAddress.GetPCUniqueNo(), SelSalesOrder, parameter as string ?? "");
                DataAccess.Instance.UpdateStockBySalesReturn(salesOrder);
                LoadTransactions(true);
                ShowSalesOrder(DataAccess.Instance.GetSalesOrderById(salesOrder.Id, true, true));
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }
        #endregion

        #region credit payment
        /// <summary>
        /// Sets the repayment form of an open credit order: the first repayment mode, the amount
        /// still owed and an empty reference.
        /// </summary>
        private void ShowCreditPaymentModeDialog(object parameter)
        {
            if (SelSalesOrder == null || !SelSalesOrder.HasOutstandingCreditPayment)
                return;
            SelCreditPaymentMode = CreditPaymentModes.FirstOrDefault();
            CreditPaymentAmount = SelSalesOrder.TotalAmount - SelSalesOrder.CreditPaymentAmount;
            CreditPaymentRef = "";
        }

        /// <summary>
        /// Records a repayment of the open credit order. A null parameter is the cashier's tap: a
        /// card mode tied to the BCA terminal charges the terminal first, whose approval comes back
        /// through OnEDCBCAReceivedResult and records the payment with its invoice number.
        /// </summary>
        private void AddCreditPayment(object parameter)
        {
            try
            {
                if (SelSalesOrder == null || !SelSalesOrder.HasOutstandingCreditPayment)
                    return;
                if (SelCreditPaymentMode == null)
                {
                    showError(string.Format(Resources.field_required, Resources.payment_mode));
                    return;
                }
                if (CreditPaymentAmount <= 0 || CreditPaymentAmount > SelSalesOrder.TotalAmount - SelSalesOrder.CreditPaymentAmount)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }

                if (parameter == null)
                {
                    if (IsEDCProcessing)
                    {
                        showError(Resources.edc_still_processing_);
                        return;
                    }
                    EDCBCAPortName = null;
                    if (SelCreditPaymentMode.Extra != null && SelCreditPaymentMode.Extra.Length > 0)
                    {
                        var edc = JsonConvert.DeserializeObject<PaymentModeExtra>(SelCreditPaymentMode.Extra).EDC;
                        if (edc != null && edc.StartsWith("BCA|"))
                            EDCBCAPortName = edc.Split('|')[1];
                    }
                    if (EDCBCAPortName != null)
                    {
                        IsEDCProcessing = true;
                        LoadingText = Resources.edc_processing_;
                        ShowDialog(new LoadingDialogView { DataContext = this }, false);
                        var amount = CreditPaymentAmount;
                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;
                            EDCManager.PortName = EDCBCAPortName;
                            EDCManager.EDCDelegate = this;
                            EDCManager.OpenPort();
                            EDCManager.SendSaleRequestToEDCBCA(amount);
                        }).Start();
                        return;
                    }
                }

                var salesOrder = DataAccess.Instance.AddCreditPayment(Store, User, MacAddress.GetPCUniqueNo(), SelSalesOrder, SelCreditPaymentMode.Id, SelCreditPaymentMode.Name, CreditPaymentAmount, CreditPaymentRef);
                LoadTransactions(true);
                ShowSalesOrder(salesOrder);
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// The terminal's answer to the repayment: the port is closed, and an invoice number means
        /// the card was charged.
        /// </summary>
        public void OnEDCBCAReceivedResult(EDCBCAResponseMessage responseMessage)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsEDCProcessing = false;
                MainViewModel.IsDialogOpen = false;
                EDCManager.ClosePort();
                if (responseMessage.InvoiceNumber == null || responseMessage.InvoiceNumber.Trim().Length == 0)
                {
                    showError(responseMessage.RespCode != null && responseMessage.RespCode.Length > 0
                        ? string.Format("{0}. {1}", Resources.edc_transaction_cancelled, EDCManager.GetErrorMesssage(responseMessage.RespCode))
                        : Resources.edc_transaction_cancelled);
                    return;
                }
                CreditPaymentRef = responseMessage.InvoiceNumber;
                AddCreditPayment(true);
            });
        }

        public void OnEDCError(string errorMessage)
        {
            IsEDCProcessing = false;
            MainViewModel.IsDialogOpen = false;
            showError(errorMessage);
        }
        #endregion

        #region printing
        /// <summary>
        /// Prints the order's receipt, or the return's, on the cashier printer on a background
        /// thread, one print at a time. A reprint may be refused by the store, and it opens the
        /// drawer unless the store disables that.
        /// </summary>
        private void PrintTransactionReceipt(SalesOrder salesOrder, SalesReturn salesReturn, bool isReprint)
        {
            if (isReprint && Store.ReceiptDisabledReprint)
            {
                showError(Resources.error_reprint_receipt_not_allowed);
                return;
            }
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

            IsPrinting = true;
            var allowOpenDrawer = isReprint && !Store.DisableReprintOpenDrawer;
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                if (salesReturn != null)
                    PrintJob(POSDeviceExplorer, printerSetting, "Eldeza - Refund Receipt", false,
                        isOPOS => PrintReturnData(printerSetting, salesReturn, false, isOPOS, isReprint),
                        e => PrintDrawingReturn(printerSetting, salesReturn, false, Math.Max(printerSetting.PrintCopies, 1), isReprint, e));
                else if (printerSetting.PrinterDriverType.Equals("OPOS"))
                    PrintReceipt(POSDeviceExplorer, printerSetting, salesOrder, false, isReprint, allowOpenDrawer);
                else
                    WinPrintReceipt(printerSetting, salesOrder, false, isReprint, allowOpenDrawer);
                IsPrinting = false;
            }).Start();
        }

        /// <summary>
        /// Opens the selected order in the custom receipt layout, the invoice or the delivery
        /// order.
        /// </summary>
        private void PrintCustomReceipt(object parameter)
        {
            if (SelSalesOrder == null || parameter == null)
                return;
            new CustomReceiptWindow(SelSalesOrder, Resources.invoice.Equals(parameter)).ShowDialog();
        }

        /// <summary>
        /// Sends the selected order to the ticked kitchen printers again.
        /// </summary>
        private void SendToKitchen(object parameter)
        {
            SelKitchenPrinters = KitchenPrinters.Where(p => p.IsSelected).ToList();
            if (SelKitchenPrinters.Count == 0)
            {
                showError(string.Format(Resources.field_required, Resources.printer));
                return;
            }
            PrintToKitchen(SelKitchenPrinters);
        }

        private void RetrySendToKitchen(object parameter)
        {
            if (FailedKitchenPrinters.Count > 0)
                PrintToKitchen(FailedKitchenPrinters.ToList());
        }

        /// <summary>
        /// Sends the selected order to the kitchen printers again, as a reprint, unless another
        /// print runs.
        /// </summary>
        private void PrintToKitchen(List<PrinterSetting> printers)
        {
            if (SelSalesOrder == null)
                return;
            if (IsPrinting)
            {
                showError(Resources.previous_printing_in_progress_);
                return;
            }
            PrintToKitchen(POSDeviceExplorer, SelSalesOrder, printers, false, true, PrintedStatusKitchenPrinters, FailedKitchenPrinters, printing => IsPrinting = printing);
        }
        #endregion

        #region send receipt
        /// <summary>
        /// Fills the send-receipt form from the selected order.
        /// </summary>
        private void ShowSendReceiptOptionDialog(object parameter)
        {
            if (SelSalesOrder == null)
                return;
            ReceiptEmail = SelSalesOrder.RecipientEmail;
            ReceiptMobile = string.IsNullOrEmpty(SelSalesOrder.RecipientMobile) ? SelSalesOrder.ShippingPhone : SelSalesOrder.RecipientMobile;
        }

        /// <summary>
        /// "By SMS" sends the receipt to ReceiptMobile through the backend; "By WhatsApp" opens a
        /// chat with that number holding the order's number and total.
        /// </summary>
        private void SelectSendReceiptOption(object parameter)
        {
            if (SelSalesOrder == null || string.IsNullOrEmpty(ReceiptMobile))
                return;
            if ("By SMS".Equals(parameter))
            {
                ProceedSendSMSReceipt(parameter);
            }
            else if ("By WhatsApp".Equals(parameter))
            {
                var phone = ReceiptMobile.StartsWith("0") ? "62" + ReceiptMobile.Substring(1) : ReceiptMobile;
                var message = string.Format("{0}\n{1} {2}\n{3}", Store.Name, Resources.receipt, SelSalesOrder.OrderNo, SelSalesOrder.FCurrencyTotalAmount);
                Process.Start(GlobalVars.WAUrl(phone, HttpUtility.UrlEncode(message)));
            }
        }

        private void ProceedSendReceipt(object parameter)
        {
            SendReceipt(SelSalesOrder, false, ReceiptEmail);
        }

        private void ProceedSendSMSReceipt(object parameter)
        {
            SendReceipt(SelSalesOrder, true, ReceiptMobile);
        }
        #endregion

        #region online
        /// <summary>
        /// Posts the order as JSON, as the QRIS calls do; for those, the flag that marks the QRIS
        /// soundbox (payment mode 62) is added to the body.
        /// </summary>
        private Task<IRestResponse<T>> PostOrder<T>(string path, SalesOrder salesOrder, bool isQris) where T : new()
        {
            var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
            var request = new RestRequest(GlobalVars.GetApiUrlPathV4(path), Method.POST);
            request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
            var json = JObject.Parse(JsonConvert.SerializeObject(salesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }));
            if (isQris)
                json["is_soundbox"] = salesOrder.PaymentModeId == 62 ? 1 : 0;
            request.AddParameter("application/json; charset=utf-8", json.ToString(Formatting.None), ParameterType.RequestBody);
            return client.ExecuteTaskAsync<T>(request);
        }

        /// <summary>
        /// "1" opens the online history, loading it; any other value closes it.
        /// </summary>
        private void ShowOnlineTransactionsView(object parameter)
        {
            IsOpenOnlineTransactionsView = "1".Equals(parameter);
            if (IsOpenOnlineTransactionsView)
                OnlineLoadTransactions(true);
        }

        private void OnlineSelectDateOptions(object parameter)
        {
            var range = GetDateOptionRange(parameter);
            if (range == null)
                return;
            OnlineSelStartDate = range.Item1;
            OnlineSelEndDate = range.Item2;
            RaisePropertyChanged("OnlineSelDatesTitle");
            OnlineLoadTransactions(true);
        }

        /// <summary>
        /// The status filter of the online history; an empty id is every transaction, returns
        /// included.
        /// </summary>
        private void OnlineSelectStatusOptions(object parameter)
        {
            var names = new Dictionary<string, string> { { "", Resources.all_transactions }, { "P", "PENDING" }, { "A", "CONFIRMED" },
                { "S", "SHIPPING" }, { "T", "SHIPPED" }, { "R", "RECEIVED" }, { "Z", "COMPLETED" }, { "X", "VOIDED" } };
            var id = parameter as string ?? "";
            if (!names.ContainsKey(id))
                return;
            OnlineSelStatus = new OrderStatusDTO { Id = id, Name = names[id] };
            OnlineLoadTransactions(true);
        }

        private void OnlineLoadMoreTransactions(object parameter)
        {
            OnlineLoadTransactions(false);
        }

        public void OnlineSearchTransaction(object parameter)
        {
            _onlineSearchText = parameter as string;
            OnlineLoadTransactions(true);
        }

        /// <summary>
        /// Asks the backend for one page of the store's orders, and returns when no status is
        /// picked, of the online dates. "salesorder/list" and "salesreturn/list" are not named in
        /// the code: they follow "selforder/list", whose parameters and paging they take, and the
        /// OnlineSalesOrderResult and OnlineSalesReturnResult answers that nothing else reads.
        /// </summary>
        private async void OnlineLoadTransactions(bool refresh)
        {
            try
            {
                if (refresh)
                {
                    _onlineCurrentPage = 0;
                    OnlineTransactionDTOs.Clear();
                    OnlineShowTransactionDetail(null);
                }
                LoadingText = Resources.loading_transactions_from_server_;
                ShowDialog(new LoadingDialogView { DataContext = this }, false);

                var orders = await OnlineList<OnlineSalesOrderResult>("salesorder/list");
                var response = string.IsNullOrEmpty(OnlineSelStatus.Id) ? await OnlineList<OnlineSalesReturnResult>("salesreturn/list") : null;
                MainViewModel.IsDialogOpen = false;
                if (ResponseFailed(orders, r => r.Error) || (response != null && ResponseFailed(response, r => r.Error)))
                    return;
                var returns = response?.Data;

                foreach (var salesOrder in orders.Data.Data)
                    OnlineTransactionDTOs.Add(TransactionDTO.FromOnlineSalesOrder(Store, PaymentModes.FirstOrDefault(x => x.Id == salesOrder.PaymentModeId), salesOrder));
                if (returns != null)
                    foreach (var salesReturn in returns.Data)
                        OnlineTransactionDTOs.Add(TransactionDTO.FromOnlineSalesReturn(Store, salesReturn));

                _onlineCurrentPage = orders.Data.CurrentPage;
                OnlineCanLoadMore = orders.Data.LastPage > _onlineCurrentPage || (returns != null && returns.LastPage > _onlineCurrentPage);
                _onlineTotalAmount = orders.Data.TotalAmount;
                OnlineFTotalAmount = NumberFormat.ToString(_onlineTotalAmount);
                OnlineHasTransaction = OnlineTransactionDTOs.Count > 0;
                OnlineNoTransaction = !OnlineHasTransaction;
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        private Task<IRestResponse<T>> OnlineList<T>(string path) where T : new()
        {
            var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
            var request = new RestRequest(GlobalVars.GetApiUrlPathV4(path), Method.POST);
            request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
            request.AddParameter("uid", User.Id);
            request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
            request.AddParameter("search", _onlineSearchText);
            request.AddParameter("status", OnlineSelStatus.Id);
            request.AddParameter("start_date", OnlineSelStartDate.ToString("yyyy-MM-dd"));
            request.AddParameter("end_date", OnlineSelEndDate.ToString("yyyy-MM-dd"));
            request.AddParameter("page", _onlineCurrentPage + 1);
            return client.ExecuteTaskAsync<T>(request);
        }

        /// <summary>
        /// Shows the online order or return as the backend sent it; null clears the pane.
        /// </summary>
        private void OnlineShowTransactionDetail(object parameter)
        {
            var transactionDTO = parameter as TransactionDTO;
            OnlineSelTransactionDTO = transactionDTO;
            OnlineSelSalesOrder = transactionDTO?.SalesOrder;
            OnlineSelSalesReturn = transactionDTO?.SalesReturn;
            OnlineIsSalesOrder = OnlineSelSalesOrder != null;
            OnlineIsSalesReturn = OnlineSelSalesReturn != null;
            FillOrderItemDTOs(OnlineOrderItemDTOs, OnlineSelSalesOrder);
            FillReturnItemDTOs(OnlineReturnItemDTOs, OnlineSelSalesReturn);
        }

        private void OnlineHideReturnDetailView(object parameter)
        {
            OnlineSelSalesReturn = null;
            OnlineIsSalesReturn = false;
            OnlineReturnItemDTOs.Clear();
        }

        /// <summary>
        /// PRINT reprints the online order's receipt; QRIS shows the QR code of an unpaid online
        /// order for the customer to pay.
        /// </summary>
        private void OnlineSelectTransactionOptions(object parameter)
        {
            var salesOrder = OnlineSelSalesOrder;
            if (salesOrder == null)
                return;
            if ("PRINT".Equals(parameter))
            {
                PrintTransactionReceipt(salesOrder, null, mIsReprint);
            }
            else if ("QRIS".Equals(parameter) && salesOrder.OnlineIsPayable && !string.IsNullOrEmpty(salesOrder.PaymentQrString))
            {
                _paymentQRString = salesOrder.PaymentQrString;
                NewPaymentQRCode = Utility.GetQRCodeBitmap(_paymentQRString, QRIS_WIDTH);
                EldezaQrisPaymentInfo = string.Format("{0} - {1}", salesOrder.OrderNo, salesOrder.FCustomerName);
                FTotalAmountWithExtraCharge = salesOrder.FCurrencyTotalAmount;
                IsOpenQRISTransactionView = true;
            }
        }

        /// <summary>
        /// Asks the backend again whether the online order's QRIS payment was made; once paid the
        /// QR code closes and the online history reloads.
        /// </summary>
        private async void CheckEldezaQrisPayment(object parameter)
        {
            try
            {
                var salesOrder = OnlineSelSalesOrder;
                if (salesOrder == null)
                    return;
                LoadingText = Resources.check_olseraqris_payment_;
                ShowDialog(new LoadingDialogView { DataContext = this }, false);
                salesOrder.Uid = User.Id;
                salesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                salesOrder.Token = Store.SToken;
                var response = await PostOrder<ShopeepayPaymentResult>("netzmepayment/check", salesOrder, true);
                MainViewModel.IsDialogOpen = false;
                if (ResponseFailed(response, r => r.Error))
                    return;
                if (response.Data.PaymentReferenceId != salesOrder.Id)
                {
                    showError(Resources.error_order_state_different);
                    return;
                }
                if (response.Data.PaymentStatus != 1)
                {
                    showError("Billing payment not found");
                    return;
                }
                showInfo(Resources.olseraqris_been_paid);
                CloseQRISC(null);
                OnlineLoadTransactions(true);
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        private void CloseQRISC(object parameter)
        {
            IsOpenQRISTransactionView = false;
        }

        /// <summary>
        /// Prints the shown QR code, with the order's number and total, on the cashier printer.
        /// </summary>
        private void PrintPaymentQRCode(object parameter)
        {
            var printerSetting = Utility.GetCashierPrinter(ActivePrinters);
            if (printerSetting == null)
            {
                showError(Resources.no_active_printer_for_cashier);
                return;
            }
            if (string.IsNullOrEmpty(_paymentQRString))
                return;
            var qrString = _paymentQRString;
            var caption = string.Format("{0}\n{1}", EldezaQrisPaymentInfo, FTotalAmountWithExtraCharge);
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                PrintQRCode(POSDeviceExplorer, printerSetting, qrString, caption);
            }).Start();
        }
        #endregion
    }
}
