/*
 * Runs a sales order's wallet payments against the store's API: a mobile-number payment with
 * acknowledgement and reversal, and a QR payment that waits for a socket status push or a manual
 * check. Each call follows one pattern: validate, show a loading dialog that cannot be dismissed,
 * stamp the shared SalesOrder with user, device and token, post it as JSON, then sort the reply
 * into transport error, server error or result. Success paths record the payment through
 * DataAccess.UpdatePayment and then call ShowPaymentCompleted. The mobile flow runs pay then
 * acknowledge, or reversal when a tendered amount exists or the reply lacks a usable code.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Microsoft.Web.WebView2.Wpf;
using MessagingToolkit.QRCode.Codec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using PrinterLibrary;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using MelbeZa.Data;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Extensions;
using RestSharp.Validation;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// PointOfSale view model
    /// </summary>
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        #region Functions

        // ------------------------------------------------
        //
        // OVO Functions
        //
        // ------------------------------------------------
        private async void ProceedOVOPayment(object parameter)
        {
            // ProceedOVOPayment validates the number, blocks short deposit orders, reverses any
            // earlier tendered attempt, then posts the order to the pay endpoint and branches on
            // the reply. A null or empty OvoMobile stops here, before any dialog opens or any
            // server call is made.
            if (this.OvoMobile == null || this.OvoMobile.Length == 0)
            {
                showError(string.Format(Resources.field_required, Resources.mobile_ovo));
                return;
            }

            // Check if Total_Amount is not 0
            try
            {
                // With no current order there is nothing to pay, so the method returns without any
                // message.
                if (this.SalesOrder == null) return;

                // A deposit order is checked against the store's minimum on-hold deposit
                // (Store.OnHoldDepositRate) before payment goes on.
                SalesOrderExtra soe = this.SalesOrder.Extra != null && this.SalesOrder.Extra.Length > 0 ?
                                    JsonConvert.DeserializeObject<SalesOrderExtra>(this.SalesOrder.Extra) : null;
                // The deposit check runs only when the order's Extra JSON parses to a deposit
                // order and a customer is selected. An empty Extra string yields null and skips
                // the check.
                if ((soe != null) && soe.IsDeposit && this.SelCustomerDetail != null)
                {
                    SalesOrderItem regDepositItem = this.SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();    // 1 = regular deposit
                    if (regDepositItem != null)
                    {

                        SalesOrderItemExtra item_extra = regDepositItem.Extra != null && regDepositItem.Extra.Length > 0 ?
                                        JsonConvert.DeserializeObject<SalesOrderItemExtra>(regDepositItem.Extra) : null;
                        // Example: OnHoldDeposit 50,000 plus EarnedAmount 20,000 gives 70,000.
                        // Against an OnHoldDepositRate of 100,000 the sum falls short, so the
                        // error is shown and nothing is sent. A deposit item with empty Extra
                        // skips the comparison.
                        if (item_extra != null && (this.SelCustomerDetail.OnHoldDeposit + item_extra.EarnedAmount < Store.OnHoldDepositRate))
                        {
                            showError(string.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                            return;
                        }
                    }
                }

                // Closes the dialog that launched the payment before the reversal or the loading
                // dialog replaces it.
                MainViewModel.IsDialogOpen = false;

                // A positive TenderedAmount sends control to ProceedOVOReversal with askContinue
                // true instead of a new pay request. The cashier is then asked whether to pay
                // again.
                if (this.SalesOrder.TenderedAmount > 0)
                {
                      //proceedReversal
                  this.ProceedOVOReversal(true);
                  return;
                }
                else
                {
                    // Show LoadingDialogView
                    LoadingText = Resources.processing_ovo_payment_;
                    // The loading dialog binds to this view model so that LoadingText shows.
                    // Click-away closing is switched off so the dialog stays up while the request
                    // is in flight.
                    MainViewModel.DialogView = new LoadingDialogView
                    {
                        DataContext = this
                    };
                    MainViewModel.IsDialogCloseOnClickAway = false;
                    MainViewModel.IsDialogOpen = true;
                }

                // The store token is read once and sent inside the order body as Token, not as a
                // header.
                string apiToken = Store.SToken;
                // A new client and request are built on each call from the store's UrlId and the
                // relative endpoint path. Nothing is reused between calls.
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovopayment/pay"), Method.POST);


                // Product charges as extra on the SalesOrder Total Amount
                decimal paymentChargeAmount = Math.Floor(this.ConfirmedPaymentMode.ExtraChargeRate * this.SalesOrder.TotalAmount);
                // The surcharge is floored to a whole unit. Example: ExtraChargeRate 0.015 on
                // TotalAmount 12,345 gives 185.175, floored to 185, so 12,530 is charged.
                decimal totalTransactionAmount = this.SalesOrder.TotalAmount + paymentChargeAmount;

                // Update Payment OVO Config otherwise the OVO payment is not charged to the server!
                this.SalesOrder = DataAccess.Instance.UpdateTenderedPayment(this.Store, this.User, MacAddress.GetPCUniqueNo(), this.SalesOrder, totalTransactionAmount);

                // These fields are set after UpdateTenderedPayment returns, so they land on the
                // order object it handed back.
                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Mobile = this.OvoMobile;
                this.SalesOrder.Token = apiToken;
                // PaymentAmount carries the surcharged total to the server. TotalAmount itself is
                // left unchanged.
                this.SalesOrder.PaymentAmount = totalTransactionAmount;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    // Dates are written as "yyyy-MM-dd HH:mm:ss", with no T separator, offset or
                    // fractional seconds.
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                // The JSON goes in as the raw request body under the given content type, not as
                // form fields.
                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                // When Data comes back null, the branch below tells a transport failure
                // (ErrorException set) apart from an empty or unreadable reply.
                var response = await _client.ExecuteTaskAsync<OvoPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    // A non-empty Error field is shown as it is, and no reversal is attempted from
                    // this branch.
                    this.showError(response.Data.Error);
                    return;
                }

                // Only "00" moves on to acknowledgement. Any other non-empty code shows
                // ResponseMessage or a generic error and stops without a reversal call. An empty
                // code shows the error and then reverses. A null code reverses without a message
                // from this method.
                if (response.Data.ResponseCode != null)
                {

                    // Update Sales Order     
                    if (response.Data.ResponseCode.Equals("00"))
                    {
                        // AcknowledgeOVOPayment is async void, so this method returns at once and
                        // does not wait for it.
                        AcknowledgeOVOPayment();
                        return;
                    }
                    else if (response.Data.ResponseMessage != null && response.Data.ResponseMessage.Length > 0)
                    {
                        this.showError(response.Data.ResponseMessage);
                    }
                    else
                    {
                        this.showError(Resources.error_unknown_error);
                    }
                    // An empty code arrives here after the error above has been shown, and the
                    // attempt is reversed without a prompt to continue.
                    if (response.Data.ResponseCode.Length == 0) 
                    {
                       this.ProceedOVOReversal(false);
                       return;
                    }
                }
                else
                {
                    // A missing code is also reversed, with askContinue false so that no continue
                    // prompt follows.
                    this.ProceedOVOReversal(false);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed parse of either Extra JSON, ends in an error
                // dialog. Being async void, the method has no caller to rethrow to.
                this.showError(ex.Message);
            }

        }

        /// <summary>
        /// AcknowledgeOVOPayment is the second step of the mobile payment, called after the pay
        /// endpoint returns "00". It posts the order to the acknowledge endpoint. On "00" again it
        /// records the payment with the server's InvoiceNo as the reference and shows the
        /// completion screen.
        /// </summary>
        private async void AcknowledgeOVOPayment()
        {

            // Check if Sales Order is not null
            try
            {
                if (this.SalesOrder == null) return;

                MainViewModel.IsDialogOpen = false;

                // Show LoadingDialogView
                LoadingText = Resources.acknowledge_ovo_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string apiToken = Store.SToken;
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovopayment/acknowledge"), Method.POST);

                // Product charges as extra on the SalesOrder Total Amount
                decimal paymentChargeAmount = Math.Floor(this.ConfirmedPaymentMode.ExtraChargeRate * this.SalesOrder.TotalAmount);
                // The same floored surcharge as in the pay step is recomputed from the current
                // order and passed to UpdatePayment below.
                decimal totalTransactionAmount = this.SalesOrder.TotalAmount + paymentChargeAmount;

                // PaymentAmount and Mobile are not set here, so the body carries the values the
                // order already holds from the pay step.
                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Token = apiToken;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                var response = await _client.ExecuteTaskAsync<OvoPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    this.showError(response.Data.Error);
                    return;
                }

                // Update Sales Order                
                if (response.Data.ResponseCode.Equals("00"))
                {
                    // UpdatePayment stores the mode id, name and rate, the surcharge, the
                    // surcharged total and InvoiceNo. The order it returns replaces the current
                    // one before ShowPaymentCompleted runs.
                    this.SalesOrder = DataAccess.Instance.UpdatePayment(this.Store, this.User, MacAddress.GetPCUniqueNo(), this.SalesOrder, 
                        this.ConfirmedPaymentMode.Id, this.ConfirmedPaymentMode.Name, this.ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, 
                        this.SalesOrder.TotalAmount + paymentChargeAmount, response.Data.InvoiceNo, this.SalesOrder.Notes);
                    ShowPaymentCompleted();
                }
                else if (response.Data.ResponseMessage != null && response.Data.ResponseMessage.Length > 0)
                {
                    // A non-"00" acknowledgement only shows a message; no reversal follows from
                    // here.
                    this.showError(response.Data.ResponseMessage);
                }
                else
                {
                    this.showError(Resources.error_unknown_error);
                }
            }
            catch (Exception ex)
            {
                this.showError(ex.Message);
            }

        }

        /// <summary>
        /// ProceedOVOReversal posts the order to the reversal endpoint. On "00" it informs the
        /// cashier and clears the tendered amount through UpdateTenderedPayment. When askContinue
        /// is true, which in this document only ProceedOVOPayment's tendered-amount branch passes,
        /// it then opens a dialog asking whether to pay again. Other codes, or a null code, only
        /// show an error.
        /// </summary>
        private async void ProceedOVOReversal(bool askContinue)
        {

            // Check if Sales Order is not null
            try
            {
                if (this.SalesOrder == null) return;

                MainViewModel.IsDialogOpen = false;

                // Show LoadingDialogView
                LoadingText = Resources.processing_ovo_reversal_;
                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string apiToken = Store.SToken;
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovopayment/reversal"), Method.POST);

                // Unlike the pay step, PaymentAmount and Mobile are not stamped again. The
                // reversal sends the values already on the order.
                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Token = apiToken;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                var response = await _client.ExecuteTaskAsync<OvoPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    this.showError(response.Data.Error);
                    return;
                }

                // Check ResponseCode
                if (response.Data.ResponseCode != null)
                {
                    if (response.Data.ResponseCode.Equals("00"))
                    {
                        // The info message is shown before the local update, so it appears even if
                        // UpdateTenderedPayment throws into the catch below.
                        showInfo(Resources.ovo_payment_reversed);

                        this.SalesOrder = DataAccess.Instance.UpdateTenderedPayment(this.Store, this.User, MacAddress.GetPCUniqueNo(), this.SalesOrder, 0);    // Clear Tendered Amount

                        // The confirm texts are set on this view model, which is the dialog's
                        // DataContext. Unlike the loading dialog, this one can be closed by
                        // clicking away.
                        if (askContinue)
                        {
                            // Show AskContinueOVOPaymentDialogView
                            MainViewModel.DialogView = new AskContinueOVOPaymentDialogView
                            {
                                DataContext = this
                            };

                            this.ConfirmTitle = Resources.ovo_payment;
                            this.ConfirmMessage = Resources.ask_continue_ovo_payment;

                            MainViewModel.IsDialogOpen = true;
                            MainViewModel.IsDialogCloseOnClickAway = true;
                        }                       
                    }
                    else
                    {
                        if (response.Data.ResponseMessage != null && response.Data.ResponseMessage.Length > 0)
                        {
                            this.showError(response.Data.ResponseMessage);
                        }
                        else
                        {
                            this.showError(Resources.error_unknown_error);
                        }
                    }
                }
                else
                {
                    // A reply with neither Error nor ResponseCode cannot be judged, so only the
                    // generic error is shown and the order is left as it is.
                    this.showError(Resources.error_unknown_error);
                }
            }
            catch (Exception ex)
            {
                this.showError(ex.Message);
            }
        }

        // ------------------------------------------------
        //
        // OVO QRIS Functions
        //
        // ------------------------------------------------
        private async void ProceedOvoQrisPayment(object parameter)
        {

            // Check if Total_Amount is not 0
            try
            {
                // ProceedOvoQrisPayment runs the same null-order and deposit checks as the mobile
                // flow, then posts the order to the QR pay endpoint. If the reply reports
                // PaymentStatus 1, the payment is recorded at once. Otherwise the returned QR code
                // is shown and a socket subscription waits for a status push, which triggers
                // AcknowledgOvoQrisPayment. This flow has no mobile-number check and no
                // tendered-amount reversal.
                if (this.SalesOrder == null) return;

                // A deposit order is checked against the store's minimum on-hold deposit
                // (Store.OnHoldDepositRate) before payment goes on.
                SalesOrderExtra soe = this.SalesOrder.Extra != null && this.SalesOrder.Extra.Length > 0 ?
                                    JsonConvert.DeserializeObject<SalesOrderExtra>(this.SalesOrder.Extra) : null;
                if ((soe != null) && soe.IsDeposit && this.SelCustomerDetail != null)
                {
                    SalesOrderItem regDepositItem = this.SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();    // 1 = regular deposit
                    if (regDepositItem != null)
                    {

                        SalesOrderItemExtra item_extra = regDepositItem.Extra != null && regDepositItem.Extra.Length > 0 ?
                                        JsonConvert.DeserializeObject<SalesOrderItemExtra>(regDepositItem.Extra) : null;
                        // This is the same deposit floor as in the mobile flow: the customer's
                        // on-hold deposit plus this deposit's earned amount must reach
                        // OnHoldDepositRate.
                        if (item_extra != null && (this.SelCustomerDetail.OnHoldDeposit + item_extra.EarnedAmount < Store.OnHoldDepositRate))
                        {
                            showError(string.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                            return;
                        }
                    }
                }

                MainViewModel.IsDialogOpen = false;

                // Show LoadingDialogView
                LoadingText = Resources.processing_ovo_payment_;
                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string apiToken = Store.SToken;
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovoqrispayment/pay"), Method.POST);

                // Product charges as extra on the SalesOrder Total Amount
                decimal paymentChargeAmount = Math.Floor(this.ConfirmedPaymentMode.ExtraChargeRate * this.SalesOrder.TotalAmount);
                // The surcharge is floored the same way as in the mobile flow. No
                // UpdateTenderedPayment call is made before the pay request here.
                decimal totalTransactionAmount = this.SalesOrder.TotalAmount + paymentChargeAmount;

                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Token = apiToken;
                this.SalesOrder.PaymentAmount = totalTransactionAmount;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                // QR replies are read into OvoQrisPaymentResult, which supplies PaymentStatus,
                // QrisCode and TransactionSn to the branches below.
                var response = await _client.ExecuteTaskAsync<OvoQrisPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    this.showError(response.Data.Error);
                    return;
                }

                // With PaymentStatus 1 the order is recorded straight away, with TransactionSn as
                // the reference, and no QR code is shown. Any other status falls through to the QR
                // branch.
                if (response.Data.PaymentStatus == 1)
                {
                    this.SalesOrder = DataAccess.Instance.UpdatePayment(this.Store, this.User,
                        MacAddress.GetPCUniqueNo(), this.SalesOrder, this.ConfirmedPaymentMode.Id, this.ConfirmedPaymentMode.Name, this.ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount,
                       this.SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, this.SalesOrder.Notes);
                    ShowPaymentCompleted();
                }
                else
                {
                    // Unfortunately we do not used response.Data.Status must be zero (to many combination possibility)
                    if (response.Data.QrisCode == null || response.Data.QrisCode.Length == 0)
                    {
                        // Without a QR string there is nothing to display or wait for, so the
                        // attempt ends with the generic error.
                        showError(Resources.error_unknown_error);
                    }
                    else
                    {
                        if (this.Store.TcashSocketUrl == null || this.Store.TcashSocketUrl.Length == 0)
                        {
                            // The socket URL comes from the store settings. Without it no status
                            // push can arrive, so the QR code is not shown.
                            showError(Resources.error_tcash_socket_url_empty);
                        }
                        else
                        {
                            // A new socket is opened on each call and stored in mSocket and
                            // mSocketUrl, replacing any earlier reference held by those fields.
                            mSocketUrl = this.Store.TcashSocketUrl;
                            this.mSocket = IO.Socket(mSocketUrl);

                            // Generate QRCode
                            this.PaymentQRCode = Utility.GetQRCodeImage(response.Data.QrisCode, QRIS_WIDTH);
                            // The raw QR string is kept alongside the rendered image. Both are set
                            // before PostingToCustomerDisplaySocket runs.
                            this.PaymentQRString = response.Data.QrisCode;

                            // Display QRCode
                            this.PaymentModeOvoQrisPayVisible = false;
                            // The two bound visibility flags switch the payment panel from the pay
                            // state to the QR code.
                            this.PaymentModeOvoQrisQRCodeVisible = true;

                            PostingToCustomerDisplaySocket();

                            // The null check guards only the subscriptions below. The customer
                            // display posting above runs in either case.
                            if (this.mSocket != null)
                            {
                                // The prompt is first set without a colon. The connect handler
                                // adds the colon, so it appears only after the socket reports a
                                // connection.
                                this.PaymentModeOvoQrisPayReady = string.Format("{0}", Resources.scan_qrcode);


                                mSocket.On(Socket.EVENT_CONNECT, () =>
                                {
                                    this.PaymentModeOvoQrisPayReady = string.Format("{0} :", Resources.scan_qrcode);
                                });

                                // The event name is built from the order Id: Id 42 gives
                                // "ovo_42_status", so the handler listens only for this order's
                                // pushes. The name is kept in mSocketOnEvent.
                                mSocketOnEvent = string.Format("ovo_{0}_status", this.SalesOrder.Id);
                                mSocket.On(mSocketOnEvent, (data) =>
                                {
                                    data.ToString();
                                    // The handler runs on the socket's thread. The payload is
                                    // parsed from its string form, and a null result or a
                                    // non-empty error field ends handling with a message.
                                    ShopeepaySocketResult socketResult = JsonConvert.DeserializeObject<ShopeepaySocketResult>(data.ToString());
                                    if (socketResult == null)
                                    {
                                        showError(string.Format("OVO {0}", Resources.error_unknown_error));
                                        return;
                                    }

                                    if (socketResult.error != null && socketResult.error.Length > 0)
                                    {
                                        showError(socketResult.error);
                                        return;
                                    }

                                    // All guards must hold: a transaction number is present, the
                                    // pushed reference id equals this order's Id, the order is
                                    // unpaid and the confirmed mode is the QR one. A push that
                                    // fails any guard is ignored without a message.
                                    if (socketResult.transaction_sn != null &&
                                        this.SalesOrder != null && this.ConfirmedPaymentMode != null &&
                                        socketResult.payment_reference_id == this.SalesOrder.Id &&
                                        this.SalesOrder.PaymentModeId == 0 && this.ConfirmedPaymentMode.Id == 3)    // 0 = not paid, 3 = QRIS OVO
                                    {

                                        // AcknowledgOvoQrisPayment swaps dialog views and sets
                                        // bound properties, so it is marshalled onto the UI thread
                                        // with a blocking Invoke.
                                        App.Current.Dispatcher.Invoke(delegate
                                        {
                                            AcknowledgOvoQrisPayment();
                                        });
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.showError(ex.Message);
            }

        }

        /// <summary>
        /// CheckOvoQrisPayment is a manual status check for a pending QR payment. It posts the
        /// order to the check endpoint. It records the payment only if the reply's
        /// PaymentReferenceId matches this order, the order is unpaid, the confirmed mode is the QR
        /// one and PaymentStatus is 1. The parameter is not read.
        /// </summary>
        private async void CheckOvoQrisPayment(object parameter)
        {

            // Check if Sales Order is not null
            try
            {
                if (this.SalesOrder == null) return;

                MainViewModel.IsDialogOpen = false;

                // Show LoadingDialogView
                LoadingText = Resources.check_ovo_payment_;
                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string apiToken = Store.SToken;
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovoqrispayment/check"), Method.POST);

                // Product charges as extra on the SalesOrder Total Amount
                decimal paymentChargeAmount = Math.Floor(this.ConfirmedPaymentMode.ExtraChargeRate * this.SalesOrder.TotalAmount);
                decimal totalTransactionAmount = this.SalesOrder.TotalAmount + paymentChargeAmount;

                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Token = apiToken;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                // The reply type supplies the fields this method reads: PaymentReferenceId,
                // PaymentStatus and TransactionSn.
                var response = await _client.ExecuteTaskAsync<ShopeepayPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    this.showError(response.Data.Error);
                    return;
                }

                // Update Sales Order 
                if (this.SalesOrder != null &&
                    this.ConfirmedPaymentMode != null &&
                    response.Data.PaymentReferenceId == this.SalesOrder.Id &&
                    this.SalesOrder.PaymentModeId == 0 &&
                    this.ConfirmedPaymentMode != null && this.ConfirmedPaymentMode.Id == 3)  // 0 = not paid, 3 = QRIS OVO

                {
                    // Only status 1 is recorded. Any other status, including one still pending,
                    // shows the generic error without touching the local order.
                    if (response.Data.PaymentStatus == 1)
                    {
                        this.SalesOrder = DataAccess.Instance.UpdatePayment(this.Store, this.User,
                            MacAddress.GetPCUniqueNo(), this.SalesOrder, this.ConfirmedPaymentMode.Id, this.ConfirmedPaymentMode.Name, this.ConfirmedPaymentMode.ExtraChargeRate,
                            paymentChargeAmount, this.SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, this.SalesOrder.Notes);
                        ShowPaymentCompleted();
                    }
                    else
                    {
                        this.showError(Resources.error_unknown_error);
                    }
                }
                else
                {
                    // This error is shown when the reply names another order, the order already
                    // has a payment mode, or the confirmed mode is no longer the QR one.
                    this.showError(Resources.error_order_state_different);
                }
            }
            catch (Exception ex)
            {

                this.showError(ex.Message);
            }
        }

        /// <summary>
        /// AcknowledgOvoQrisPayment is reached on the UI thread from the socket status handler and
        /// posts the order to the QR acknowledge endpoint. It applies the same reference,
        /// unpaid-state, mode and PaymentStatus checks as CheckOvoQrisPayment, then records the
        /// payment with TransactionSn and shows completion.
        /// </summary>
        private async void AcknowledgOvoQrisPayment()
        {
            // Check if Sales Order is not null
            try
            {
                if (this.SalesOrder == null) return;

                MainViewModel.IsDialogOpen = false;

                // Show LoadingDialogView
                LoadingText = Resources.acknowledge_ovo_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                string apiToken = Store.SToken;
                RestClient _client = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest _requestPostApi = new RestRequest(GlobalVars.GetApiUrlPath("ovoqrispayment/acknowledge"), Method.POST);

                // Product charges as extra on the SalesOrder Total Amount
                decimal paymentChargeAmount = Math.Floor(this.ConfirmedPaymentMode.ExtraChargeRate * this.SalesOrder.TotalAmount);
                decimal totalTransactionAmount = this.SalesOrder.TotalAmount + paymentChargeAmount;

                this.SalesOrder.Uid = User.Id;
                this.SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                this.SalesOrder.Token = apiToken;

                string _sJSON = "";
                if (this.SalesOrder != null)
                {
                    _sJSON = JsonConvert.SerializeObject(this.SalesOrder, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.Converters.IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                }

                _requestPostApi.AddParameter("application/json; charset=utf-8", _sJSON, ParameterType.RequestBody);
                var response = await _client.ExecuteTaskAsync<OvoQrisPaymentResult>(_requestPostApi);


                // Hide LoadingDialogView
                MainViewModel.IsDialogOpen = false;

                // Check for server's data error
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        this.showError(response.ErrorMessage);
                        return;
                    }
                    this.showError(Resources.error_connect_to_server);
                    return;
                }
                else if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    this.showError(response.Data.Error);
                    return;
                }

                // Update Sales Order 
                if (this.SalesOrder != null &&
                    this.ConfirmedPaymentMode != null &&
                    response.Data.PaymentReferenceId == this.SalesOrder.Id &&
                    this.SalesOrder.PaymentModeId == 0 &&
                    this.ConfirmedPaymentMode != null && this.ConfirmedPaymentMode.Id == 3)  // 0 = not paid, 3 = QRIS OVO

                {
                    // The recorded total is TotalAmount plus the floored surcharge. At a rate of
                    // 0.015, 12,345 plus 185 gives 12,530.
                    if (response.Data.PaymentStatus == 1)
                    {
                        this.SalesOrder = DataAccess.Instance.UpdatePayment(this.Store, this.User,
                            MacAddress.GetPCUniqueNo(), this.SalesOrder, this.ConfirmedPaymentMode.Id, this.ConfirmedPaymentMode.Name, this.ConfirmedPaymentMode.ExtraChargeRate,
                            paymentChargeAmount, this.SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, this.SalesOrder.Notes);
                        ShowPaymentCompleted();
                    }
                    else
                    {
                        this.showError(Resources.error_unknown_error);
                    }
                }
                else
                {
                    // This is reached when the server reply names another order, the order already
                    // has a payment mode, or the confirmed mode has changed while waiting.
                    this.showError(Resources.error_order_state_different);
                }
            }
            catch (Exception ex)
            {

                // As in the other handlers, a failure ends in an error message only; nothing here
                // retries the call or reverses the payment.
                this.showError(ex.Message);
            }
        }


        #endregion
    }
}
