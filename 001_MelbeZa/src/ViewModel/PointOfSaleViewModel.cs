/*
 * Reconciles units of measure on the order's active items with the store setting, builds a
 * plain-text share summary of a sales order, draws that text into a TextBlock, and asks a server
 * whether any item is priced below its buy price. SalesOrder and Store are the state all of these
 * read; ValidateStockUom and RemoteValidation may replace or inspect SalesOrder, and the unit pass
 * also persists it. The share flow runs in order: BeginWSO builds MessageWSO through PrintWAShare
 * and shows the panel, PreviewWAShare renders a message, and SendWAShare opens a URL carrying the
 * encoded MessageWSO. Collections and relay commands declared at the end are the members the view
 * binds to.
 */
#region

using Bugsnag;
using Microsoft.Win32;
using MessagingToolkit.QRCode.Codec;
using Newtonsoft.Json;
using RestSharp;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.RestResult;
using Gma.QrCodeNet.Encoding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Web;

#endregion

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /* Additionals Code */

        private void ValidateStockUom(bool validateonly = false)
        {
            // With units enabled, every active item is stock-checked and error text is written to
            // UomError; when validateonly is true no unit is ever assigned, so changed stays false
            // and the method returns right after refreshing the view.
            if (Store.IsUomEnabled)
            {
                this.UomComboxSelected = null;
                // Set only when a unit was actually assigned; it decides whether the order is
                // saved and the held-unit warning is shown.
                var changed = false;

                foreach (var item in this.SalesOrder.ActiveOrderItems)
                {
                    var isuom = false;
                    UomCombo unit = null;
                    // Quantity and prior unit are read before any edits in this pass, so the
                    // rewrite further down works from the item's original values.
                    var qty = item.Qty;
                    var xtra = item.ExtraUom;

                    // Cleared on every pass so errors from an earlier validation do not linger; a
                    // later error in this loop replaces earlier text rather than appending.
                    item.UomError = "";

                    // Only records whether the item already carries a unit; the second argument is
                    // ignored and is passed as null below.
                    Action<SalesOrderItem, SalesOrderItemProduct> calcBuy = (x, y) =>
                    {
                        isuom = x.ExtraUom != null;
                    };

                    // Items with ProductComboId greater than 1 take the combo path and skip the
                    // single-item checks; ids 0 and 1 fall through.
                    if (item.ProductComboId > 1)
                    {
                        // validate parent /main item
                        var quick = ValidateOrderItemStock(item, qty, unit);
                        if(quick != null && quick.IsShortage)
                            item.UomError = string.Join("|", quick.Title, quick.Error);

                        // The combo definition supplies the unit each component is configured
                        // with.
                        var pci = DataAccess.Instance.GetProductComboById(item.ProductComboId);
                        var items = pci.ItemsDeserialize;
                        foreach (var sub in item.OrderItemProducts)
                        {
                            // Only components still lacking a unit are filled, and never in
                            // validate-only mode.
                            if (!validateonly && sub.Uom == null)
                            {
                                // A null variant id in the definition counts as 0, so a definition
                                // item with no variant matches a component whose ProductVariantId
                                // is 0.
                                var sameitem = items.Where(i => i.ProductId == sub.ProductId && (i.ProductVariantId ?? 0) == sub.ProductVariantId).FirstOrDefault();
                                // A component absent from the current definition marks the whole
                                // item, replacing any shortage text set above.
                                if (sameitem == null)
                                    item.UomError = "Uom changed or delete";
                                else
                                {
                                    // Variant components search the variant's unit list and others
                                    // the product's, each for the entry whose UomID equals the
                                    // definition's.
                                    var p = sub.ProductVariantId > 0 ? DataAccess.Instance.GetProductVariantById(sub.ProductVariantId).Uoms.Where(x => x.UomID == sameitem.UomID).FirstOrDefault() : DataAccess.Instance.GetProductById(sub.ProductId).Uoms.Where(x => x.UomID == sameitem.UomID).FirstOrDefault();

                                    if (p == null)
                                        item.UomError = "Uom changed or delete";
                                    else
                                    {
                                        // Quantity and converter come from the combo definition,
                                        // while the ID and name come from the product's own unit
                                        // entry; p is non-null here.
                                        sub.Uom = new UomExtraCombo
                                        {
                                            UomID = sameitem.UomID,
                                            UomQty = sameitem.UomQty,
                                            Converter = sameitem.Converter,
                                            ProductUomID = p?.ID ?? 0,
                                            ProductUomName = p?.UomName,
                                            ProductComboItemID = sameitem.Id,
                                        };
                                        changed = true;
                                    }
                                }
                                
                            }
                        }
                        // Combos never reach the single-item unit handling below.
                        continue;
                    }

                    // validate child item.
                    calcBuy(item, null);
                    if (isuom)
                    {
                        // isuom is true only when ExtraUom was non-null, so the unit here is the
                        // item's current one.
                        unit = item.ExtraUom;

                        if (unit == null)
                            item.UomError = "Uom changed or delete";
                        else
                        {
                            // Stock is checked in the chosen unit; a shortage is stored as title
                            // and error joined by a pipe.
                            var resu = ValidateOrderItemStock(item, qty, unit);
                            if (resu != null && resu.IsShortage)
                                item.UomError = string.Join("|", resu.Title, resu.Error);

                            if (!validateonly && xtra == null)
                            {
                                item.Qty = qty;
                                // Price is taken from the unit's POS sell price, so assigning a
                                // unit also reprices the line.
                                item.Price = unit.DecimalSellPricePos;
                                item.ExtraUom = unit;
                                changed = true;
                            }
                        }
                    }

                }

                // Refresh lets UomError text appear in the view; in this mode nothing was
                // assigned, so the early return below follows.
                if (validateonly)
                {
                    RefreshOrderView(true);
                }

                if (!changed)
                {
                    return;
                }

                // The order is saved under the store and this PC's unique number, and the returned
                // order replaces SalesOrder so bindings see the saved copy.
                this.SalesOrder = DataAccess.Instance.Update(Store, this.SalesOrder, MacAddress.GetPCUniqueNo());

                AlertTitle = Properties.Resources.warning;
                AlertMessage = Properties.Resources.uom_held_warning;
                // The alert dialog binds to this view model, reading AlertTitle and AlertMessage
                // set just above; IsDialogOpen then shows it.
                MainViewModel.DialogView = new AlertDialogView { DataContext = this };
                MainViewModel.IsDialogOpen = true;
                return;
            }

            // With units disabled, units are stripped instead; in validate-only mode this branch
            // does nothing at all.
            if (!Store.IsUomEnabled && !validateonly)
            {
                var changed = false;
                foreach (var item in this.SalesOrder.ActiveOrderItems)
                {
                    if (item.ProductComboId > 1)
                    {
                        foreach (var ci in item.OrderItemProducts)
                        {
                            ci.Uom = null;
                            // Marked for every component even if its Uom was already null, so any
                            // combo with components causes a save.
                            changed = true;
                        }
                        continue;
                    }

                    // Single items lose their unit only when OwnUom is set; other items keep
                    // ExtraUom.
                    if (item.OwnUom)
                    {
                        item.ExtraUom = null;
                        changed = true;
                    }
                }

                if (!changed)
                    return;

                // Prices are reset before saving so the stored order does not keep prices from
                // removed units.
                this.SalesOrder.ResetPrice();
                this.SalesOrder = DataAccess.Instance.Update(Store, this.SalesOrder, MacAddress.GetPCUniqueNo());
            }
            
        }

        public RelayCommand BeginWSOCommand
        {
            get;
            set;
        }

        public bool VisibilityWSO
        {
            get { return _visibilityWSO; }
            set { this.MutateVerbose(ref _visibilityWSO, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// The command argument is ignored; the message is built from the current SalesOrder before
        /// the panel becomes visible.
        /// </summary>
        public void BeginWSO(object obj)
        {
            MessageWSO = PrintWAShare(SalesOrder);
            VisibilityWSO = true;
        }

        public CountryCode CountryCodeSelected
        {
            get { return _countryCodeSelected; }
            set { this.MutateVerbose(ref _countryCodeSelected, value, RaisePropertyChanged()); }
        }

        public List<CountryCode> CountryCode 
        {
            get { return _countryCodeRest; }
            set { this.MutateVerbose(ref _countryCodeRest, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Being async void it cannot be awaited; CountryCode is assigned whenever the request
        /// finishes.
        /// </summary>
        public async void GetCountryCode()
        {
            var data = await GetCountryCodeRest();
            List<CountryCode> codes = data;
            CountryCode = codes;
        }

        public string CustomerWSO
        {
            get { return _customerWSO; }
            set { this.MutateVerbose(ref _customerWSO, value, RaisePropertyChanged()); }
        }

        public string PhoneWSO
        {
            get { return _phoneWSO; }
            set { this.MutateVerbose(ref _phoneWSO, value, RaisePropertyChanged()); }
        }

        public string MessageWSO
        {
            get { return _messageWSO; }
            set { this.MutateVerbose(ref _messageWSO, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Written by PrintWAShare: false when it was given a null order and returned the localized
        /// empty message.
        /// </summary>
        public bool MessageValid
        {
            get { return _messageValid; }
            set { this.MutateVerbose(ref _messageValid, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// MessageWSO must already hold the text; it is URL-encoded and handed with the phone
        /// number to GlobalVars.WAUrl, and the resulting string is started as a process, with any
        /// exception shown through showError instead of rethrown.
        /// </summary>
        public void SendWAShare(string phonenumber_)
        {
            try
            {
                System.Diagnostics.Process.Start(GlobalVars.WAUrl(phonenumber_, HttpUtility.UrlEncode(MessageWSO)));
            }
            catch (Exception x)
            {
                this.showError(x.Message);
            }
        }

        public string PrintWAShare(SalesOrder salesorder_)
        {
            MessageValid = salesorder_ != null;
            if (!MessageValid)
                return Properties.Resources.wso_message_empty;

            // Each active item is wrapped so its formatted price, quantity, amount and discount
            // fields are available.
            var items = new List<SalesOrderItemModified>();

            foreach (var item in salesorder_.ActiveOrderItems)
            {
                items.Add(new SalesOrderItemModified(item));
            }

            var strBuilder = new StringBuilder();
            decimal totalDiscount = 0, totalRewardPoints = 0;

            // Lines wrapped in asterisks are drawn bold by PreviewWAShare, which also drops the
            // tabs appended next.
            strBuilder.Append(string.Format("*{0}*", Store.Name));
            strBuilder.Append("\t\t\t\t\t");
            strBuilder.Append("\n");
            strBuilder.Append("\n");

            decimal totalqty = 0;
            foreach (var item in items)
            {
                var itemVariantName = Utility.ValidString(item.ItemVariantName) ? " - " + item.ItemVariantName : "";
                strBuilder.Append(string.Format("{0}{1}", item.ItemName, itemVariantName));
                strBuilder.Append("\n");

                // Raw quantities are summed, so items of 2 and 1.5 give 3.5; the product count
                // below counts lines instead.
                totalqty = totalqty + item.Qty;

                strBuilder.Append(string.Format("Rp {0} x {1} = Rp {2}", item.FPrice, item.FQty, item.FAmount));
                strBuilder.Append("\n");

                if (item.AddonPrice > 0)
                {
                    strBuilder.Append(string.Format("Add-Ons Price: {0}", item.FAddOnPrice));
                    strBuilder.Append("\n");

                    foreach (var addon in item.OrderItemAddons)
                    {
                        // Add-on quantity is multiplied by the item quantity: an add-on of 2 on an
                        // item of 3 prints +6.
                        strBuilder.Append(string.Format("+{0} {1} @{2}", NumberFormat.ToString2(addon.Qty * item.Qty), addon.Name, addon.FPrice));
                        strBuilder.Append("\n");
                    }
                }
               
                // The points and discount lines begin with a newline and end without one; the two
                // newlines after the note close the item block.
                if (item.LoyaltyPoints > 0)
                {
                    totalRewardPoints = totalRewardPoints + item.LoyaltyPoints;

                    strBuilder.Append("\n");
                    strBuilder.Append(string.Format("+{0} pts", item.LoyaltyPoints));
                }
                if (item.DiscountAmount > 0)
                {
                    totalDiscount = totalDiscount + item.DiscountAmount;

                    strBuilder.Append("\n");
                    var discountPercent = item.DiscountRate > 0 ? string.Format(item.FDiscountPercent + "% ") : "";
                    // The voucher name lives only inside the item's Extra JSON, so it is
                    // deserialized for every discounted item.
                    var discountVoucherName = JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra).DiscountVoucherName;
                    discountVoucherName = Utility.ValidString(discountVoucherName) ? discountVoucherName : "";
                    // Doubled braces print literal braces: percent "10% ", amount "5,000" and name
                    // "X" give "Disc. 10% - 5,000 { X }".
                    strBuilder.Append(string.Format("Disc. {0}- {1} {{ {2} }}", discountPercent, item.FDiscountAmount, discountVoucherName));

                }
                if (Utility.ValidString(item.Note))
                {
                    strBuilder.Append("\n");
                    strBuilder.Append(string.Format("{0} : {1}", Properties.Resources.wso_message_note, item.Note.Trim()));
                }
                strBuilder.Append("\n");
                strBuilder.Append("\n");
            }

            // The summary discount adds item discounts, the order discount and the redeemed
            // amount: 5000, 2000 and 1000 print as 8000.
            if (salesorder_.DiscountAmount > 0)
            {
                totalDiscount = totalDiscount + salesorder_.DiscountAmount;

                var discountPercent = salesorder_.DiscountRate > 0 ? string.Format(salesorder_.FDiscountPercent + "% ") : "";
                strBuilder.Append(string.Format("Disc. {0}- {1} ", discountPercent, salesorder_.FDiscountAmount));
                strBuilder.Append(string.Format("({0})", salesorder_.DiscountName));
                strBuilder.Append("\n");
                strBuilder.Append("\n");
            }

            if (salesorder_.RedeemedAmount > 0)
            {
                totalDiscount = totalDiscount + salesorder_.RedeemedAmount;

                var redeemPoint = salesorder_.RedeemedPoints > 0 ? string.Format(salesorder_.RedeemedPoints + "pts ") : "";
                strBuilder.Append(string.Format("{0} {1}- {2}", Properties.Resources.wso_message_redeem, redeemPoint, salesorder_.FRedeemedAmount));
                strBuilder.Append("\n");
                strBuilder.Append("\n");
            }

            if (totalRewardPoints > 0)
            {
                strBuilder.Append(string.Format("{0} +{1} pts", Properties.Resources.wso_message_getpoint, NumberFormat.ToString(totalRewardPoints)));
                strBuilder.Append("\n");
                strBuilder.Append("\n");
            }

            // Product count is the number of active order lines, while the item count is the
            // quantity total gathered above.
            strBuilder.Append(string.Format("{0} : {1}", Properties.Resources.wso_message_product, salesorder_.ActiveOrderItems.Count));
            strBuilder.Append("\n");
            strBuilder.Append(string.Format("{0} : {1}", Properties.Resources.wso_message_item, totalqty));
            strBuilder.Append("\n");
            strBuilder.Append("\n");

            // Amounts are cast to int before formatting, dropping any fraction, so 1500.75 prints
            // as 1500; the grand total instead uses the already formatted FTotalAmount.
            strBuilder.Append(string.Format("*{0} : Rp {1}*", "Subtotal", NumberFormat.ToString((int)salesorder_.OrderAmount)));
            strBuilder.Append("\n");

            if (totalDiscount > 0)
            {
                strBuilder.Append(string.Format("*{0} : Rp {1}*", Properties.Resources.wso_message_discount, NumberFormat.ToString((int)totalDiscount)));
                strBuilder.Append("\n");
            }

            if (salesorder_.ServiceChargeAmount > 0)
            {
                strBuilder.Append(string.Format("*{0} : Rp {1}*", Properties.Resources.wso_message_service, NumberFormat.ToString((int)salesorder_.ServiceChargeAmount)));
                strBuilder.Append("\n");
            }

            if (salesorder_.ShippingCost > 0)
            {
                strBuilder.Append(string.Format("*{0} : Rp {1} ({2} {3})*", Properties.Resources.wso_message_shipping, NumberFormat.ToString((int)salesorder_.ShippingCost), salesorder_.ShippingCourierId, salesorder_.ShippingServiceType));
                strBuilder.Append("\n");
            }

            if (salesorder_.TaxAmount > 0)
            {
                strBuilder.Append(string.Format("*{0} : Rp {1}*", "PPN", NumberFormat.ToString((int)salesorder_.TaxAmount)));
                strBuilder.Append("\n");
            }

            // Rounding appears only when its truncated value is non-zero, which includes negative
            // rounding.
            var rounding = (int)salesorder_.RoundedAmount;
            if (rounding != 0)
            {
                strBuilder.Append(string.Format("*{0} : Rp {1}*", Properties.Resources.wso_message_rounding, NumberFormat.ToString(rounding)));
                strBuilder.Append("\n");
            }

            strBuilder.Append(string.Format("*{0} : Rp {1}*", "Grandtotal", salesorder_.FTotalAmount));

            // The footer is added only for stores that are not whitelabel.
            if (!this.Store.PosWhitelabel)
            {
                strBuilder.Append("\n");
                strBuilder.Append("\n");
                strBuilder.Append("Powered by Eldeza");
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Clears the Text and then appends inlines; each newline-separated line ends with a
        /// LineBreak, so empty lines still produce a blank line and the message's line layout is
        /// kept.
        /// </summary>
        public TextBlock PreviewWAShare(TextBlock obj_, string message_)
        {
            obj_.Text = string.Empty;
            
            // Tabs are removed because PrintWAShare pads the store name line with them.
            message_ = message_.Replace("\t", "");

            string[] splitresult = message_.Split(new string[] { "\n" }, StringSplitOptions.None);
            foreach (var spr in splitresult)
            {
                // A line containing an asterisk anywhere turns bold with every asterisk removed,
                // so "*Subtotal : Rp 10*" shows as bold "Subtotal : Rp 10".
                if (spr.Contains("*")) {
                    string tmp = spr.Replace("*", "");
                    obj_.Inlines.Add(new Bold(new Run(tmp)));
                }
                else
                {
                    if (spr != "")
                        obj_.Inlines.Add(new Run(spr));
                }
                obj_.Inlines.Add(new LineBreak());
                
            }
            return obj_;
        }  

        /* End Additionals Code */

        #region Calculate Buy

        public List<BuyPriceItem> BuyPriceItems
        {
            get
            {
                // A new list is built on every read; with no order it is empty.
                var result = new List<BuyPriceItem>();
                if (SalesOrder == null) return result;

                foreach (var orderItem in SalesOrder.ActiveOrderItems)
                {
                    // Ids are cast to int, and the unit id comes from the unit in the item's
                    // deserialized Extra, or 0 when there is none.
                    result.Add(new BuyPriceItem
                    {
                        ProductId = (int) orderItem.ProductId,
                        ProductVariantId = (int) orderItem.ProductVariantId,
                        ProductComboId = (int) orderItem.ProductComboId,
                        ProductUomId = (int) (orderItem.ExtraDeserialize.Uom?.ProductUomID ?? 0),
                        BuyPrice = orderItem.Price
                    });
                }

                return result;
            }
        }


        /// <summary>
        /// Runs only when the store enables dynamic buy-price checks and the order has active
        /// items; it posts the buy-price list and device id to the validatebuyprice endpoint.
        /// </summary>
        public async void RemoteValidation()
        {
            try
            {
                if (!Store.ValidateDynamicBuyPrice) return;
                if (SalesOrder == null || SalesOrder.ActiveOrderItems.Count == 0) return;

                var postData = new BuyPriceRequest {Items = BuyPriceItems};
                postData.DeviceId = MacAddress.GetPCUniqueNo();
                var body = RestBody("validatebuyprice", Method.POST, 4000);
                body.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(postData),
                    ParameterType.RequestBody);

                var result = await RestClient.ExecuteTaskAsync<DEMS<BuyPriceRequest>>(body);
                var resultData = Validate(result);

                // A reply without items ends the check silently.
                if (resultData?.Data?.Items == null) return;

                foreach (var validated in resultData.Data.Items)
                {
                    // Non-positive buy prices from the server are skipped.
                    if (validated.NewBuyPrice <= 0) continue;
                    // The first active item with the same product, variant and combo ids is used;
                    // the unit is not compared, so of two lines of one product in different units
                    // only the first is checked.
                    var item = SalesOrder.ActiveOrderItems.FirstOrDefault(x =>
                        x.ProductId == validated.ProductId && x.ProductVariantId == validated.ProductVariantId &&
                        x.ProductComboId == validated.ProductComboId);
                    // Only a warning is shown; the order is not changed. A price of 9000 against a
                    // new buy price of 10000 triggers it.
                    if (item != null && item.Price < validated.NewBuyPrice)
                    {
                        showError(string.Format(Properties.Resources.error_sell_below_buy_price,
                            NumberFormat.ToString(validated.NewBuyPrice)));
                    }
                }
                
            }
            catch (Exception e)
            {
                // As async void nothing propagates to callers, so every failure, network ones
                // included, ends as an error display.
                showError(e);
            }
            
        }

        #endregion

        #region Database Property

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so the view learns of content changes
        /// through the ObservableCollection itself, not of replacing the collection object.
        /// </summary>
        public ObservableCollection<TimeTextDTO> TimeTextDTOs { get; set; }

        public ObservableCollection<Country> Countries { get; set; }

        public ObservableCollection<State> States { get; set; }

        public ObservableCollection<City> Cities { get; set; }

        public ObservableCollection<Subdistrict> Subdistricts { get; set; }

        public ObservableCollection<CustomerType> CustomerTypes { get; set; }

        public ObservableCollection<Customer> Customers { get; set; }

        public ObservableCollection<ShippingCostCalculationMode> ShippingCostCalculationModes { get; set; }

        public ObservableCollection<CollectionStatus> CollectionStatuses { get; set; }

        public ObservableCollection<RestoLayout> RestoLayouts { get; set; }

        public ObservableCollection<PaymentMode> PaymentModes { get; set; }

        public ObservableCollection<PaymentMode> DualPaymentModes { get; set; }

        public ObservableCollection<ServedBy> ServedBys { get; set; }

        public ObservableCollection<ProductGroupDTO> ProductGroupDTOs { get; set; }

        public ObservableCollection<LocalProductGroup> LocalProductGroups { get; set; }

        public ObservableCollection<ProductDTO> ProductDTOs { get; set; }

        public ObservableCollection<RestoLayoutItemAction> RestoLayoutItemActions { get; set; }

        public ObservableCollection<OrderItemDTO> OrderItemDTOs { get; set; }

        public ObservableCollection<SalesOrderItemProduct> OrderItemProducts { get; set; }

        public ObservableCollection<SalesOrderItemAddOn> OrderItemAddOns { get; set; }

        public ObservableCollection<string> OrderItemSerials { get; set; }

        public ObservableCollection<TextSelectDTO> OrderItemNoteDTOs { get; set; }

        public ObservableCollection<DualPaymentModeOptionDTO> DualPaymentModeOptionDTOs { get; set; }

        public ObservableCollection<ProductAddOn> ProductAddOns { get; set; }

        public ObservableCollection<ProductComboItem> ProductComboItems { get; set; }


        public ObservableCollection<HeldOrderDTO> HeldOrders { get; set; }

        public ObservableCollection<HeldOrderDTO> FilteredHeldOrders { get; set; }

        public ObservableCollection<HeldOrderDTO> HeldOrdersByTable { get; set; }

        public ObservableCollection<HeldOrderDTO> LocalHeldOrders { get; set; }

        public ObservableCollection<HeldOrderDTO> FilteredLocalHeldOrders { get; set; }

        public ObservableCollection<HeldOrderDTO> SplitTargetOrders { get; set; }

        public ObservableCollection<DiscountVoucher> DiscountVouchers { get; set; }

        public ObservableCollection<CustomItem> CustomItems { get; set; }

        public ObservableCollection<CustomItem> FilteredCustomItems { get; set; }

        public ObservableCollection<PaymentCreditTermDTO> PaymentCreditTerms { get; set; }

        public ObservableCollection<ShippingTariff> ShippingTariffs { get; set; }

        public ObservableCollection<MasterDeposit> MasterDeposits { get; set; }

        public ObservableCollection<RedeemOption> RedeemOptions { get; set; }

        public ObservableCollection<TransactionDTO> CustomerTransactionDTOs { get; set; }

        public ObservableCollection<OrderItemDTO> CustomerOrderItemDTOs { get; set; }

        public ObservableCollection<string> InAwayOptions { get; set; }

        public ObservableCollection<string> ReceiptCustomOptions { get; set; }

        public ObservableCollection<string> RestoTables { get; set; }

        public ObservableCollection<SplitOrderItemDTO> SplitOrderItems { get; set; }


        #endregion

        #region UI Command

        /// <summary>
        /// Commands have no initializer here and stay null until assigned.
        /// </summary>
        public RelayCommand ShowCustomerViewCommand { get; set; }

        public RelayCommand CloseCustomerViewCommand { get; set; }

        public RelayCommand ShowProductGroupDialogCommand { get; set; }

        public RelayCommand ShowServedByDialogCommand { get; set; }

        public RelayCommand ShowRestoLayoutViewCommand { get; set; }

        public RelayCommand RefreshRestoLayoutViewCommand { get; set; }

        public RelayCommand ShowRestoLayoutDialogCommand { get; set; }

        public RelayCommand ShowRestoLayoutItemActionDialogCommand { get; set; }

        public RelayCommand CloseRestoLayoutViewCommand { get; set; }

        public RelayCommand SelectProductGroupCommand { get; set; }

        public RelayCommand SelectProductCommand { get; set; }

        public RelayCommand SelectProductVariantCommand { get; set; }

        public RelayCommand SelectFreeProductVariantCommand { get; set; }

        public RelayCommand SelectServedByCommand { get; set; }

        public RelayCommand SelectRestoLayoutCommand { get; set; }

        public RelayCommand SearchProductCommand { get; set; }

        public RelayCommand SearchBarcodeCommand { get; set; }

        public RelayCommand SearchCustomerCommand { get; set; }

        public RelayCommand SelectCustomerCommand { get; set; }

        public RelayCommand CloseOrderItemViewCommand { get; set; }

        public RelayCommand ProceedConfirmDialogCommand { get; set; }

        public RelayCommand ProceedConfirmChangeServiceChargeDialogCommand { get; set; }

        public RelayCommand ProceedConfirmChangeServedByDialogCommand { get; set; }

        public RelayCommand ProceedConfirmNewOrderSendKitchenDialogCommand { get; set; }

        public RelayCommand ProceedConfirmOVOPaymentDialogCommand { get; set; }

        public RelayCommand ShowOrderItemViewCommand { get; set; }

        public RelayCommand ShowOrderItemDetailViewCommand { get; set; }

        #endregion
    }
}
