using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using MelbeZa.RestResult;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Quobject.SocketIoClientDotNet.Client;
using RestSharp;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// Payment, printing and the kitchen, sending receipts, self-orders and the customer display.
    /// </summary>
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        #region Payment

        private ObservableCollection<PaymentMode> _filteredPaymentModes;
        public ObservableCollection<PaymentMode> FilteredPaymentModes
        {
            get { return _filteredPaymentModes; }
            set { this.MutateVerbose(ref _filteredPaymentModes, value, RaisePropertyChanged()); }
        }

        private PaymentMode _selPaymentMode;
        public PaymentMode SelPaymentMode
        {
            get { return _selPaymentMode; }
            set { this.MutateVerbose(ref _selPaymentMode, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// The payment form of the selected mode, which the payment panel shows.
        /// </summary>
        private object _paymentFormView;
        public object PaymentFormView
        {
            get { return _paymentFormView; }
            set { this.MutateVerbose(ref _paymentFormView, value, RaisePropertyChanged()); }
        }

        private bool _isOpenPaymentModesView;
        public bool IsOpenPaymentModesView
        {
            get { return _isOpenPaymentModesView; }
            set { this.MutateVerbose(ref _isOpenPaymentModesView, value, RaisePropertyChanged()); }
        }

        private bool _isOpenPaymentCompletedView;
        public bool IsOpenPaymentCompletedView
        {
            get { return _isOpenPaymentCompletedView; }
            set { this.MutateVerbose(ref _isOpenPaymentCompletedView, value, RaisePropertyChanged()); }
        }

        public PaymentCompletedView PaymentCompletedView { get; set; }

        private string _paymentCompletedTotalPaidTitle, _paymentCompletedTotalPaidAmount, _paymentCompletedChangeDueTitle, _paymentCompletedChangeDueAmount;
        public string PaymentCompletedTotalPaidTitle
        {
            get { return _paymentCompletedTotalPaidTitle; }
            set { this.MutateVerbose(ref _paymentCompletedTotalPaidTitle, value, RaisePropertyChanged()); }
        }
        public string PaymentCompletedTotalPaidAmount
        {
            get { return _paymentCompletedTotalPaidAmount; }
            set { this.MutateVerbose(ref _paymentCompletedTotalPaidAmount, value, RaisePropertyChanged()); }
        }
        public string PaymentCompletedChangeDueTitle
        {
            get { return _paymentCompletedChangeDueTitle; }
            set { this.MutateVerbose(ref _paymentCompletedChangeDueTitle, value, RaisePropertyChanged()); }
        }
        public string PaymentCompletedChangeDueAmount
        {
            get { return _paymentCompletedChangeDueAmount; }
            set { this.MutateVerbose(ref _paymentCompletedChangeDueAmount, value, RaisePropertyChanged()); }
        }

        public string DecimalSeparator => NumberFormat.DecimalSeparator;

        /// <summary>
        /// The cash tendered as typed; typing into the box sets NumberKeyPadAmount too, an empty
        /// box 0.
        /// </summary>
        private string _numberKeyPadText;
        public string NumberKeyPadText
        {
            get { return _numberKeyPadText; }
            set
            {
                this.MutateVerbose(ref _numberKeyPadText, value, RaisePropertyChanged());
                decimal amount;
                if (string.IsNullOrEmpty(value))
                    NumberKeyPadAmount = 0;
                else if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CreateSpecificCulture(Resources.Culture.ToString()), out amount))
                    NumberKeyPadAmount = amount;
            }
        }

        private decimal _numberKeyPadAmount;
        public decimal NumberKeyPadAmount
        {
            get { return _numberKeyPadAmount; }
            set { this.MutateVerbose(ref _numberKeyPadAmount, value, RaisePropertyChanged()); }
        }

        private string _paymentRef, _paymentRef1, _paymentRef2, _paymentNotes, _paymentAmount1Text, _ovoMobile;
        public string PaymentRef
        {
            get { return _paymentRef; }
            set { this.MutateVerbose(ref _paymentRef, value, RaisePropertyChanged()); }
        }
        public string PaymentRef1
        {
            get { return _paymentRef1; }
            set { this.MutateVerbose(ref _paymentRef1, value, RaisePropertyChanged()); }
        }
        public string PaymentRef2
        {
            get { return _paymentRef2; }
            set { this.MutateVerbose(ref _paymentRef2, value, RaisePropertyChanged()); }
        }
        public string PaymentNotes
        {
            get { return _paymentNotes; }
            set { this.MutateVerbose(ref _paymentNotes, value, RaisePropertyChanged()); }
        }
        public string PaymentAmount1Text
        {
            get { return _paymentAmount1Text; }
            set { this.MutateVerbose(ref _paymentAmount1Text, value, RaisePropertyChanged()); }
        }
        public string OvoMobile
        {
            get { return _ovoMobile; }
            set { this.MutateVerbose(ref _ovoMobile, value, RaisePropertyChanged()); }
        }

        private decimal _paymentAmount1, _paymentAmount2, _prepaymentAmount;
        public decimal PaymentAmount1
        {
            get { return _paymentAmount1; }
            set { this.MutateVerbose(ref _paymentAmount1, value, RaisePropertyChanged()); }
        }
        public decimal PaymentAmount2
        {
            get { return _paymentAmount2; }
            set { this.MutateVerbose(ref _paymentAmount2, value, RaisePropertyChanged()); }
        }
        public decimal PrepaymentAmount
        {
            get { return _prepaymentAmount; }
            set { this.MutateVerbose(ref _prepaymentAmount, value, RaisePropertyChanged()); }
        }

        private PaymentMode _selPaymentMode1, _selPaymentMode2, _selPrepaymentMode;
        public PaymentMode SelPaymentMode1
        {
            get { return _selPaymentMode1; }
            set { this.MutateVerbose(ref _selPaymentMode1, value, RaisePropertyChanged()); }
        }
        public PaymentMode SelPaymentMode2
        {
            get { return _selPaymentMode2; }
            set { this.MutateVerbose(ref _selPaymentMode2, value, RaisePropertyChanged()); }
        }
        public PaymentMode SelPrepaymentMode
        {
            get { return _selPrepaymentMode; }
            set { this.MutateVerbose(ref _selPrepaymentMode, value, RaisePropertyChanged()); }
        }

        private PaymentCreditTermDTO _selPaymentCreditTerm;
        public PaymentCreditTermDTO SelPaymentCreditTerm
        {
            get { return _selPaymentCreditTerm; }
            set { this.MutateVerbose(ref _selPaymentCreditTerm, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// The serial port of the BCA terminal that the selected mode pays through, from its
        /// PaymentMode.Extra EDC "BCA|COMx|1"; null when the mode has none.
        /// </summary>
        public string EDCBCAPortName { get; set; }
        public bool EDCActivated { get; set; }
        public int DualPaymentEDCBCAIndex { get; set; }

        private bool _isEDCProcessing;
        public bool IsEDCProcessing
        {
            get { return _isEDCProcessing; }
            set { this.MutateVerbose(ref _isEDCProcessing, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Receipts printed after the first one of a sale are reprints.
        /// </summary>
        private bool mIsReprint;

        private string qrCodeFilename = "tmp_qrimg.png";
        private static int QRDANA_WIDTH = 300;

        private bool _paymentModeTCashPayVisible, _paymentModeTCashQRCodeVisible, _paymentModeJakpreneurVisible, _paymentModeJakpreneurQRCodeVisible,
            _paymentModeEldezaQrisVisible, _paymentModeEldezaQrisQRCodeVisible, _paymentModeOvoQrisPayVisible, _paymentModeOvoQrisQRCodeVisible,
            _paymentModeDanaPayVisible, _paymentModeDanaQRCodeVisible;
        private string _paymentModeTCashPayReady, _paymentModeJakpreneurReady, _paymentModeEldezaQrisReady, _paymentModeOvoQrisPayReady, _paymentModeDanaPayReady;
        public bool PaymentModeTCashPayVisible
        {
            get { return _paymentModeTCashPayVisible; }
            set { this.MutateVerbose(ref _paymentModeTCashPayVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeTCashQRCodeVisible
        {
            get { return _paymentModeTCashQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeTCashQRCodeVisible, value, RaisePropertyChanged()); }
        }
        public string PaymentModeTCashPayReady
        {
            get { return _paymentModeTCashPayReady; }
            set { this.MutateVerbose(ref _paymentModeTCashPayReady, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeJakpreneurVisible
        {
            get { return _paymentModeJakpreneurVisible; }
            set { this.MutateVerbose(ref _paymentModeJakpreneurVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeJakpreneurQRCodeVisible
        {
            get { return _paymentModeJakpreneurQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeJakpreneurQRCodeVisible, value, RaisePropertyChanged()); }
        }
        public string PaymentModeJakpreneurReady
        {
            get { return _paymentModeJakpreneurReady; }
            set { this.MutateVerbose(ref _paymentModeJakpreneurReady, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeEldezaQrisVisible
        {
            get { return _paymentModeEldezaQrisVisible; }
            set { this.MutateVerbose(ref _paymentModeEldezaQrisVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeEldezaQrisQRCodeVisible
        {
            get { return _paymentModeEldezaQrisQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeEldezaQrisQRCodeVisible, value, RaisePropertyChanged()); }
        }
        public string PaymentModeEldezaQrisReady
        {
            get { return _paymentModeEldezaQrisReady; }
            set { this.MutateVerbose(ref _paymentModeEldezaQrisReady, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeOvoQrisPayVisible
        {
            get { return _paymentModeOvoQrisPayVisible; }
            set { this.MutateVerbose(ref _paymentModeOvoQrisPayVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeOvoQrisQRCodeVisible
        {
            get { return _paymentModeOvoQrisQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeOvoQrisQRCodeVisible, value, RaisePropertyChanged()); }
        }
        public string PaymentModeOvoQrisPayReady
        {
            get { return _paymentModeOvoQrisPayReady; }
            set { this.MutateVerbose(ref _paymentModeOvoQrisPayReady, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeDanaPayVisible
        {
            get { return _paymentModeDanaPayVisible; }
            set { this.MutateVerbose(ref _paymentModeDanaPayVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeDanaQRCodeVisible
        {
            get { return _paymentModeDanaQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeDanaQRCodeVisible, value, RaisePropertyChanged()); }
        }
        public string PaymentModeDanaPayReady
        {
            get { return _paymentModeDanaPayReady; }
            set { this.MutateVerbose(ref _paymentModeDanaPayReady, value, RaisePropertyChanged()); }
        }

        private string _qrisCheckstr, _bcaQrisCheckstr;
        public string QrisCheckstr
        {
            get { return _qrisCheckstr; }
            set { this.MutateVerbose(ref _qrisCheckstr, value, RaisePropertyChanged()); }
        }
        public string BCAQrisCheckstr
        {
            get { return _bcaQrisCheckstr; }
            set { this.MutateVerbose(ref _bcaQrisCheckstr, value, RaisePropertyChanged()); }
        }

        private bool _OnQrisPay, _QREnabled, _QRNotEnabled;
        private Color _CheckBtnBkgr;

        public void LoadPaymentModes()
        {
            PaymentModes.Clear();
            foreach (var paymentMode in DataAccess.Instance.GetActivePaymentModes(Store.Id))
                PaymentModes.Add(paymentMode);
        }

        /// <summary>
        /// Makes the mode the one to pay with and shows its form: cash (mode 1), OVO (3), BCA QRIS
        /// (57), else the form for cards, credit, other modes and the e-wallet QR codes, whose Pay
        /// button shows for the selected wallet only. A QR code still shown for the previous mode is
        /// cancelled first. A credit's prepayment starts at the first mode.
        /// </summary>
        public void SelectPaymentMode(object parameter)
        {
            var paymentMode = parameter as PaymentMode;
            if (paymentMode == null)
                return;

            InvalidateQRPayment();
            StopCountDown();

            SelPaymentMode = paymentMode;
            ConfirmedPaymentMode = paymentMode;
            NumberKeyPadText = null;
            NumberKeyPadAmount = 0;
            PaymentRef = null;
            PaymentNotes = null;
            OvoMobile = null;
            PrepaymentAmount = 0;
            SelPrepaymentMode = PaymentModes.FirstOrDefault();

            EDCBCAPortName = null;
            EDCActivated = false;
            var extra = string.IsNullOrEmpty(paymentMode.Extra) ? null : JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
            if (extra != null && !string.IsNullOrEmpty(extra.EDC))
            {
                string[] edcparam = extra.EDC.Split('|');
                if (edcparam[0].Equals("BCA") && edcparam.Length > 1)
                {
                    EDCBCAPortName = edcparam[1];
                    EDCActivated = edcparam.Length > 2 && edcparam[2] == "1";
                }
            }

            PaymentModeTCashPayVisible = paymentMode.Id == 4;
            PaymentModeShopeepayPayVisible = paymentMode.Id == 6;
            PaymentModeDanaPayVisible = paymentMode.Id == 7;
            PaymentModeJakpreneurVisible = paymentMode.Id == 27;
            PaymentModeEldezaQrisVisible = paymentMode.Id == 29 || paymentMode.Id == 62;
            PaymentModeOvoQrisPayVisible = paymentMode.Id == 3 && Store.OvoIsQris;
            PaymentModeTCashQRCodeVisible = PaymentModeShopeepayQRCodeVisible = PaymentModeDanaQRCodeVisible = false;
            PaymentModeJakpreneurQRCodeVisible = PaymentModeEldezaQrisQRCodeVisible = PaymentModeOvoQrisQRCodeVisible = false;
            PaymentModeTCashPayReady = PaymentModeShopeepayPayReady = PaymentModeDanaPayReady = "";
            PaymentModeJakpreneurReady = PaymentModeEldezaQrisReady = PaymentModeOvoQrisPayReady = "";
            QrisCheckstr = Resources.check_payment;

            PaymentCreditTerms.Clear();
            foreach (int days in new[] { 7, 14, 30, 60 })
                PaymentCreditTerms.Add(new PaymentCreditTermDTO { Name = string.Format("{0} {1}", days, Resources.days), Days = days, DueDate = DateTime.Today.AddDays(days) });
            SelPaymentCreditTerm = PaymentCreditTerms[0];

            if (paymentMode.Id == 1)
                PaymentFormView = new PaymentCashView { DataContext = this };
            else if (paymentMode.Id == 3)
                PaymentFormView = new PaymentOvoView { DataContext = this };
            else if (paymentMode.Id == 57)
                PaymentFormView = new PaymentBCAQrisView(this);
            else
                PaymentFormView = new PaymentCardView { DataContext = this };
        }

        /// <summary>
        /// The form of a payment split over two modes.
        /// </summary>
        private void ShowDualPaymentModeForm(object parameter)
        {
            DualPaymentModes.Clear();
            foreach (var paymentMode in FilteredPaymentModes ?? PaymentModes)
                DualPaymentModes.Add(paymentMode);
            SelPaymentMode1 = ConfirmedPaymentMode;
            SelPaymentMode2 = null;
            PaymentAmount1Text = null;
            PaymentAmount2 = 0;
            PaymentRef1 = null;
            PaymentRef2 = null;
            PaymentFormView = new PaymentDualView { DataContext = this };
        }

        /// <summary>
        /// The deposit balance of the customer at the backend; 0 after showing why when it can't be
        /// read.
        /// </summary>
        private async Task<decimal> customerBalanceDeposit(string customerId)
        {
            var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/checkdeposit"), Method.POST);
            request.AddParameter("customer_id", customerId);
            var result = await PostToBackend<CustomerDepositResult>(request, Resources.loading_deposit_balance_, r => r.Error);
            return result == null ? 0 : result.Balance;
        }

        private async Task<decimal> customerBalancePoint(string customerId)
        {
            var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/checkpointwithoptions"), Method.POST);
            request.AddParameter("customer_id", customerId);
            var result = await PostToBackend<CustomerPointResult>(request, Resources.loading_customer_points_, r => r.Error);
            return result == null ? 0 : result.BalancePoints;
        }

        /// <summary>
        /// A credit sale of a store that checks credit: the credit the customer still has at the
        /// backend must cover the part not prepaid before the sale is recorded.
        /// </summary>
        private async void ValidateAndProcessCreditPayment()
        {
            try
            {
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/checkcreditlimit"), Method.POST);
                request.AddParameter("customer_id", SalesOrder.CustomerId);
                request.AddParameter("amount", SalesOrder.TotalAmount - PrepaymentAmount);
                var result = await PostToBackend<CustomerDepositResult>(request, Resources.check_credit_limit_, r => r.Error);
                if (result == null)
                    return;
                if (SalesOrder.TotalAmount - PrepaymentAmount > result.Balance)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }
                SalesOrder = DataAccess.Instance.UpdateCreditPayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelPrepaymentMode.Id, SelPrepaymentMode.Name, PrepaymentAmount, PaymentRef, SelPaymentMode.Id, SelPaymentMode.Name, SalesOrder.TotalAmount, SelPaymentCreditTerm.Days, SelPaymentCreditTerm.DueDate, PaymentNotes);
                ShowPaymentCompleted();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ProceedStartShift(object parameter)
        {
            try
            {
                DataAccess.Instance.AddOpenShiftBalance(Store, User, MacAddress.GetPCUniqueNo(), StartShiftAmount);
                MainViewModel.IsDialogOpen = false;
                if (StartShiftOpenPayment)
                    OpenPaymentModes(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private decimal _startShiftAmount;
        public decimal StartShiftAmount
        {
            get { return _startShiftAmount; }
            set { this.MutateVerbose(ref _startShiftAmount, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Whether the payment opens once the shift has started.
        /// </summary>
        public bool StartShiftOpenPayment { get; set; }

        #endregion

        #region Printing and the kitchen

        /// <summary>
        /// Read from the database each time, so a printer changed in Settings counts at once.
        /// </summary>
        public List<PrinterSetting> ActivePrinters => DataAccess.Instance.GetActivePrinterSettings(Store.Id);

        public ObservableCollection<PrinterSetting> KitchenPrinters { get; set; }
        public ObservableCollection<PrinterSetting> FailedKitchenPrinters { get; set; }
        public List<PrinterSetting> SelKitchenPrinters { get; set; }
        public ObservableCollection<PrintingStatusDTO> PrintedStatusKitchenPrinters { get; set; }

        private bool _isPrinting, _isViewPrinting, _isViewCustomPrinting;
        public bool IsPrinting
        {
            get { return _isPrinting; }
            set { this.MutateVerbose(ref _isPrinting, value, RaisePropertyChanged()); }
        }
        public bool IsViewPrinting
        {
            get { return _isViewPrinting; }
            set { this.MutateVerbose(ref _isViewPrinting, value, RaisePropertyChanged()); }
        }
        public bool IsViewCustomPrinting
        {
            get { return _isViewCustomPrinting; }
            set { this.MutateVerbose(ref _isViewCustomPrinting, value, RaisePropertyChanged()); }
        }

        public bool IsRequiredVerifyStockWithKitchen { get; set; }

        /// <summary>
        /// The receipt of the current order on the cashier printer, or on the printer given (the
        /// automatic print after payment). Only the first print of a sale kicks the cash drawer
        /// without a check; a reprint does unless the store turns that off.
        /// </summary>
        public void PrintReceipt(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;

                var printerSetting = parameter as PrinterSetting ?? Utility.GetCashierPrinter(ActivePrinters);
                if (printerSetting == null)
                {
                    showError(Resources.no_active_printer_for_cashier);
                    return;
                }
                if (mIsReprint && Store.ReceiptDisabledReprint)
                {
                    showError(Resources.error_reprint_receipt_not_allowed);
                    return;
                }
                if (IsPrinting)
                {
                    showError(Resources.previous_printing_in_progress_);
                    return;
                }

                var salesOrder = SalesOrder;
                var isReprint = mIsReprint;
                mIsReprint = true;
                var isOpenDrawer = (salesOrder.PaymentModeId == 1 || salesOrder.PaymentModeId2 == 1) && !printerSetting.Name.Contains("[NCD]")
                    && (!isReprint || !Store.DisableReprintOpenDrawer);

                IsPrinting = true;
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    PrintReceipt(POSDeviceExplorer, printerSetting, salesOrder, false, isReprint, isOpenDrawer);
                    IsPrinting = false;
                }).Start();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The bill check of the unpaid order. When the store asks for the unpaid pass key, a check
        /// printed before needs it again.
        /// </summary>
        public void PrintCheck(object parameter)
        {
            try
            {
                if (SalesOrder == null || SalesOrder.ActiveOrderItems == null || SalesOrder.ActiveOrderItems.Count == 0)
                    return;

                if (parameter == null && Store.IsPassKeyUnpaidRequired && DataAccess.Instance.GetTransLogsByObjectId(Store.Id, SalesOrder.Id,
                        TransLogObjectType.SALES_ORDER, TransLogActionType.PRINT_CHECK.ToString()).Count > 0)
                {
                    ShowSupervisorPINDialog(TAG_SPV_PIN_PRINT_CHECK);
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

                DataAccess.Instance.AddPrintCheckLog(User, SalesOrder);
                var salesOrder = SalesOrder;
                IsPrinting = true;
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    PrintReceipt(POSDeviceExplorer, printerSetting, salesOrder, true, false, false);
                    IsPrinting = false;
                }).Start();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The invoice or the delivery order of the current order through its Crystal report.
        /// </summary>
        public void PrintCustomReceipt(object parameter)
        {
            if (SalesOrder == null)
                return;
            new CustomReceiptWindow(SalesOrder, !Resources.delivery_order.Equals(parameter)).Show();
        }

        /// <summary>
        /// The QR code of the e-wallet payment under way on the cashier printer, for a customer who
        /// scans it from paper.
        /// </summary>
        public void PrintPaymentQRCode(object parameter)
        {
            var printerSetting = Utility.GetCashierPrinter(ActivePrinters);
            if (printerSetting == null)
            {
                showError(Resources.no_active_printer_for_cashier);
                return;
            }
            if ((string.IsNullOrEmpty(PaymentQRString) && string.IsNullOrEmpty(NewPaymentQRCodeUrl)) || SalesOrder == null)
                return;
            var salesOrder = SalesOrder;
            var qrString = PaymentQRString;
            var qrImage = NewPaymentQRCodeUrl;
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                var caption = string.Format("{0}\n#{1}\n{2}", Store.Name, salesOrder.OrderNo, salesOrder.FCurrencyTotalAmount);
                // BCA's QRIS comes only as an image.
                if (string.IsNullOrEmpty(qrString))
                    PrintQRCodeImage(POSDeviceExplorer, printerSetting, qrImage, caption);
                else
                    PrintQRCode(POSDeviceExplorer, printerSetting, qrString, caption);
            }).Start();
        }

        /// <summary>
        /// Prints the table-change slip on every kitchen printer, but the label printers, that gets
        /// items of the order as it is stored: a held order of the table list carries only its
        /// lines' names and quantities, not their product groups.
        /// </summary>
        private Task PrintSwitchTable(SalesOrder salesOrder, string tableNo)
        {
            var storedOrder = DataAccess.Instance.GetSalesOrderById(salesOrder.Id) ?? salesOrder;
            var printers = GetKitchenPrinters().Where(p => !p.IsLabelPrinter && (storedOrder.OrderItems == null || CanPrintReceiptGroup(p, storedOrder))).ToList();
            return Task.Run(() =>
            {
                foreach (var printerSetting in printers)
                    PrintSwitchTableSlip(POSDeviceExplorer, printerSetting, salesOrder, tableNo);
            });
        }

        /// <summary>
        /// The active printers other than the cashier's: the kitchen, the bar and the label printers.
        /// </summary>
        private List<PrinterSetting> GetKitchenPrinters()
        {
            return ActivePrinters.Where(p => !p.ForCashier).ToList();
        }

        /// <summary>
        /// Sends the order to the kitchen. Asked by the cashier (no parameter), every kitchen
        /// printer is chosen, the order goes through the local server when there is one, and a
        /// new order starts; "1" prints on the kitchen printers already selected.
        /// </summary>
        public void SendToKitchen(object parameter)
        {
            try
            {
                if (SalesOrder == null || SalesOrder.ActiveOrderItems == null || SalesOrder.ActiveOrderItems.Count == 0)
                    return;

                if (parameter == null && StoreInfo.LocalServerActivated)
                {
                    PostingToKitchen();
                }
                else
                {
                    if (parameter == null || KitchenPrinters.Count == 0)
                    {
                        KitchenPrinters.Clear();
                        foreach (var printerSetting in GetKitchenPrinters())
                        {
                            printerSetting.IsSelected = true;
                            KitchenPrinters.Add(printerSetting);
                        }
                    }
                    SelKitchenPrinters = KitchenPrinters.Where(p => p.IsSelected).ToList();
                    if (!PrintToKitchen(SalesOrder, SelKitchenPrinters, SendsKitchenChanges(SalesOrder)))
                        return;
                }

                if (parameter == null)
                {
                    SalesOrder = null;
                    NewOrder(null);
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        public void RetrySendToKitchen(object parameter)
        {
            if (SalesOrder != null)
                PrintToKitchen(SalesOrder, FailedKitchenPrinters.ToList(), SendsKitchenChanges(SalesOrder));
        }

        /// <summary>
        /// Sends the order to the kitchen printers, unless another print runs (false); isChanges
        /// prints only its added and cancelled lines.
        /// </summary>
        private bool PrintToKitchen(SalesOrder salesOrder, List<PrinterSetting> printers, bool isChanges = false)
        {
            if (IsPrinting)
            {
                showError(Resources.previous_printing_in_progress_);
                return false;
            }
            PrintToKitchen(POSDeviceExplorer, salesOrder, printers, isChanges, false, PrintedStatusKitchenPrinters, FailedKitchenPrinters, printing => IsPrinting = printing);
            return true;
        }

        public RelayCommand ShowKitchenRemarkDialogCommand => new RelayCommand(ShowKitchenRemarkDialog);

        /// <summary>
        /// Asks the open order's remark for the kitchen, for SaveKitchenRemark.
        /// </summary>
        private void ShowKitchenRemarkDialog(object parameter)
        {
            if (SalesOrder == null)
                return;
            MainViewModel.DialogView = new KitchenRemarkFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// Sets the order's remark for the kitchen and sends the order there.
        /// </summary>
        private void SaveKitchenRemark(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;
                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.SetRemark(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, (string)parameter);
                RefreshOrderView(true);
                SendToKitchen(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Lets the cashier choose which of the table's held orders to pay together.
        /// </summary>
        private void PayOrderByTable()
        {
            try
            {
                if (SelRestoLayoutItem == null)
                    return;

                HeldOrdersByTable.Clear();
                var heldOrders = StoreInfo.LocalServerActivated
                    ? LocalHeldOrders.Where(h => h.SalesOrder != null && SelRestoLayoutItem.Name.Equals(h.SalesOrder.TableNo)).ToList()
                    : DataAccess.Instance.GetHeldOrdersByTable(Store.Id, SelRestoLayoutItem.Name).Select(HeldOrderDTO.ConvertFrom).ToList();
                foreach (var heldOrder in heldOrders)
                {
                    heldOrder.IsSelected = true;
                    HeldOrdersByTable.Add(heldOrder);
                }

                DialogTitle = SelRestoLayoutItem.Name;
                MainViewModel.DialogView = new HeldOrdersByTableDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        #endregion

        #region Local server

        /// <summary>
        /// Posts the order to the local server, whose kitchen display and printers take it from
        /// there.
        /// </summary>
        private async void PostingToKitchen()
        {
            var salesOrder = SalesOrder;
            if (salesOrder == null)
                return;
            if (await PostToLocalServer("salesorder/kitchen", salesOrder))
            {
                DataAccess.Instance.AddSendToKitchenLog(User, salesOrder);
                showInfo(Resources.order_has_been_sent_to_kitchen);
            }
        }

        /// <summary>
        /// Merges held orders of the local server into one order to pay, and tells the local server.
        /// </summary>
        private void PayAndCombineToKitchen(List<SalesOrder> salesOrders)
        {
            SalesOrder = DataAccess.Instance.CombineOrders(Store, User, MacAddress.GetPCUniqueNo(), salesOrders, Resources.merged_into_one_order);
            ValidItemDiscountVouchers(silent: false);
            RefreshOrderView(syncFS: true);
            PostingToKitchen();
        }

        /// <summary>
        /// With pessimistic orders an order of the local server is taken here only once the local
        /// server grants it to this device, so no other till loads it meanwhile.
        /// </summary>
        private async void AckLoadedOrder(SalesOrder salesOrder)
        {
            if (!await PostToLocalServer("salesorder/ackload", salesOrder))
                return;
            SalesOrder = DataAccess.Instance.SaveSalesOrderFromLocal(Store, User, MacAddress.GetPCUniqueNo(), salesOrder);
            if (SalesOrder != null && SalesOrder.IsPaid)
            {
                SalesOrder = null;
                SalesOrderItem = null;
            }
            RefreshOrderView(syncFS: true);
            if (Store.WithLpoint)
                LoadCustomerPoints(true);
            else if (Store.DepositActivated)
                LoadCustomerDeposit(null);
        }

        /// <summary>
        /// Posts the order as JSON to the local server's API, signed as the kitchen display's link
        /// is; false after showing why when it is refused or can't be reached.
        /// </summary>
        private async Task<bool> PostToLocalServer(string path, SalesOrder salesOrder)
        {
            try
            {
                var storeInfo = StoreInfo;
                var client = new RestClient(GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.LocalServerIP));
                var request = new RestRequest(GlobalVars.GetApiUrlPathLocal(storeInfo.LocalServerIP, path), Method.POST);
                request.AddQueryParameter("sid", Store.Id.ToString());
                request.AddQueryParameter("uid", User.Id.ToString());
                request.AddQueryParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddQueryParameter("token", string.IsNullOrEmpty(storeInfo.LocalServerIP) ? Store.RcToken : Store.RlToken);
                request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(salesOrder, Formatting.None,
                    new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }), ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<SalesOrder>(request);
                if (response.Data == null)
                {
                    showError(response.ErrorException != null ? response.ErrorMessage : Resources.error_connect_to_server);
                    return false;
                }
                if (!string.IsNullOrEmpty(response.Data.Error))
                {
                    showError(response.Data.Error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                return false;
            }
        }

        #endregion

        #region Sending receipts

        private string _receiptEmail, _receiptMobile;
        public string ReceiptEmail
        {
            get { return _receiptEmail; }
            set { this.MutateVerbose(ref _receiptEmail, value, RaisePropertyChanged()); }
        }
        public string ReceiptMobile
        {
            get { return _receiptMobile; }
            set { this.MutateVerbose(ref _receiptMobile, value, RaisePropertyChanged()); }
        }

        private string _customerWSO, _phoneWSO, _messageWSO;
        private bool _visibilityWSO;

        private void ShowSendReceiptOptionDialog(object parameter)
        {
            MainViewModel.DialogView = new SendReceiptOptionDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// "By SMS" sends the receipt to ReceiptMobile; "By WhatsApp" opens the WhatsApp share.
        /// </summary>
        private void SelectSendReceiptOption(object parameter)
        {
            if ("By SMS".Equals(parameter))
            {
                ProceedSendSMSReceipt(null);
            }
            else if ("By WhatsApp".Equals(parameter))
            {
                MainViewModel.IsDialogOpen = false;
                BeginWSO(null);
            }
        }

        private void ProceedSendReceipt(object parameter)
        {
            SendReceipt(SalesOrder, false, ReceiptEmail);
        }

        private void ProceedSendSMSReceipt(object parameter)
        {
            SendReceipt(SalesOrder, true, ReceiptMobile);
        }

        /// <summary>
        /// The phone country codes of the WhatsApp share, led by the entry for a code typed by hand;
        /// without the backend, that entry and Indonesia.
        /// </summary>
        private async Task<List<CountryCode>> GetCountryCodeRest()
        {
            var codes = new List<CountryCode> { new CountryCode { Id = "", Code = "", Name = Resources.wso_codetext } };
            try
            {
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("countrycode/list"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                var response = await new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId)).ExecuteTaskAsync<List<CountryCode>>(request);
                if (response.Data != null && response.Data.Count > 0)
                {
                    codes.AddRange(response.Data);
                    return codes;
                }
            }
            catch (Exception) { }
            codes.Add(new CountryCode { Id = "ID", Code = "+62", Name = "Indonesia" });
            return codes;
        }

        /// <summary>
        /// Lists the saved countries; with syncFS, then syncs the location tables.
        /// </summary>
        private void RefreshCountries(bool syncFS)
        {
            Countries.Clear();
            foreach (var country in DataAccess.Instance.GetActiveCountries())
                Countries.Add(country);
            if (syncFS)
                SyncLocations();
        }

        /// <summary>
        /// Fetches the changed countries, states, cities and subdistricts as the other sync steps do
        /// and saves them. The countries are listed again only when none were, so a pick already
        /// made in an open form stays.
        /// </summary>
        private async void SyncLocations()
        {
            try
            {
                var db = DataAccess.Instance;
                await SyncLocation<Country>("country/sync", db.GetCountrySyncTime(Store.Id), db.SaveCountries);
                await SyncLocation<State>("state/sync", db.GetStateSyncTime(Store.Id), db.SaveStates);
                await SyncLocation<City>("city/sync", db.GetCitySyncTime(Store.Id), db.SaveCities);
                await SyncLocation<Subdistrict>("subdistrict/sync", db.GetSubdistrictSyncTime(Store.Id), db.SaveSubdistricts);
                if (Countries.Count == 0) RefreshCountries(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Every page of one location sync from the sync time lsync, each saved with its own last_sync.
        /// </summary>
        private async Task SyncLocation<T>(string path, string lsync, Action<long, List<T>, string> save)
        {
            for (int page = 1; ; page++)
            {
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4(path), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                IRestResponse response = await new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId)).ExecuteTaskAsync(request);
                SyncResult<T> result = JsonConvert.DeserializeObject<SyncResult<T>>(response.Content);
                if (result?.Data != null)
                    save(Store.Id, result.Data, result.LastSync);
                if (result == null || result.CurrentPage >= result.LastPage)
                    return;
            }
        }

        #endregion

        #region Collection

        private string _receivedFrom, _collectedBy, _collectionNotes;
        private DateTime? _receivedDate, _collectedDate, _completedDate;
        private TimeTextDTO _selReceivedTime, _selCollectedTime, _selCompletedTime;
        private CollectionStatus _selCollectionStatus;
        public string ReceivedFrom
        {
            get { return _receivedFrom; }
            set { this.MutateVerbose(ref _receivedFrom, value, RaisePropertyChanged()); }
        }
        public DateTime? ReceivedDate
        {
            get { return _receivedDate; }
            set { this.MutateVerbose(ref _receivedDate, value, RaisePropertyChanged()); }
        }
        public TimeTextDTO SelReceivedTime
        {
            get { return _selReceivedTime; }
            set { this.MutateVerbose(ref _selReceivedTime, value, RaisePropertyChanged()); }
        }
        public string CollectedBy
        {
            get { return _collectedBy; }
            set { this.MutateVerbose(ref _collectedBy, value, RaisePropertyChanged()); }
        }
        public DateTime? CollectedDate
        {
            get { return _collectedDate; }
            set { this.MutateVerbose(ref _collectedDate, value, RaisePropertyChanged()); }
        }
        public TimeTextDTO SelCollectedTime
        {
            get { return _selCollectedTime; }
            set { this.MutateVerbose(ref _selCollectedTime, value, RaisePropertyChanged()); }
        }
        public DateTime? CompletedDate
        {
            get { return _completedDate; }
            set { this.MutateVerbose(ref _completedDate, value, RaisePropertyChanged()); }
        }
        public TimeTextDTO SelCompletedTime
        {
            get { return _selCompletedTime; }
            set { this.MutateVerbose(ref _selCompletedTime, value, RaisePropertyChanged()); }
        }
        public string CollectionNotes
        {
            get { return _collectionNotes; }
            set { this.MutateVerbose(ref _collectionNotes, value, RaisePropertyChanged()); }
        }
        public CollectionStatus SelCollectionStatus
        {
            get { return _selCollectionStatus; }
            set { this.MutateVerbose(ref _selCollectionStatus, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// The order's collection record (who brought it, who collected it, when, its status) in
        /// the collection form.
        /// </summary>
        private void ShowCollectionForm(object parameter)
        {
            if (SalesOrder == null)
                return;
            var info = SalesOrder.ExtraDeserialize?.CollectionInfo ?? new CollectionInfo();
            ReceivedFrom = info.ReceivedFrom;
            ReceivedDate = CollectionDate(info.ReceivedDate, out _selReceivedTime);
            CollectedBy = info.CollectedBy;
            CollectedDate = CollectionDate(info.CollectedDate, out _selCollectedTime);
            CompletedDate = CollectionDate(info.CompletedDate, out _selCompletedTime);
            RaisePropertyChanged("SelReceivedTime");
            RaisePropertyChanged("SelCollectedTime");
            RaisePropertyChanged("SelCompletedTime");
            CollectionNotes = info.Notes;
            SelCollectionStatus = CollectionStatuses.FirstOrDefault(s => s.Id == info.CollectionStatusId) ?? CollectionStatuses[0];

            MainViewModel.DialogView = new CollectionFormDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SaveCollectionForm(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;
                SalesOrder = DataAccess.Instance.UpdateCollectionInfo(SalesOrder, new CollectionInfo
                {
                    ReceivedFrom = ReceivedFrom,
                    ReceivedDate = CollectionDateText(ReceivedDate, SelReceivedTime),
                    CollectedBy = CollectedBy,
                    CollectedDate = CollectionDateText(CollectedDate, SelCollectedTime),
                    CompletedDate = CollectionDateText(CompletedDate, SelCompletedTime),
                    Notes = CollectionNotes,
                    CollectionStatusId = SelCollectionStatus?.Id,
                    CollectionStatusName = SelCollectionStatus?.Name
                });
                MainViewModel.IsDialogOpen = false;
                RefreshOrderView(false);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// A stored collection date split into the day and its 5-minute time choice.
        /// </summary>
        private DateTime? CollectionDate(string text, out TimeTextDTO time)
        {
            DateTime date;
            time = null;
            if (!DateTime.TryParse(text, out date))
                return null;
            time = TimeTextDTOs.FirstOrDefault(t => t.Time.Hour == date.Hour && t.Time.Minute == date.Minute - date.Minute % 5);
            return date.Date;
        }

        private static string CollectionDateText(DateTime? date, TimeTextDTO time)
        {
            if (date == null)
                return null;
            return date.Value.Date.Add(time == null ? TimeSpan.Zero : time.Time.TimeOfDay).ToString("yyyy-MM-dd HH:mm:ss");
        }

        #endregion

        #region Customer display and sockets

        private Socket custDisplaySocket;
        private string custDisplaySocketUrl;

        /// <summary>
        /// Shows what was paid and the change on the line display of an OPOS cashier printer, and
        /// the paid order on the customer display.
        /// </summary>
        private void PostingToCustDisplay()
        {
            var printerSetting = Utility.GetCashierPrinter(ActivePrinters);
            if (printerSetting != null && "OPOS".Equals(printerSetting.PrinterDriverType) && !string.IsNullOrEmpty(printerSetting.LineDisplayDestination))
            {
                LineDisplay lineDisplay = null;
                try
                {
                    var deviceInfo = POSDeviceExplorer?.GetDevice(DeviceType.LineDisplay, printerSetting.LineDisplayDestination);
                    if (deviceInfo != null)
                    {
                        lineDisplay = (LineDisplay)POSDeviceExplorer.CreateInstance(deviceInfo);
                        lineDisplay.Open();
                        lineDisplay.Claim(1000);
                        lineDisplay.DeviceEnabled = true;
                        lineDisplay.ClearText();
                        lineDisplay.DisplayTextAt(0, 0, string.Format("{0,-10}{1,10}", PaymentCompletedTotalPaidTitle, PaymentCompletedTotalPaidAmount));
                        lineDisplay.DisplayTextAt(1, 0, string.Format("{0,-10}{1,10}", PaymentCompletedChangeDueTitle, PaymentCompletedChangeDueAmount));
                        lineDisplay.Release();
                    }
                }
                catch (Exception ex)
                {
                    showError(ex.Message);
                }
                finally
                {
                    if (lineDisplay != null && lineDisplay.State != ControlState.Closed)
                        lineDisplay.Close();
                }
            }
            PostingToCustomerDisplaySocket();
        }

        /// <summary>
        /// Sends the order on screen, with the QR code of an e-wallet payment under way, to the
        /// customer display through the socket of the display's host.
        /// </summary>
        private void PostingToCustomerDisplaySocket()
        {
            try
            {
                var storeInfo = StoreInfo;
                if (!storeInfo.CustomerDisplayActivated)
                    return;

                var url = GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.CustomerDisplayIP);
                if (custDisplaySocket == null || url != custDisplaySocketUrl)
                {
                    custDisplaySocket?.Disconnect();
                    custDisplaySocketUrl = url;
                    custDisplaySocket = IO.Socket(url);
                }
                custDisplaySocket.Emit("custdisplay", JsonConvert.SerializeObject(new
                {
                    sid = Store.Id,
                    token = Store.RlToken,
                    sales_order = SalesOrder,
                    qr_string = PaymentQRString,
                    qr_url = NewPaymentQRCodeUrl
                }));
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Stops listening for the status of a QR payment.
        /// </summary>
        public void DisconnectSocket()
        {
            if (mSocket == null)
                return;
            if (mSocketOnEvent != null)
                mSocket.Off(mSocketOnEvent);
            mSocket.Disconnect();
            mSocket = null;
        }

        #endregion

        #region Self-order

        private bool _isOpenSelfOrderTransactionsView, _selfOrderCanLoadMore, _selfOrderHasTransaction,
            _selfOrderSelOrderIsPending, _selfOrderSelOrderIsNotPending, _selfOrderSelOrderCanSendToKitchen, _orderGosend;
        private int _selfOrderCurrentPage, _selfOrderSyncCount;
        private string _selfOrderFCount, _selfOrderSearchText, _selfOrderSyncCountText;
        private OrderStatusDTO _selfOrderSelStatus;
        private TransactionDTO _selfOrderSelTransactionDTO;
        private DispatcherTimer selfOrderSyncTimer;
        private Socket gosendSocket;

        public bool IsOpenSelfOrderTransactionsView
        {
            get { return _isOpenSelfOrderTransactionsView; }
            set { this.MutateVerbose(ref _isOpenSelfOrderTransactionsView, value, RaisePropertyChanged()); }
        }
        public bool SelfOrderCanLoadMore
        {
            get { return _selfOrderCanLoadMore; }
            set { this.MutateVerbose(ref _selfOrderCanLoadMore, value, RaisePropertyChanged()); }
        }
        public bool SelfOrderHasTransaction
        {
            get { return _selfOrderHasTransaction; }
            set { this.MutateVerbose(ref _selfOrderHasTransaction, value, RaisePropertyChanged()); }
        }
        public bool SelfOrderSelOrderIsPending
        {
            get { return _selfOrderSelOrderIsPending; }
            set { this.MutateVerbose(ref _selfOrderSelOrderIsPending, value, RaisePropertyChanged()); }
        }
        public bool SelfOrderSelOrderIsNotPending
        {
            get { return _selfOrderSelOrderIsNotPending; }
            set { this.MutateVerbose(ref _selfOrderSelOrderIsNotPending, value, RaisePropertyChanged()); }
        }
        public bool SelfOrderSelOrderCanSendToKitchen
        {
            get { return _selfOrderSelOrderCanSendToKitchen; }
            set { this.MutateVerbose(ref _selfOrderSelOrderCanSendToKitchen, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// Whether a GoSend driver is booked for the selected self-order.
        /// </summary>
        public bool OrderGosend
        {
            get { return _orderGosend; }
            set { this.MutateVerbose(ref _orderGosend, value, RaisePropertyChanged()); }
        }
        public int SelfOrderCurrentPage
        {
            get { return _selfOrderCurrentPage; }
            set { this.MutateVerbose(ref _selfOrderCurrentPage, value, RaisePropertyChanged()); }
        }
        public int SelfOrderSyncCount
        {
            get { return _selfOrderSyncCount; }
            set { this.MutateVerbose(ref _selfOrderSyncCount, value, RaisePropertyChanged()); }
        }
        public string SelfOrderFCount
        {
            get { return _selfOrderFCount; }
            set { this.MutateVerbose(ref _selfOrderFCount, value, RaisePropertyChanged()); }
        }
        public string SelfOrderSearchText
        {
            get { return _selfOrderSearchText; }
            set { this.MutateVerbose(ref _selfOrderSearchText, value, RaisePropertyChanged()); }
        }
        public string SelfOrderSyncCountText
        {
            get { return _selfOrderSyncCountText; }
            set { this.MutateVerbose(ref _selfOrderSyncCountText, value, RaisePropertyChanged()); }
        }
        public OrderStatusDTO SelfOrderSelStatus
        {
            get { return _selfOrderSelStatus; }
            set { this.MutateVerbose(ref _selfOrderSelStatus, value, RaisePropertyChanged()); }
        }
        public TransactionDTO SelfOrderSelTransactionDTO
        {
            get { return _selfOrderSelTransactionDTO; }
            set { this.MutateVerbose(ref _selfOrderSelTransactionDTO, value, RaisePropertyChanged()); }
        }

        public SoundPlayer SelfOrderSoundPlayer { get; set; }

        /// <summary>
        /// The page that lists the self-orders, when it has handed itself over.
        /// </summary>
        public PointOfSale SelfOrderTransactionView { get; set; }

        /// <summary>
        /// The payment modes of orders paid online at the self-order page, which the till records
        /// as they are: the online modes 11 to 20 and the QRIS modes 29 and 62.
        /// </summary>
        private static readonly long[] OnlinePaymentID = Enumerable.Range(11, 10).Select(i => (long)i).Concat(new long[] { 29, 62 }).ToArray();

        /// <summary>
        /// Polls the count of waiting self-orders every Store.SyncSelfOrderSecs seconds.
        /// </summary>
        private void StartSelfOrderSyncTimer()
        {
            if (!Store.WithSelfOrder || Store.SyncSelfOrderSecs <= 0)
                return;
            if (selfOrderSyncTimer == null)
            {
                selfOrderSyncTimer = new DispatcherTimer();
                selfOrderSyncTimer.Tick += (sender, e) => SyncSelfOrderCount();
            }
            selfOrderSyncTimer.Interval = TimeSpan.FromSeconds(Store.SyncSelfOrderSecs);
            selfOrderSyncTimer.Start();
        }

        private void StopSelfOrderSyncTimer()
        {
            selfOrderSyncTimer?.Stop();
        }

        public void SelfOrderSendToKitchen(object parameter)
        {
            SelfOrderSendToKitchen(parameter, false);
        }

        /// <summary>
        /// Prints the selected self-order on the kitchen printers; an automatic send after an
        /// accept leaves the cashier's dialogs alone.
        /// </summary>
        private void SelfOrderSendToKitchen(object parameter, bool isAuto)
        {
            var salesOrder = SelfOrderSelTransactionDTO?.SalesOrder;
            if (salesOrder == null)
                return;
            if (!isAuto)
                MainViewModel.IsDialogOpen = false;
            SelKitchenPrinters = GetKitchenPrinters();
            PrintToKitchen(salesOrder, SelKitchenPrinters);
        }

        public void SelfOrderRetrySendToKitchen(object parameter)
        {
            var salesOrder = SelfOrderSelTransactionDTO?.SalesOrder;
            if (salesOrder != null)
                PrintToKitchen(salesOrder, FailedKitchenPrinters.ToList());
        }

        public RelayCommand SelfOrderSendLaterCommand { get; set; }

        private void SelfOrderSendLater(object parameter)
        {
            MainViewModel.IsDialogOpen = false;
        }

        /// <summary>
        /// A self-order merged into the order being paid is completed at the backend.
        /// </summary>
        private async void CompleteCombinedSelfOrder(SalesOrder salesOrder)
        {
            try
            {
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/complete"), Method.POST);
                request.AddParameter("order_id", salesOrder.Id);
                await PostToBackend<SalesOrder>(request, Resources.updating_order_status_, r => r.Error);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Books a GoSend driver for the selected self-order and follows the booking's status.
        /// </summary>
        private async void SelfOrderSetGetDriver(object parameter)
        {
            try
            {
                if (SelfOrderSelTransactionDTO?.SalesOrder == null)
                    return;
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/getdriver"), Method.POST);
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);
                var salesOrder = await PostToBackend<SalesOrder>(request, Resources.updating_order_status_, r => r.Error);
                if (salesOrder == null)
                    return;
                ShowSelfOrderGosend(salesOrder);

                DisconnectGosendSocket();
                if (string.IsNullOrEmpty(Store.TcashSocketUrl))
                    return;
                gosendSocket = IO.Socket(Store.TcashSocketUrl);
                gosendSocket.On(gosendSocketOnEvent, data =>
                {
                    var detail = JsonConvert.DeserializeObject<GosendDetail>(data.ToString());
                    if (detail != null)
                        Application.Current.Dispatcher.Invoke(() => ShowGosendLogs(detail));
                });
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// "TRACK" opens the driver's live tracking, "STATUS" lists the booking's status log and
        /// "CANCEL" cancels the booking.
        /// </summary>
        private void SelectGosendTransactionOption(object parameter)
        {
            var detail = SelfOrderSelTransactionDTO?.SalesOrder?.ShippingLog?.Gosend?.Detail;
            if (detail == null)
                return;
            switch ((string)parameter)
            {
                case "TRACK":
                    if (!string.IsNullOrEmpty(detail.liveTrackingUrl))
                        Process.Start(detail.liveTrackingUrl);
                    break;
                case "STATUS":
                    ShowGosendLogs(detail);
                    break;
                case "CANCEL":
                    SelectCancelGosend(null);
                    break;
            }
        }

        private async void SelectCancelGosend(object parameter)
        {
            try
            {
                if (SelfOrderSelTransactionDTO?.SalesOrder == null)
                    return;
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/canceldriver"), Method.POST);
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);
                request.AddParameter("reason", parameter == null ? "" : parameter.ToString());
                var salesOrder = await PostToBackend<SalesOrder>(request, Resources.updating_order_status_, r => r.Error);
                if (salesOrder == null)
                    return;
                ShowSelfOrderGosend(salesOrder);
                DisconnectGosendSocket();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Puts the backend's copy of the self-order in its place in the list.
        /// </summary>
        private void ShowSelfOrderGosend(SalesOrder salesOrder)
        {
            var i = SelfOrderTransactionDTOs.ToList().FindIndex(t => t.SalesOrder != null && t.SalesOrder.Id == salesOrder.Id);
            if (i < 0)
                return;
            SelfOrderTransactionDTOs[i] = TransactionDTO.FromSelfOrderSalesOrder(Store, salesOrder);
            SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[i]);
            var detail = salesOrder.ShippingLog?.Gosend?.Detail;
            OrderGosend = detail != null;
            if (detail != null)
                ShowGosendLogs(detail);
        }

        private void ShowGosendLogs(GosendDetail detail)
        {
            SendingStatusLogDTOs.Clear();
            foreach (var log in detail.Logs ?? new List<GoSendLog>())
                SendingStatusLogDTOs.Add(new SendingStatusLogDTO { status = log.status, fstatus = log.fstatus, event_date_time = log.FeventDateTime });
        }

        private void DisconnectGosendSocket()
        {
            if (gosendSocket == null)
                return;
            gosendSocket.Off(gosendSocketOnEvent);
            gosendSocket.Disconnect();
            gosendSocket = null;
        }

        #endregion

        #region Kiosk, PPOB and the banner

        /// <summary>
        /// A till set up as a kiosk opens the kiosk window at start.
        /// </summary>
        private void OpenKioskWindow()
        {
            if (DataAccess.Instance.Kiosk != null && DataAccess.Instance.Kiosk.Activated)
                new KioskWindow { DataContext = this }.Show();
        }

        /// <summary>
        /// The package alert of a store whose subscription ends soon.
        /// </summary>
        public void ShowBannerAlert()
        {
            MainViewModel.ShowPackageAlert();
        }

        public bool PPOBNotActivated { get; set; }
        public bool IsPPOBActive { get; set; }
        public int DepositPPOB { get; set; }
        public string StrDepositPPOB { get; set; }
        public bool IsPPOBPointAvailable { get; set; }
        public bool ShowTopupHistory { get; set; }
        public bool ShowDetailTopupHistory { get; set; }
        public bool IsTagihanSelected { get; set; }

        #endregion
    }
}
