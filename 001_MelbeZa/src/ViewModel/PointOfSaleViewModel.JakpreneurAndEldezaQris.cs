/*
 * Drives QR payments for the open sales order on the point-of-sale screen through one payment API
 * and a socket channel. A Proceed method first checks the customer's on-hold deposit. It then
 * shows a loading dialog that cannot be dismissed, starts the CountDown thread and posts the
 * serialized order to netzmepayment/pay. It either records an already-paid reply, or shows the
 * returned QR image and subscribes to a per-order status event on the socket at
 * Store.TcashSocketUrl. A matching socket event runs an acknowledgement on the UI thread, and the
 * Check methods let the operator poll netzmepayment/check by hand; every route that records a
 * payment calls DataAccess.Instance.UpdatePayment, replaces SalesOrder with its result and calls
 * ShowPaymentCompleted.
 */
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using PrinterLibrary;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using RestSharp;
using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Web.Management;
using System.Web.UI.HtmlControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brush = System.Drawing.Brush;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Cursor = System.Windows.Input.Cursor;
using DataGrid = System.Windows.Controls.DataGrid;
using FileDialog = System.Windows.Forms.FileDialog;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using Image = System.Windows.Controls.Image;
using Orientation = System.Windows.Controls.Orientation;
using ParameterType = RestSharp.ParameterType;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Media.TextFormatting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Starts a payment for the current SalesOrder with the confirmed payment mode. Unless the
        /// server reports the order already paid, it leaves a QR code on screen and waits for the
        /// socket status event. It is async void, so nothing awaits it; failures are reported
        /// through showError, and the catch block also stops the countdown.
        /// </summary>
        private async void ProceedJakpreneurPayment(object parameter)
        {
            try
            {
                // Without an order there is nothing to pay; returning here leaves any open dialog
                // and the countdown as they were.
                if (SalesOrder == null) { return; }

                // The order's Extra JSON is parsed only when it is non-empty; a null or empty
                // string leaves ExtraInformation null, and the deposit check below is then
                // skipped.
                SalesOrderExtra ExtraInformation = null;
                if (SalesOrder.Extra != null && SalesOrder.Extra.Length > 0)
                {
                    ExtraInformation = JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra);
                }
                // The deposit check needs a selected customer. The deposit line is the first order
                // item whose ProductId is 1; if there is none, the check is skipped.
                if (ExtraInformation != null && ExtraInformation.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem tmpSalesOrderItem = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (tmpSalesOrderItem != null)
                    {
                        SalesOrderItemExtra tmpSalesOrderItemExtra = tmpSalesOrderItem.Extra != null && tmpSalesOrderItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(tmpSalesOrderItem.Extra) : null;
                        // Blocks the payment when the customer's held deposit plus this item's
                        // EarnedAmount is below the store's on-hold rate. For example, 20,000 held
                        // plus 5,000 earned is 25,000, which is below a rate of 50,000, so the
                        // error shows the rate formatted by NumberFormat.ToString3. An item with
                        // no Extra skips this check.
                        if (tmpSalesOrderItemExtra != null && ((SelCustomerDetail.OnHoldDeposit + tmpSalesOrderItemExtra.EarnedAmount) < Store.OnHoldDepositRate))
                        {
                            showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                            return;
                        }
                    }
                }

                // Closing first and then reopening with a new DialogView replaces any dialog on
                // screen with the loading view. Click-away close is turned off so the loading view
                // stays up while the request runs.
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.processing_jakpreneur_payment_;

                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };

                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                // StartTime and OnQrisPay are shared with CountDown, which runs on its own thread,
                // and both are set before that thread starts. Every error or already-paid exit
                // below calls StopCountDown, while the QR path returns with the countdown still
                // running.
                StartTime = DateTime.Now;
                OnQrisPay = false;
                Thread loadingThread = new Thread(CountDown);
                loadingThread.Start();


                string sToken = Store.SToken;

                // The base URL depends on Store.UrlId, and the bearer header uses the access token
                // that DataAccess.Instance holds at this moment.
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/pay"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                // The fee is the mode's ExtraChargeRate times the order total, rounded down. With
                // a rate of 0.007 and a total of 10,050, the product 70.35 floors to 70, and the
                // amount sent is 10,120. UpdatePayment is later given this same floored charge, so
                // the recorded total matches what was sent.
                var paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal totalPayment = SalesOrder.TotalAmount + paymentChargeAmount;
                // These assignments change the shared SalesOrder itself, so the user id, device
                // id, store token and payment amount stay on the order after the call, whatever
                // its outcome.
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;
                SalesOrder.PaymentAmount = totalPayment;

                string tmpJSON = "";
                if (SalesOrder != null)
                {
                    // Dates are written as yyyy-MM-dd HH:mm:ss with no time-zone part, and the
                    // JSON text goes out as the raw request body.
                    tmpJSON = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }
                request.AddParameter("application/json; charset=utf-8", tmpJSON, ParameterType.RequestBody);
                // The typed result is not used; Content is deserialized by hand below with
                // Newtonsoft.
                var response = await client.ExecuteTaskAsync<JakpreneurPaymentResult>(request);

                // The loading dialog is closed before any result branch runs, so error messages
                // and the QR panel appear without it.
                MainViewModel.IsDialogOpen = false;

                // A null Content means no body came back. The transport error message is shown
                // when RestSharp captured an exception; otherwise a generic connection error is
                // shown.
                if (response.Content == null)
                {
                    StopCountDown();
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                        return;
                    }
                }
                else
                {
                    // If Content is not valid JSON, this throws and the catch block reports it.
                    JakpreneurPaymentResult result = JsonConvert.DeserializeObject<JakpreneurPaymentResult>(response.Content);

                    // Any non-null Error, even an empty string, ends the attempt here and takes
                    // priority over every other field in the reply.
                    if (result != null && result.Error != null)
                    {
                        StopCountDown();
                        showError("Eldeza QRIS : " + result.Error);
                        return;
                    }

                    // PaymentStatus is a string in this result type. The value 1 means the server
                    // already settled the order, so the payment is recorded with the returned
                    // TransactionSN and no QR is shown.
                    if (result != null && result.PaymentStatus == "1")
                    {
                        StopCountDown();
                        // UpdatePayment receives the mode id, name and rate, the floored charge
                        // and the charged total, and its return value replaces SalesOrder.
                        SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, result.TransactionSN, SalesOrder.Notes);

                        ShowPaymentCompleted();
                        return;
                    }

                    // Content that deserialized to null is handled like a missing reply.
                    if (result == null)
                    {
                        StopCountDown();
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                            return;
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                            return;
                        }
                    }

                    // Without a QR image there is nothing to scan, so the attempt stops.
                    if (result.QRImage == null)
                    {
                        StopCountDown();
                        showError(Resources.error_unknown_error);
                        return;
                    }

                    // Status events arrive through the socket at Store.TcashSocketUrl. A missing
                    // URL ends the attempt before any QR is shown.
                    if (Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0)
                    {
                        StopCountDown();
                        showError(Resources.error_tcash_socket_url_empty);
                        return;
                    }

                    // The conditional block opens a socket when none is held or when the URL has
                    // changed. The two lines after it then set the URL and open a new socket
                    // again, whatever the condition decided.
                    if (mSocket == null || mSocketUrl == null || !mSocketUrl.Equals(Store.TcashSocketUrl))
                    {
                        mSocketUrl = Store.TcashSocketUrl;
                        mSocket = IO.Socket(mSocketUrl);
                    }
                    mSocketUrl = Store.TcashSocketUrl;
                    mSocket = IO.Socket(mSocketUrl);


                    // QRImage is cast to string and passed to two helpers. One builds the
                    // on-screen image at QRIS_WIDTH; the other is given the file name
                    // tmp_qrimg.png, and its result is kept as NewPaymentQRCodeUrl.
                    PaymentQRUrl = result.PaymentUrl;

                    NewPaymentQRCode = Helper.Utility.GetQRCodeImageByImg((string)result.QRImage, QRIS_WIDTH);
                    NewPaymentQRCodeUrl = Helper.Utility.GetQRCodeImageByPNG64((string)result.QRImage, QRIS_WIDTH, String.Format("tmp_qrimg.png"));

                    // Switches the panel from the payment-mode view to the QR view.
                    PaymentModeJakpreneurVisible = false;
                    PaymentModeJakpreneurQRCodeVisible = true;

                    // Called only after the QR properties above have been set.
                    PostingToCustomerDisplaySocket();

                    if (mSocket != null)
                    {
                        // The ready text has no trailing colon until the socket's connect event
                        // fires, so the label changes once the status channel connects.
                        PaymentModeJakpreneurReady = String.Format("{0}", Resources.scan_qrcode);
                        mSocket.On(Socket.EVENT_CONNECT, () =>
                        {
                            PaymentModeJakpreneurReady = String.Format("{0} :", Resources.scan_qrcode);
                        });
                        // The event name embeds the order id; for example, order 1234 gives
                        // netzme_1234_status. This ties the subscription to this order, and the
                        // name is kept in mSocketOnEvent.
                        mSocketOnEvent = String.Format("netzme_{0}_status", SalesOrder.Id);

                        // The handler runs on the socket library's thread, not the UI thread. It
                        // reads SalesOrder and ConfirmedPaymentMode as they are when the event
                        // arrives, not as they were when the handler was registered.
                        mSocket.On(mSocketOnEvent, (data) =>
                        {
                            String a = data.ToString();
                            // The payload text is parsed as a ShopeepaySocketResult. A null parse
                            // or a non-empty error stops the countdown and shows a message.
                            ShopeepaySocketResult socketResult = JsonConvert.DeserializeObject<ShopeepaySocketResult>(data.ToString());

                            if (socketResult == null)
                            {
                                StopCountDown();
                                showError(String.Format("Eldeza-Pay {0}", Resources.error_unknown_error));
                                return;
                            }
                            if (socketResult.error != null && socketResult.error.Length > 0)
                            {
                                StopCountDown();
                                showError(socketResult.error);
                                return;
                            }
                            // The handler acknowledges only when the event carries a transaction
                            // number and refers to the current order's id. The order must also
                            // have no payment mode recorded yet (PaymentModeId 0), and the
                            // confirmed mode must still match. Otherwise the event is ignored and
                            // the QR stays up.
                            if (socketResult.transaction_sn != null && SalesOrder != null && ConfirmedPaymentMode != null
                                && socketResult.payment_reference_id == SalesOrder.Id
                                && SalesOrder.PaymentModeId == 0
                                && ConfirmedPaymentMode.Id == 27) //27 = Payment Mode Jakpreneur
                            {
                                // Dispatcher.Invoke runs the acknowledgement on the UI thread. It
                                // blocks the socket thread until that async void method reaches
                                // its first await.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    AcknowledgJakpreneurPayment();
                                });
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a JSON parse failure, stops the countdown and shows its
                // message.
                StopCountDown();
                showError(e.Message);
            }
        }

        /// <summary>
        /// Polls netzmepayment/check by hand for the current order. Unlike the Proceed path, it
        /// does not run the deposit check, start a countdown or set PaymentAmount on the order.
        /// </summary>
        private async void CheckJakpreneurPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null) { return; }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.check_jakpreneur_payment_;

                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };

                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;


                string sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/check"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                // Uses the same floored fee as ProceedJakpreneurPayment. The fee matters only when
                // a settled payment is recorded.
                var paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal totalPayment = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string tmpJSON = "";
                if (SalesOrder != null)
                {
                    tmpJSON = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }
                request.AddParameter("application/json; charset=utf-8", tmpJSON, ParameterType.RequestBody);
                // Here RestSharp deserializes the body into ShopeepayPaymentResult itself, so
                // PaymentStatus is compared as a number below.
                var response = await client.ExecuteTaskAsync<ShopeepayPaymentResult>(request);

                MainViewModel.IsDialogOpen = false;

                // A null Data covers both a failed request and a body that did not map to the
                // result type.
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                        return;
                    }
                }
                // Unlike the Proceed path, an empty Error string is not treated as an error.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }

                // The reply must refer to this order's id, the order must have no payment mode
                // recorded yet, and the confirmed mode must still be 27. Any mismatch shows the
                // order-state error and records nothing.
                if (SalesOrder == null || ConfirmedPaymentMode == null
                    || response.Data.PaymentReferenceId != SalesOrder.Id
                    || SalesOrder.PaymentModeId != 0
                    || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 27) //for payment mode jakpreneur
                {
                    showError(Resources.error_order_state_different);
                    return;
                }

                // Status 1 stops the countdown started by the Proceed method and records the
                // payment with the returned TransactionSn. Any other status leaves the order
                // unpaid and the countdown running.
                if (response.Data.PaymentStatus == 1)
                {
                    StopCountDown();
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);

                    ShowPaymentCompleted();
                    return;
                }

                else
                {
                    // This fixed text is shown instead of a resource string.
                    showError(String.Format("Billing payment not found"));
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Confirms a payment reported by the socket event by posting the order to
        /// netzmepayment/acknowledge, then records it when the server answers with status 1. Here
        /// it is reached from the status handler in ProceedJakpreneurPayment, through the
        /// dispatcher, so it takes no parameter.
        /// </summary>
        private async void AcknowledgJakpreneurPayment()
        {
            try
            {
                if (SalesOrder == null) { return; }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.acknowledge_shopeepay_payment_completed_;

                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };

                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;


                string sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/acknowledge"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                // The charge is floored exactly as it was when the QR was requested, so
                // UpdatePayment records the same charge and total.
                var paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal totalPayment = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string tmpJSON = "";
                if (SalesOrder != null)
                {
                    tmpJSON = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }
                request.AddParameter("application/json; charset=utf-8", tmpJSON, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<ShopeepayPaymentResult>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                        return;
                    }
                }
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }

                // There is no PaymentReferenceId comparison here; the socket handler that leads
                // here has already matched the event's reference id against SalesOrder.Id.
                if (SalesOrder == null || ConfirmedPaymentMode == null
                    || SalesOrder.PaymentModeId != 0
                    || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 27) //for payment mode jakpreneur
                {
                    showError(Resources.error_order_state_different);
                    return;
                }

                // Any status other than 1 shows the generic unknown-error message and leaves the
                // countdown running.
                if (response.Data.PaymentStatus == 1)
                {
                    StopCountDown();
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);

                    ShowPaymentCompleted();
                    return;
                }

                else
                {
                    showError(Resources.error_unknown_error);
                }
            }
            catch (Exception e)
            {
                // Exceptions are shown, but unlike in the Proceed methods, the countdown is not
                // stopped here.
                showError(e.Message);
            }
        }


        /// <summary>
        /// Follows the same flow as ProceedJakpreneurPayment against the same pay endpoint, with
        /// two differences. The request body carries an is_soundbox flag, and an already-paid reply
        /// is honoured only after the QR image and socket URL checks pass.
        /// </summary>
        private async void ProceedEldezaQrisPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null) { return; }

                SalesOrderExtra ExtraInformation = null;
                if (SalesOrder.Extra != null && SalesOrder.Extra.Length > 0)
                {
                    // Applies the same on-hold deposit gate as ProceedJakpreneurPayment, with the
                    // same ProductId 1 lookup and rate comparison.
                    ExtraInformation = JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra);
                }
                if (ExtraInformation != null && ExtraInformation.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem tmpSalesOrderItem = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (tmpSalesOrderItem != null)
                    {
                        SalesOrderItemExtra tmpSalesOrderItemExtra = tmpSalesOrderItem.Extra != null && tmpSalesOrderItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(tmpSalesOrderItem.Extra) : null;
                        if (tmpSalesOrderItemExtra != null && ((SelCustomerDetail.OnHoldDeposit + tmpSalesOrderItemExtra.EarnedAmount) < Store.OnHoldDepositRate))
                        {
                            showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                            return;
                        }
                    }
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.processing_olseraqris_payment_;

                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };

                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                // StartTime is taken before the request is sent, and the countdown thread runs
                // alongside the awaited call.
                StartTime = DateTime.Now;
                OnQrisPay = false;
                Thread loadingThread = new Thread(CountDown);
                loadingThread.Start();


                string sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/pay"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                var paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal totalPayment = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;
                SalesOrder.PaymentAmount = totalPayment;

                string tmpJSON = "";
                
                if (SalesOrder != null)
                {
                    tmpJSON = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });

                    // The order JSON is parsed back into a JObject to add is_soundbox, which is 1
                    // when the confirmed mode id is 62 and 0 otherwise. The object is then
                    // re-serialized without indentation.
                    int isSounbox = ConfirmedPaymentMode.Id == 62? 1 : 0; 
                    JObject jsonObject = JObject.Parse(tmpJSON);
                    jsonObject["is_soundbox"] = isSounbox;
                    tmpJSON = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
                }
                request.AddParameter("application/json; charset=utf-8", tmpJSON, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<JakpreneurPaymentResult>(request);

                MainViewModel.IsDialogOpen = false;

                // As in ProceedJakpreneurPayment, the raw Content is parsed by hand, and every
                // failure branch below stops the countdown first.
                if (response.Content == null)
                {
                    StopCountDown();
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                        return;
                    }
                }
                else
                {
                    JakpreneurPaymentResult result = JsonConvert.DeserializeObject<JakpreneurPaymentResult>(response.Content);

                    // A non-null Error, even an empty one, ends the attempt and is shown with the
                    // Eldeza QRIS prefix.
                    if (result != null && result.Error != null)
                    {
                        StopCountDown();
                        showError("Eldeza QRIS : " + result.Error);
                        return;
                    }

                    if (result == null)
                    {
                        StopCountDown();
                        if (response.ErrorException != null)
                        {
                            showError(response.ErrorMessage);
                            return;
                        }
                        else
                        {
                            showError(Resources.error_connect_to_server);
                            return;
                        }
                    }

                    if (result.QRImage == null)
                    {
                        StopCountDown();
                        showError(Resources.error_unknown_error);
                        return;
                    }

                    if (Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0)
                    {
                        StopCountDown();
                        showError(Resources.error_tcash_socket_url_empty);
                        return;
                    }

                    // A paid reply is recorded here only after QRImage and the socket URL were
                    // both found. An already-paid reply that lacks either one ends at one of the
                    // error branches above.
                    if (result.PaymentStatus == "1")
                    {
                        StopCountDown();
                        SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, result.TransactionSN, SalesOrder.Notes);
                        
                        ShowPaymentCompleted();


                        return;
                    }

                    // Same socket handling as in ProceedJakpreneurPayment: open one if needed,
                    // then set the URL and open a new socket again regardless.
                    if (mSocket == null || mSocketUrl == null || !mSocketUrl.Equals(Store.TcashSocketUrl))
                    {
                        mSocketUrl = Store.TcashSocketUrl;
                        mSocket = IO.Socket(mSocketUrl);
                    }
                    mSocketUrl = Store.TcashSocketUrl;
                    mSocket = IO.Socket(mSocketUrl);


                    PaymentQRUrl = result.PaymentUrl;

                    NewPaymentQRCode = Helper.Utility.GetQRCodeImageByImg((string)result.QRImage, QRIS_WIDTH);
                    NewPaymentQRCodeUrl = Helper.Utility.GetQRCodeImageByPNG64((string)result.QRImage, QRIS_WIDTH, String.Format("tmp_qrimg.png"));

                    // Switches from the payment-mode view to the Eldeza QR panel.
                    PaymentModeEldezaQrisVisible = false;
                    PaymentModeEldezaQrisQRCodeVisible = true;

                    PostingToCustomerDisplaySocket();

                    if (mSocket != null)
                    {
                        PaymentModeEldezaQrisReady = String.Format("{0}", Resources.scan_qrcode);
                        // The ready text gains its trailing colon once the socket connects.
                        mSocket.On(Socket.EVENT_CONNECT, () =>
                        {
                            PaymentModeEldezaQrisReady = String.Format("{0} :", Resources.scan_qrcode);
                        });
                        // Subscribes to the same netzme_{order id}_status event name that
                        // ProceedJakpreneurPayment uses.
                        mSocketOnEvent = String.Format("netzme_{0}_status", SalesOrder.Id);

                        mSocket.On(mSocketOnEvent, (data) =>
                        {
                            String a = data.ToString();
                            ShopeepaySocketResult socketResult = JsonConvert.DeserializeObject<ShopeepaySocketResult>(data.ToString());

                            if (socketResult == null)
                            {
                                StopCountDown();
                                showError(String.Format("Eldeza-Pay {0}", Resources.error_unknown_error));
                                return;
                            }
                            if (socketResult.error != null && socketResult.error.Length > 0)
                            {
                                StopCountDown();
                                showError(socketResult.error);
                                return;
                            }
                            // These match checks are the same as in ProceedJakpreneurPayment. The
                            // mode check is split out below so that either of two mode ids leads
                            // to the acknowledgement; any other mode ignores the event.
                            if (socketResult.transaction_sn != null && SalesOrder != null && ConfirmedPaymentMode != null
                                && socketResult.payment_reference_id == SalesOrder.Id
                                && SalesOrder.PaymentModeId == 0)
                            {

                                if (ConfirmedPaymentMode.Id == 29 
                                    || ConfirmedPaymentMode.Id == 62) // 29 = NETZME / "ELDEZA_QRIS" || 62 = OFFLINE POS NETZME
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        AcknowledgEldezaQrisPayment();
                                    });
                                }
                                
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                StopCountDown();
                showError(e.Message);
            }
        }

        /// <summary>
        /// Polls netzmepayment/check by hand for this flow. It adds the same is_soundbox flag as
        /// ProceedEldezaQrisPayment before posting, and like the other check, it starts no
        /// countdown and runs no deposit check.
        /// </summary>
        private async void CheckEldezaQrisPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null) { return; }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.check_jakpreneur_payment_;

                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };

                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;


                string sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("netzmepayment/check"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);

                var paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal totalPayment = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = sToken;

                string tmpJSON = "";
                IRestResponse<ShopeepayPaymentResult> response;
                if (SalesOrder != null)
                {
                    tmpJSON = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });

                    int isSounbox = ConfirmedPaymentMode.Id == 62? 1 : 0;
                    JObject jsonObject = JObject.Parse(tmpJSON);
                    jsonObject["is_soundbox"] = isSounbox;
                    tmpJSON = jsonObject.ToString(Newtonsoft.Json.Formatting.None);
                }
                request.AddParameter("application/json; charset=utf-8", tmpJSON, ParameterType.RequestBody);
                response = await client.ExecuteTaskAsync<ShopeepayPaymentResult>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                        return;
                    }
                }
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }

                // Accepts either mode 29 or 62, the same as the socket handler. The reference id,
                // unpaid state and mode must all match before anything is recorded.
                if (SalesOrder == null || ConfirmedPaymentMode == null
                    || response.Data.PaymentReferenceId != SalesOrder.Id
                    || SalesOrder.PaymentModeId != 0
                    || (ConfirmedPaymentMode.Id != 29 &&  ConfirmedPaymentMode.Id != 62)) // 29 = NETZME / "ELDEZA_QRIS" || 62 = OFFLINE POS NETZME
                {
                    showError(Resources.error_order_state_different);
                    return;
                }

                // Status 1 stops the countdown, records the payment and completes it. Any other
                // status shows Billing payment not found and leaves the countdown running.
                if (response.Data.PaymentStatus == 1)
                {
                    StopCountDown();
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);

                    ShowPaymentCompleted();
                    return;
                }

                else
                {
                    showError(String.Format("Billing payment not found"));
                }
            }
            catch (Exception e)
            {
                // Exceptions only show their message; the countdown is left as it was.
                showError(e.Message);
            }
        }
    }
}
