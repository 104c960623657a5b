/*
 * Runs the QR and wallet payment flows of the point-of-sale view model: it asks the server to
 * start a payment, shows the QR code that comes back, and confirms when the payment is done. Each
 * request method shows a loading dialog that cannot be dismissed by clicking away. It stamps
 * SalesOrder with the user, device id and store token, posts it as JSON with the bearer token, and
 * closes the dialog once the reply arrives. A reply that counts as paid is stored through
 * DataAccess.Instance.UpdatePayment, whose result replaces SalesOrder, and then
 * ShowPaymentCompleted runs. Failures go to showError, which CheckBCAQris can suppress.
 * ProceedShopeepayPayment also opens a Socket.IO connection and listens for a per-order status
 * event that starts the acknowledgement on the UI thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;

using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Helper;
using MelbeZa.Data;

using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

using Bugsnag;

using PrinterLibrary;
using System.Windows.Media.Animation;
using Quobject.SocketIoClientDotNet.Client;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Linq;


using System.Drawing;
using System.Drawing.Printing;
using DrawingPoint = System.Drawing.Point;
using WindowsPoint = System.Windows.Point;

using System.Device.Location;
using Microsoft.PointOfService;
using System.Security.Policy;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {

        /// <summary>
        /// Socket.IO client created in ProceedShopeepayPayment from the store's TcashSocketUrl; a
        /// new one is created on each call that reaches that step.
        /// </summary>
        private Socket mSocket;
        private string mSocketUrl;
        /// <summary>
        /// Per-order event name built as shopeepay_{order id}_status; for example, order 1234
        /// listens on shopeepay_1234_status.
        /// </summary>
        private string mSocketOnEvent;
        /// <summary>
        /// Set to false by CheckBCAQris and AcknowledgeBCAQrisPayment once a BCA QR payment is
        /// recorded as paid; nothing in this code sets it to true.
        /// </summary>
        public bool QrisbcaSocketConnection { get; set; }
        /// <summary>
        /// Full QR bitmap rendered from the pay reply's QrContent; the setter raises a property
        /// change so bound views refresh.
        /// </summary>
        private WriteableBitmap _paymentQRCode;
        public WriteableBitmap PaymentQRCode
        {
            get { return _paymentQRCode; }
            set { this.MutateVerbose(ref _paymentQRCode, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// Top-left crop of PaymentQRCode; as a plain auto-property it raises no change
        /// notification when it is assigned.
        /// </summary>
        public WriteableBitmap PaymentQRCode2 { get; set; }
        /// <summary>
        /// QR image built from the QRImage payload of the BCA pay reply; changes are announced to
        /// bindings.
        /// </summary>
        private ImageSource _newPaymentQRCode;
        public ImageSource NewPaymentQRCode
        {
            get { return _newPaymentQRCode; }
            set { this.MutateVerbose(ref _newPaymentQRCode, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// String result of the PNG rendering helper for the same QRImage payload, filled at the
        /// same moment as NewPaymentQRCode.
        /// </summary>
        public string NewPaymentQRCodeUrl { get; set; }
        /// <summary>
        /// Raw QR content text from the pay reply, kept alongside the bitmaps rendered from it.
        /// </summary>
        public string PaymentQRString { get; set; }
        public string PaymentQRUrl { get; set; }
        /// <summary>
        /// Payment mode the cashier confirmed; its Id decides which replies each method accepts,
        /// and its ExtraChargeRate sets the surcharge.
        /// </summary>
        public PaymentMode ConfirmedPaymentMode { get; set; }
        /// <summary>
        /// Customer used by the on-hold deposit check; when it is null, that check is skipped
        /// entirely.
        /// </summary>
        public CustomerDetail SelCustomerDetail { get; set; }
        /// <summary>
        /// Size argument passed to every QR rendering helper here; the crop in
        /// ProceedShopeepayPayment uses QRIS_WIDTH - 18, which is 80 at the current value.
        /// </summary>
        private static int QRIS_WIDTH = 98;

        /// <summary>
        /// ProceedShopeepayPayment switches these together once a QR arrives: it hides the pay
        /// state and shows the QR state.
        /// </summary>
        private bool _paymentModeShopeepayPayVisible, _paymentModeShopeepayQRCodeVisible;
        private string _paymentModeShopeepayPayReady;
        public bool PaymentModeShopeepayPayVisible
        {
            get { return _paymentModeShopeepayPayVisible; }
            set { this.MutateVerbose(ref _paymentModeShopeepayPayVisible, value, RaisePropertyChanged()); }
        }
        public bool PaymentModeShopeepayQRCodeVisible
        {
            get { return _paymentModeShopeepayQRCodeVisible; }
            set { this.MutateVerbose(ref _paymentModeShopeepayQRCodeVisible, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// Prompt under the QR: it is set to the scan text, and the socket connect handler then
        /// appends a colon, so the colon appears only after a connect event.
        /// </summary>
        public string PaymentModeShopeepayPayReady
        {
            get { return _paymentModeShopeepayPayReady; }
            set { this.MutateVerbose(ref _paymentModeShopeepayPayReady, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Label holding "NMID : " followed by the reply's NMID, or " - " when the NMID is null or
        /// empty.
        /// </summary>
        public string StrNMID { get; set; }

        /// <summary>
        /// Acknowledges a payment at the netzmepayment acknowledge endpoint for payment modes 29 or
        /// 62, and stores it locally when the server reports status 1. It returns without doing
        /// anything when there is no order. Every failure, exceptions included, ends in showError.
        /// Because it is async void, callers cannot await it and its errors never reach them.
        /// </summary>
        private async void AcknowledgEldezaQrisPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                // Closing first and then swapping DialogView replaces any open dialog with the
                // loading view; disabling click-away keeps the cashier from dismissing it
                // mid-request.
                MainViewModel.IsDialogOpen = false;

                LoadingText = Properties.Resources.acknowledge_shopeepay_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                // The base URL comes from GlobalVars for the store's UrlId, and the bearer header
                // uses DataAccess.Instance.Token.AccessToken.
                var clientApi = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/acknowledge"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                // The surcharge is floored before it is added: a rate of 0.015 on a 10,050 total
                // gives floor(150.75) = 150, so paymentAmount is 10,200.
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;

                // The order is stamped with the user id, device id and store token before
                // serialising, so the server receives them in the body.
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string json = "";
                if (SalesOrder != null)
                {
                    json = JsonConvert.SerializeObject(SalesOrder, Formatting.None,
                           new IsoDateTimeConverter
                           {
                               DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                           });
                    // The serialised order is parsed into a JObject so an is_soundbox field can be
                    // added to the body: 1 for mode 62, otherwise 0. The JObject is then written
                    // back out compactly.
                    int issoundbox = ConfirmedPaymentMode.Id == 62 ? 1 : 0;
                    dynamic jsonObj = JObject.Parse(json);
                    jsonObj["is_soundbox"] = issoundbox;
                    json = jsonObj.ToString(Newtonsoft.Json.Formatting.None);
                }
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                // The reply is deserialised into ShopeepayPaymentResult. A null Data means a
                // transport or parse failure, reported with RestSharp's ErrorMessage when an
                // exception was captured and with the generic connection error otherwise.
                var response = await clientApi.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Properties.Resources.error_connect_to_server);
                    return;
                }

                // A non-empty server Error is shown first. Next, the order must still be unpaid
                // (PaymentModeId 0) and the mode must be 29 or 62; otherwise nothing is recorded
                // and a state-changed error is shown.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }
                else if (SalesOrder == null || ConfirmedPaymentMode == null || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || (ConfirmedPaymentMode.Id!=29 && ConfirmedPaymentMode.Id != 62))
                {
                    showError(Properties.Resources.error_order_state_different);
                    return;
                }
                // Only status 1 counts as paid. The countdown is stopped, the payment is stored
                // with the server's transaction number, and the returned order replaces SalesOrder
                // before the completion view is shown. Any other status is reported as an unknown
                // error.
                if (response.Data.PaymentStatus == 1)
                {
                    StopCountDown();

                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                       ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, paymentAmount,
                       response.Data.TransactionSn
                        , SalesOrder.Notes
                    );

                    ShowPaymentCompleted();
                    return;
                }
                showError(Properties.Resources.error_unknown_error);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Starts a BCA QR payment. It returns the parsed result only when the server issues a QR
        /// image. Every other path returns null after a dialog or the completion view, including an
        /// immediate paid status. Exceptions are caught and shown, so the task never faults.
        /// </summary>
        public async Task<JakpreneurPaymentResult> PayBCAQris()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return null;
                }

                // On-hold deposit rule: when the order's Extra JSON has IsDeposit set and a
                // customer is selected, the item with ProductId 1 supplies EarnedAmount. With
                // OnHoldDeposit 20,000, EarnedAmount 30,000 and an OnHoldDepositRate of 100,000,
                // the sum of 50,000 is below the rate, so the payment is refused. A missing or
                // empty Extra skips the rule.
                var salesOrderExtra = (SalesOrder.Extra != null && SalesOrder.Extra.Length > 0) ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (salesOrderExtra != null && salesOrderExtra.IsDeposit && SelCustomerDetail != null)
                {
                    var depositProduct = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (depositProduct != null)
                    {
                        var depositProductExtra = (depositProduct.Extra != null && depositProduct.Extra.Length > 0) ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(depositProduct.Extra) : null;
                        if (depositProductExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + depositProductExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(string.Format(Properties.Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return null;
                            }
                        }
                    }
                }

                MainViewModel.IsDialogOpen = false;

                LoadingText = Properties.Resources.processing_bcaqris_payment_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var clientApi = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("qrisbcapayment/pay"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);


                // Here the surcharge stays unrounded and only the sum is floored: a rate of 0.015
                // on 10,050 gives a charge of 150.75 and a PaymentAmount of 10,200. That amount is
                // written into the order before serialising.
                decimal paymentChargeAmount = ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount;
                decimal paymentAmount = Math.Floor(SalesOrder.TotalAmount + paymentChargeAmount);
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;
                SalesOrder.PaymentAmount = paymentAmount;

                string json = "";
                if (SalesOrder != null)
                {
                    json = JsonConvert.SerializeObject(SalesOrder, Formatting.None,
                           new IsoDateTimeConverter
                           {
                               DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                           });
                }
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                // The untyped call is used, and Content is parsed by hand below with JsonConvert,
                // so the raw body string decides the outcome.
                var response = await clientApi.ExecuteTaskAsync(request);
                if(response == null)
                {
                    showError(Properties.Resources.error_connect_to_server);
                    return null;
                }

                MainViewModel.IsDialogOpen = false;

                if (response.Content == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else 
                    {
                        showError(Properties.Resources.error_connect_to_server);
                    }
                    return null;
                }

                // Outcomes are checked in this order: an Error field, a status string of "1"
                // (paid, recorded and completed), a null parse, then a missing QRImage. Only a
                // result that carries a QR image reaches the display steps below.
                JakpreneurPaymentResult jakpreneurPaymentResult = JsonConvert.DeserializeObject<JakpreneurPaymentResult>(response.Content);
                if (jakpreneurPaymentResult != null && jakpreneurPaymentResult.Error != null)
                {
                    showError("Eldeza QRIS : " + jakpreneurPaymentResult.Error);
                    return null;
                }
                else if (jakpreneurPaymentResult != null && jakpreneurPaymentResult.PaymentStatus == "1")
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                       ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount,
                       jakpreneurPaymentResult.TransactionSN, SalesOrder.Notes
                    );

                    ShowPaymentCompleted();
                    return null;
                }
                else if (jakpreneurPaymentResult == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Properties.Resources.error_connect_to_server);
                    }
                    return null;
                }
                else if (jakpreneurPaymentResult.QRImage == null)
                {
                    showError(Properties.Resources.error_unknown_error);
                    return null;
                }

                // A store without a TcashSocketUrl stops here, before any QR property is set.
                if (Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0)
                {
                    showError(Properties.Resources.error_tcash_socket_url_empty);
                    return null;
                }

                // The same QRImage payload is rendered twice: once as an ImageSource for the
                // screen, and once through the PNG helper with the file name tmp_qrimg.png, whose
                // string result goes into NewPaymentQRCodeUrl.
                PaymentQRUrl = jakpreneurPaymentResult.PaymentUrl;
                NewPaymentQRCode = Utility.GetQRCodeImageByImg((string)jakpreneurPaymentResult.QRImage, QRIS_WIDTH);
                NewPaymentQRCodeUrl = Utility.GetQRCodeImageByPNG64((string)jakpreneurPaymentResult.QRImage, QRIS_WIDTH, String.Format("tmp_qrimg.png"));

                // The customer display is updated only after the QR properties are filled, and
                // then the result goes back to the caller.
                PostingToCustomerDisplaySocket();
                return jakpreneurPaymentResult;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Checks whether a BCA QR payment has been made. Every failure is thrown inside the try so
        /// a single catch handles it: the message is shown only when showmessage is true, and null
        /// is returned. The method returns "paid" only after it has recorded the payment.
        /// </summary>
        public async Task<string> CheckBCAQris(bool showmessage = true)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return null;
                }

                MainViewModel.IsDialogOpen = false;

                LoadingText = Properties.Resources.check_jakpreneur_payment_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var clientApi = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("qrisbcapayment/check"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;

                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string json = "";
                if (SalesOrder != null)
                {
                    json = JsonConvert.SerializeObject(SalesOrder, Formatting.None,
                           new IsoDateTimeConverter
                           {
                               DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                           });
                }
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = await clientApi.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                // The loading dialog closes as soon as the reply arrives, before any of the checks
                // that throw.
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        throw new Exception(response.ErrorMessage);
                    }
                    throw new Exception(Properties.Resources.error_connect_to_server);
                }

                // A server Error is thrown first. Then the reply must belong to this order
                // (PaymentReferenceId equals SalesOrder.Id), the order must be unpaid and the mode
                // must be 57.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    throw new Exception(response.Data.Error);
                }
                else if (SalesOrder == null || ConfirmedPaymentMode == null || response.Data.PaymentReferenceId != SalesOrder.Id || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 57)
                {
                    throw new Exception(Properties.Resources.error_order_state_different);
                }
                // Status 1 records the payment, shows completion and clears
                // QrisbcaSocketConnection. Any other status falls through to a not-found
                // exception, which becomes a silent null when showmessage is false.
                if (response.Data.PaymentStatus == 1)
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                       ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, paymentAmount,
                       response.Data.TransactionSn
                        , SalesOrder.Notes
                    );

                    ShowPaymentCompleted();
                    QrisbcaSocketConnection = false;
                    return "paid";
                }

                throw new Exception("Billing payment not found");
            }
            catch (Exception ex)
            {
                if (showmessage)
                {
                    showError(ex.Message);
                }
                
                return null;
            }
        }
        /// <summary>
        /// Acknowledges a BCA QR payment at the qrisbcapayment acknowledge endpoint. It uses the
        /// same request shape and state checks as CheckBCAQris but without the reference-id match,
        /// and it always reports errors through showError. As async void, nothing awaits it.
        /// </summary>
        private async void AcknowledgeBCAQrisPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;

                LoadingText = Properties.Resources.acknowledge_shopeepay_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var clientApi = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("qrisbcapayment/acknowledge"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                // The surcharge is floored as in the other acknowledge path: a rate of 0.02 on
                // 12,345 gives floor(246.9) = 246 and a payment amount of 12,591.
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;

                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string json = "";
                if (SalesOrder != null)
                {
                    json = JsonConvert.SerializeObject(SalesOrder, Formatting.None,
                           new IsoDateTimeConverter
                           {
                               DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                           });
                }
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = await clientApi.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Properties.Resources.error_connect_to_server);
                    return;
                }

                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }
                else if (SalesOrder == null || ConfirmedPaymentMode == null || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 57)
                {
                    showError(Properties.Resources.error_order_state_different);
                    return;
                }
                if (response.Data.PaymentStatus == 1)
                {
                    // The flag is cleared before the local update, so it is already false even if
                    // UpdatePayment throws.
                    QrisbcaSocketConnection = false;

                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                       ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, paymentAmount,
                       response.Data.TransactionSn
                        , SalesOrder.Notes
                    );

                    ShowPaymentCompleted();
                    return;
                }
                showError(Properties.Resources.error_unknown_error);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Command handler that starts the payment for mode 6. It asks the pay endpoint for a QR,
        /// shows it with a countdown, and listens on the store socket for this order's status
        /// event. An immediate paid reply is recorded at once, and errors and exceptions go to
        /// showError.
        /// </summary>
        private async void ProceedShopeepayPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                var salesOrderExtra = (SalesOrder.Extra != null && SalesOrder.Extra.Length > 0) ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (salesOrderExtra != null && salesOrderExtra.IsDeposit && SelCustomerDetail != null)
                {
                    var depositProduct = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (depositProduct != null)
                    {
                        var depositProductExtra = (depositProduct.Extra != null && depositProduct.Extra.Length > 0) ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(depositProduct.Extra) : null;
                        if (depositProductExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + depositProductExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(string.Format(Properties.Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }

                MainViewModel.IsDialogOpen = false;

                LoadingText = Properties.Resources.processing_shopeepay_payment_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var clientApi = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shopeepaypayment/pay"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;

                // Besides the user, token and device id, this request also sends the Station
                // derived from the device id and the precomputed PaymentAmount.
                SalesOrder.Uid = User.Id;
                SalesOrder.Token = sToken;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Station = Utility.GetStation(SalesOrder.DeviceId);
                SalesOrder.PaymentAmount = paymentAmount;

                string json = "";
                if (SalesOrder != null)
                {
                    json = JsonConvert.SerializeObject(SalesOrder, Formatting.None,
                           new IsoDateTimeConverter
                           {
                               DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                           });
                }
                request.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);

                var response = await clientApi.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Properties.Resources.error_connect_to_server);
                    return;
                }

                // A non-zero Errcode is a failure. The message falls back in layers: the generic
                // connection error is replaced by Error when present, and then by DebugMsg when
                // that is non-empty, so DebugMsg wins when both are set.
                if (response.Data.Errcode != 0)
                {
                    string err = Properties.Resources.error_connect_to_server;
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        err = response.Data.Error;
                    }
                    if (!string.IsNullOrEmpty(response.Data.DebugMsg))
                    {
                        err = response.Data.DebugMsg;
                    }
                    showError(err);
                    return;
                }
                else if (response.Data.PaymentStatus == 1)
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                       ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, paymentAmount,
                       response.Data.TransactionSn
                        , SalesOrder.Notes
                    );

                    ShowPaymentCompleted();
                    return;
                }
                else if (response.Data.QrUrl == null || response.Data.QrUrl.Length == 0)
                {
                    // Reached when the reply is neither an error nor paid and has no QrUrl; the QR
                    // shown below is rendered from QrContent, but a QrUrl must be present to
                    // continue.
                    showError(Properties.Resources.shopee_incorect_payment);
                    return;
                }

                if ( Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0 )
                {
                    showError(Properties.Resources.error_tcash_socket_url_empty);
                    return;
                }

                // A fresh Socket.IO client for this payment is created from TcashSocketUrl and
                // stored in mSocket; its event handlers are attached further down.
                mSocketUrl = Store.TcashSocketUrl;
                mSocket = IO.Socket(mSocketUrl);

                StrNMID = "NMID : " + (response.Data.NMID == null || response.Data.NMID.Length == 0 ? " - " : response.Data.NMID);

                // The QR is rendered from QrContent at QRIS_WIDTH, and PaymentQRCode2 then takes
                // the 80 by 80 top-left region (QRIS_WIDTH - 18 on each side).
                PaymentQRCode = Utility.GetQRCodeImage(response.Data.QrContent, QRIS_WIDTH);
                PaymentQRCode2 = Utility.CropBitmap(PaymentQRCode, new Int32Rect(0, 0, QRIS_WIDTH - 18, QRIS_WIDTH - 18));
                PaymentQRString = response.Data.QrContent;
                PaymentModeShopeepayPayVisible = false;
                PaymentModeShopeepayQRCodeVisible = true;

                // StartTime is stamped just before CountDown starts on a dedicated thread, off the
                // UI thread.
                StartTime = DateTime.Now;
                Thread t = new Thread(new ThreadStart(CountDown));
                t.Start();

                PostingToCustomerDisplaySocket();

                if (mSocket != null)
                {
                    // The prompt shows the scan text at once; the connect handler replaces it with
                    // the same text plus a colon.
                    PaymentModeShopeepayPayReady = string.Format("{0}", Properties.Resources.scan_qrcode);
                    mSocket.On(Socket.EVENT_CONNECT, () =>
                    {
                        PaymentModeShopeepayPayReady = string.Format("{0} :", Properties.Resources.scan_qrcode);
                    });

                    mSocketOnEvent = string.Format("shopeepay_{0}_status", SalesOrder.Id);
                    // Status events for this order arrive as JSON. A null parse or an error field
                    // is shown. A transaction number for the current unpaid order, with a matching
                    // payment_reference_id under mode 6, triggers the acknowledgement. Any other
                    // event is ignored.
                    mSocket.On(mSocketOnEvent, (data) =>
                    {
                        var result = JsonConvert.DeserializeObject<ShopeepaySocketResult>(data.ToString());
                        if (result == null)
                        {
                            showError(string.Format("Shopee-Pay {0}", Properties.Resources.error_unknown_error));
                            return;
                        }

                        if (result.error != null && result.error.Length > 0)
                        {
                            showError(result.error);
                            return;
                        }

                        else if (result.transaction_sn != null && SalesOrder != null && ConfirmedPaymentMode != null && result.payment_reference_id == SalesOrder.Id && SalesOrder.PaymentModeId == 0 && ConfirmedPaymentMode.Id == 6)
                        {
                            // Dispatcher.Invoke makes AcknowledgShopeepayPayment run on the UI
                            // thread rather than on the socket callback's thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                AcknowledgShopeepayPayment();
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

    }

}
