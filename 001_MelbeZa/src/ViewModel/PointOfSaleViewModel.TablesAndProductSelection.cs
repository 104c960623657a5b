/*
 * Handles the point-of-sale screen's supervisor PIN check, customer and loyalty-point views,
 * restaurant table layout, held-order selection, table changes, and adding products by tap or
 * barcode. Most methods are command handlers that first store their argument in a selection
 * property (SelRestoLayoutItem, SelHeldOrderForChangeTable, SelProductDTO, SelProductVariant and
 * others), and a later handler reads that selection. So the order of calls matters: for example,
 * ShowRestoLayoutItemActionDialog must run before SelectRestoLayoutItemAction, and SelectProduct
 * before SelectProductVariant. Dialogs share one host: each step sets MainViewModel.DialogView and
 * IsDialogOpen, and closes the current dialog before opening the next. Order changes go through
 * DataAccess.Instance, or through the local-server posting methods when
 * StoreInfo.LocalServerActivated is set, and are followed by RefreshOrderView.
 */
using System;
using System.Collections.Generic;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.RestResult;
using RestSharp;
using MelbeZa.Properties;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Chooses which store pass key to compare against from SupervisorPINTag, then, if
        /// PassKeyPadText matches, resumes the action that tag stands for. Most resumed actions are
        /// called with a true argument; the item discount and item quantity actions call
        /// UpdateOrderItem(false) instead.
        /// </summary>
        internal override void ValidatePassKey()
        {
            // Each branch below assigns this, so the false default only documents the start state.
            bool isPassKeyOk = false;
            if (SupervisorPINTag == TAG_SPV_PIN_NEW_CUSTOMER 
                || SupervisorPINTag == TAG_SPV_PIN_EDIT_CUSTOMER 
                || SupervisorPINTag == TAG_SPV_PIN_DELETE_CUSTOMER)
            {
                // New, edit and delete customer tags are checked against the customer pass key.
                isPassKeyOk = PassKeyPadText.Equals(Store.PassKeyCustomer);
            } 
            else if (SupervisorPINTag == TAG_SPV_PIN_ORDER_DISCOUNT 
                || SupervisorPINTag == TAG_SPV_PIN_ORDER_ITEM_DISCOUNT)

            {
                // Order-level and item-level discount tags are checked against the discount pass
                // key.
                isPassKeyOk = PassKeyPadText.Equals(Store.PassKeyDiscount);
            }
            else if (SupervisorPINTag == TAG_SPV_PIN_DELETE_CUSTOMER
                || SupervisorPINTag == TAG_SPV_PIN_ORDER_REDEEMPOINT
                || SupervisorPINTag == TAG_SPV_PIN_ORDER_ITEM_REDEEMPOINT)
            {
                // Redeem-point tags are checked against the same discount pass key as the discount
                // tags.
                isPassKeyOk = PassKeyPadText.Equals(Store.PassKeyDiscount);
            }
            else
            {
                // Any tag not named above falls through to the unpaid pass key. That includes void
                // order, void item, edit quantity, tax, service charge, print check and self-order
                // reload.
                isPassKeyOk = PassKeyPadText.Equals(Store.PassKeyUnpaid);
            }

            if(isPassKeyOk)
            {
                // Closes the PIN dialog first, so an action that opens its own dialog can replace
                // it in MainViewModel.DialogView.
                MainViewModel.IsDialogOpen = false;
                if(SupervisorPINTag == TAG_SPV_PIN_VOID_ORDER)
                {
                    ShowVoidOrderDialog(true);
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_VOID_ORDER_ITEM)
                {
                    ShowVoidOrderItemDialog(true);
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_NEW_CUSTOMER)
                {
                    NewCustomer(true);
                }
                else if (SupervisorPINTag == TAG_SPV_PIN_EDIT_CUSTOMER)
                {
                    EditCustomer(true);
                }
                else if (SupervisorPINTag == TAG_SPV_PIN_DELETE_CUSTOMER)
                {
                    DeleteCustomer(true);
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_ORDER_DISCOUNT)
                {
                    // The order discount tag only opens the discount pad; it calls no method.
                    IsOpenDiscountPadView = true;
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_ORDER_ITEM_DISCOUNT)
                {
                    UpdateOrderItem(false);
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_ORDER_ITEM_EDIT_QTY)
                {
                    // Item quantity edits resume through the same UpdateOrderItem(false) call as
                    // item discounts.
                    UpdateOrderItem(false);
                } else if (SupervisorPINTag == TAG_SPV_PIN_APPLY_REMOVE_TAX) {
                    ProceedApplyRemoveTax();
                } else if (SupervisorPINTag == TAG_SPV_PIN_APPLY_REMOVE_SERVICE_CHARGE) {
                    ProceedApplyRemoveServiceCharge();
                } else if (SupervisorPINTag == TAG_SPV_PIN_CHANGE_SERVICE_CHARGE) {
                    ShowChangeServiceChargeDialog();
                } else if (SupervisorPINTag == TAG_SPV_PIN_PRINT_CHECK) {
                    PrintCheck(true);
                }  else if(SupervisorPINTag == TAG_SPV_PIN_RELOAD_SELF_ORDER)
                {
                    SelfOrderProceedReceivePayment();
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_ORDER_REDEEMPOINT)
                {
                    ShowRedeemPointView(true);
                }
                else if(SupervisorPINTag == TAG_SPV_PIN_ORDER_ITEM_REDEEMPOINT)
                {
                    ShowRedeemPointView(true);
                }
            }
            else
            {
                // On a mismatch, the tag is left unchanged, so the next entry is checked for the
                // same pending action.
                showError(Properties.Resources.invalid_supervisor_pin);
                // Clears the entered digits so the next attempt starts from an empty pad.
                PassKeyPadText = null;
            }
        }

        /// <summary>
        /// Resets IsRefferal on every open. Stores that hide the customer list go straight to the
        /// search-by-code flow. Other stores close the order item panel and open the online
        /// customer list, loading customers with both flags set.
        /// </summary>
        public void ShowCustomerView(object parameter)
        {
            IsRefferal = false;
            if(Store.HideCustomerList)
            {
                ShowSearchCustomerByCode();
            }
            else
            {
                IsOpenOrderItemView = false;
                IsOpenCustomerView = true;
                IsCustomerOnline = true;
                LoadCustomers(true, true);
            }
        }

        /// <summary>
        /// Fetches the customer's point balance and redeem options from the server, stores the
        /// balance on the order, and then shows either the options dialog or the redeem form. It is
        /// async void, so any exception thrown after the await is not caught here.
        /// </summary>
        private async void ShowRedeemPointView(object parameter)
        {
            if (SalesOrder == null)
                return;

            // A CustomerId of 0 means the order has no customer, so there are no points to look
            // up.
            if (SalesOrder.CustomerId == 0)
                return;
            
            LoadingText = Properties.Resources.loading_customer_points_;
            MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
            // The loading dialog cannot be dismissed by clicking away while the request runs.
            MainViewModel.IsDialogCloseOnClickAway = false;
            MainViewModel.IsDialogOpen = true;

            RestClient client = new RestSharp.RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));

            RestRequest request = new RestSharp.RestRequest(GlobalVars.GetApiUrlPathV4("customer/checkpointwithoptions"), Method.POST);
            // The request carries the bearer token, the user id, the order's customer id and this
            // machine's unique number as device_id.
            request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
            request.AddParameter("uid", User.Id);
            request.AddParameter("customer_id", SalesOrder.CustomerId);
            request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
            IRestResponse<CustomerPointResult> response = await client.ExecuteTaskAsync<CustomerPointResult>(request);

            // The loading dialog closes before any result is handled, so an error message or the
            // next dialog replaces it.
            MainViewModel.IsDialogOpen = false;
            // When no result object arrives, the transport error message is shown if there was an
            // exception; otherwise a generic connection error is shown.
            if (response.Data == null)
            {
                if (response.ErrorException != null)
                    showError(response.ErrorMessage);
                else
                    showError(Properties.Resources.error_connect_to_server);
                return;
            }
            // A non-empty Error string from the server aborts the flow before any options or
            // points are stored.
            if (response.Data.Error != null && response.Data.Error.Length > 0)
            {
                showError(response.Data.Error);
                return;
            }

            // The list is rebuilt on every call. An entry with Id 0 always comes first, and the
            // server's options are appended after it.
            RedeemOptions.Clear();
            RedeemOptions.Add(new RedeemOption { Id = 0 });
            if (response.Data.RedeemOptions != null)
                if (response.Data.RedeemOptions.Count > 0)
                {
                    foreach (RedeemOption redeemOption in response.Data.RedeemOptions)
                        RedeemOptions.Add(redeemOption);
                }

            // The order is replaced with the object DataAccess returns after the balance points
            // are applied. The view is then refreshed with false.
            SalesOrder = DataAccess.Instance.UpdateCustomerPoints(Store, SalesOrder, response.Data.BalancePoints);
            RefreshOrderView(false);

            // A count above 1 means the server returned at least one option. For example, two
            // server options give a count of 3 and open the options dialog. No options give a
            // count of 1 and go straight to the redeem form.
            if (RedeemOptions.Count > 1)
            {
                MainViewModel.DialogView = new RedeemPointOptionsDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
            else
            {
                ShowRedeemPointsFormDialog();
            }
            
        }

        /// <summary>
        /// A non-null parameter replaces the selected transaction; a null parameter reuses the
        /// previous selection. Builds display rows from the transaction's sales order, or from its
        /// return when there is no sales order.
        /// </summary>
        public void OpenCustomerHistoryItemView(object parameter)
        {
            if (parameter != null)
                SelCustomerTransactionDTO = (TransactionDTO)parameter;

            // With no selection at all, the row list is not cleared and keeps its previous
            // contents.
            if (SelCustomerTransactionDTO != null)
            {
                CustomerOrderItemDTOs.Clear();

                // The sales order takes precedence; return items are read only when the
                // transaction has no sales order.
                if (SelCustomerTransactionDTO.SalesOrder != null)
                {
                    if (SelCustomerTransactionDTO.SalesOrder.ActiveOrderItems != null)
                    {
                        foreach (SalesOrderItem item in SelCustomerTransactionDTO.SalesOrder.ActiveOrderItems)
                        {
                            // Rows read "qty x name", with " - variant" added when the variant
                            // name is non-empty. For example, quantity 2 of Tea, variant Large,
                            // gives "2x Tea - Large" with price "@" followed by FPrice.
                            string itemName = string.Format("{0}x {1}", item.FQty, item.ItemName);
                            if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                                itemName = string.Format("{0}x {1} - {2}", item.FQty, item.ItemName, item.ItemVariantName);
                            CustomerOrderItemDTOs.Add(new OrderItemDTO
                            {
                                ItemName = itemName,
                                FPrice = string.Format("@{0}", item.FPrice)
                            });
                        }
                    }
                }
                else if (SelCustomerTransactionDTO.SalesReturn != null)
                {
                    if (SelCustomerTransactionDTO.SalesReturn.ReturnItems != null)
                    {
                        foreach (SalesReturnItem item in SelCustomerTransactionDTO.SalesReturn.ReturnItems)
                        {
                            string itemName = string.Format("{0}x {1}", item.FQty, item.ItemName);
                            if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                                itemName = string.Format("{0}x {1} - {2}", item.FQty, item.ItemName, item.ItemVariantName);
                            CustomerOrderItemDTOs.Add(new OrderItemDTO
                            {
                                ItemName = itemName,
                                FPrice = string.Format("@{0}", item.FPrice)
                            });
                        }
                    }
                }
            }


            // The panel opens whether or not a transaction was selected.
            IsOpenCustomerHistoryItemView = true;
        }

        public void CloseCustomerHistoryItemView(object parameter)
        {
            IsOpenCustomerHistoryItemView = false;
        }

        public void CloseCustomerView(object parameter)
        {
            IsOpenCustomerView = false;
        }

        
    
        /// <summary>
        /// Opens the table layout on its first layout, loading layouts from storage only when the
        /// cached list is empty. With no layouts, it falls back to the guest-count dialog. The
        /// guest count starts at the order's TotalGuest when that is above zero, otherwise at 1;
        /// for example, an order with 4 guests shows 4, and no order shows 1.
        /// </summary>
        private void ShowRestoLayoutView(object parameter)
        {
            SelRestoLayout = null;
            if (RestoLayouts.Count == 0)
                LoadRestoLayouts();
            if (RestoLayouts.Count > 0)
            {
                IsOpenRestoLayoutView = true;
                SelectRestoLayout(RestoLayouts[0]);
            }
            else
            {
                TotalGuest = 1;
                if (SalesOrder != null && SalesOrder.TotalGuest > 0)
                {
                    TotalGuest = SalesOrder.TotalGuest;
                }
                MainViewModel.DialogView = new TotalGuestFormDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
                // The return skips the local held-order reload, which only matters when a layout
                // is drawn.
                return;
            }
            
            // In local-server mode, held orders are reloaded so the tables show their current
            // order state.
            if(StoreInfo.LocalServerActivated)
                LoadLocalHeldOrders(true);
        }

        /// <summary>
        /// Does nothing unless the local server is active.
        /// </summary>
        private void RefreshRestoLayoutView(object parameter)
        {
            if (StoreInfo.LocalServerActivated)
                LoadLocalHeldOrders(true);
        }

        /// <summary>
        /// Runs the action chosen for SelRestoLayoutItem, which ShowRestoLayoutItemActionDialog
        /// sets. The parameter must be a RestoLayoutItemAction; a wrong type throws in the cast and
        /// is reported through the catch.
        /// </summary>
        private void SelectRestoLayoutItemAction(object parameter)
        {
            try
            {
                RestoLayoutItemAction action = (RestoLayoutItemAction)parameter;
                MainViewModel.IsDialogOpen = false;
                if (action.Type == RestoLayoutItemActionType.SIT_HERE)
                {
                    // SIT_HERE opens the guest-count dialog, starting at the order's guest count
                    // when positive, else 1.
                    TotalGuest = 1;
                    if (SalesOrder != null && SalesOrder.TotalGuest > 0)
                    {
                        TotalGuest = SalesOrder.TotalGuest;
                    }
                    MainViewModel.DialogView = new TotalGuestFormDialogView { DataContext = this };
                    MainViewModel.IsDialogCloseOnClickAway = true;
                    MainViewModel.IsDialogOpen = true;
                }
                else if (action.Type == RestoLayoutItemActionType.BLOCK)
                {
                    // Block and unblock go to the local server when it is active. Otherwise they
                    // write to local storage and re-select the current layout so the table's new
                    // state is redrawn.
                    if (StoreInfo.LocalServerActivated)
                    {
                        PostingBlockTable(SelRestoLayoutItem, true);
                    }
                    else
                    {
                        DataAccess.Instance.BlockTable(SelRestoLayoutItem);
                        SelectRestoLayout(SelRestoLayout);
                    }
                }
                else if (action.Type == RestoLayoutItemActionType.UNBLOCK)
                {
                    if (StoreInfo.LocalServerActivated)
                    {
                        PostingBlockTable(SelRestoLayoutItem, false);
                    }
                    else
                    {
                        DataAccess.Instance.UnblockTable(SelRestoLayoutItem);
                        SelectRestoLayout(SelRestoLayout);
                    }
                }
                else if (action.Type == RestoLayoutItemActionType.PAY)
                {
                    PayOrderByTable();
                }
                else if (action.Type == RestoLayoutItemActionType.CHANGE_TABLE)
                {
                    ShowOrderForChangeTable();
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Collects the held orders sitting on the selected table and shows them so one can be
        /// moved to another table. Does nothing when no table is selected.
        /// </summary>
        private void ShowOrderForChangeTable()
        {
            try
            {
                if (SelRestoLayoutItem == null)
                {
                    return;
                }

                HeldOrdersByTable.Clear();
                decimal totalOrderAmount = 0;
                if (StoreInfo.LocalServerActivated)
                {
                    foreach (HeldOrderDTO heldOrderDTO in LocalHeldOrders)
                    {
                        // In local-server mode, held orders without a SalesOrder are skipped.
                        // Tables match only when TableNo equals the layout item's Name exactly.
                        if (heldOrderDTO.SalesOrder != null && string.Equals(heldOrderDTO.SalesOrder.TableNo, SelRestoLayoutItem.Name))
                        {
                            HeldOrdersByTable.Add(heldOrderDTO);
                            totalOrderAmount += heldOrderDTO.SalesOrder.OrderAmount;
                        }
                    }
                }
                else
                {
                    // Without the local server, the held orders for the table come from local
                    // storage and are wrapped as HeldOrderDTOs.
                    List<SalesOrder> salesOrders = DataAccess.Instance.GetHeldOrdersByTable(Store.Id, SelRestoLayoutItem.Name);
                    foreach (SalesOrder salesOrder in salesOrders)
                    {
                        HeldOrdersByTable.Add(HeldOrderDTO.ConvertFrom(salesOrder));
                        totalOrderAmount += salesOrder.OrderAmount;
                    }
                }

                DialogTitle = Properties.Resources.select_order;
                MainViewModel.DialogView = new HeldOrdersForChangeTableDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = true;
                MainViewModel.IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Saves the selected table and TotalGuest onto the current order. The table name is an
        /// empty string when no layout item is selected, as in the no-layout guest-count fallback.
        /// On an exception, the error is shown and the layout view and dialog stay open.
        /// </summary>
        private void UpdateTableNoAndTotalGuest(object parameter)
        {
            try
            {
                string tableNo = "";
                if (SelRestoLayoutItem != null)
                    tableNo = SelRestoLayoutItem.Name;
                // SetTableNo returns the updated order, which replaces SalesOrder before the
                // refresh.
                SalesOrder = DataAccess.Instance.SetTableNo(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, tableNo, TotalGuest);
                RefreshOrderView(true);
                CloseRestoLayoutView(null);
                MainViewModel.IsDialogOpen = false;
            }
            catch (Exception ex)
            {
                showError(ex.Message); 
            }
        }

        /// <summary>
        /// Does nothing until StoreInfo is loaded. Held orders are loaded before the dialog opens,
        /// so the list is filled when it appears.
        /// </summary>
        private void ShowHeldOrdersDialog(object parameter)
        {
            if (StoreInfo == null)
                return;

            LoadHeldOrders();
            MainViewModel.DialogView = new HeldOrderDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Sums OrderAmount over the local held orders, skipping entries with no SalesOrder, and
        /// puts the total in the dialog title. For example, orders of 10 and 15.5 give the currency
        /// symbol, then 25.5 formatted by NumberFormat, then the select-order text.
        /// </summary>
        private void ShowLocalHeldOrdersDialog(object parameter)
        {
            decimal _TotalHeldOrder = 0;
            if (LocalHeldOrders != null)
            {
                foreach (HeldOrderDTO heldOrder in LocalHeldOrders)
                {
                    if (heldOrder.SalesOrder != null)
                    {
                        _TotalHeldOrder += heldOrder.SalesOrder.OrderAmount;
                    }
                }
            }
            LocalHeldOrderTitle = string.Format("{0} {1} - {2}", Store.CurrencySymbol, NumberFormat.ToString(_TotalHeldOrder), Properties.Resources.select_order);
            // Runs the search with a null parameter before the dialog opens.
            SearchLocalHeldOrders(null);
            MainViewModel.DialogView = new LocalHeldOrderDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// A non-null parameter becomes the selection; null reuses SelHeldOrder. The order is
        /// reloaded in full from storage by id rather than taken from the DTO. Discount vouchers
        /// and stock units are then rechecked before the order is shown.
        /// </summary>
        private void SelectHeldOrder(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelHeldOrder = (HeldOrderDTO)parameter;
                }
                
                if (SelHeldOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                if (SelHeldOrder.SalesOrder != null)
                {
                    SalesOrder = DataAccess.Instance.GetSalesOrderById(SelHeldOrder.SalesOrder.Id, true, false);
                    ValidItemDiscountVouchers(false);
                    ValidateStockUom(false);
                    // Clears the selected item and closes the item panel, so nothing from the
                    // previous order stays selected.
                    SalesOrderItem = null;
                    IsOpenOrderItemView = false;
                    RefreshOrderView(true);

                    // Loyalty points take precedence; the deposit is loaded only for stores
                    // without points that have deposits activated.
                    if (Store.WithLpoint)
                    {
                        LoadCustomerPoints(true);
                    }
                    else if (Store.DepositActivated)
                    {
                        LoadCustomerDeposit(null);
                    }
                }
                else
                {
                    // A held entry with no SalesOrder triggers a reload of the local held orders,
                    // in local-server mode only.
                    if (StoreInfo.LocalServerActivated)
                    {
                        LoadLocalHeldOrders(false, true);
                    }
                }
            } catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Stores the chosen order and moves on to the table list. Returns quietly when neither the
        /// parameter nor an earlier selection gives an order.
        /// </summary>
        private void SelectHeldOrderForChangeTable(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelHeldOrderForChangeTable = (HeldOrderDTO)parameter;
                }

                if (SelHeldOrderForChangeTable == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                ShowChangeTableDialog(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Needs SelHeldOrderForChangeTable. The table name list is filled from the store's active
        /// layout items only when it is empty, so later calls reuse the cached names.
        /// </summary>
        private void ShowChangeTableDialog(object parameter)
        {
            if (SelHeldOrderForChangeTable == null)
            {
                return;
            }

            if (RestoTables.Count == 0)
            {
                List<RestoLayoutItem> restoLayoutItems = DataAccess.Instance.GetActiveRestoLayoutItemsByStoreId(Store.Id);
                if (restoLayoutItems != null)
                {
                    foreach (RestoLayoutItem item in restoLayoutItems)
                    {
                        RestoTables.Add(item.Name);
                    }
                }
            }

            MainViewModel.DialogView = new RestoTableDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        /// <summary>
        /// The parameter is the target table name. The switch-table slip is printed and awaited
        /// before the table is changed. This method is async void, so any exception raised after
        /// the await is not caught here.
        /// </summary>
        private async void SelectChangeTable(object parameter)
        {
            try
            {
                if (parameter == null)
                {
                    return;
                }

                if (SelHeldOrderForChangeTable == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                var tableNo = (string)parameter;

                await PrintSwitchTable(SelHeldOrderForChangeTable.SalesOrder, tableNo);
                
                if (StoreInfo.LocalServerActivated)
                {
                    // In local-server mode the change is posted to the local server, and no local
                    // reload follows here.
                    PostingChangeTable(SelHeldOrderForChangeTable.SalesOrder.Id, tableNo);
                }
                else
                {
                    // Reloads the moved order and writes the new table to storage.
                    SalesOrder _SalesOrder = DataAccess.Instance.GetSalesOrderById(SelHeldOrderForChangeTable.SalesOrder.Id, false, false);
                    DataAccess.Instance.SetTableNo(_SalesOrder, tableNo);
                    // If the moved order is the one open on screen, it is reloaded so the new
                    // table shows. With no open order, the null-conditional makes the ids unequal.
                    if (_SalesOrder.Id == SalesOrder?.Id)
                        SalesOrder = DataAccess.Instance.GetSalesOrderById(_SalesOrder.Id);
                    // Held orders and the current layout are refreshed so both reflect the move.
                    LoadHeldOrders();
                    SelectRestoLayout(SelRestoLayout);
                }
                
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Takes an order held on the local server into this terminal, replacing any local copy of
        /// it.
        /// </summary>
        private void SelectLocalHeldOrder(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelLocalHeldOrder = (HeldOrderDTO)parameter;
                }

                if (SelLocalHeldOrder == null)
                {
                    return;
                }

                MainViewModel.IsDialogOpen = false;
                if (SelLocalHeldOrder.SalesOrder != null)
                {
                    // Delete before apply to prevent double copy
                    SalesOrder _SalesOrder = DataAccess.Instance.GetSalesOrderById(SelLocalHeldOrder.SalesOrder.Id, true, false);
                    // A local copy with a PaymentModeId above 0 counts as paid. The load is
                    // aborted and the copy is left in place.
                    if (_SalesOrder != null && _SalesOrder.PaymentModeId > 0)
                    {
                        showError(string.Format("{0} - {1}", _SalesOrder.OrderNo, Properties.Resources.error_local_order_has_been_paid));
                        return;
                    }
                    
                    // The local copy is removed before either path below, including the
                    // pessimistic path.
                    if(_SalesOrder != null)
                        DataAccess.Instance.DeleteSalesOrder(_SalesOrder);

                    // In pessimistic order mode, the order is handed to AckLoadedOrder and is not
                    // saved here.
                    if (Store.RestoPessimisticOrder)
                    {
                        AckLoadedOrder(SelLocalHeldOrder.SalesOrder);
                        return;
                    }

                    // Saves the local server's version of the order and makes it the current
                    // order.
                    SalesOrder = DataAccess.Instance.SaveSalesOrderFromLocal(Store, User, MacAddress.GetPCUniqueNo(), SelLocalHeldOrder.SalesOrder);
                    
                    // An order that is already paid is not kept open for editing; both the order
                    // and the selected item are cleared.
                    if (SalesOrder != null && SalesOrder.IsPaid)
                    {
                        SalesOrder = null;
                        SalesOrderItem = null;
                    }

                    RefreshOrderView(true);
                    // Points or deposit are loaded as in SelectHeldOrder: points first, otherwise
                    // the deposit.
                    if (Store.WithLpoint)
                    {
                        LoadCustomerPoints(true);
                    }
                    else if (Store.DepositActivated)
                    {
                        LoadCustomerDeposit(null);
                    }
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        private void ShowRestoLayoutDialog(object parameter)
        {
            MainViewModel.DialogView = new RestoLayoutDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        private void CloseRestoLayoutView(object parameter)
        {
            IsOpenRestoLayoutView = false;
        }

        /// <summary>
        /// The parameter must be a RestoLayoutItem. The dialog opens before its action list is
        /// filled, and the list is rebuilt on every call. A blocked table with no order offers only
        /// UNBLOCK. A table with an order offers SIT_HERE, PAY and CHANGE_TABLE, whether or not it
        /// is blocked. A free table offers SIT_HERE and BLOCK.
        /// </summary>
        private void ShowRestoLayoutItemActionDialog(object parameter)
        {
            SelRestoLayoutItem = (RestoLayoutItem)parameter;
            MainViewModel.DialogView = new RestoLayoutItemActionDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
            RestoLayoutItemActions.Clear();
            if ((SelRestoLayoutItem.IsBlocked) && !SelRestoLayoutItem.HasOrder)
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.UNBLOCK });
            else if (SelRestoLayoutItem.HasOrder)
            {
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.SIT_HERE });
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.PAY });
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.CHANGE_TABLE });
            }
            else
            {
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.SIT_HERE });
                RestoLayoutItemActions.Add(new RestoLayoutItemAction { Type = RestoLayoutItemActionType.BLOCK });
            }
                
        }

        /// <summary>
        /// A null parameter keeps the previously selected group. The dialog is closed and products
        /// are reloaded.
        /// </summary>
        private void SelectProductGroup(object parameter)
        {
            if (parameter != null)
                SelProductGroupDTO = (ProductGroupDTO)parameter;
            MainViewModel.IsDialogOpen = false;
            LoadProducts(true, true);
        }

        /// <summary>
        /// Runs a chain of guards before anything is added, each returning early: the block check,
        /// the pending-order rule, the required customer and the required table. The guards pass on
        /// to ProceedSelectProduct only when all of them clear. It is async void, but exceptions
        /// are caught here and shown.
        /// </summary>
        private async void SelectProduct(object parameter)
        {
            try
            {
                if (parameter != null)
                    SelProductDTO = (ProductDTO)parameter;

                bool IsBlockAction = await BlockAction();
                if (IsBlockAction)
                {
                    return;
                }

                // When the store forbids pending orders, any held order blocks starting a new one.
                if (Store.DisallowedPendingOrder && HeldOrderCount > 0)
                {
                    showWarning(Properties.Resources.please_complete_previous_order_before_start_new_order);
                    return;
                }

                // With a customer required and no order yet, the customer view opens instead of
                // adding the product.
                if (Store.PosCustomerRequired && SalesOrder == null)
                {
                    ShowCustomerView(null);
                    showWarning(Properties.Resources.please_select_cutomer_before_add_item);
                    return;
                }

                if (Store.RestoMode && Store.SelectTableRequired && Store.IsNotBasic)
                {
                    // The table rule applies only in resto mode with table selection required and
                    // a non-basic store. It triggers when there is no order yet, or when the
                    // order's Remark is exactly "DINE-IN" with an empty or null TableNo. For
                    // example, a "DINE-IN" order with TableNo "" opens the layout, while any other
                    // Remark passes.
                    if (SalesOrder == null || (SalesOrder.Remark != null && SalesOrder.Remark.Equals("DINE-IN") && (SalesOrder.TableNo == null || SalesOrder.TableNo.Length == 0)))
                    {
                        ShowRestoLayoutView(null);
                        showWarning(MelbeZa.Properties.Resources.please_select_table_before_add_item);
                        return;
                    }
                }
                MainViewModel.IsDialogOpen = false;
                ProceedSelectProduct();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Routes SelProductDTO one of four ways. A product with variants opens the variant dialog.
        /// A DTO that is itself a variant loads that variant and its parent product. A combo is
        /// added as a combo. Anything else is a plain product. Products ordered with serials get a
        /// new order item opened in the item view instead of being added directly.
        /// </summary>
        private void ProceedSelectProduct()
        {
            if (SelProductDTO.HasVariant)
            {
                ShowProductVariantDialog();
            }
            else if (SelProductDTO.ProductVariant != null)
            {
                SelProductCombo = null;
                // In this branch the DTO's Id is a variant id, and the parent product is found
                // through the variant's ProductId.
                SelProductVariant = DataAccess.Instance.GetProductVariantById(SelProductDTO.Id);
                SelProduct = DataAccess.Instance.GetProductById(SelProductVariant.ProductId);
                if (SelProduct != null)
                {
                    SelProductCombo = null;
                    
                    if (SelProduct.OrderWithSerial)
                    {
                        SalesOrderItem = DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), SelProduct, SelProductVariant);
                        ShowOrderItemView(SalesOrderItem);
                    }
                    else
                    {
                        // Quantity starts at 1, but stock can lower it. When the store forbids
                        // selling without stock and the product tracks inventory, a free stock
                        // (StockQty minus HoldQty) between 0 and 1 becomes the quantity. For
                        // example, stock 5.3 with 5 held gives 0.3. Free stock of 0 or less, or of
                        // 1 or more, leaves the quantity at 1.
                        decimal quantity = 1;

                        if (Store.DisallowSellNoStock && SelProduct.TrackInventory)
                        {
                            decimal remainingQty = SelProductVariant.StockQty - SelProductVariant.HoldQty;
                            if (remainingQty > 0 && remainingQty < quantity)
                            {
                                quantity = remainingQty;
                            }
                        }

                        // Variant lines pass an empty serial string; the plain product path passes
                        // the product's Serials. The last argument is false here and true on the
                        // barcode path.
                        ValidateAndAddOrderItemByProduct(SelProduct, SelProductVariant, quantity, "", false);
                    }

                }
            }
            else if (SelProductDTO.IsCombo)
            {
                // A combo clears the single product and variant selection and is always added with
                // quantity 1, with no stock clamp.
                SelProductCombo = DataAccess.Instance.GetProductComboById(SelProductDTO.Id);
                SelProduct = null;
                SelProductVariant = null;
                if (SelProductCombo != null)
                {
                    decimal quantity = 1;
                    ValidateAndAddOrderItemByProductCombo(SelProductCombo, quantity, false);
                }
            }
            else
            {
                SelProduct = DataAccess.Instance.GetProductById(SelProductDTO.Id);
                SelProductVariant = null;
                SelProductCombo = null;
                if (SelProduct != null)
                {

                    if (SelProduct.OrderWithSerial)
                    {
                        SalesOrderItem = DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), SelProduct, SelProductVariant);
                        ShowOrderItemView(SalesOrderItem);
                    }
                    else
                    {
                        decimal quantity = 1;

                        if (Store.DisallowSellNoStock && SelProduct.TrackInventory)
                        {
                            // Plain products clamp against the product's own stock and hold
                            // figures rather than a variant's.
                            decimal remainingQty = SelProduct.StockQty - SelProduct.HoldQty;
                            if (remainingQty > 0 && remainingQty < quantity)
                            {
                                quantity = remainingQty;
                            }
                        }

                        ValidateAndAddOrderItemByProduct(SelProduct, null, quantity, SelProduct.Serials, false);
                    }
                }
            }
        }

        /// <summary>
        /// Called from the variant dialog. The parent product is loaded from SelProductDTO.Id, so
        /// SelectProduct must have set that DTO first. The serial and stock-clamp rules match
        /// ProceedSelectProduct, using the chosen variant's stock.
        /// </summary>
        private void SelectProductVariant(object parameter)
        {
            try
            {
                if (parameter != null)
                    SelProductVariant = (ProductVariant)parameter;
                MainViewModel.IsDialogOpen = false;
                SelProduct = DataAccess.Instance.GetProductById(SelProductDTO.Id);
                if (SelProduct != null)
                {
                    SelProductCombo = null;
                    
                    if (SelProduct.OrderWithSerial)
                    {
                        SalesOrderItem = DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), SelProduct, SelProductVariant);
                        ShowOrderItemView(SalesOrderItem);
                    }
                    else
                    {
                        decimal quantity = 1;

                        if (Store.DisallowSellNoStock && SelProduct.TrackInventory)
                        {
                            decimal remainingQty = SelProductVariant.StockQty - SelProductVariant.HoldQty;
                            if (remainingQty > 0 && remainingQty < quantity)
                            {
                                quantity = remainingQty; 
                            }
                        }

                        ValidateAndAddOrderItemByProduct(SelProduct, SelProductVariant, quantity, "", false);
                    }
                }
                
            }
            catch(Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Acts on the current SalesOrderItem. A variant with a positive Id replaces the free
        /// item's variant. An Id of 0 or less sends the item to the void-item dialog instead.
        /// </summary>
        private void SelectFreeProductVariant(object parameter)
        {
            try
            {
                if (parameter != null)
                    SelProductVariant = (ProductVariant)parameter;
                MainViewModel.IsDialogOpen = false;
                if (SelProductVariant.Id > 0)
                {
                    SalesOrder = DataAccess.Instance.UpdateFreeOrderItemVariant(User, Store, SalesOrder, SalesOrderItem, SelProductVariant);
                    RefreshOrderView(false);
                }
                else
                {
                    ShowVoidOrderItemDialog(null);
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }


        /// <summary>
        /// A null parameter reapplies the previous SelServedBy. The order is replaced with the one
        /// returned by SetServedBy and then refreshed.
        /// </summary>
        private void SelectServedBy(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    SelServedBy = (ServedBy)parameter;
                }
                MainViewModel.IsDialogOpen = false;
                SalesOrder = DataAccess.Instance.SetServedBy(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelServedBy);
                RefreshOrderView(true);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// The parameter must be a string or null; another type throws in the cast.
        /// </summary>
        public void SearchProduct(object parameter)
        {
            SearchText = (string)parameter;
            LoadProducts(true, true);
        }

        /// <summary>
        /// Adds the scanned item. SKUs are looked up in a fixed order: active combo, then active
        /// product, then active variant, and the first match wins. For example, a code matching
        /// both a combo and a product adds the combo. A BarcodeQty of 0 is treated as 1.
        /// </summary>
        private void SearchBarcode(object parameter)
        {
            try
            {
                // An empty or null barcode does nothing.
                if (Barcode == null || Barcode.Length == 0)
                    return;

                if(BarcodeQty == 0)
                    BarcodeQty = 1;

                SelProduct = null;
                // Search on product combo first
                SelProductCombo = DataAccess.Instance.GetActiveProductComboBySKU(Store.Id, Barcode);
                if (SelProductCombo != null)
                {
                    ValidateAndAddOrderItemByProductCombo(SelProductCombo, BarcodeQty, true);
                }
                else
                {
                    // Search on product
                    SelProduct = DataAccess.Instance.GetActiveProductBySKU(Store.Id, Barcode);
                    if (SelProduct != null)
                    {
                        SelProductVariant = null;

                        if (SelProduct.OrderWithSerial)
                        {
                            SalesOrderItem = DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), SelProduct, SelProductVariant);
                            ShowOrderItemView(SalesOrderItem);
                        }
                        else
                            ValidateAndAddOrderItemByProduct(SelProduct, SelProductVariant, BarcodeQty, null, true);
                    }
                    else
                    {
                        // Only when no combo or product matches is the code tried as a variant
                        // SKU, whose parent product must also exist.
                        SelProductVariant = DataAccess.Instance.GetActiveProductVariantBySKU(Store.Id, Barcode);
                        if (SelProductVariant == null)
                        {
                            // When nothing matches, the barcode is cleared but BarcodeQty is not
                            // reset, because this return skips the reset at the end.
                            ShowAlert("Barcode", Barcode + " - " + Properties.Resources.item_not_found);
                            Barcode = "";
                            return;
                        }

                        SelProduct = DataAccess.Instance.GetProductById(SelProductVariant.ProductId);
                        if (SelProduct == null)
                        {
                            ShowAlert("Barcode", Barcode + " - " + Properties.Resources.item_not_found);
                            Barcode = "";
                            return;
                        }

                        if (SelProduct.OrderWithSerial)
                        {
                            SalesOrderItem = DataAccess.Instance.InstantiateOrderItemByProduct(Store, MacAddress.GetPCUniqueNo(), SelProduct, SelProductVariant);
                            ShowOrderItemView(SalesOrderItem);
                        }
                        else
                            ValidateAndAddOrderItemByProduct(SelProduct, SelProductVariant, BarcodeQty, null, true);
                    }
                }
                // After a handled scan, the quantity returns to 1 and the barcode is cleared,
                // ready for the next scan. The exception path skips this reset.
                BarcodeQty = 1;
                Barcode = "";
            }
            catch(Exception ex)
            {
                showError(ex.Message);
            }
        }
    }
}
