/*
 * Runs the payment step of a point-of-sale order. OpenPaymentModes passes the current SalesOrder
 * through a chain of guards, and each guard may show a message or another dialog and return early;
 * only when all pass does it open the payment-mode panel. Cash is recorded at once through
 * DataAccess.Instance.UpdatePayment. The TCash path posts the serialized order to a
 * "linkajapayment/pay" endpoint; if the order is not paid at once, it shows a QR code and listens
 * on a per-order socket event, which triggers an acknowledge call, while CheckTCashPayment lets
 * the cashier poll by hand. SalesOrder, ConfirmedPaymentMode, the MainViewModel dialog properties,
 * mSocket and the OnQrisPay flag are shared by all these methods, and ClosePaymentModes and
 * StopCountDown tear down the countdown, the socket and the QR image file.
 */
using Quobject.SocketIoClientDotNet.Client;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using MelbeZa.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Windows.Controls;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Guard order matters. Empty orders are ignored, item validation runs, and the totals are
        /// rechecked before anything else. Waiter mode diverts to the kitchen, and stock or UOM
        /// errors, the deposit threshold, a missing shift and the served-by confirmation each stop
        /// the flow. The time-based block runs last, just before the panel opens.
        /// </summary>
        public async void OpenPaymentModes(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }
                if (SalesOrder.ActiveOrderItems == null || SalesOrder.ActiveOrderItems.Count == 0)
                {
                    return;
                }

                if (!ValidateOrderItemsBeforePayment())
                {
                    return;
                }
                LoadPaymentModes();

                //jika total sales item differ RM OrderAmount, refersh total sales order
                if (Math.Abs(SalesOrder.ActiveOrderItems.Sum(x => x.Amount) - SalesOrder.RedeemedAmount - SalesOrder.OrderAmount) >= 1)
                {
                    // Fires when the item amounts minus the redeemed amount differ from
                    // OrderAmount by 1 or more. For example, items 50,000, redeemed 5,000 and
                    // OrderAmount 44,500 give a gap of 500, so totals are recomputed. The method
                    // then returns, so the cashier has to press pay again on the refreshed totals.
                    SalesOrder = DataAccess.Instance.CekTotalOrder(Store, SalesOrder);
                    ShowAlert("Pesan", "Perhitungan ulang Sub Total");
                    return;
                }
                
                // In resto mode with the store in waiter mode, the pay action sends the order to
                // the kitchen instead of opening payment.
                if (Store.RestoMode && StoreInfo.WaiterMode)
                {
                    SendToKitchen(null);
                    return;
                }
                // Stock and UOM validation is skipped for deposit-item orders.
                if (!SalesOrder.IsDepositItems)
                {
                    ValidateStockUom(true);
                    // Only the first item flagged IsError is inspected, and the alert is shown
                    // only if that item has a UOM error.
                    OrderItemDTO orderItemDTO = OrderItemDTOs.Where((item) => item.IsError).FirstOrDefault();
                    if (orderItemDTO != null && orderItemDTO.UomError)
                    {
                        string message = orderItemDTO.UomMessage;
                        string type = "error";
                        // A message may carry an alert type before a '|'. For example,
                        // "warning|Stock low" gives type "warning" and message "Stock low", and
                        // any further segments are ignored. Without a '|', the type stays "error".
                        if (message.Contains("|"))
                        {
                            var arrMsg = message.Split('|');
                            type = arrMsg[0];
                            message = arrMsg[1];
                        }
                        ShowAlert(type, message);
                        return;
                    }
                }
                if (this.SalesOrder?.ExtraDeserialize?.IsDeposit == true && (SelCustomerDetail != null || this.SalesOrder.CustomerId > 0) )
                {
                    if (SelCustomerDetail == null)
                    {
                        // When only the customer id is known, the customer detail is fetched
                        // first, because the on-hold deposit is read from it.
                        var cus = await GetDetailCustomer(this.SalesOrder.CustomerId);
                        SelCustomerDetail = cus;
                    }
                    // Adds EarnedAmount times Qty over items with ProductId 1. Lines of 10,000 x 2
                    // and 5,000 x 1 give 25,000.
                    decimal earnedAmount = this.SalesOrder.ActiveOrderItems.Where(x=> x.ProductId == 1).Sum(y => y.ExtraDeserialize.EarnedAmount * y.Qty);
                    // Blocks payment when the customer's on-hold deposit plus the earned amount
                    // stays below the store rate. For example, 20,000 + 25,000 = 45,000 is below a
                    // rate of 50,000, so an error is shown.
                    if ((this.SelCustomerDetail.OnHoldDeposit + earnedAmount) < Store.OnHoldDepositRate)
                    {
                        var errorMsg = string.Format(
                            Resources.on_hold_deposit_error,
                            NumberFormat.ToString3(
                                Store.OnHoldDepositRate
                                )
                            );

                        showError(errorMsg);
                        return;
                    }
                }
                // With shifts enabled and no open shift for this store and user, the start-shift
                // dialog opens with StartShiftOpenPayment set. The dialog is closed before
                // DialogView is swapped and reopened after.
                if (Store.WithShift && DataAccess.Instance.GetOpenShift(Store.Id, User.Id, false) == null)
                {
                    this.StartShiftAmount = Store.ShiftStartCash;
                    this.StartShiftOpenPayment = true;
                    MainViewModel.IsDialogOpen = false;
                    MainViewModel.DialogView = new StartShiftFormDialogView()
                    {
                        DataContext = this
                    };
                    MainViewModel.IsDialogCloseOnClickAway = true;
                    MainViewModel.IsDialogOpen = true;
                    return;
                }
                // Only a call with a null parameter shows the served-by confirmation, so calling
                // again with any non-null parameter skips this guard.
                if(Store.TrackServer && parameter == null && this.SalesOrder.ServeById == User.Id)
                {
                    this.ShowConfirmChangeServedByDialog();
                    return;
                }
                var blocked = await this.BlockPaymentByTime();
                if (blocked)
                {
                    return;
                }
                // If the filtered list is empty, First() throws, and the catch below reports the
                // exception message. The socket is disconnected each time the panel opens.
                FilteringPaymentModes();
                mIsReprint = false;
                IsOpenPaymentModesView = true;
                SelectPaymentMode(FilteredPaymentModes.First());
                DisconnectSocket();
            }
            catch (Exception ex)
            {
                // Any failure in the guards shows its message and closes whatever dialog was open.
                showError(ex.Message);
                MainViewModel.IsDialogOpen = false;
            }
        }
        /// <summary>
        /// Returns false without a server call when offline sales are on and backdating is not
        /// disabled. Otherwise it shows a loading dialog while it fetches the server time, which
        /// may be null, and asks the store for payment validations. The first blocked validation
        /// wins: it is shown as a popup alert or as an error, and the method returns true.
        /// </summary>
        private async Task<bool> BlockPaymentByTime()
        {
            if (Store.PosOfflineSales && !Store.DisableBackdate)
            {
                return false;
            }
            LoadingText = "Loading..";
            MainViewModel.DialogView = new LoadingDialogView()
            {
                DataContext = this
            };
            this.MainViewModel.IsDialogOpen = true;
            DateTime? ServerTime = await base.GetServerTime();
            var validations = Store.PaymentValidationList(ServerTime);
            this.MainViewModel.IsDialogOpen = false;
            foreach (var validation in validations)
            {
                if (validation.IsBlocked)
                {
                    if (validation.Popup)
                    {
                        this.AlertTitle = "Payment Blocked!";
                        this.AlertMessage = validation.Message;
                        MainViewModel.DialogView = new AlertDialogView()
                        {
                            DataContext = this
                        };
                        this.MainViewModel.IsDialogOpen = true;
                    }
                    else
                    {
                        this.showError(validation.Message);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same pattern for general actions, but it never blocks when shifts or offline sales are
        /// enabled. A blocked validation is always shown as an error.
        /// </summary>
        private async Task<bool> BlockAction()
        {
            if (Store.WithShift)
            {
                return false;
            }
            if (Store.PosOfflineSales)
            {
                return false;
            }
            LoadingText = "Check Connection..";
            MainViewModel.DialogView = new LoadingDialogView()
            {
                DataContext = this
            };
            this.MainViewModel.IsDialogOpen = true;
            DateTime? ServerTime = await base.GetServerTime();
            var validations = Store.ActionValidationList(ServerTime);
            this.MainViewModel.IsDialogOpen = false;
            foreach (var validation in validations)
            {
                if (validation.IsBlocked)
                {
                    this.showError(validation.Message);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops the countdown first, which clears OnQrisPay and drops the socket. Then it
        /// invalidates the QR payment, hides the panel and removes the QR image file if one was
        /// written.
        /// </summary>
        public void ClosePaymentModes(object parameter)
        {
            StopCountDown();
            InvalidateQRPayment();
            IsOpenPaymentModesView = false;
            this.DisconnectSocket();
            if (File.Exists(Utility.WriteablePath(qrCodeFilename)))
            {
                File.Delete(Utility.WriteablePath(qrCodeFilename));
            }
        }

        public void CloseDiscountPad(object parameter)
        {
            IsOpenDiscountPadView = false;
        }

        /// <summary>
        /// "Clear" resets the text to null, and any other key is appended to it. The amount is
        /// reparsed after every key except the decimal separator, so a trailing separator keeps the
        /// last parsed value. For example, "12" then the separator keeps 12, and a further "5"
        /// gives 12.5.
        /// </summary>
        public void PressNumberKeyPad(object parameter)
        {
            if (parameter.Equals("Clear"))
            {
                NumberKeyPadText = null;
                return;
            }
            NumberKeyPadText += parameter;
            if (!parameter.Equals(DecimalSeparator) && NumberKeyPadText != null)
            {
                NumberKeyPadAmount = NumberFormat.ToDecimal(NumberKeyPadText);
            }
        }

        public void SetSuggestPaymentAmount(object parameter)
        {
            // The parameter must be a string, because the cast fails on any other type.
            NumberKeyPadAmount = NumberFormat.ToDecimal((string)parameter);

        }

        private async void UpdatePaymentCash(object parameter)
        {
            try
            {
                // The tendered amount must cover the total. Keying 80,000 against a total of
                // 87,500 shows an error.
                if (NumberKeyPadAmount < SalesOrder.TotalAmount)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }
                var blocked = await this.BlockPaymentByTime();
                if (blocked)
                {
                    return;
                }
                // Records cash as mode id 1 named "CASH", with no charge rate or charge amount,
                // the keyed amount as the paid amount and an empty reference.
                SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, 1, "CASH", 0, 0, NumberKeyPadAmount, "", SalesOrder.Notes);
                ShowPaymentCompleted();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }


        private async void ProceedTCashPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }
                // Extra is parsed from JSON only when it is non-empty; otherwise the deposit check
                // is skipped.
                SalesOrderExtra soe = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if(soe != null && soe.IsDeposit && SelCustomerDetail != null)
                {
                    // Uses the first ProductId 1 item in OrderItems and compares its EarnedAmount
                    // alone, without Qty, against the store rate.
                    var fromProduct = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (fromProduct != null)
                    {
                        SalesOrderItemExtra fromExtra = fromProduct.Extra != null && fromProduct.Extra.Length > 0 ?
                            JsonConvert.DeserializeObject<SalesOrderItemExtra>(fromProduct.Extra) : null;
                        if(fromExtra != null)
                        {
                            if((SelCustomerDetail.OnHoldDeposit + fromExtra.EarnedAmount) < Store.OnHoldDepositRate)
                            {
                                var errorMsg = string.Format(
                                    Resources.on_hold_deposit_error, 
                                    NumberFormat.ToString3(
                                        Store.OnHoldDepositRate
                                        )
                                    );
                                showError(errorMsg);
                                return;
                            }
                        }
                    }
                }
                // The loading dialog cannot be dismissed by clicking away while the request is
                // running.
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.processing_tcash_payment_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;
                string Token = Store.SToken;
                RestClient restClient = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest restRequest = new RestRequest(GlobalVars.GetApiUrlPath("linkajapayment/pay"), Method.POST);
                // The charge is floored to a whole amount. A rate of 0.007 on 99,999 gives
                // 699.993, floored to 699, so the payment amount is 100,698.
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                // User, device, token and payment amount are written onto the order before
                // serialization, so they travel in the request body. Dates are sent as "yyyy-MM-dd
                // HH:mm:ss".
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = Token;
                SalesOrder.PaymentAmount = paymentAmount;
                string body = "";
                if (SalesOrder != null)
                {
                    body = JsonConvert.SerializeObject(SalesOrder, Newtonsoft.Json.Formatting.None,
                        new JsonConverter[]
                        {
                            new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }
                        });
                }
                restRequest.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
                IRestResponse<TCashPaymentResult> response = await restClient.ExecuteTaskAsync<TCashPaymentResult>(restRequest);
                MainViewModel.IsDialogOpen = false;
                // No parsed data means either a transport error, whose message is shown, or an
                // unreadable reply, which shows the generic connect error.
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Resources.error_connect_to_server);
                    return;
                }
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }
                // When PaymentStatus is 1 on the first reply, the payment is recorded at once with
                // the mode, rate, charge, total plus charge and the transaction SN, and no QR code
                // is shown.
                if (response.Data.PaymentStatus == 1)
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);
                    ShowPaymentCompleted();
                    return;
                }
                // Otherwise the reply must carry a QR string and the store must have a socket URL
                // before the QR flow can start.
                if (response.Data.QrString == null || response.Data.QrString.Length == 0)
                {
                    showError(Resources.error_unknown_error);
                    return;
                }
                if (Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0)
                {
                    showError(Resources.error_tcash_socket_url_empty);
                    return;
                }
                mSocketUrl = Store.TcashSocketUrl;
                mSocket = IO.Socket(mSocketUrl);
                // Renders the QR at QRIS_WIDTH, swaps the pay button for the QR view and posts the
                // state to the customer display.
                PaymentQRCode = Utility.GetQRCodeImage(response.Data.QrString, QRIS_WIDTH);
                PaymentQRString = response.Data.QrString;
                PaymentModeTCashPayVisible = false;
                PaymentModeTCashQRCodeVisible = true;
                PostingToCustomerDisplaySocket();
                if (mSocket != null)
                {
                    PaymentModeTCashPayReady = string.Format("{0}", Resources.scan_qrcode);
                    // When the socket connects, a colon is appended to the scan label.
                    mSocket.On(Socket.EVENT_CONNECT, delegate ()
                    {
                        PaymentModeTCashPayReady = string.Format("{0} :", Resources.scan_qrcode);
                    });
                    // The event name is tied to the order, so order 123 listens on
                    // "linkaja_123_status".
                    mSocketOnEvent = string.Format("linkaja_{0}_status", SalesOrder.Id);
                    mSocket.On(mSocketOnEvent, delegate (object data)
                    {
                        data.ToString();
                        TCashSocketResult tCashSocketResult = JsonConvert.DeserializeObject<TCashSocketResult>(data.ToString());
                        if (tCashSocketResult == null)
                        {
                            showError(string.Format("LinkAja {0}", Resources.error_unknown_error));
                            return;
                        }
                        if (tCashSocketResult.error != null && tCashSocketResult.error.Length > 0)
                        {
                            showError(tCashSocketResult.error);
                            return;
                        }
                        // Acknowledges only when the event carries a transaction SN for this order
                        // id, the order is still unpaid (PaymentModeId 0) and the confirmed mode
                        // has id 4. The work is marshalled onto the application dispatcher.
                        if (tCashSocketResult.transaction_sn != null && SalesOrder != null && ConfirmedPaymentMode != null && tCashSocketResult.payment_reference_id == SalesOrder.Id && SalesOrder.PaymentModeId == 0L && ConfirmedPaymentMode.Id == 4L)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(delegate
                            {
                                AcknowledgeTCashPayment();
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

        /// <summary>
        /// Posts the order to the acknowledge endpoint and records the payment only if the reply
        /// still matches the local state. It then hides the QR code, shows completion and updates
        /// the customer display again.
        /// </summary>
        private async void AcknowledgeTCashPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.acknowledge_tcash_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;
                string Token = Store.SToken;
                RestClient restClient = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest restRequest = new RestRequest(GlobalVars.GetApiUrlPath("linkajapayment/acknowledge"), Method.POST);
                // Uses the same floored-charge formula as the pay request, so the recorded charge
                // matches the amount the customer was asked to pay.
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = Token;
                string body = "";
                if (SalesOrder != null)
                {
                    body = JsonConvert.SerializeObject(SalesOrder, Newtonsoft.Json.Formatting.None,
                        new JsonConverter[]
                        {
                            new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }
                        });
                }
                restRequest.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
                IRestResponse<TCashPaymentResult> response = await restClient.ExecuteTaskAsync<TCashPaymentResult>(restRequest);
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Resources.error_connect_to_server);
                    return;
                }
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }
                // The check runs after the await because the order or the chosen mode may have
                // changed, or the order may have been paid, while the request was pending. A
                // mismatch shows an error and records nothing.
                if (SalesOrder == null || ConfirmedPaymentMode == null || !(response.Data.PaymentReferenceId == SalesOrder.Id) || SalesOrder.PaymentModeId != 0L || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 4L)
                {
                    showError(Resources.error_order_state_different);
                    return;
                }
                if (response.Data.PaymentStatus == 1)
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);
                    PaymentModeTCashQRCodeVisible = false;
                    ShowPaymentCompleted();
                    PostingToCustomerDisplaySocket();
                }
                else
                {
                    showError(Resources.error_unknown_error);
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }


        /// <summary>
        /// Lets the cashier poll the payment status by hand through the check endpoint, applying
        /// the same state checks as the acknowledge call. It records the payment when PaymentStatus
        /// is 1, but it leaves the QR view and the customer display as they are.
        /// </summary>
        private async void CheckTCashPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.check_tcash_payment_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;
                string Token = Store.SToken;
                RestClient restClient = new RestClient(GlobalVars.GetApiUrl(Store.UrlId));
                RestRequest restRequest = new RestRequest(GlobalVars.GetApiUrlPath("linkajapayment/check"), Method.POST);
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                SalesOrder.Token = Token;
                string body = "";
                if (SalesOrder != null)
                {
                    body = JsonConvert.SerializeObject(SalesOrder, Newtonsoft.Json.Formatting.None,
                        new JsonConverter[]
                        {
                            new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" }
                        });
                }
                restRequest.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
                // The reply is read through Error, PaymentReferenceId, PaymentStatus and
                // TransactionSn.
                IRestResponse<ShopeepayPaymentResult> response = await restClient.ExecuteTaskAsync<ShopeepayPaymentResult>(restRequest);
                MainViewModel.IsDialogOpen = false;
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                        return;
                    }
                    showError(Resources.error_connect_to_server);
                    return;
                }
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    showError(response.Data.Error);
                    return;
                }
                if (SalesOrder == null || ConfirmedPaymentMode == null || !(response.Data.PaymentReferenceId == SalesOrder.Id) || SalesOrder.PaymentModeId != 0L || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 4L)
                {
                    showError(Resources.error_order_state_different);
                    return;
                }
                if (response.Data.PaymentStatus == 1)
                {
                    SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, paymentChargeAmount, SalesOrder.TotalAmount + paymentChargeAmount, response.Data.TransactionSn, SalesOrder.Notes);
                    ShowPaymentCompleted();
                }
                else
                {
                    showError(Resources.error_unknown_error);
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// These backing properties notify bindings through MutateVerbose and RaisePropertyChanged
        /// whenever they are set.
        /// </summary>
        private DateTime StartTime
        {
            get { return this._startTime; }
            set { this.MutateVerbose(ref this._startTime, value, RaisePropertyChanged()); }
        }
        private bool OnQrisPay
        {
            get { return this._OnQrisPay; }
            set { this.MutateVerbose(ref this._OnQrisPay, value, RaisePropertyChanged()); }
        }
        private bool QREnabled
        {
            get { return this._QREnabled; }
            set { this.MutateVerbose(ref this._QREnabled, value, RaisePropertyChanged()); }
        }
        private bool QRNotEnabled
        {
            get { return this._QRNotEnabled; }
            set { this.MutateVerbose(ref this._QRNotEnabled, value, RaisePropertyChanged()); }
        }
        private Color CheckBtnBkgr
        {
            get { return this._CheckBtnBkgr; }
            set { this.MutateVerbose(ref this._CheckBtnBkgr, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// Computes the remaining time as countTime seconds minus the time elapsed since StartTime.
        /// It keeps rewriting QrisCheckstr as mm:ss until the time runs out or OnQrisPay is
        /// cleared. For example, countTime 300 with 65 s elapsed shows "(03:55)".
        /// </summary>
        private void CountDown()
        {
            var countTimeSpan = TimeSpan.FromSeconds(countTime);
            var zero = TimeSpan.FromSeconds(0);
            var d = DateTime.Now - this.StartTime;
            var remainTime = countTimeSpan - d;
            this.OnQrisPay = true;
            while ((remainTime >= zero) && this.OnQrisPay)
            {
                this.QrisCheckstr = string.Format("{0} ({1}:{2})", MelbeZa.Properties.Resources.check_payment, remainTime.Minutes.ToString("00"), remainTime.Seconds.ToString("00"));
                d = DateTime.Now - this.StartTime;
                remainTime = countTimeSpan - d;
            }
            // Only expiry shows "Billing has expired"; a stop through OnQrisPay resets nothing.
            // Either way, StopCountDown then drops the socket.
            if (remainTime < zero)
            {
                this.QrisCheckstr = MelbeZa.Properties.Resources.check_payment;
                this.showError("Billing has expired");
            }
            this.StopCountDown();
        }
        private void StopCountDown()
        {
            // Clearing the flag makes a running CountDown loop exit on its next check.
            this.OnQrisPay = false;
            this.DisconnectSocket();
        }
    }
}
