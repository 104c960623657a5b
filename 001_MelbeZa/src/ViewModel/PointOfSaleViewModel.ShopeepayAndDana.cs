/*
 * Runs the QR wallet payment steps of the point-of-sale screen. Each async method opens a loading
 * dialog, posts the current SalesOrder as JSON with the stored bearer token to a v4 endpoint (pay,
 * check, acknowledge or invalidate), then closes the dialog and branches on the reply. A
 * PaymentStatus of 1 is recorded locally through DataAccess.Instance.UpdatePayment, which replaces
 * SalesOrder, but only while the order is still unpaid and the confirmed payment mode still fits
 * the flow (6 for the shopeepay calls, 7 for the dana calls). ProceedDanaPayment shows the
 * returned QR content and listens on a socket event for this order, and a matching push calls
 * AcknowledgeDanaPayment on the UI thread. InvalidateQRPayment chooses which invalidate call to
 * make from the selected mode and which QR panel is visible.
 */
using System;
using System.Data;
using System.Linq;
using System.Printing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Data;
using MelbeZa.Properties;
using System.Windows;
using System.Printing.Interop;
using System.Net.Http;
using System.Windows.Controls;
using Quobject.SocketIoClientDotNet.Client;
using Quobject.SocketIoClientDotNet.Modules;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding;
using System.Windows.Media.Converters;
using System.Windows.Forms;
using PrinterLibrary;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Asks the server to acknowledge a completed shopeepay payment for the current order. If
        /// the reply has PaymentStatus 1 and the order still fits mode 6, the payment is saved
        /// locally and the completion view is shown. Errors from the network, the server or an
        /// exception go to showError.
        /// </summary>
        private async void AcknowledgShopeepayPayment()
        {
            try
            {
                // With no order the method returns before any dialog opens, so the user sees
                // nothing.
                if (SalesOrder == null)
                {
                    return;
                }

                // Closing the dialog before setting DialogView lets the loading view replace any
                // dialog already open. Turning off close-on-click-away keeps the user from
                // dismissing it while the request is pending.
                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.acknowledge_shopeepay_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                // The store token goes to the server inside the body, through SalesOrder.Token,
                // and not as a header.
                var sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shopeepaypayment/acknowledge"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                // The extra charge is rounded down to a whole unit before it is added. For
                // example, rate 0.015 on a total of 12345 gives 185.175, which floors to 185, so
                // the amount is 12530.
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                // These assignments change the shared SalesOrder itself, so Uid, Token and
                // DeviceId stay set whatever the request returns.
                SalesOrder.Uid = User.Id;
                SalesOrder.Token = sToken;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                // RestSharp fills response.Data by deserializing the body into
                // ShopeepayPaymentResult. Data is null when no usable body came back.
                var response = await client.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                // The loading dialog closes before any branch runs, so each later showError
                // replaces it and does not stack on top of it.
                MainViewModel.IsDialogOpen = false;

                // A transport failure sets ErrorException and its message is shown. Otherwise an
                // empty or unreadable body gets the generic connection error.
                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    // A non-empty Error string from the server takes precedence over the payment
                    // status.
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                    else
                    {
                        // The await lets other UI code run, so the state is checked again. The
                        // order must still be unpaid (PaymentModeId 0) and the confirmed mode must
                        // still be 6, or no payment is written.
                        if (SalesOrder == null || ConfirmedPaymentMode?.Id != 6 || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 6)
                        {
                            showError(Resources.error_order_state_different);

                            return;
                        }

                        // UpdatePayment returns the order that replaces SalesOrder. The amount it
                        // receives is the same total plus floored charge computed above, and the
                        // server's TransactionSn is stored as the payment reference.
                        if (response.Data.PaymentStatus == 1)
                        {
                            SalesOrder = DataAccess.Instance.UpdatePayment(
                                Store,
                                User,
                                MacAddress.GetPCUniqueNo(),
                                SalesOrder,
                                ConfirmedPaymentMode.Id,
                                ConfirmedPaymentMode.Name,
                                ConfirmedPaymentMode.ExtraChargeRate,
                                paymentChargeAmount,
                                SalesOrder.TotalAmount + paymentChargeAmount,
                                response.Data.TransactionSn,
                                SalesOrder.Notes
                            );

                            ShowPaymentCompleted(); 
                        }
                        else
                        {
                            // Here any status other than 1 counts as an unknown error, while
                            // CheckShopeepayPayment reports such a status as not paid.
                            showError(Resources.error_unknown_error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Asks the server whether the shopeepay QR for the current order has been paid, and
        /// records the payment when it has. It follows the same request and state checks as the
        /// acknowledge call, and it also sends Station and PaymentAmount.
        /// </summary>
        private async void CheckShopeepayPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.check_shopeepay_payment_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shopeepaypayment/check"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                var paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.Token = sToken;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                // Station is derived from the device id just set, so the order of these two
                // assignments matters.
                SalesOrder.Station = Utility.GetStation(SalesOrder.DeviceId);
                // PaymentAmount carries the charged total, for example 101500 for a total of
                // 100000 at rate 0.015, so the server can compare it with what the wallet
                // collected.
                SalesOrder.PaymentAmount = paymentAmount;
 
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<ShopeepayPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                    else
                    {
                        // The same post-await guard as the acknowledge call: the order must be
                        // unpaid and the confirmed mode must be 6.
                        if (SalesOrder == null || ConfirmedPaymentMode?.Id != 6 || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 6)
                        {
                            showError(Resources.error_order_state_different);

                            return;
                        }

                        if (response.Data.PaymentStatus == 1)
                        {
                            SalesOrder = DataAccess.Instance.UpdatePayment(
                                Store,
                                User,
                                MacAddress.GetPCUniqueNo(),
                                SalesOrder,
                                ConfirmedPaymentMode.Id,
                                ConfirmedPaymentMode.Name,
                                ConfirmedPaymentMode.ExtraChargeRate,
                                paymentChargeAmount,
                                SalesOrder.TotalAmount + paymentChargeAmount,
                                response.Data.TransactionSn,
                                SalesOrder.Notes
                            );

                            ShowPaymentCompleted();
                        }
                        else
                        {
                            // An unpaid status gets its own message, so the user can wait and run
                            // the check again.
                            showError(Resources.shopeepay_not_paid);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Asks the server to cancel the shopeepay QR for the current order and hides the QR panel.
        /// No local payment is written here, even when the reply shows the QR was already paid.
        /// </summary>
        private async void InvalidateShopeepayPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.invalidate_qr_payment_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var sToken = Store.SToken;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("shopeepaypayment/invalidate"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.Token = sToken;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                // The reply is read as DanaPaymentResult, which provides the Errcode and
                // PaymentStatus used below.
                var response = await client.ExecuteTaskAsync<DanaPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                // The QR panel is hidden as soon as a reply arrives, whatever it says, so the
                // customer can no longer scan it.
                PaymentModeShopeepayQRCodeVisible = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        // Error code 2 shows the shopee_incorect_payment resource text. Any other
                        // error shows the server's message.
                        if(response.Data.Errcode == 2)
                        {
                            showError(Resources.shopee_incorect_payment);
                        } else if (response.Data.Error != null && response.Data.Error.Length > 0)
                        {
                            showError(response.Data.Error);

                        }
                    }

                    // PaymentStatus is checked even after an error. A status of 1 means the QR was
                    // paid before it could be cancelled, and the user is told with the
                    // shopeepay_paid message.
                    if (response.Data.PaymentStatus == 1)
                    {
                        showError(Resources.shopeepay_paid);
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Starts a dana payment for the current order. It first checks the deposit rule, then
        /// posts the order to danapayment/pay. A reply that is already paid is recorded at once.
        /// Otherwise the returned QR is shown and a socket listener waits for the status push for
        /// this order.
        /// </summary>
        private async void ProceedDanaPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                // The order's Extra JSON is parsed only when present. A null or empty Extra skips
                // the deposit check entirely.
                SalesOrderExtra orderExtra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (orderExtra != null && orderExtra.IsDeposit && SelCustomerDetail != null)
                {
                    // The deposit check looks only at the first line item whose ProductId is 1. If
                    // there is no such item, or its Extra is empty, the check passes.
                    SalesOrderItem tempOrderItem = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (tempOrderItem != null)
                    {
                        SalesOrderItemExtra itemExtra = tempOrderItem.Extra != null && tempOrderItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(tempOrderItem.Extra) : null;
                        if (itemExtra != null)
                        {
                            // The customer's on-hold deposit plus what this item earns must reach
                            // the store's OnHoldDepositRate. For example, 20000 held plus 5000
                            // earned is 25000, which is below a rate of 30000, so an error is
                            // shown and no request is sent.
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                string errorString = string.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate));
                                showError(errorString);
                                return;
                            }
                        }
                    }
                }


                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.processing_dana_payment_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                // Unlike the shopeepay calls, the dana calls do not set SalesOrder.Token before
                // sending.
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("danapayment/pay"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                // PaymentAmount holds the total plus the floored charge, so the server creates the
                // QR for the charged amount.
                SalesOrder.PaymentAmount = paymentAmount;
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<DanaPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                // The raw Content is deserialized again into danaResult, and danaResult drives the
                // branches below.
                var danaResult = JsonConvert.DeserializeObject<DanaPaymentResult>(response.Content);

                if (danaResult == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    if (danaResult.Error != null && danaResult.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                    else if (danaResult.PaymentStatus == 1)
                    {
                        // An immediate PaymentStatus of 1 records the payment without showing any
                        // QR.
                        SalesOrder = DataAccess.Instance.UpdatePayment(
                            Store,
                            User,
                            MacAddress.GetPCUniqueNo(),
                            SalesOrder,
                            ConfirmedPaymentMode.Id,
                            ConfirmedPaymentMode.Name,
                            ConfirmedPaymentMode.ExtraChargeRate,
                            paymentChargeAmount,
                            SalesOrder.TotalAmount + paymentChargeAmount,
                            response.Data.TransactionSn,
                            SalesOrder.Notes
                        );

                        // The QR panel is hidden before the completion view opens, and the
                        // customer display is then updated to match.
                        PaymentModeDanaQRCodeVisible = false;
                        ShowPaymentCompleted();
                        PostingToCustomerDisplaySocket();
                    }
                    else
                    {
                        // A reply that is neither paid nor carrying QR content leaves nothing to
                        // show, so it is reported as an unknown error.
                        if (danaResult.QRContent == null || danaResult.QRContent.Length == 0)
                        {
                            showError(Resources.error_unknown_error);
                        }
                        else
                        {
                            // Without the store's socket URL there is no way to receive the
                            // payment push, so no QR is shown either.
                            if (Store.TcashSocketUrl == null || Store.TcashSocketUrl.Length == 0)
                            {
                                showError(Resources.error_tcash_socket_url_empty);
                            }
                            else
                            {
                                // The socket is kept in shared fields, so each new QR payment
                                // replaces the previous mSocket and mSocketUrl.
                                mSocketUrl = Store.TcashSocketUrl;
                                mSocket = IO.Socket(mSocketUrl);

                                // Both the in-app bitmap and a file-backed image URL are built
                                // from the same QR content at QRDANA_WIDTH. The file is always
                                // named tmp_qrimg.png.
                                NewPaymentQRCode = Utility.GetQRCodeBitmap(danaResult.QRContent, QRDANA_WIDTH);
                                NewPaymentQRCodeUrl = Utility.GetQRCodeBitmapUrl(danaResult.QRContent, QRDANA_WIDTH, string.Format("tmp_qrimg.png"));
                                // The pay button is swapped for the QR panel before the customer
                                // display is updated, so the display receives the QR state.
                                PaymentModeDanaPayVisible = false;
                                PaymentModeDanaQRCodeVisible = true;
                                PostingToCustomerDisplaySocket();

                                if (mSocket != null)
                                {
                                    // The label starts without a colon. The connect handler adds "
                                    // :", so the colon shows that the socket has connected.
                                    PaymentModeDanaPayReady = $"{Resources.scan_qrcode}";

                                    mSocket.On(Socket.EVENT_CONNECT, () =>
                                    {
                                        PaymentModeDanaPayReady = $"{Resources.scan_qrcode} :";
                                    });

                                    // The event name includes the order id. For order 125 the
                                    // listener waits for "dana_125_status".
                                    mSocketOnEvent = $"dana_{SalesOrder.Id}_status";
                                    // The handler runs on the socket library's thread, not the UI
                                    // thread. Only the acknowledge call below is sent to the
                                    // dispatcher.
                                    mSocket.On(mSocketOnEvent, (eventData) =>
                                    {
                                        // Unlike the acknowledge call, this handler has no
                                        // try/catch of its own, so an exception from deserializing
                                        // eventData is not caught here.
                                        string jsonString = eventData.ToString();

                                        DanaSocketResult danaSocketResult = JsonConvert.DeserializeObject<DanaSocketResult>(eventData.ToString());

                                        if (danaSocketResult == null)
                                        {
                                            showError($"Dana {Resources.error_unknown_error}");
                                        }
                                        else if (danaSocketResult.error != null && danaSocketResult.error.Length > 0)
                                        {
                                            showError(danaSocketResult.error);
                                        }
                                        else if (danaSocketResult.transaction_sn != null &&
                                            SalesOrder != null &&
                                            ConfirmedPaymentMode != null &&
                                            danaSocketResult.payment_reference_id == SalesOrder.Id &&
                                            SalesOrder.PaymentModeId == 0 &&
                                            ConfirmedPaymentMode.Id == 7)
                                        {
                                            // Acknowledgement starts only when the push has a
                                            // transaction_sn, its reference id equals this order's
                                            // Id, the order is still unpaid and the confirmed mode
                                            // is 7. Dispatcher.Invoke runs AcknowledgeDanaPayment
                                            // on the UI thread because that method changes dialog
                                            // and view-model state.
                                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                AcknowledgeDanaPayment();
                                            });
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Asks the server whether the dana QR for the current order has been paid, and records the
        /// payment when the reply matches this order.
        /// </summary>
        private async void CheckDanaPayment(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.check_dana_payment_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("danapayment/check"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<DanaPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                    else
                    {
                        // Besides the unpaid-order and mode-7 rules, the reply's
                        // PaymentReferenceId must equal SalesOrder.Id, so a result for another
                        // order is never written to this one.
                        if (SalesOrder == null || ConfirmedPaymentMode?.Id != 7 || response.Data.PaymentReferenceId != SalesOrder.Id || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 7)
                        {
                            showError(Resources.error_order_state_different);

                            return;
                        }

                        if (response.Data.PaymentStatus == 1)
                        {
                            SalesOrder = DataAccess.Instance.UpdatePayment(
                                Store,
                                User,
                                MacAddress.GetPCUniqueNo(),
                                SalesOrder,
                                ConfirmedPaymentMode.Id,
                                ConfirmedPaymentMode.Name,
                                ConfirmedPaymentMode.ExtraChargeRate,
                                paymentChargeAmount,
                                SalesOrder.TotalAmount + paymentChargeAmount,
                                response.Data.TransactionSn,
                                SalesOrder.Notes
                            );

                            // The QR panel is hidden and the customer display refreshed only after
                            // UpdatePayment has replaced SalesOrder, so the display shows the paid
                            // order.
                            PaymentModeDanaQRCodeVisible = false;
                            ShowPaymentCompleted();
                            PostingToCustomerDisplaySocket();
                        }
                        else
                        {
                            // An unpaid status here is reported as an unknown error, not as a
                            // separate not-paid message.
                            showError(Resources.error_unknown_error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Confirms a dana payment with the server after the socket push and writes it locally. It
        /// applies the same reference-id, unpaid-order and mode-7 checks as CheckDanaPayment.
        /// </summary>
        private async void AcknowledgeDanaPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.acknowledge_dana_payment_completed_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("danapayment/acknowledge"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<DanaPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                    else
                    {
                        // The state is checked again after the await, since the push can arrive
                        // after the user has changed the order or the payment mode.
                        if (SalesOrder == null || ConfirmedPaymentMode?.Id != 7 || response.Data.PaymentReferenceId != SalesOrder.Id || SalesOrder.PaymentModeId != 0 || ConfirmedPaymentMode == null || ConfirmedPaymentMode.Id != 7)
                        {
                            showError(Resources.error_order_state_different);

                            return;
                        }

                        if (response.Data.PaymentStatus == 1)
                        {
                            SalesOrder = DataAccess.Instance.UpdatePayment(
                                Store,
                                User,
                                MacAddress.GetPCUniqueNo(),
                                SalesOrder,
                                ConfirmedPaymentMode.Id,
                                ConfirmedPaymentMode.Name,
                                ConfirmedPaymentMode.ExtraChargeRate,
                                paymentChargeAmount,
                                SalesOrder.TotalAmount + paymentChargeAmount,
                                response.Data.TransactionSn,
                                SalesOrder.Notes
                            );

                            PaymentModeDanaQRCodeVisible = false;
                            ShowPaymentCompleted();
                            PostingToCustomerDisplaySocket();
                        }
                        else
                        {
                            showError(Resources.error_unknown_error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Asks the server to cancel the dana QR for the current order and hides the QR panel, no
        /// matter what the reply says.
        /// </summary>
        private async void InvalidateDanaPayment()
        {
            try
            {
                if (SalesOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                LoadingText = Resources.invalidate_qr_payment_;
                MainViewModel.DialogView = new LoadingDialogView() { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("danapayment/invalidate"), Method.POST);
                request.AddHeader("authorization", $"Bearer {DataAccess.Instance.Token.AccessToken}");
                decimal paymentChargeAmount = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                decimal paymentAmount = SalesOrder.TotalAmount + paymentChargeAmount;
                SalesOrder.Uid = User.Id;
                SalesOrder.DeviceId = MacAddress.GetPCUniqueNo();
                string data = "";
                if (SalesOrder != null)
                    data = JsonConvert.SerializeObject(SalesOrder, Formatting.None, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
                var response = await client.ExecuteTaskAsync<DanaPaymentResult>(request);
                MainViewModel.IsDialogOpen = false;
                // The panel is hidden once a reply arrives, even when an error follows.
                PaymentModeDanaQRCodeVisible = false;

                if (response.Data == null)
                {
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }
                }
                else
                {
                    // Only an error is reported. Unlike the shopeepay invalidate call, a paid
                    // status in the reply is not checked.
                    if (response.Data.Error != null && response.Data.Error.Length > 0)
                    {
                        showError(response.Data.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Cancels whichever QR payment is on screen, picked from SelPaymentMode rather than
        /// ConfirmedPaymentMode. Mode 6 goes to the shopeepay call and mode 7 to the dana call, and
        /// only while that QR panel is visible. Any other mode only clears the QR string.
        /// </summary>
        private void InvalidateQRPayment()
        {
            switch (SelPaymentMode?.Id)
            {
                case 6:
                    if (PaymentModeShopeepayQRCodeVisible)
                    {
                        // The invalidate methods are async void and are not awaited, so the lines
                        // after the switch run before the server replies.
                        InvalidateShopeepayPayment();
                    }

                    break;
                case 7:
                    if (PaymentModeDanaQRCodeVisible)
                    {
                        InvalidateDanaPayment();
                    }

                    break;
            }

            // Clearing PaymentQRString before posting means the customer display receives a state
            // with no QR.
            PaymentQRString = null;

            PostingToCustomerDisplaySocket();
        }

        /// <summary>
        /// Handles the answer from the OVO confirmation dialog. Any non-null answer closes the
        /// dialog, and only the string "1" goes on to ProceedOVOPayment. A null parameter does
        /// nothing, so the dialog stays open.
        /// </summary>
        private void ProceedConfirmOVOPaymentDialog(object parameter)
        {
            if (parameter != null)
            {
                MainViewModel.IsDialogOpen = false;

                // Equals compares with the string "1", so an integer 1 passed as the parameter
                // would not start the payment.
                if (parameter.Equals("1"))
                {
                    ProceedOVOPayment(null);
                }
            }
        }
    }
}
