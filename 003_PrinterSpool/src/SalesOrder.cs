using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinterSpool
{
    /// <summary>
    /// One print request: the order as 001 sends it (same JSON names), plus the printer, the job
    /// and the store's receipt settings. The F-prefixed properties return formatted amounts.
    /// </summary>
    public class SalesOrder
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [JsonProperty("order_time")]
        public DateTime OrderTime { get; set; }

        [JsonProperty("serve_by_id")]
        public long ServeById { get; set; }

        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [JsonProperty("customer_id")]
        public long CustomerId { get; set; }

        [JsonProperty("total_guest")]
        public int TotalGuest { get; set; }

        [JsonProperty("order_amount")]
        public decimal OrderAmount { get; set; }

        [JsonProperty("discount_rate")]
        public decimal DiscountRate { get; set; }

        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }

        [JsonProperty("service_charge_rate")]
        public decimal ServiceChargeRate { get; set; }

        [JsonProperty("service_charge_amount")]
        public decimal ServiceChargeAmount { get; set; }

        [JsonProperty("shipping_cost")]
        public decimal ShippingCost { get; set; }

        [JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }

        [JsonProperty("tax_amount")]
        public decimal TaxAmount { get; set; }

        [JsonProperty("redeemed_amount")]
        public decimal RedeemedAmount { get; set; }

        [JsonProperty("rounded_amount")]
        public decimal RoundedAmount { get; set; }

        [JsonProperty("payment_charge_rate")]
        public decimal PaymentChargeRate { get; set; }

        [JsonProperty("payment_charge_amount")]
        public decimal PaymentChargeAmount { get; set; }

        [JsonProperty("total_amount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }

        [JsonProperty("tendered_amount")]
        public decimal TenderedAmount { get; set; }

        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }

        [JsonProperty("payment_amount2")]
        public decimal PaymentAmount2 { get; set; }

        [JsonProperty("change_amount")]
        public decimal ChangeAmount { get; set; }

        [JsonProperty("payment_due_date")]
        public DateTime PaymentDueDate { get; set; }

        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        [JsonProperty("payment_mode_id2")]
        public long PaymentModeId2 { get; set; }

        [JsonProperty("beginning_points")]
        public decimal BeginningPoints { get; set; }

        [JsonProperty("earned_points")]
        public decimal EarnedPoints { get; set; }

        [JsonProperty("redeemed_points")]
        public decimal RedeemedPoints { get; set; }

        [JsonProperty("balance_points")]
        public decimal BalancePoints { get; set; }

        [JsonProperty("is_paid")]
        public bool IsPaid { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        [JsonProperty("order_no")]
        public string OrderNo { get; set; } = "";

        [JsonProperty("serve_by_name")]
        public string ServeByName { get; set; } = "";

        [JsonProperty("cashier_name")]
        public string CashierName { get; set; } = "";

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; } = "";

        [JsonProperty("table_no")]
        public string TableNo { get; set; } = "";

        [JsonProperty("shipping_to")]
        public string ShippingTo { get; set; } = "";

        [JsonProperty("shipping_address")]
        public string ShippingAddress { get; set; } = "";

        [JsonProperty("shipping_postal_code")]
        public string ShippingPostalCode { get; set; } = "";

        [JsonProperty("shipping_phone")]
        public string ShippingPhone { get; set; } = "";

        [JsonProperty("shipping_city_name")]
        public string ShippingCityName { get; set; } = "";

        [JsonProperty("shipping_subdistrict_name")]
        public string ShippingSubdistrictName { get; set; } = "";

        [JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; } = "";

        [JsonProperty("discount_name")]
        public string DiscountName { get; set; } = "";

        [JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; } = "";

        [JsonProperty("payment_ref")]
        public string PaymentRef { get; set; } = "";

        [JsonProperty("payment_mode_name2")]
        public string PaymentModeName2 { get; set; } = "";

        [JsonProperty("payment_ref2")]
        public string PaymentRef2 { get; set; } = "";

        [JsonProperty("remark")]
        public string Remark { get; set; } = "";

        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [JsonProperty("order_items")]
        public List<SalesOrderItem> OrderItems { get; set; }

        [JsonProperty("credit_payments")]
        public List<CreditPayment> CreditPayments { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        // Print-only members: the printer, the job and the store's receipt settings that the till sends.
        [JsonProperty("printer_destination")]
        public string PrinterDestination { get; set; }

        [JsonProperty("printer_name")]
        public string PrinterName { get; set; }

        [JsonProperty("is_opos")]
        public bool IsOpos { get; set; }

        [JsonProperty("is_ios")]
        public bool IsIos { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("is_receipt")]
        public bool IsReceipt { get; set; }

        [JsonProperty("is_fire_order")]
        public bool IsFireOrder { get; set; }

        [JsonProperty("is_closing_sales")]
        public bool IsClosingSales { get; set; }

        [JsonProperty("print_additional")]
        public bool PrintAdditional { get; set; }

        [JsonProperty("print_cancellation")]
        public bool PrintCancellation { get; set; }

        [JsonProperty("print_copies")]
        public int PrintCopies { get; set; }

        [JsonProperty("number_cols")]
        public int NumberCols { get; set; }

        [JsonProperty("store_name")]
        public string StoreName { get; set; }

        [JsonProperty("store_remark")]
        public string StoreRemark { get; set; }

        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("fire_course_line_name")]
        public string FireCourseLineName { get; set; }

        [JsonProperty("fire_notes")]
        public string FireNotes { get; set; }

        [JsonProperty("shift_balance_list_items")]
        public List<ShiftBalanceListItemDTO> ShiftBalanceListItems { get; set; }

        [JsonProperty("hide_order_no")]
        public bool HideOrderNo { get; set; }

        [JsonProperty("normal_font")]
        public bool NormalFont { get; set; }

        [JsonProperty("with_logo")]
        public bool WithLogo { get; set; }

        [JsonProperty("with_queue")]
        public bool WithQueue { get; set; }

        [JsonProperty("is_resto_mode")]
        public bool IsRestoMode { get; set; }

        [JsonProperty("is_receipt_check_order")]
        public bool IsReceiptCheckOrder { get; set; }

        [JsonProperty("is_receipt_reprint")]
        public bool IsReceiptReprint { get; set; }

        [JsonProperty("is_receipt_open_drawer")]
        public bool IsReceiptOpenDrawer { get; set; }

        [JsonProperty("is_receipt_hide_combo_items")]
        public bool IsReceiptHideComboItems { get; set; }

        [JsonProperty("is_receipt_merge_qty")]
        public bool IsReceiptMergeQty { get; set; }

        [JsonProperty("is_receipt_compact")]
        public bool IsReceiptCompact { get; set; }

        [JsonProperty("queue_no")]
        public string QueueNo { get; set; }

        [JsonProperty("queue_prefix")]
        public string QueuePrefix { get; set; }

        [JsonProperty("receipt_header")]
        public string ReceiptHeader { get; set; }

        [JsonProperty("receipt_footer")]
        public string ReceiptFooter { get; set; }

        [JsonProperty("valid_product_group_ids")]
        public string ValidProductGroupIds { get; set; }

        [JsonProperty("payment_charge_name")]
        public string PaymentChargeName { get; set; }

        public List<SalesOrderItem> ActiveOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false).ToList();
                return res;
            }
        }

        public List<SalesOrderItem> ActiveOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && !x.Note.Contains("[TAKE-AWAY]" + '\n')).ToList();
                return res;
            }
        }

        public List<SalesOrderItem> ActiveOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.Note.Contains("[TAKE-AWAY]" + '\n')).ToList();
                return res;
            }
        }

        /// <summary>
        /// Builds the list of receipt lines. Without merging, the active items are returned as they
        /// are. With merging, each item is copied and plain duplicates are folded into one line.
        /// </summary>
        public List<SalesOrderItem> GetReceiptOrderItems(bool isMergeQty) {
            var res = ActiveOrderItems;
            if (isMergeQty == false) {
                return res;
            }
            var receiptItems = new List<SalesOrderItem>();
            foreach (var item in res) {
                // A copy, so that adding quantities changes only the receipt lines.
                var copy = JsonConvert.DeserializeObject<SalesOrderItem>(JsonConvert.SerializeObject(item));
                // Packages, items with add-ons, discounted items and ProductId 1 always get their
                // own line.
                var autoAdd = (copy.OrderItemProducts != null && copy.OrderItemProducts.Count > 0)
                    || (copy.OrderItemAddons != null && copy.OrderItemAddons.Count > 0)
                    || copy.DiscountAmount > 0 || copy.ProductId == 1;
                var found = autoAdd ? null : receiptItems.FirstOrDefault(line => copy.ProductId == line.ProductId && copy.ProductVariantId == line.ProductVariantId
                    && copy.ProductComboId == line.ProductComboId && copy.Price == line.Price && copy.AddonPrice == line.AddonPrice && copy.DiscountAmount == 0);
                if (found == null) {
                    receiptItems.Add(copy);
                } else {
                    found.Qty += copy.Qty;
                    found.Amount = found.Qty * found.Price;
                }
            }
            return receiptItems;
        }

        /// <summary>
        /// Active items created after the order was posted; empty for an order never posted.
        /// </summary>
        public List<SalesOrderItem> AdditionalOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt).ToList();
                return res;
            }
        }

        public List<SalesOrderItem> AdditionalOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt && !x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        public List<SalesOrderItem> AdditionalOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt && x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        /// <summary>
        /// Items deleted after posting that had been created before it, plus every item whose Extra
        /// carries a FreeItemBx with flag 2.
        /// </summary>
        public List<SalesOrderItem> CancelledOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null) {
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt).ToList();
                    foreach (var freeItem in OrderItems.Where(x => x.Extra != null && x.Extra.Length > 0)) {
                        var extra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(freeItem.Extra);
                        if (extra != null && extra.FreeItemBx != null && extra.FreeItemBx.Flag == 2)
                            res.Add(freeItem);
                    }
                }
                return res;
            }
        }

        public List<SalesOrderItem> CancelledOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt && !x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        public List<SalesOrderItem> CancelledOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt && x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        /// <summary>
        /// The creation time of the first additional item, or the update time of the first
        /// cancelled item; OrderTime when the chosen list is empty.
        /// </summary>
        public DateTime getOrderTime(bool isAdditional, bool isCancelled)
        {
            if (isAdditional)
            {
                var additional = AdditionalOrderItems;
                if (additional.Count > 0)
                {
                    return additional[0].CreatedAt;
                }
            }
            else if (isCancelled)
            {
                var cancelled = CancelledOrderItems;
                if (cancelled.Count > 0)
                {
                    return cancelled[0].UpdatedAt;
                }
            }
            return OrderTime;
        }

        /// <summary>Bad JSON or a missing Extra gives 0.</summary>
        public decimal GrabFundPromo {
            get {
                try {
                    return ExtraDeserialize?.GrabFundPromo ?? 0;
                } catch (Exception) {
                    return 0;
                }
            }
        }

        /// <summary>Bad JSON or a missing Extra gives 0.</summary>
        public decimal OnlineTransFeeAmount {
            get {
                try {
                    return ExtraDeserialize?.TransFeeAmount ?? 0;
                } catch (Exception) {
                    return 0;
                }
            }
        }

        public string FOrderAmount => NumberFormat.ToString(OrderAmount);

        public string FTotalAmount => NumberFormat.ToString(TotalAmount);

        public string FDiscountPercent => NumberFormat.ToString(DiscountRate * 100);

        public string FDiscountAmount => NumberFormat.ToString(DiscountAmount);

        public string FServiceChargePercent => NumberFormat.ToString(ServiceChargeRate * 100);

        public string FServiceChargeAmount => NumberFormat.ToString(ServiceChargeAmount);

        public string FTaxPercent => NumberFormat.ToString(TaxRate * 100);

        public string FTaxAmount => NumberFormat.ToString(TaxAmount);

        public string FPaymentChargePercent => NumberFormat.ToString(PaymentChargeRate * 100);

        public string FPaymentChargeAmount => NumberFormat.ToString(PaymentChargeAmount);

        public string FShippingCost => NumberFormat.ToString(ShippingCost);

        public string FRedeemedPoints => NumberFormat.ToString(RedeemedPoints);

        public string FRedeemedAmount => NumberFormat.ToString(RedeemedAmount);

        /// <summary>The rounding adjustment is shown with its sign flipped.</summary>
        public string FRoundedAmount => NumberFormat.ToString(RoundedAmount * -1);

        public bool IsDepositTransaction {
            get {
                if (OrderItems != null && OrderItems.Any(x => x.ProductId == 1 && x.ProductVariantId > 0)) {
                    return true;
                }
                // Mode 22 or a mode named DEPOSIT in any letter case is a deposit too.
                return PaymentModeId == 22 || PaymentModeName.ToUpper() == "DEPOSIT";
            }
        }

        /// <summary>
        /// The taxable base: the total less its inclusive tax, never below zero; times 11/12 with
        /// usetax11_12, and truncated to a whole number with isnod_printtag.
        /// </summary>
        public decimal GetDPP(decimal taxRate, bool isnod_printtag, bool usetax11_12 = false) {
            var dpp = Math.Max(0, TotalAmount - GetInclusiveTaxAmount(taxRate, usetax11_12));
            if (dpp > 0 && usetax11_12) {
                dpp = dpp * (11m / 12m);
            }
            if (isnod_printtag == true) {
                dpp = (int)dpp;
            }
            return dpp;
        }

        /// <summary>
        /// The tax held in the tax-inclusive total (less Extra's non-taxable amount), at taxRate or,
        /// with usetax11_12, at 0.11; truncated to a whole number and never below zero.
        /// </summary>
        public decimal GetInclusiveTaxAmount(decimal taxRate, bool usetax11_12 = false) {
            decimal res = 0;
            if (usetax11_12) {
                taxRate = 0.11m;
            }
            if (taxRate > 0) {
                var activeAmount = TotalAmount;
                var extra = ExtraDeserialize;
                if (extra.NonTaxAmount > 0)
                    activeAmount -= extra.NonTaxAmount;
                res = activeAmount - (activeAmount / (1 + taxRate));
            }
            res = (long)res;
            return res < 0 ? 0 : res;
        }

        /// <summary>A new instance is read from Extra on every call; invalid JSON throws.</summary>
        public PrinterSpool.SalesOrderExtra ExtraDeserialize {
            get {
                if (Extra == null || Extra.Length == 0) {
                    return new PrinterSpool.SalesOrderExtra();
                }
                return JsonConvert.DeserializeObject<PrinterSpool.SalesOrderExtra>(Extra);
            }
        }

        // Column widths of the text layouts; the columns of one line add up to NumberCols.
        public int GetReceiptHeaderLeftCols() => NumberCols / 2;
        public int GetReceiptHeaderRightCols() => NumberCols - GetReceiptHeaderLeftCols();
        public int GetReceiptSummaryLabelCols() => NumberCols / 2 + 2;
        public int GetReceiptSummaryAmountCols() => NumberCols - GetReceiptSummaryLabelCols();
        public int GetReceiptItemPriceCols() => NumberCols * 3 / 8;
        public int GetReceiptItemQtyCols() => NumberCols / 4;
        public int GetReceiptItemAmountCols() => NumberCols - GetReceiptItemPriceCols() - GetReceiptItemQtyCols();
        public int GetReceiptItemQtyAmountCols() => GetReceiptItemQtyCols() + GetReceiptItemAmountCols();
        public int GetReceiptCompactQtyCols() => NumberCols / 8;
        public int GetReceiptCompactAmountCols() => NumberCols * 3 / 8;
        public int GetReceiptCompactItemCols() => NumberCols - GetReceiptCompactQtyCols() - GetReceiptCompactAmountCols();
        public int GetClosingSalesHeaderLeftCols() => NumberCols / 2;
        public int GetClosingSalesHeaderRightCols() => NumberCols - GetClosingSalesHeaderLeftCols();
        public int GetClosingSalesItemLeftCols() => NumberCols * 5 / 8;
        public int GetClosingSalesItemRightCols() => NumberCols - GetClosingSalesItemLeftCols();

        /// <summary>The part of Extra that groups a kitchen ticket by course.</summary>
        public class SalesOrderExtra
        {
            [JsonProperty("course_lines")]
            public List<CourseLine> CourseLines { get; set; }
        }

        /// <summary>A course (such as "Main course") and the order items and products it holds.</summary>
        public class CourseLine
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("items")]
            public List<CourseLineItem> Items { get; set; }

            public bool IsOrderItemInCourseLine(SalesOrderItem orderItem)
            {
                return Items != null && Items.Any(x => orderItem.Id.Equals(x.OrderItemId));
            }

            public bool IsOrderItemProductInCourseLine(SalesOrderItem orderItem, SalesOrderItemProduct orderItemProduct)
            {
                return Items != null && Items.Any(x => orderItem.Id.Equals(x.OrderItemId) && orderItemProduct.Id.Equals(x.OrderItemProductId));
            }
        }

        public class CourseLineItem
        {
            [JsonProperty("order_item_id")]
            public string OrderItemId { get; set; }

            [JsonProperty("order_item_product_id")]
            public string OrderItemProductId { get; set; }
        }
    }
}
