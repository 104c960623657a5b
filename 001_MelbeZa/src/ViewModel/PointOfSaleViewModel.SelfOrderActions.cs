/*
 * Handles self-order actions on the point-of-sale view model. It polls the server for waiting
 * self-orders, filters and shows the self-order list, and pushes status changes (accept or reject,
 * payment received, delivering, complete) to the REST API. Each status call follows the same path:
 * show a loading dialog, POST the order id with the bearer token, user id and device id, close the
 * dialog, and report a null body or a non-empty Error. On success it replaces the matching entry
 * in SelfOrderTransactionDTOs with a rebuilt TransactionDTO and re-shows its detail. Most actions
 * work on the shared selection SelfOrderSelTransactionDTO and return early when it is null.
 */
using System;
using System.Data;
using System.Device.Location;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using MessagingToolkit.QRCode.Codec;
using Microsoft.PointOfService;
using Microsoft.Web.WebView2.Wpf;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using RestSharp;
using DataTable = System.Data.DataTable;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        #region self-order

        /// <summary>
        /// Polls the self-order count and alerts the cashier. The sync timer is stopped first and
        /// restarted once the request returns, or in the catch, so a slow request cannot overlap
        /// the next tick. While the self-order transactions view is open the poll is skipped and
        /// only the timer is rearmed. A positive count starts the bell looping, and a count of zero
        /// or less stops it and clears the badge text. The warning shows only when the count
        /// changes: 3 and then 3 again warns once, while the bell keeps looping.
        /// </summary>
        private async void SyncSelfOrderCount()
        {
            try
            {
                StopSelfOrderSyncTimer();
                if (IsOpenSelfOrderTransactionsView)
                {
                    StartSelfOrderSyncTimer();
                    return;
                }

                var stInfo = StoreInfo;
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/count"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                var response = await client.ExecuteTaskAsync<SelfSalesOrderCountResult>(request);

                // Rearmed before the response is examined, so every early return below still
                // leaves polling running.
                StartSelfOrderSyncTimer();

                if (response.Data == null)
                {
                    var err = response.ErrorException;
                    return;
                }

                // A null body and a server Error both end this poll silently; only thrown
                // exceptions reach the user.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    return;
                }

                if (response.Data.Count > 0)
                {
                    if (SelfOrderSyncCount != response.Data.Count)
                    {
                        SelfOrderSyncCount = response.Data.Count;
                        SelfOrderSyncCountText = response.Data.Count.ToString();

                        showWarning(string.Format(
                            "You have {0} self-order waiting for proceed",
                            response.Data.Count));
                    }

                    try
                    {
                        // The player is created once from bell.wav in the application folder and
                        // then reused. A load or play failure is reported but does not stop
                        // polling.
                        if (SelfOrderSoundPlayer == null)
                        {
                            var soundPath = AppDomain.CurrentDomain.BaseDirectory + "\\bell.wav";
                            SelfOrderSoundPlayer = new SoundPlayer(soundPath);
                        }

                        SelfOrderSoundPlayer.PlayLooping();
                    }
                    catch (Exception e)
                    {
                        showError(e.Message);
                    }
                }
                else
                {
                    // Stored even though nothing is announced, so a later count is compared
                    // against this value: 3, then 0, then 3 again warns a second time.
                    SelfOrderSyncCount = response.Data.Count;
                    SelfOrderSyncCountText = "";
                    SelfOrderSoundPlayer?.Stop();
                }
            }
            catch (Exception e)
            {
                // Rearms the timer on any failure, including one thrown before the request was
                // sent, so one bad poll does not end polling.
                StartSelfOrderSyncTimer();
                showError(e.Message);
            }
        }

        /// <summary>
        /// Passes false to SelfOrderLoadTransactions, unlike the status filter change below, which
        /// passes true.
        /// </summary>
        public void SelfOrderLoadMoreTransactions(object parameter)
        {
            SelfOrderLoadTransactions(false);
        }

        /// <summary>
        /// Maps a filter code from the view to the selected status, using the raw code as Id
        /// together with a display name. The empty code selects all transactions. An unknown code
        /// leaves the previous selection in place, but the search text is still cleared and the
        /// list is still reloaded with true.
        /// </summary>
        public void SelfOrderSelectStatusOptions(object parameter)
        {
            switch ((string)parameter)
            {
                case "":
                    SelfOrderSelStatus = new OrderStatusDTO()
                        { Id = (string)parameter, Name = Resources.all_transactions };
                    break;
                case "P":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "PENDING" };
                    break;
                case "A":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "CONFIRMED" };
                    break;
                case "S":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "DELIVERING" };
                    break;
                case "Z":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "COMPLETED" };
                    break;
                case "X":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "CANCELLED" };
                    break;
                case "DELIVERY":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "DELIVERY" };
                    break;
                case "TAKE-AWAY":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "TAKE-AWAY" };
                    break;
                case "DINE-IN":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "DINE-IN" };
                    break;
                case "GRABFOOD":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "GRABFOOD" };
                    break;
                case "SELF PICK-UP":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "SELF PICK-UP" };
                    break;
                case "RESERVATION":
                    SelfOrderSelStatus = new OrderStatusDTO() { Id = (string)parameter, Name = "RESERVATION" };
                    break;
            }

            SelfOrderSearchText = "";
            SelfOrderLoadTransactions(true);
        }


        /// <summary>
        /// Dispatches a command string from the transaction detail actions to the matching handler.
        /// A null parameter does nothing, and with no selected transaction the user is asked to
        /// reselect one. Unknown commands fall through the switch without effect. The shown PAY,
        /// PRINT_RECEIPT, CONTACT_CUSTOMER and SHARE_LOCATION handlers do not read the null they
        /// are given.
        /// </summary>
        public void SelfOrderSelectTransactionOptions(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            if (SelfOrderSelTransactionDTO == null)
            {
                showError(Resources.please_reselect_transaction_from_list);
                return;
            }

            switch ((string)parameter)
            {
                case "PAY":
                    SelfOrderReceivePayment(null);
                    break;
                case "DELIVERING":
                    SelfOrderDoDeliveringOrder();
                    break;
                case "COMPLETE":
                    SelfOrderDoCompleteOrder();
                    break;
                case "SEND_KITCHEN":
                    SelfOrderSendToKitchen(null);
                    break;
                case "PRINT_RECEIPT":
                    SelfOrderPrintReceipt(null);
                    break;
                case "CONTACT_CUSTOMER":
                    SelfOrderContactCustomer(null);
                    break;
                case "SHARE_LOCATION":
                    SelfOrderShareLocation(null);
                    break;
            }
        }


        /// <summary>
        /// Selects a transaction and rebuilds its detail through ConstructSelfSalesOrder. A null
        /// parameter keeps the current selection and rebuilds it again. The status handlers below
        /// pass the freshly inserted list entry, so afterwards the selection points at the DTO
        /// rebuilt from the server reply. With nothing selected, the three flags are cleared so
        /// that no action state from a previous order remains.
        /// </summary>
        public void SelfOrderShowTransactionDetail(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelfOrderSelTransactionDTO = (TransactionDTO)parameter;
                }

                if (SelfOrderSelTransactionDTO != null)
                {
                    ConstructSelfSalesOrder();
                }
                else
                {
                    SelfOrderSelOrderIsPending = false;
                    SelfOrderSelOrderIsNotPending = false;
                    SelfOrderSelOrderCanSendToKitchen = false;
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Handles the accept and reject choice for the selected order: the string "1" accepts, and
        /// any other non-null value starts a rejection. When the store works with shifts and the
        /// user has no open shift, the start-shift dialog opens instead and nothing is sent. The
        /// user has to choose accept again once the shift is started.
        /// </summary>
        public void SelfOrderAcceptOrder(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }
            
            if (Store.WithShift &&
                DataAccess.Instance.GetOpenShift(Store.Id, User.Id, false) == null)
            {
                StartShiftAmount = Store.ShiftStartCash;
                StartShiftOpenPayment = false;

                // Closing the dialog first and reopening it after setting DialogView is the
                // pattern used throughout this file to switch dialogs.
                MainViewModel.IsDialogOpen = false;
                MainViewModel.DialogView = new StartShiftFormDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;

                return;
            }

            if (parameter.Equals("1"))
            {
                SelfOrderDoAcceptOrder(true, null);
            }
            else
            {
                // A paid order cannot be rejected, so the void dialog is reached only for unpaid
                // orders.
                if (SelfOrderSelTransactionDTO.SalesOrder.IsPaid)
                {
                    showError(Resources.error_reject_paid_order);
                    return;
                }

                MainViewModel.DialogView = new SelfOrderVoidDialogView
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
        }

        /// <summary>
        /// Sends a rejection for the selected order with the given reason. A null parameter becomes
        /// an empty reason rather than being sent as null.
        /// </summary>
        public void SelfOrderProceedCancelOrder(object parameter)
        {
            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }

            var reason = "";
            if (parameter != null)
            {
                reason = parameter.ToString();
            }

            SelfOrderDoAcceptOrder(false, reason);
        }

        /// <summary>
        /// Posts the accept or reject decision to selforder/accept as is_accept 1 or 0, plus a
        /// reason in which null becomes empty. On success the matching list entry is replaced and
        /// re-shown, so SelfOrderSelTransactionDTO then holds the server's updated order. For an
        /// accept, the first matching branch below chooses the follow-up step. A rejection stops
        /// after the list update.
        /// </summary>
        private async void SelfOrderDoAcceptOrder(bool isAccept, string reason)
        {
            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }

            try
            {
                var stInfo = StoreInfo;
                MainViewModel.IsDialogOpen = false;

                LoadingText = Resources.updating_order_status_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var is_accept = 0;
                if (isAccept)
                {
                    is_accept = 1;
                }

                if (reason == null)
                {
                    reason = "";
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/accept"), Method.POST);

                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);
                request.AddParameter("is_accept", is_accept);
                request.AddParameter("reason", reason);

                var response = await client.ExecuteTaskAsync<SalesOrder>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    MainViewModel.IsDialogOpen = false;
                    // ex: System.Net.WebException
                    // Error object from try/catch that we added
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    // Server unavailable/down (for example)
                    else
                    {
                        showError(Resources.error_connect_to_server);
                    }

                    return;
                }

                // A non-empty Error in the body is a refusal from the server. Its text is shown as
                // is, and the list is left unchanged.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    MainViewModel.IsDialogOpen = false;
                    showError(response.Data.Error);
                    return;
                }

                var salesOrder = response.Data;
                // Finds the index of the returned order in the list by Id, skipping entries
                // without a SalesOrder. With no match, i ends equal to the list count and RemoveAt
                // throws, which the catch below reports.
                var i = 0;
                foreach (var leSTO in SelfOrderTransactionDTOs)
                {
                    if (leSTO.SalesOrder != null &&
                        leSTO.SalesOrder.Id == salesOrder.Id)
                    {
                        break;
                    }

                    i++;
                }

                // Removing and then inserting at the same index keeps the entry in its position in
                // the list.
                SelfOrderTransactionDTOs.RemoveAt(i);
                SelfOrderTransactionDTOs.Insert(i,
                    TransactionDTO.FromSelfOrderSalesOrder(Store, salesOrder));
                SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[i]);


                if (isAccept)
                {
                    // onlinepayment checks whether the returned payment mode is listed in
                    // OnlinePaymentID. onlineorder is read from the selection that was just
                    // rebuilt from the response.
                    var onlinepayment = OnlinePaymentID
                        .Any(id => id == salesOrder.PaymentModeId);

                    var onlineorder = SelfOrderSelTransactionDTO?.SalesOrder?.OrderFromOnline == true;

                    // A paid online order with an online payment mode is first saved locally. Then
                    // the receipt is printed if the cashier printer auto-prints, and the order is
                    // sent to the kitchen.
                    if (onlineorder && onlinepayment && salesOrder.IsPaid)
                    {
                        DataAccess.Instance
                            .SaveSalesOrderFromOnlineOrder(Store, User, MacAddress.GetPCUniqueNo(),
                                SelfOrderSelTransactionDTO.SalesOrder);

                        await AutoReceiptAndSendKitchen();
                    }
                    else if (onlineorder && !onlinepayment && !salesOrder.IsPaid)
                    {
                        // An unpaid online order without an online payment mode goes straight to
                        // the kitchen, and no receipt is printed here.
                        SelfOrderSendToKitchen(null, true);
                    }
                    else if (salesOrder.IsPaid && Store.RestoMode)
                    {
                        // In resto mode, a paid order that matched neither online case asks
                        // whether to continue to the kitchen, and an unpaid one asks whether to
                        // continue to payment. Outside resto mode nothing more happens after the
                        // list update.
                        MainViewModel.DialogView = new SelfOrderContinueSendToKitchenDialogView()
                        {
                            DataContext = this
                        };
                        MainViewModel.IsDialogCloseOnClickAway = true;
                        MainViewModel.IsDialogOpen = true;
                    }
                    else if (!salesOrder.IsPaid && Store.RestoMode)
                    {
                        MainViewModel.DialogView = new SelfOrderContinuePaymentDialogView()
                        {
                            DataContext = this
                        };
                        MainViewModel.IsDialogCloseOnClickAway = true;
                        MainViewModel.IsDialogOpen = true;
                    }
                }
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        /// <summary>
        /// Prints the receipt in auto-print mode, then waits for the background print in up to two
        /// one-second steps before sending to the kitchen. The kitchen send happens after at most
        /// about two seconds even if printing is still running. It happens immediately when nothing
        /// is printing, for example when the printer has auto-print off.
        /// </summary>
        private async Task AutoReceiptAndSendKitchen()
        {
            SelfOrderPrintReceipt(null, true);

            if (IsPrinting)
            {
                await Task.Delay(1000);
            }

            if (IsPrinting)
            {
                await Task.Delay(1000);
            }

            SelfOrderSendToKitchen(null, true);
        }

        /// <summary>
        /// Marks the selected order as paid on the server through selforder/receivepay, then hands
        /// it to the cashier view. Before any dialog or request, it refuses if the local copy of
        /// the order already has a payment mode above 0. After a successful reply the list entry is
        /// rebuilt. If the order is loaded by another user, a confirmation tagged
        /// TAG_CONFIRM_RELOAD_SELF_ORDER naming that user is shown and this call ends there.
        /// Otherwise the order is loaded for payment.
        /// </summary>
        public async void SelfOrderReceivePayment(object parameter)
        {
            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }

            var localSalesOrder = DataAccess.Instance.GetSalesOrderById(
                SelfOrderSelTransactionDTO.SalesOrder.Id,
                false, false);
            if (localSalesOrder != null && localSalesOrder.PaymentModeId > 0)
            {
                showError(
                    $"{localSalesOrder.OrderNo} - {Resources.error_local_order_has_been_paid}");

                return;
            }

            try
            {
                var stInfo = StoreInfo;
                MainViewModel.IsDialogOpen = false;

                LoadingText = Resources.updating_order_status_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/receivepay"), Method.POST);

                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);

                var response = await client.ExecuteTaskAsync<SalesOrder>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    MainViewModel.IsDialogOpen = false;
                    // ex: System.Net.WebException
                    // Error object from try/catch that we added
                    if (response.ErrorException != null)
                        showError(response.ErrorMessage);
                    // Server unavailable/down (for example)
                    else
                        showError(Resources.error_connect_to_server);
                    return;
                }

                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    MainViewModel.IsDialogOpen = false;
                    showError(response.Data.Error);
                    return;
                }

                var salesOrder = response.Data;

                var i = 0;
                foreach (var leSTO in SelfOrderTransactionDTOs)
                {
                    if (leSTO.SalesOrder != null &&
                        leSTO.SalesOrder.Id == salesOrder.Id)
                    {
                        break;
                    }

                    i++;
                }

                SelfOrderTransactionDTOs.RemoveAt(i);
                SelfOrderTransactionDTOs.Insert(i,
                    TransactionDTO.FromSelfOrderSalesOrder(Store, salesOrder));
                SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[i]);

                // A loaded-by id of 0 or less, or the current user's own id, lets payment go
                // ahead.
                if (SelfOrderSelTransactionDTO.SalesOrder.GetLoadedById() > 0 &&
                    SelfOrderSelTransactionDTO.SalesOrder.GetLoadedById() != User.Id)
                {
                    ShowConfirmationDialog(TAG_CONFIRM_RELOAD_SELF_ORDER,
                        Resources.order_reloaded,
                        string.Format(Resources.warning_order_loaded_by,
                            SelfOrderSelTransactionDTO.SalesOrder.GetLoadedByName()));
                    return;
                }

                SelfOrderProceedReceivePayment();
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        /// <summary>
        /// Copies the selected self-order into the local sales order store, makes it the register's
        /// current order and closes the self-order list. If the saved order is already paid, there
        /// is nothing left to collect, so the current order and item are cleared before the view
        /// refresh. Loyalty points are loaded when the store uses them, and the deposit is loaded
        /// only when points are off.
        /// </summary>
        private void SelfOrderProceedReceivePayment()
        {
            SalesOrder = DataAccess.Instance.SaveSalesOrderFromSelfOrder(Store, User, MacAddress.GetPCUniqueNo(),
                SelfOrderSelTransactionDTO.SalesOrder);
            IsOpenSelfOrderTransactionsView = false;

            if (SalesOrder != null && SalesOrder.IsPaid)
            {
                SalesOrder = null;
                SalesOrderItem = null;
            }

            RefreshOrderView(true);
            if (Store.WithLpoint)
            {
                LoadCustomerPoints(true);
            }
            else if (Store.DepositActivated)
            {
                LoadCustomerDeposit(null);
            }
        }

        /// <summary>
        /// Posts the delivering status for the selected order, then replaces its list entry and
        /// detail with the server's copy. Errors are handled the same way as in the accept flow.
        /// </summary>
        private async void SelfOrderDoDeliveringOrder()
        {
            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }

            try
            {
                var stInfo = StoreInfo;
                MainViewModel.IsDialogOpen = false;

                LoadingText = Resources.updating_order_status_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/delivering"), Method.POST);

                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);

                var response = await client.ExecuteTaskAsync<SalesOrder>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    MainViewModel.IsDialogOpen = false;
                    // ex: System.Net.WebException
                    // Error object from try/catch that we added
                    if (response.ErrorException != null)
                        showError(response.ErrorMessage);
                    // Server unavailable/down (for example)
                    else
                        showError(Resources.error_connect_to_server);
                    return;
                }

                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    MainViewModel.IsDialogOpen = false;
                    showError(response.Data.Error);
                    return;
                }

                var salesOrder = response.Data;
                var i = 0;
                foreach (var leSTO in SelfOrderTransactionDTOs)
                {
                    if (leSTO.SalesOrder != null &&
                        leSTO.SalesOrder.Id == salesOrder.Id)
                    {
                        break;
                    }

                    i++;
                }

                SelfOrderTransactionDTOs.RemoveAt(i);
                SelfOrderTransactionDTOs.Insert(i,
                    TransactionDTO.FromSelfOrderSalesOrder(Store, response.Data));
                SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[i]);
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        /// <summary>
        /// Posts the complete status and rebuilds the list entry from the reply. Before that, when
        /// the returned payment mode is in the range 11 to 20 or equals 29 or 62, the order is also
        /// saved locally as an online order. Any other payment mode is only updated in the list.
        /// </summary>
        private async void SelfOrderDoCompleteOrder()
        {
            if (SelfOrderSelTransactionDTO == null)
            {
                return;
            }

            try
            {
                var stInfo = StoreInfo;
                MainViewModel.IsDialogOpen = false;

                LoadingText = Resources.updating_order_status_;
                MainViewModel.DialogView = new LoadingDialogView()
                {
                    DataContext = this
                };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/complete"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("order_id", SelfOrderSelTransactionDTO.SalesOrder.Id);
                var response = await client.ExecuteTaskAsync<SalesOrder>(request);

                MainViewModel.IsDialogOpen = false;

                if (response.Data == null)
                {
                    MainViewModel.IsDialogOpen = false;
                    // ex: System.Net.WebException
                    // Error object from try/catch that we added
                    if (response.ErrorException != null)
                        showError(response.ErrorMessage);
                    // Server unavailable/down (for example)
                    else
                        showError(Resources.error_connect_to_server);
                    return;
                }

                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    MainViewModel.IsDialogOpen = false;
                    showError(response.Data.Error);
                    return;
                }

                var salesOrder = response.Data;

                var onlineOrder = salesOrder.PaymentModeId >= 11 && salesOrder.PaymentModeId <= 20;
                var qris = salesOrder.PaymentModeId == 29;
                var qrisBL = salesOrder.PaymentModeId == 62;

                if (onlineOrder || qris || qrisBL)
                {
                    DataAccess.Instance
                        .SaveSalesOrderFromOnlineOrder(Store, User, MacAddress.GetPCUniqueNo(),
                            salesOrder);
                }

                var i = 0;
                foreach (var leSTO in SelfOrderTransactionDTOs)
                {
                    if (leSTO.SalesOrder != null &&
                        leSTO.SalesOrder.Id == salesOrder.Id)
                    {
                        break;
                    }

                    i++;
                }

                SelfOrderTransactionDTOs.RemoveAt(i);
                SelfOrderTransactionDTOs.Insert(i,
                    TransactionDTO.FromSelfOrderSalesOrder(Store, salesOrder));
                SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[i]);
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }

        /// <summary>
        /// Manual print from the detail actions. It passes false, so it prints whatever the
        /// printer's auto-print flag is.
        /// </summary>
        private void SelfOrderPrintReceipt(object parameter)
        {
            SelfOrderPrintReceipt(parameter, false);
        }

        /// <summary>
        /// Prints the selected order's receipt on the cashier printer in a background thread. With
        /// checkautoprint true it silently does nothing unless the printer has AutoPrint set, which
        /// is how the automatic path after accepting skips printing. IsPrinting is set before the
        /// thread starts and cleared at its end, so a request made while a print is running is
        /// refused with an error. The driver type selects OPOS or Windows printing.
        /// </summary>
        private void SelfOrderPrintReceipt(object parameter, bool checkautoprint)
        {
            try
            {
                if (SelfOrderSelTransactionDTO == null)
                {
                    return;
                }

                var printerSetting = Utility.GetCashierPrinter(ActivePrinters);

                if (printerSetting == null)
                {
                    showError(Resources.no_active_printer_for_cashier);
                    return;
                }

                if (checkautoprint == true && printerSetting.AutoPrint != true)
                {
                    return;
                }

                if (IsPrinting)
                {
                    showError(Resources.previous_printing_in_progress_);
                    return;
                }
                
                IsPrinting = true;

                // Running on a separate background thread keeps printing off the UI thread and
                // does not keep the process alive on exit.
                var printThread = new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    // The order is read inside the thread, so it is whichever transaction is
                    // selected when the thread starts running.
                    var salesOrder = SelfOrderSelTransactionDTO.SalesOrder;

                    if (printerSetting.PrinterDriverType.Equals("OPOS"))
                    {
                        PrintReceipt((POSDeviceExplorer), printerSetting, salesOrder, false, false, false);
                    }
                    else
                    {
                        WinPrintReceipt(printerSetting, salesOrder, false, false, false);
                    }

                    IsPrinting = false;
                });
                printThread.Start();
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Builds a confirmation message with the store name, order number and total, URL-encodes
        /// it and opens the link from GlobalVars.WAUrl for the shipping phone. The phone must be
        /// longer than one character, otherwise an error is shown instead.
        /// </summary>
        private void SelfOrderContactCustomer(object parameter)
        {
            try
            {
                if (SelfOrderSelTransactionDTO == null)
                {
                    return;
                }

                if (SelfOrderSelTransactionDTO.SalesOrder != null &&
                    SelfOrderSelTransactionDTO.SalesOrder.ShippingPhone != null &&
                    SelfOrderSelTransactionDTO.SalesOrder.ShippingPhone.Length > 1)
                {
                    var so = SelfOrderSelTransactionDTO.SalesOrder;
                    var ShippingPhone = so.ShippingPhone;
                    // A leading 0 is replaced by 62, so 0812345 becomes 62812345. Other numbers
                    // are passed on unchanged.
                    if (ShippingPhone != null && ShippingPhone.Substring(0, 1) == "0")
                    {
                        ShippingPhone = "62" + ShippingPhone.Substring(1);
                    }

                    var mess = string.Format(
                        "Thanks for shopping with {0}.\n We would like to confirm your order no {1}, total purchased: {2}.",
                        Store.Name,
                        so.OrderNo, so.TotalAmount);

                    Process.Start(GlobalVars.WAUrl(ShippingPhone, HttpUtility.UrlEncode(mess)));
                }
                else
                {
                    showError(Resources.local_server_not_activated);
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        /// <summary>
        /// Builds a message with the customer name and a Google Maps query link for the stored
        /// shipping geolocation, URL-encodes it and opens the GlobalVars.WAUrl link with an empty
        /// phone. The geolocation is inserted exactly as stored. With no sales order or an empty
        /// geolocation, an error is shown instead.
        /// </summary>
        private void SelfOrderShareLocation(object parameter)
        {
            try
            {
                if (SelfOrderSelTransactionDTO == null)
                {
                    return;
                }

                if (SelfOrderSelTransactionDTO.SalesOrder != null)
                {
                    var ShippingGeolocation = SelfOrderSelTransactionDTO.SalesOrder.ShippingGeolocation;
                    if (ShippingGeolocation != null && ShippingGeolocation.Length > 0)
                    {
                        var so = SelfOrderSelTransactionDTO.SalesOrder;

                        var mess = string.Format(
                            "Customer : {0}.\nLocation : http://maps.google.com/maps?q={1}",
                            SelfOrderSelTransactionDTO.SalesOrder.CustomerName,
                            ShippingGeolocation);

                        Process.Start(GlobalVars.WAUrl("", HttpUtility.UrlEncode(mess)));

                        return;
                    }
                }

                showError(Resources.local_server_not_activated);
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }

        #endregion
    }
}
