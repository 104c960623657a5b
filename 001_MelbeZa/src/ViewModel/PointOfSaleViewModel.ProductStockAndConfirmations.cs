/*
 * Checks stock for products being added to or edited in the current sale, and carries out the
 * actions that the point-of-sale's confirmation and alert dialogs ask about. The stock check adds
 * up how much of a product the current order and every held order already use: directly, as a
 * sub-product of a line, or as a material of another product. When the store forbids selling
 * without stock, it compares that total against the product's stock. All dialogs share one slot on
 * MainViewModel: each Show method sets DialogView, fills the title and message fields and opens
 * it, and the matching Proceed handler closes it and acts on the tag or answer. The file also
 * takes results from the EDC card terminal and loads pages of self-order transactions from the
 * server.
 */
using Microsoft.PointOfService;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using RestSharp;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using Binding = System.Windows.Data.Binding;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Returns a filled ValidateStock only when it finds a shortage and the store blocks
        /// selling without stock. It returns null when stock is enough, when
        /// Store.DisallowSellNoStock is false, or when product.Id is 1 or less. The requested qty
        /// is added on top of what the current order and all held orders already take, so repeated
        /// adds of the same product are checked against a running total.
        /// </summary>
        private ValidateStock? ValidateProductStock(Product product, decimal qty, UOM? unit = null)
        {
            // A missing unit falls back to the unit chosen in the UOM combo box. The unit can
            // still be null after this, and that decides which stock comparison runs further down.
            if (unit == null)
                unit = UomComboxSelected;

            var validateStock = new ValidateStock();

            if (product.Id > 1)
            {
                ProductVariant? productVariant = null;
            
                // With UOM enabled, qty is converted to base units through the unit's converter,
                // and a null unit counts as 1. Example: qty 2 of a unit with DecimalConverter 12
                // gives itemQty 24.
                decimal uomQty = Store.IsUomEnabled ? (unit?.DecimalConverter ?? 1) : 1;
                decimal itemQty = qty * uomQty;
                // itemQtyDisplay collects only quantities already placed in orders, not the new
                // qty, so the shortage message can show how much remains after what is already in
                // the cart.
                decimal itemQtyDisplay = 0;
                if (SalesOrder != null && SalesOrder.ActiveOrderItems != null)
                {
                    foreach (var item in SalesOrder.ActiveOrderItems)
                    {
                        // A line that sells the product itself adds its Qty times its own
                        // converter; for example, Qty 3 at converter 6 adds 18.
                        if (item.ProductId == product.Id)
                        {
                            decimal itemUomQty = Store.IsUomEnabled ? item.Converter : 1;
                            decimal lineQty = item.Qty * itemUomQty;
                            itemQty += lineQty;
                            itemQtyDisplay += lineQty;
                        }
                        // Sub-products of a line are also scaled by the parent line's quantity:
                        // parent Qty 2 with a sub-item Qty 3 and converter 1 adds 6.
                        if (item.OrderItemProducts.Any())
                        {
                            foreach (var subItem in item.OrderItemProducts)
                            {
                                if (productVariant != null)
                                {
                                    if (subItem.ProductVariantId == productVariant.Id)
                                    {
                                        decimal itemUomQty = Store.IsUomEnabled ? subItem.Converter : 1;
                                        decimal lineQty = item.Qty * subItem.Qty * itemUomQty;
                                        itemQty += lineQty;
                                        itemQtyDisplay += lineQty;
                                    }
                                }
                                else if (subItem.ProductId == product.Id)
                                {
                                    decimal itemUomQty = Store.IsUomEnabled ? subItem.Converter : 1;
                                    decimal lineQty = item.Qty * subItem.Qty * itemUomQty;
                                    itemQty += lineQty;
                                    itemQtyDisplay += lineQty;
                                }
                            }
                        }
                        // Any product in the order may list this product as a material. Each such
                        // line uses item.Qty times the material quantity, and no unit converter is
                        // applied to it.
                        if (item.ProductId > 0)
                        {
                            // A product lookup runs for every line that has a product id, each
                            // time the check runs.
                            var orderProduct = DataAccess.Instance.GetProductById(item.ProductId);
                            var productExtra = orderProduct?.ExtraDeserialize;
                            if (productExtra != null && productExtra.Materials != null && productExtra.Materials.Count > 0)
                            {
                                foreach (var productMaterial in productExtra.Materials)
                                {
                                    if (product.Id == productMaterial.MaterialProductId)
                                    {
                                        decimal materialQty = item.Qty * (decimal)productMaterial.Qty;
                                        itemQty += materialQty;
                                        itemQtyDisplay += materialQty;

                                    }
                                }
                            }
                        }
                    }
                }
                // Held orders are counted too, so stock parked in a held sale is not sold twice.
                // Unlike the current order, their lines always multiply by the stored Converter
                // whether or not UOM is enabled, and only their material usage is added to
                // itemQtyDisplay.
                if (HeldOrders != null && HeldOrders.Count > 0)
                {
                    foreach (var heldOrderDTO in HeldOrders)
                    {
                        if (heldOrderDTO.SalesOrder != null && heldOrderDTO.SalesOrder.ActiveOrderItems != null)
                        {
                            foreach (var item in heldOrderDTO.SalesOrder.ActiveOrderItems)
                            {
                                if (item.ProductId == product.Id)
                                {
                                    itemQty += item.Qty * item.Converter;
                                }
                                if (item.OrderItemProducts != null)
                                {
                                    foreach (var subItem in item.OrderItemProducts)
                                    {
                                        if (productVariant != null)
                                        {
                                            if (subItem.ProductVariantId == productVariant.Id)
                                            {
                                                itemQty += item.Qty * subItem.Qty * subItem.Converter;
                                            }
                                        }
                                        else if (subItem.ProductId == product.Id)
                                        {
                                            itemQty += item.Qty * subItem.Qty * subItem.Converter;
                                        }
                                    }
                                }
                                if (item.ProductId > 0)
                                {
                                    var orderProduct = DataAccess.Instance.GetProductById(item.ProductId);
                                    var productExtra = orderProduct?.ExtraDeserialize;
                                    if (productExtra != null && productExtra.Materials != null && productExtra.Materials.Count > 0)
                                    {
                                        foreach (var productMaterial in productExtra.Materials)
                                        {
                                            if ((productVariant != null && productVariant.Id == productMaterial.MaterialProductVariantId) ||
                                                (productVariant == null && product.Id == productMaterial.MaterialProductId))
                                            {
                                                decimal materialQty = item.Qty * (decimal)productMaterial.Qty;
                                                itemQty += materialQty;
                                                itemQtyDisplay += materialQty;

                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // All shortage detection sits inside this block, so a store that allows selling
                // without stock never gets a result from this method.
                if (Store.DisallowSellNoStock)
                {
                    if (product.TrackInventory)
                    {
                        // With a unit, the check uses StockReady in base units; without one, it
                        // uses StockQty minus HoldQty.
                        if (unit != null)
                        {
                            decimal stockReady = productVariant?.StockReady ?? product?.StockReady ?? decimal.Zero;
                            if (stockReady < itemQty)
                            {
                                // The quantity left is shown in the chosen unit: StockReady 30,
                                // itemQtyDisplay 6 and converter 12 give (30 - 6) / 12 = 2. The
                                // figure is negative when orders already exceed stock.
                                string sd = NumberFormat.ToString((stockReady - itemQtyDisplay) / unit.DecimalConverter);
                                string left = string.Format("{0} {1}", sd, unit.UomID);

                                validateStock.Title = string.Format("{0}", Properties.Resources.stock_not_enough);
                                validateStock.Error = string.Format("{0} - {1} {2} {3}", product.Name, productVariant?.Name, Properties.Resources.left, left);
                                validateStock.Message = string.Format("{0} - {1} {2} {3}.\n{4}", product.Name, productVariant?.Name, Properties.Resources.left, left, Properties.Resources.ignore_out_of_stock_info);
                                validateStock.IsShortage = true;
                            }
                        }
                        else if (product.StockQty - product.HoldQty < itemQty)
                        {
                            // On this path only Title and Message are filled and Error stays
                            // unset; the quantity shown comes from Positive applied to the
                            // available stock and itemQty.
                            validateStock.Title = string.Format("{0}", Properties.Resources.stock_not_enough);
                            validateStock.Message = string.Format("{0} {1} {2}.\n{3}", product.Name, Properties.Resources.left, NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, itemQty)), Properties.Resources.ignore_out_of_stock_info);
                            validateStock.IsShortage = true;
                        }
                    }
                    else
                    {
                        // Products that do not track inventory are checked through their materials
                        // instead. Any non-empty text returned counts as a shortage and becomes
                        // both Error and the start of Message.
                        string? s = ValidateProductMaterialByProduct(product, productVariant, itemQty);
                        if (s != null && s.Length > 0)
                        {
                            validateStock.Error = s;
                            validateStock.Message = string.Format("{0}.\n{1}", s, Properties.Resources.ignore_out_of_stock_info);
                            validateStock.IsShortage = true;
                        }

                    }
                }
                // When there is no shortage, the object built above is dropped and null is
                // returned.
                if (validateStock.IsShortage)
                    return validateStock;
            }

            return null;
        }

        /// <summary>
        /// Applies an edit from the order item view after a stock check by ValidateOrderItemStock.
        /// On a shortage it either blocks with an alert or, when the store allows selling without
        /// stock, leaves the update to a confirmation dialog. Only when there is no shortage is
        /// UpdateOrderItem called here with the given arguments.
        /// </summary>
        private void ValidateAndUpdateOrderItem(SalesOrderItem salesOrderItem, decimal price, decimal qty, decimal discountRate, decimal discountAmount, string serialNo, string notes, bool isTakeAway, bool close)
        {
            try
            {
                string error = "";
                string? title = null;
                // These defaults make a check that returns null behave as no shortage.
                string message = Properties.Resources.ignore_out_of_stock_info;
                bool isShortage = false;

                var validate = ValidateOrderItemStock(salesOrderItem, qty);
                if (validate != null)
                {
                    error = validate.Error;
                    title = validate.Title;
                    message = validate.Message;
                    isShortage = validate.IsShortage;
                }

                if (isShortage)
                {
                    if (Store.DisallowSellNoStock)
                    {
                        // The alert body is the title when one is set, otherwise the error text.
                        // If neither is set, no alert is shown, and in both cases nothing is
                        // updated.
                        if (title != null && title.Length > 0)
                        {
                            ShowAlert(Properties.Resources.stock_not_enough, title);
                        }
                        else if (error != null && error.Length > 0)
                        {
                            ShowAlert(Properties.Resources.stock_not_enough, error);
                        }
                    }
                    else
                    {
                        // The arguments of this call are not passed on. After confirmation,
                        // ProceedConfirmDialog rebuilds them from the edit fields and reads this
                        // flag to decide whether to close the item view.
                        OrderItemUpdateWithClose = close;
                        ShowConfirmationDialog(TAG_CONFIRM_UPDATE_ORDERITEM, Properties.Resources.stock_not_enough, message);
                    }
                }
                else
                {
                    // Decides what happens to the voucher already on the item before the update is
                    // sent.
                    if (SelItemDiscountVoucher != null)
                    {
                        decimal discount = NumberFormat.ToDecimal(OrderItemDiscount);

                        var itemDiscountVoucher = DataAccess.Instance.GetActiveDiscountVouchers(Store.Id).Where((v) => v.Id == SalesOrderItem.ExtraDeserialize.DiscountVoucherId).FirstOrDefault();


                        // The discount counts as manual if the item already says so. It also
                        // counts as manual if a non-zero entered discount differs from both the
                        // voucher's rate and its capped maximum amount.
                        bool voucherIsManual = salesOrderItem.IsVoucherManual;
                        if (!voucherIsManual && itemDiscountVoucher != null)
                        {
                            // A percentage entry is turned into a fraction to compare with
                            // DiscountRate: entering 10 gives 0.10, which counts as different from
                            // a 0.15 voucher.
                            decimal itemDiscount = OrderItemIsDiscountPct ? (discount / 100) : discount;
                            bool discountDiff = itemDiscount != itemDiscountVoucher.DiscountRate;
                            bool maxDiscDiff = itemDiscount != salesOrderItem.CalcMaxDiscount(itemDiscountVoucher.MaxDiscountAmount);
                            voucherIsManual = discount > 0 && discountDiff && maxDiscDiff;

                        }
                        // A manual discount is sent with an empty DiscountVoucher in place of the
                        // stored one.
                        if (voucherIsManual)
                            SelItemDiscountVoucher = new DiscountVoucher();

                        bool noDiscounting = discount == 0;
                        bool qtyChange = salesOrderItem.Qty != qty;

                        // Clearing the discount or changing the quantity removes the voucher
                        // entirely, even right after it was replaced above.
                        if (noDiscounting || qtyChange)
                            SelItemDiscountVoucher = null;
                    }

                    if (UomComboxSelected != null)
                    {
                        // The selected unit is copied into a new UOM object stored on the item.
                        SalesOrderItem.ExtraUom = new UOM
                        {
                            ID = UomComboxSelected.ID,
                            UomID = UomComboxSelected.UomID,
                            Converter = UomComboxSelected.Converter
                        };
                    }
                    // UpdateOrderItem returns the updated order, which replaces SalesOrder.
                    SalesOrder = DataAccess.Instance.UpdateOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder,
                            SalesOrderItem, price, qty, discountRate, discountAmount, serialNo, notes, isTakeAway, SelItemDiscountVoucher, IsItemDiscountManual);
                    // Points already redeemed on the order are removed after each item change made
                    // here.
                    if (SalesOrder.RedeemedPoints > 0)
                    {
                        SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
                    }
                    // The manual-discount flag only applies to this one update and is reset
                    // afterwards.
                    IsItemDiscountManual = false;

                    RefreshOrderView(false);

                    if (close)
                        IsOpenOrderItemView = false;
                }

            }
            catch (Exception e)
            {
                showError(e);
            }
        }

        /// <summary>
        /// Runs the same stock check as ValidateAndUpdateOrderItem but only reports whether the
        /// item may be saved. Any shortage or exception gives false, even when a confirmation
        /// dialog is shown.
        /// </summary>
        private bool IsValidOrderItem(SalesOrderItem salesOrderItem, decimal qty)
        {
            var valid = true;
            try
            {
                string error = "";
                string? title = null;
                string message = Properties.Resources.ignore_out_of_stock_info;
                bool isShortage = false;

                var validate = ValidateOrderItemStock(salesOrderItem, qty);
                if (validate != null)
                {
                    error = validate.Error;
                    title = validate.Title;
                    message = validate.Message;
                    isShortage = validate.IsShortage;
                }

                if (isShortage)
                {
                    if (Store.DisallowSellNoStock)
                    {
                        if (title != null && title.Length > 0)
                        {
                            ShowAlert(Properties.Resources.stock_not_enough, title);
                        }
                        else if (error != null && error.Length > 0)
                        {
                            ShowAlert(Properties.Resources.stock_not_enough, error);
                        }
                        valid = false;
                    }
                    else
                    {
                        // Confirming this dialog runs the update branch of ProceedConfirmDialog.
                        // That branch decides whether to close the item view from
                        // OrderItemUpdateWithClose, which this method does not set.
                        ShowConfirmationDialog(TAG_CONFIRM_UPDATE_ORDERITEM, Properties.Resources.stock_not_enough, message);
                        valid = false;
                    }
                }
            }
            catch (Exception e)
            {
                showError(e);
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Takes the tag of the confirmed dialog and carries out the matching action. A null
        /// parameter does nothing. Otherwise the parameter must be a boxed int, or the cast throws
        /// and the message is shown as an error. Because it is async void, callers do not wait for
        /// it.
        /// </summary>
        private async void ProceedConfirmDialog(object parameter)
        {
            try
            {
                if (parameter == null)
                    return;

                // The dialog is closed before acting, so an alert or dialog opened by the action
                // is not closed straight afterwards.
                MainViewModel.IsDialogOpen = false;

                int tag = (int)parameter;
                if (tag == TAG_CONFIRM_ADD_ORDERITEM)
                {
                    if (SelProduct != null)
                    {
                        // SalesOrder is a property and cannot be passed by ref, so it is copied to
                        // a local, updated by the call and written back.
                        var order = SalesOrder;
                        SalesOrderItem = DataAccess.Instance.AddOrderItemByProduct(Store, User, MacAddress.GetPCUniqueNo(), ref order, SelProduct, SelProductVariant, SelQty);
                        SalesOrder = order;
                        RefreshOrderView(true);
                        // The item view opens at once only for a newly added single item that was
                        // not scanned by barcode, and only when the store allows continuing to
                        // edit items.
                        if (SalesOrderItem.Qty == 1 && !ByBarcode && !Store.DisabledContinueEditItem)
                        {
                            ShowOrderItemView(SalesOrderItem);
                        }
                    }
                    else if (SelProductCombo != null)
                    {
                        var order = SalesOrder;
                        SalesOrderItem = DataAccess.Instance.AddOrderItemByProductCombo(Store, User, MacAddress.GetPCUniqueNo(), ref order, SelProductCombo, SelQty);
                        SalesOrder = order;
                        RefreshOrderView(true);
                        if (SalesOrderItem.Qty == 1 && !ByBarcode && !Store.DisabledContinueEditItem)
                        {
                            ShowOrderItemView(SalesOrderItem);
                        }
                    }

                }
                else if (tag == TAG_CONFIRM_UPDATE_ORDERITEM)
                {
                    // The update is rebuilt from the edit fields, not from the values that were
                    // given to ValidateAndUpdateOrderItem.
                    decimal qty = NumberFormat.ToDecimal(OrderItemQty);
                    decimal price = NumberFormat.ToDecimal(OrderItemPrice);

                    decimal discountRate = 0;
                    decimal discountAmount = 0;

                    // A percentage is stored as a fraction capped at 1: an entry of 150 becomes
                    // 1.5 and then 1. An amount is passed unchanged, and the rate then stays 0.
                    if (OrderItemIsDiscountPct)
                    {
                        discountRate = NumberFormat.ToDecimal(OrderItemDiscount) / 100;
                        if (discountRate > 1)
                            discountRate = 1;
                    }
                    else
                    {
                        discountAmount = NumberFormat.ToDecimal(OrderItemDiscount);
                    }
                    var serialNo = OrderItemSerialNo;
                    var notes = OrderItemNotes;

                    bool isTakeAway = false;
                    // Take-away is only used for a DINE-IN order in resto mode with dine-in
                    // enabled; in every other case it is sent as false.
                    if (Store.RestoMode && !Store.DisableDineIn && SalesOrder.Remark != null && SalesOrder.Remark.Length > 0 && SalesOrder.Remark.Equals("DINE-IN"))
                    {
                        isTakeAway = OrderItemIsTakeAway;
                    }
                    if (UomComboxSelected != null)
                    {
                        SalesOrderItem.ExtraUom = new UOM
                        {
                            ID = UomComboxSelected.ID,
                            UomID = UomComboxSelected.UomID,
                            Converter = UomComboxSelected.Converter
                        };
                        // When a unit is chosen, the unit's sell price replaces the price from the
                        // edit field.
                        price = UomComboxSelected.DecimalSellPrice;
                    }
                    // This call passes no voucher and no manual-discount flag, unlike the call in
                    // ValidateAndUpdateOrderItem.
                    SalesOrder = DataAccess.Instance.UpdateOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SalesOrderItem, price, qty, discountRate, discountAmount, serialNo, notes, isTakeAway);
                    if (SalesOrder.RedeemedPoints > 0)
                    {
                        SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
                    }
                    RefreshOrderView(false);

                    if (OrderItemUpdateWithClose)
                        IsOpenOrderItemView = false;
                }
                else if (tag == TAG_CONFIRM_REMOVE_ORDERITEM_ADDON)
                {
                    var order = SalesOrder;
                    // Removing an add-on returns the updated item. The item's vouchers are then
                    // rechecked and the add-on view is closed before the order is redrawn.
                    SalesOrderItem = DataAccess.Instance.RemoveOrderItemAddOn(Store, User, MacAddress.GetPCUniqueNo(), ref order, SalesOrderItem, SalesOrderItemAddOn);
                    SalesOrder = order;
                    ValidItemDiscountVouchers(true);
                    ShowOrderItemAddOnsView(null);
                    RefreshOrderView(false);
                }
                else if (tag == TAG_CONFIRM_SET_CUSTOMER)
                {
                    // A membership that ended before today stops the customer from being set; an
                    // expiry date of today is still accepted.
                    if (SelCustomer.MembershipHasExpiry && SelCustomer.MembershipExpiry < DateTime.Today)
                    {
                        showError(string.Format(Properties.Resources.error_membership_expired_on, SelCustomer.MembershipExpiry.ToString("dd MMM yyyy")));
                        return;
                    }

                    SalesOrder = DataAccess.Instance.SetCustomer(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelCustomer);
                    SalesOrder = DataAccess.Instance.SetCustomer(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelCustomer);
                    // After the customer is set, item vouchers, customer details, points and
                    // deposit are refreshed. SetDetailCustomer is not awaited, so its details may
                    // arrive after the rest.
                    ValidItemDiscountVouchers(false);
                    SetDetailCustomer();

                    if (Store.WithLpoint)
                    {
                        LoadCustomerPoints(true);
                    }

                    if (Store.DepositActivated)
                    {
                        LoadCustomerDeposit(null);
                    }

                    // This balance call is awaited, so the order view refresh and the closing of
                    // the customer view happen only after it returns. An exception there is caught
                    // below and leaves the customer view open.
                    CustomerPointBalance = await customerBalancePoint(SelCustomer.Id.ToString());

                    RefreshOrderView(true);


                    IsOpenCustomerView = false;
                }
                else if (tag == TAG_CONFIRM_SELECT_CUSTOMER_FOR_SHIPPING)
                {
                    // The remaining tags only hand over to their own handlers or dialogs.
                    this.ShowCustomerView(null);
                }
                else if (tag == TAG_CONFIRM_DELETE_CUSTOMER)
                {
                    ProceedDeleteCustomer();
                }
                else if (tag == TAG_CONFIRM_APPLY_REMOVE_TAX)
                {
                    ConfirmApplyRemoveTax();
                }
                else if (tag == TAG_CONFIRM_SAVE_SHIPPING_INFO)
                {
                    ProceedShippingInfo();
                }
                else if (tag == TAG_CONFIRM_RELOAD_SELF_ORDER)
                {
                    // Reloading self orders first asks for a supervisor PIN.
                    ShowSupervisorPINDialog(TAG_SPV_PIN_RELOAD_SELF_ORDER);
                }
            }
            catch (Exception e)
            {
                showError(e.Message);
            }
        }
        /// <summary>
        /// Loads the selected customer's details and stores them in SelCustomerDetail when they
        /// arrive. It is async void, so callers continue without waiting.
        /// </summary>
        private async void SetDetailCustomer()
        {
            var detailCustomer = await this.GetDetailCustomer();
            SelCustomerDetail = detailCustomer;
        }

        /// <summary>
        /// The string "1" goes on to choosing a payment mode, and any other non-null answer reopens
        /// the served-by chooser. A null parameter leaves the dialog open.
        /// </summary>
        private void ProceedConfirmChangeServedByDialog(object parameter)
        {
            if (parameter != null)
            {
                MainViewModel.IsDialogOpen = false;

                if (parameter.Equals("1"))
                {
                    OpenPaymentModes("1");
                }
                else
                {
                    ShowServedByDialog(null);
                }
            }
        }

        /// <summary>
        /// The string "1" applies or removes the service charge, and any other non-null answer
        /// opens the dialog for changing it.
        /// </summary>
        private void ProceedConfirmChangeServiceChargeDialog(object parameter)
        {
            if (parameter != null)
            {
                MainViewModel.IsDialogOpen = false;

                if (parameter.Equals("1"))
                {
                    ConfirmApplyRemoveServiceCharge();
                }
                else
                {
                    ShowChangeServiceChargeDialog();
                }
            }
        }

        /// <summary>
        /// The string "1" sends the order to the kitchen. Any other non-null answer drops the
        /// current order and item references and starts a new order without sending.
        /// </summary>
        private void ProceedConfirmNewOrderSendKitchenDialog(object parameter)
        {
            if (parameter != null)
            {
                MainViewModel.IsDialogOpen = false;

                if (parameter.Equals("1"))
                {
                    SendToKitchen(null);
                }
                else
                {
                    SalesOrder = null;
                    SalesOrderItem = null;
                    NewOrder(null);
                }
            }

        }

        /// <summary>
        /// Unselects every note choice before the dialog is shown, so each opening starts with
        /// nothing selected.
        /// </summary>
        private void ShowOrderItemNotesDialog(object parameter)
        {
            if (OrderItemNoteDTOs.Count > 0)
            {
                foreach (var item in OrderItemNoteDTOs)
                {
                    item.IsSelected = false;
                }
            }

            MainViewModel.DialogView = new OrderItemNotesDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// When the local server is activated, builds the address of the order display and hands it
        /// to Process.Start. Without a local server IP, the RcToken is used and the user id is
        /// added to the query; otherwise the RlToken is used.
        /// </summary>
        private void ShowKitchenDisplayWindow(object parameter)
        {
            var storeInfo = StoreInfo;
            if (StoreInfo.LocalServerActivated)
            {
                var token = Store.RlToken;
                if (storeInfo.LocalServerIP == null || storeInfo.LocalServerIP.Length == 0)
                {
                    token = Store.RcToken;
                }
                var path = string.Format("{0}/{1}?sid={2}&token={3}",
                   GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.LocalServerIP),
                   GlobalVars.GetWebUrlPathLocal(storeInfo.LocalServerIP, "orders"),
                   Store.Id, token);

                if (storeInfo.LocalServerIP == null || storeInfo.LocalServerIP.Length == 0)
                {
                    path = string.Format("{0}/{1}?sid={2}&uid={3}&token={4}",
                        GlobalVars.GetApiUrlLocal(Store.UrlId, storeInfo.LocalServerIP),
                        GlobalVars.GetWebUrlPathLocal(storeInfo.LocalServerIP, "orders"),
                        Store.Id, User.Id, token);
                }

                Process.Start(path);

            }
            else
            {
                showError(Properties.Resources.local_server_not_activated);
            }
        }

        /// <summary>
        /// Every Show method here uses the same dialog slot on MainViewModel, so opening one
        /// replaces whatever dialog was showing. ConfirmTag holds one of the same TAG_CONFIRM_
        /// values that ProceedConfirmDialog compares against.
        /// </summary>
        public void ShowConfirmationDialog(int tag, string title, string message)
        {
            MainViewModel.DialogView = new ConfirmDialogView { DataContext = this };
            ConfirmTag = tag;
            ConfirmTitle = title;
            ConfirmMessage = message;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Sets no tag; only the view type tells this question apart from the general confirmation.
        /// </summary>
        public void ShowConfirmChangeServiceChargeDialog(string title, string message)
        {
            MainViewModel.DialogView = new ConfirmChangeServiceChargeDialogView { DataContext = this };
            ConfirmTitle = title;
            ConfirmMessage = message;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        public void ShowConfirmChangeServedByDialog()
        {
            MainViewModel.DialogView = new ConfirmChangeServedByDialogView { DataContext = this };
            ConfirmTitle = Properties.Resources.warning;
            // The served-by name of the current order is put into the warning text, so SalesOrder
            // must not be null here.
            ConfirmMessage = string.Format(Properties.Resources.confirm_served_by, SalesOrder.ServeByName);
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        public void ShowConfirmNewOrderSendKitchenDialog()
        {
            MainViewModel.DialogView = new ConfirmNewOrderSendKitchenDialogView { DataContext = this };
            ConfirmTitle = Properties.Resources.new_order;
            ConfirmMessage = Properties.Resources.new_order_send_kitchen;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Alerts use their own title and message fields, so the confirm fields stay as they were.
        /// </summary>
        public void ShowAlert(string title, string message)
        {
            MainViewModel.DialogView = new AlertDialogView { DataContext = this };
            AlertTitle = title;
            AlertMessage = message;
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Callback from the EDC terminal. It first ends processing, closes the dialog and closes
        /// the port. An empty or blank invoice number means the transaction did not complete; a
        /// response code, when present, is turned into a readable reason.
        /// </summary>
        public void OnEDCBCAReceivedResult(EDCBCAResponseMessage responseMessage)
        {
            IsEDCProcessing = false;
            MainViewModel.IsDialogOpen = false;
            EDCManager.ClosePort();
            if (responseMessage.InvoiceNumber == null || responseMessage.InvoiceNumber.Trim().Length == 0)
            {
                if (responseMessage.RespCode != null && responseMessage.RespCode.Length > 0)
                {
                    showError(string.Format("{0}. {1}", Properties.Resources.edc_transaction_cancelled, EDCManager.GetErrorMesssage(responseMessage.RespCode)));
                }
                else
                {
                    showError(Properties.Resources.edc_transaction_cancelled);
                }
            }
            else
            {
                // The invoice number becomes the reference of whichever payment is in progress,
                // checked in this order: confirmed card payment, then prepayment, then dual
                // payment. For a dual payment, index 1 fills the first reference and any other
                // value fills the second.
                if (ConfirmedPaymentMode != null)
                {
                    PaymentRef = responseMessage.InvoiceNumber;
                    UpdatePaymentCard(null);
                }
                else if (SelPrepaymentMode != null)
                {
                    PaymentRef = responseMessage.InvoiceNumber;
                    UpdatePaymentCredit(true);
                }
                else
                {
                    if (DualPaymentEDCBCAIndex == 1)
                    {
                        PaymentRef1 = responseMessage.InvoiceNumber;
                    }
                    else
                    {
                        PaymentRef2 = responseMessage.InvoiceNumber;
                    }
                    UpdatePaymentDual(true);
                }
            }
        }

        /// <summary>
        /// Ends processing, closes the dialog and shows the terminal's message as an error.
        /// </summary>
        public void OnEDCError(string errorMessage)
        {
            IsEDCProcessing = false;
            MainViewModel.IsDialogOpen = false;
            showError(errorMessage);
        }

        /// <summary>
        /// The string "1" opens the self-order list filtered to pending orders, loads it from page
        /// 1 and stops the alert sound. Any other value closes the list and calls
        /// DisconnectGosendSocket. A null parameter throws.
        /// </summary>
        public void ShowSelfOrderTransactionsView(object parameter)
        {
            if (parameter.Equals("1"))
            {
                IsOpenSelfOrderTransactionsView = true;
                SelfOrderSelStatus = SelfOrderSelStatus = new OrderStatusDTO { Id = "P", Name = "PENDING" };

                SelfOrderLoadTransactions(true);

                if (SelfOrderSoundPlayer != null)
                    SelfOrderSoundPlayer.Stop();
            }
            else
            {
                IsOpenSelfOrderTransactionsView = false;
                DisconnectGosendSocket();
            }
        }

        /// <summary>
        /// A new search always starts again from the first page.
        /// </summary>
        public void SelfOrderSearchTransaction(object parameter)
        {
            SelfOrderSearchText = (string)parameter;
            SelfOrderLoadTransactions(true);
        }



        /// <summary>
        /// Fetches one page of self-order transactions from the server and appends it to
        /// SelfOrderTransactionDTOs. With refresh, paging and selection are reset first so page 1
        /// is loaded; without it, the page after SelfOrderCurrentPage is requested.
        /// </summary>
        private async void SelfOrderLoadTransactions(bool refresh)
        {
            try
            {
                var storeInfo = StoreInfo;
                // Any open dialog is closed before the loading dialog takes the shared slot.
                MainViewModel.IsDialogOpen = false;

                if (refresh)
                {
                    SelfOrderCurrentPage = 0;
                    SelfOrderHasTransaction = false;
                    SelfOrderCanLoadMore = false;

                    SelfOrderTransactionDTOs.Clear();
                    SelfOrderSelTransactionDTO = null;
                    SelfOrderSelOrderIsPending = false;
                    SelfOrderSelOrderIsNotPending = false;
                    SelfOrderSelOrderCanSendToKitchen = false;
                    SelfOrderOrderItemDTOs.Clear();
                }


                LoadingText = Properties.Resources.loading_transactions_from_server_;
                // The loading dialog cannot be closed by clicking away; every exit path below
                // closes it.
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                OrderGosend = false;

                // Sends a POST with a bearer token and form parameters. The page is
                // SelfOrderCurrentPage + 1, so a reset page of 0 requests page 1.
                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("selforder/list"), Method.POST);
                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                request.AddParameter("search", SelfOrderSearchText);
                request.AddParameter("status", SelfOrderSelStatus.Id);
                request.AddParameter("page", SelfOrderCurrentPage + 1);
                var response = await client.ExecuteTaskAsync<SelfSalesOrderResult>(request);

                // No data means the request or its decoding failed. The transport error message is
                // shown when there is one, otherwise a generic connection error.
                if (response.Data == null)
                {
                    MainViewModel.IsDialogOpen = false;
                    if (response.ErrorException != null)
                    {
                        showError(response.ErrorMessage);
                    }
                    else
                    {
                        showError(Properties.Resources.error_connect_to_server);
                    }

                    return;
                }
                // The server may answer with data that carries an error text; that text is shown
                // and nothing is loaded.
                if (response.Data.Error != null && response.Data.Error.Length > 0)
                {
                    MainViewModel.IsDialogOpen = false;
                    showError(response.Data.Error);
                    return;
                }

                // The server's page number becomes the current page, and more can be loaded while
                // it is below LastPage: page 2 of 5 allows more, page 5 of 5 does not.
                SelfOrderCurrentPage = response.Data.CurrentPage;
                SelfOrderCanLoadMore = response.Data.LastPage > SelfOrderCurrentPage;
                SelfOrderHasTransaction = response.Data.Data.Count > 0;

                SelfOrderFCount = string.Format("{0} {1}", response.Data.Total.ToString(), Properties.Resources.orders);

                // The list is filled on the UI dispatcher at background priority, and the call is
                // awaited. The loading dialog closes only inside this action, after the items are
                // added.
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Items are appended while holding a lock on the collection itself.
                    lock (SelfOrderTransactionDTOs)
                        foreach (var item in response.Data.Data)
                            SelfOrderTransactionDTOs.Add(TransactionDTO.FromSelfOrderSalesOrder(Store, item));

                    // After a fresh load that returned items, the first transaction is shown in
                    // detail and selected in the list when the list view exists.
                    if (refresh && SelfOrderHasTransaction)
                    {
                        SelfOrderShowTransactionDetail(SelfOrderTransactionDTOs[0]);
                        if (SelfOrderTransactionView != null)
                            SelfOrderTransactionView.TransactionsListView.SelectedIndex = 0;
                    }
                    MainViewModel.IsDialogOpen = false;
                }));
            }
            catch (Exception e)
            {
                MainViewModel.IsDialogOpen = false;
                showError(e.Message);
            }
        }
    }
}
