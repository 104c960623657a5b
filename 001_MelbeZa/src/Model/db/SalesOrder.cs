/*
 * Holds one sales order as a flat record that is written and read under the same wire names by
 * both DataContractSerializer and Json.NET. Computed properties build display strings, flags and
 * item views from the stored fields. OrderItems is filtered by the Deleted flag, by the
 * "[TAKE-AWAY]" marker in Note and by timestamps measured against PostedAt. Extra is a JSON string
 * that is parsed into SalesOrderExtra again on every read. Status letters, PaymentDueDate and
 * IsPaid drive most of the yes/no checks. Only GetReceiptOrderItems, ResetPrice,
 * ResetDiscountItems and IsResetDiscountItem call DataAccess or a SQLite connection; they change
 * the item objects, and the last two can also persist them.
 */
using MelbeZa.Data;
using MelbeZa.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db {
    /// <summary>
    /// With DataContract on the class, only members marked DataMember or JsonProperty are
    /// serialized, because Json.NET also treats DataContract as opt-in. The display flags and
    /// computed properties further down are therefore never written to the wire.
    /// </summary>
    [DataContract]
    public class SalesOrder {

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "sales_order_id")]
        [JsonProperty("sales_order_id")]
        public string SalesOrderId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        /// <summary>
        /// The order date and the order time are stored as two separate DateTime fields. OrderDate
        /// is the value compared against PaymentDueDate to detect credit terms.
        /// </summary>
        [DataMember(Name = "order_date")]
        [JsonProperty("order_date")]
        public DateTime OrderDate { get; set; }

        [DataMember(Name = "order_time")]
        [JsonProperty("order_time")]
        public DateTime OrderTime { get; set; }

        [DataMember(Name = "serve_by_id")]
        [JsonProperty("serve_by_id")]
        public long ServeById { get; set; }

        [DataMember(Name = "cashier_id")]
        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "customer_type_id")]
        [JsonProperty("customer_type_id")]
        public long CustomerTypeId { get; set; }

        [DataMember(Name = "customer_id")]
        [JsonProperty("customer_id")]
        public long CustomerId { get; set; }

        /// <summary>
        /// Used only in the "DINE-IN" label, where it is printed as the "Pax" count.
        /// </summary>
        [DataMember(Name = "total_guest")]
        [JsonProperty("total_guest")]
        public int TotalGuest { get; set; }

        [DataMember(Name = "shipping_state_id")]
        [JsonProperty("shipping_state_id")]
        public int ShippingStateId { get; set; }

        [DataMember(Name = "shipping_city_id")]
        [JsonProperty("shipping_city_id")]
        public int ShippingCityId { get; set; }

        [DataMember(Name = "shipping_subdistrict_id")]
        [JsonProperty("shipping_subdistrict_id")]
        public int ShippingSubdistrictId { get; set; }

        [DataMember(Name = "shipping_log")]
        [JsonProperty("shipping_log")]
        public GosendShippingLog ShippingLog { get; set; }

        [DataMember(Name = "exchange_rate")]
        [JsonProperty("exchange_rate")]
        public decimal ExchangeRate { get; set; }

        [DataMember(Name = "discount_voucher_id")]
        [JsonProperty("discount_voucher_id")]
        public long DiscountVoucherId { get; set; }

        [DataMember(Name = "order_amount")]
        [JsonProperty("order_amount")]
        public decimal OrderAmount { get; set; }

        /// <summary>
        /// Stored as a fraction, not a percent; FDiscountPercent multiplies it by 100 for display.
        /// </summary>
        [DataMember(Name = "discount_rate")]
        [JsonProperty("discount_rate")]
        public decimal DiscountRate { get; set; }

        [DataMember(Name = "discount_amount")]
        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }

        [DataMember(Name = "service_charge_rate")]
        [JsonProperty("service_charge_rate")]
        public decimal ServiceChargeRate { get; set; }

        [DataMember(Name = "service_charge_amount")]
        [JsonProperty("service_charge_amount")]
        public decimal ServiceChargeAmount { get; set; }

        [DataMember(Name = "shipping_cost")]
        [JsonProperty("shipping_cost")]
        public decimal ShippingCost { get; set; }

        [DataMember(Name = "tax_rate")]
        [JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }

        [DataMember(Name = "tax_amount")]
        [JsonProperty("tax_amount")]
        public decimal TaxAmount { get; set; }

        [DataMember(Name = "redeemed_amount")]
        [JsonProperty("redeemed_amount")]
        public decimal RedeemedAmount { get; set; }

        /// <summary>
        /// Shown negated by FRoundedAmount and subtracted in OtherAmount.
        /// </summary>
        [DataMember(Name = "rounded_amount")]
        [JsonProperty("rounded_amount")]
        public decimal RoundedAmount { get; set; }

        [DataMember(Name = "payment_charge_rate")]
        [JsonProperty("payment_charge_rate")]
        public decimal PaymentChargeRate { get; set; }

        [DataMember(Name = "payment_charge_amount")]
        [JsonProperty("payment_charge_amount")]
        public decimal PaymentChargeAmount { get; set; }

        [DataMember(Name = "total_amount")]
        [JsonProperty("total_amount")]
        public decimal TotalAmount { get; set; }

        [DataMember(Name = "tips_amount")]
        [JsonProperty("tips_amount")]
        public decimal TipsAmount { get; set; }

        /// <summary>
        /// Subtracted from TotalAmount to give the outstanding balance shown by
        /// FCurrencyOutstandingCreditAmount.
        /// </summary>
        [DataMember(Name = "credit_payment_amount")]
        [JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }

        [DataMember(Name = "payment_exchange_rate")]
        [JsonProperty("payment_exchange_rate")]
        public decimal PaymentExchangeRate { get; set; }

        [DataMember(Name = "tendered_amount")]
        [JsonProperty("tendered_amount")]
        public decimal TenderedAmount { get; set; }

        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// Together with PaymentModeId2, PaymentModeName2 and PaymentRef2, this forms a second
        /// payment slot. The payment-info strings and the voidable checks read this slot alongside
        /// the first one.
        /// </summary>
        [DataMember(Name = "payment_amount2")]
        [JsonProperty("payment_amount2")]
        public decimal PaymentAmount2 { get; set; }

        [DataMember(Name = "change_amount")]
        [JsonProperty("change_amount")]
        public decimal ChangeAmount { get; set; }

        [DataMember(Name = "payment_terms")]
        [JsonProperty("payment_terms")]
        public int PaymentTerms { get; set; }

        /// <summary>
        /// An order counts as on credit when this date is on or after OrderDate. A default
        /// (minimum) value therefore marks an order that is not on credit.
        /// </summary>
        [DataMember(Name = "payment_due_date")]
        [JsonProperty("payment_due_date")]
        public DateTime PaymentDueDate { get; set; }

        /// <summary>
        /// FTimeInfoLong shows this date only when it is later than 1 Jan 1930. Unset dates fall
        /// back to OrderTime.
        /// </summary>
        [DataMember(Name = "payment_date")]
        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [DataMember(Name = "payment_mode_id")]
        [JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        /// <summary>
        /// Second payment mode id, checked by the voidable-payment properties in the same way as
        /// the first.
        /// </summary>
        [DataMember(Name = "payment_mode_id2")]
        [JsonProperty("payment_mode_id2")]
        public long PaymentModeId2 { get; set; }

        [DataMember(Name = "beginning_points")]
        [JsonProperty("beginning_points")]
        public decimal BeginningPoints { get; set; }

        [DataMember(Name = "earned_points")]
        [JsonProperty("earned_points")]
        public decimal EarnedPoints { get; set; }

        [DataMember(Name = "redeemed_points")]
        [JsonProperty("redeemed_points")]
        public decimal RedeemedPoints { get; set; }

        [DataMember(Name = "balance_points")]
        [JsonProperty("balance_points")]
        public decimal BalancePoints { get; set; }

        [DataMember(Name = "total_weight")]
        [JsonProperty("total_weight")]
        public decimal TotalWeight { get; set; }

        [DataMember(Name = "is_paid")]
        [JsonProperty("is_paid")]
        public bool IsPaid { get; set; }

        /// <summary>
        /// Defaults to empty. OnlineCanSave accepts only orders whose Station is empty.
        /// </summary>
        [DataMember(Name = "station")]
        [JsonProperty("station")]
        public string Station { get; set; } = "";

        /// <summary>
        /// Holds a single-letter code. The letters P, A, S, T, R, Z, X, Y and D are tested below.
        /// Several properties call Status.Equals without a null check, so those properties throw if
        /// Status is null.
        /// </summary>
        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        [DataMember(Name = "posted")]
        [JsonProperty("posted")]
        public bool Posted { get; set; }

        [DataMember(Name = "posted_failed")]
        [JsonProperty("posted_failed")]
        public bool PostedFailed { get; set; }

        /// <summary>
        /// This is the split point for AdditionalOrderItems and CancelledOrderItems. Items created
        /// after this time count as additional, and deleted items updated after it count as
        /// cancelled.
        /// </summary>
        [DataMember(Name = "posted_at")]
        [JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; } = "";

        [DataMember(Name = "serve_by_name")]
        [JsonProperty("serve_by_name")]
        public string ServeByName { get; set; } = "";

        [DataMember(Name = "cashier_name")]
        [JsonProperty("cashier_name")]
        public string CashierName { get; set; } = "";

        [DataMember(Name = "customer_type_name")]
        [JsonProperty("customer_type_name")]
        public string CustomerTypeName { get; set; } = "";

        [DataMember(Name = "customer_name")]
        [JsonProperty("customer_name")]
        public string CustomerName { get; set; } = "";

        [DataMember(Name = "customer_code")]
        [JsonProperty("customer_code")]
        public string CustomerCode { get; set; } = "";

        [DataMember(Name = "table_no")]
        [JsonProperty("table_no")]
        public string TableNo { get; set; } = "";

        [DataMember(Name = "shipping_to")]
        [JsonProperty("shipping_to")]
        public string ShippingTo { get; set; } = "";

        [DataMember(Name = "shipping_address")]
        [JsonProperty("shipping_address")]
        public string ShippingAddress { get; set; } = "";

        [DataMember(Name = "shipping_postal_code")]
        [JsonProperty("shipping_postal_code")]
        public string ShippingPostalCode { get; set; } = "";

        [DataMember(Name = "shipping_phone")]
        [JsonProperty("shipping_phone")]
        public string ShippingPhone { get; set; } = "";

        [DataMember(Name = "shipping_country_id")]
        [JsonProperty("shipping_country_id")]
        public string ShippingCountryId { get; set; } = "";

        [DataMember(Name = "shipping_country_name")]
        [JsonProperty("shipping_country_name")]
        public string ShippingCountryName { get; set; } = "";

        [DataMember(Name = "shipping_state_name")]
        [JsonProperty("shipping_state_name")]
        public string ShippingStateName { get; set; } = "";

        [DataMember(Name = "shipping_city_name")]
        [JsonProperty("shipping_city_name")]
        public string ShippingCityName { get; set; } = "";

        [DataMember(Name = "shipping_subdistrict_name")]
        [JsonProperty("shipping_subdistrict_name")]
        public string ShippingSubdistrictName { get; set; } = "";

        [DataMember(Name = "dropship_store_name")]
        [JsonProperty("dropship_store_name")]
        public string DropshipStoreName { get; set; } = "";

        [DataMember(Name = "dropship_sender_name")]
        [JsonProperty("dropship_sender_name")]
        public string DropshipSenderName { get; set; } = "";

        [DataMember(Name = "dropship_contact_phone")]
        [JsonProperty("dropship_contact_phone")]
        public string DropshipContactPhone { get; set; } = "";

        [DataMember(Name = "shipping_courier_id")]
        [JsonProperty("shipping_courier_id")]
        public string ShippingCourierId { get; set; } = "";

        [DataMember(Name = "shipping_service_type")]
        [JsonProperty("shipping_service_type")]
        public string ShippingServiceType { get; set; } = "";

        [DataMember(Name = "currency_id")]
        [JsonProperty("currency_id")]
        public string CurrencyId { get; set; } = "";

        [DataMember(Name = "currency_symbol")]
        [JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; } = "";

        [DataMember(Name = "discount_name")]
        [JsonProperty("discount_name")]
        public string DiscountName { get; set; } = "";

        [DataMember(Name = "discount_voucher_code")]
        [JsonProperty("discount_voucher_code")]
        public string DiscountVoucherCode { get; set; } = "";

        [DataMember(Name = "payment_currency_id")]
        [JsonProperty("payment_currency_id")]
        public string PaymentCurrencyId { get; set; } = "";

        [DataMember(Name = "payment_currency_symbol")]
        [JsonProperty("payment_currency_symbol")]
        public string PaymentCurrencySymbol { get; set; } = "";

        [DataMember(Name = "payment_mode_name")]
        [JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; } = "";

        [DataMember(Name = "payment_ref")]
        [JsonProperty("payment_ref")]
        public string PaymentRef { get; set; } = "";

        [DataMember(Name = "payment_mode_name2")]
        [JsonProperty("payment_mode_name2")]
        public string PaymentModeName2 { get; set; } = "";

        [DataMember(Name = "payment_ref2")]
        [JsonProperty("payment_ref2")]
        public string PaymentRef2 { get; set; } = "";

        [DataMember(Name = "remark")]
        [JsonProperty("remark")]
        public string Remark { get; set; } = "";

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        /// <summary>
        /// Holds a JSON string for SalesOrderExtra. Each property that reads it parses it again,
        /// and modifying a parsed copy does not change this string.
        /// </summary>
        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        /// <summary>
        /// Set to the local time when the object is constructed. A deserialized value replaces it
        /// only if the payload carries created_at.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// May be null. Every item view below checks for null and then returns an empty list.
        /// </summary>
        [DataMember(Name = "order_items")]
        [JsonProperty("order_items")]
        public List<SalesOrderItem> OrderItems { get; set; }

        /// <summary>
        /// May be null. FTimeInfoLong and the payment-info strings treat null and empty
        /// differently.
        /// </summary>
        [DataMember(Name = "credit_payments")]
        [JsonProperty("credit_payments")]
        public List<CreditPayment> CreditPayments { get; set; }

        [DataMember(Name = "uid")]
        [JsonProperty("uid")]
        public long Uid { get; set; }

        [DataMember(Name = "user_id")]
        [JsonProperty("user_id")]
        public long UserId { get; set; }

        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [DataMember(Name = "token")]
        [JsonProperty("token")]
        public string Token { get; set; }

        [DataMember(Name = "payment_qr_string")]
        [JsonProperty("payment_qr_string")]
        public string PaymentQrString { get; set; }

        [DataMember(Name = "recipient_email")]
        [JsonProperty("recipient_email")]
        public string RecipientEmail { get; set; }

        [DataMember(Name = "recipient_mobile")]
        [JsonProperty("recipient_mobile")]
        public string RecipientMobile { get; set; }

        [DataMember(Name = "mobile")]
        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [DataMember(Name = "product_groups")]
        [JsonProperty("product_groups")]
        public List<LocalProductGroup> ProductGroups { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// These four properties have no DataMember attribute, so they are display state only. Set
        /// HideAmount and NoDecimal before reading the formatted amount properties.
        /// </summary>
        public int QueueSeq { get; set; }
        public bool HideAmount { get; set; }
        public bool NoDecimal { get; set; }
        public bool ShowPosting { get; set; }

        /// <summary>
        /// Formats OrderTime as day, abbreviated month, year and 24-hour time, using the current
        /// culture's month names.
        /// </summary>
        public string FOrderTimeLong {
            get {
                var t = OrderTime;
                return OrderTime.ToString("dd MMM yyyy HH:mm");
            }
        }

        /// <summary>
        /// Picks which timestamp to show. For an unpaid order with a CreditPayments list, it shows
        /// the last payment's date once the payments cover TotalAmount, and CreatedAt otherwise.
        /// For an unpaid order with no list, it shows OrderTime. For a paid order, it shows
        /// PaymentDate if that is set. Example: TotalAmount 100 with payments of 60 and then 40
        /// gives a sum of 100, so the date of the 40 payment is shown.
        /// </summary>
        public string FTimeInfoLong {
            get {
                var t = OrderTime;
                if (IsPaid == false) {
                    if (CreditPayments != null) {
                        // The null test here repeats the enclosing check, so an empty list gives
                        // 0. The Count > 0 test then sends an empty list to CreatedAt even when
                        // TotalAmount is 0.
                        var totalPaid = CreditPayments != null ? CreditPayments.Sum(x => x.PaymentAmount) : 0;
                        if (totalPaid >= TotalAmount && CreditPayments.Count > 0) {
                            return CreditPayments.Last().PaymentDate.ToString("dd MMM yyyy HH:mm");
                        } else {
                            return CreatedAt.ToString("dd MMM yyyy HH:mm");
                        }
                    } else {
                        return OrderTime.ToString("dd MMM yyyy HH:mm");
                    }
                }
                if (PaymentDate > new DateTime(1930,1,1))
                    return PaymentDate.ToString("dd MMM yyyy HH:mm");

                return OrderTime.ToString("dd MMM yyyy HH:mm");
            }
        }

        /// <summary>
        /// Builds a new list on every read, so callers that loop over it repeat the filtering. The
        /// list is new, but the items in it are the same objects held in OrderItems.
        /// </summary>
        public List<SalesOrderItem> ActiveOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false).ToList();
                return res;
            }
        }

        /// <summary>
        /// Excludes items by Id equality, so every active item sharing the given item's Id is
        /// dropped. A null item throws.
        /// </summary>
        public List<SalesOrderItem> ActiveOrderItemsExcept(SalesOrderItem item) {
            return ActiveOrderItems.Where(x => x.Id != item.Id).ToList();
        }

        /// <summary>
        /// Drops the lines with ProductId 1 and a positive variant id, which is the same test
        /// IsDepositItems applies. Unlike IsDepositItems, deleted lines are also removed here.
        /// </summary>
        public List<SalesOrderItem> ActiveOrderItemsExcludeDeposit {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && !(x.ProductId == 1 && x.ProductVariantId > 0)).ToList();
                return res;
            }
        }

        /// <summary>
        /// Matches the marker only when a newline follows it. The Additional and Cancelled variants
        /// match "[TAKE-AWAY]" without the newline, so a note ending in the bare marker counts as
        /// dine-in here but as take-away there. A null Note throws.
        /// </summary>
        public List<SalesOrderItem> ActiveOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && !x.Note.Contains("[TAKE-AWAY]" + '\n')).ToList();
                return res;
            }
        }

        /// <summary>
        /// Returns the complement of ActiveOrderItemsDineIn among active items, using the same
        /// marker-plus-newline test.
        /// </summary>
        public List<SalesOrderItem> ActiveOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.Note.Contains("[TAKE-AWAY]" + '\n')).ToList();
                return res;
            }
        }

        /// <summary>
        /// Without merging, this returns the active items themselves. With merging, each active
        /// item passes through CopyTransientOrderItem, and the results are merged into receipt
        /// lines.
        /// </summary>
        public List<SalesOrderItem> GetReceiptOrderItems(bool isMergeQty) {
            var res = ActiveOrderItems;
            if (isMergeQty == false) {
                return res;
            } else {
                var activeItems = ActiveOrderItems;
                var receiptItems = new List<SalesOrderItem>();
                foreach (var item in activeItems) {
                    var copy = DataAccess.Instance.CopyTransientOrderItem(Id, item, false);
                    var autoAdd = false;
                    // Lines with package products, addons, a discount or ProductId 1 are always
                    // printed on their own line and are never merge targets for this copy.
                    if (copy.OrderItemProducts != null && copy.OrderItemProducts.Count > 0) { // Package Items
                        autoAdd = true;
                    }
                    if (copy.OrderItemAddons != null && copy.OrderItemAddons.Count > 0) { // Addon
                        autoAdd = true;
                    }
                    if (copy.DiscountAmount > 0) { // Discount
                        autoAdd = true;
                    }
                    if (copy.ProductId == 1) {
                        autoAdd = true;
                    }
                    if (autoAdd) {
                        receiptItems.Add(copy);
                    } else {
                        var isFound = false;
                        // The copy joins the first earlier receipt line with the same product,
                        // variant, combo, price and addon price, provided the copy has no
                        // discount. Example: two lines of one product at price 10, with quantities
                        // 1 and 2, become one line with quantity 3 and amount 30.
                        foreach (var line in receiptItems) {
                            if (copy.ProductId == line.ProductId && copy.ProductVariantId == line.ProductVariantId && copy.ProductComboId == line.ProductComboId && copy.Price == line.Price &&
                                copy.AddonPrice == line.AddonPrice && copy.DiscountAmount == 0) {
                                var copyExtra = copy.ExtraDeserialize;
                                var lineExtra = line.ExtraDeserialize;
                                // When both lines carry a Uom, differing UOM names make the loop
                                // skip to the next candidate line instead of merging. If either
                                // line lacks a Uom, the names are not compared.
                                if (copyExtra.Uom != null && lineExtra.Uom != null) {
                                    if (copyExtra.ProductUomName != lineExtra.ProductUomName) {
                                        continue;
                                    }
                                }
                                isFound = true;
                                line.Qty += copy.Qty;
                                // The amount is recomputed from Qty and Price only, so AddonPrice
                                // is not part of a merged line's Amount.
                                line.Amount = line.Qty * line.Price;
                                break;
                            }
                        }
                        if (!isFound) {
                            receiptItems.Add(copy);
                        }
                    }
                }
                return receiptItems;
            }
        }

        /// <summary>
        /// Returns an empty list unless the order was created before PostedAt, so an unposted order
        /// (PostedAt at its default) yields nothing. Otherwise it keeps the live items created
        /// after posting.
        /// </summary>
        public List<SalesOrderItem> AdditionalOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt).ToList();
                return res;
            }
        }

        /// <summary>
        /// Same selection as AdditionalOrderItems, keeping only notes without "[TAKE-AWAY]".
        /// </summary>
        public List<SalesOrderItem> AdditionalOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt && !x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        /// <summary>
        /// Same selection as AdditionalOrderItems, keeping only notes that contain "[TAKE-AWAY]".
        /// </summary>
        public List<SalesOrderItem> AdditionalOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (CreatedAt.CompareTo(PostedAt) < 0 && OrderItems != null)
                    res = OrderItems.Where(x => x.Deleted == false && x.CreatedAt > PostedAt && x.Note.Contains("[TAKE-AWAY]")).ToList();
                return res;
            }
        }

        /// <summary>
        /// Returns deleted items that existed before posting and were changed after it. It then
        /// appends every item whose Extra has FreeItemBx.Flag of 2, whatever that item's Deleted
        /// flag or timestamps. An item matching both rules appears twice. Malformed item Extra JSON
        /// throws, because nothing here catches the error.
        /// </summary>
        public List<SalesOrderItem> CancelledOrderItems {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null) {
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt).ToList();
                    var listFreeItemBXs = OrderItems.Where(x => x.Extra != null && x.Extra.Length > 0).ToList();
                    if (listFreeItemBXs != null && listFreeItemBXs.Count > 0) {
                        foreach (var freeItem in listFreeItemBXs) {
                            var extra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(freeItem.Extra);
                            if (extra != null && extra.FreeItemBx != null && extra.FreeItemBx.Flag == 2)
                            {
                                if (res != null)
                                    res.Add(freeItem);
                                else {
                                    res = new List<SalesOrderItem>();
                                    res.Add(freeItem);
                                }
                            }
                        }
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Dine-in counterpart of the time-based rule only; the FreeItemBx items added by
        /// CancelledOrderItems are not included.
        /// </summary>
        public List<SalesOrderItem> CancelledOrderItemsDineIn {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null) {
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt && !x.Note.Contains("[TAKE-AWAY]")).ToList();
                }
                return res;
            }
        }

        /// <summary>
        /// Take-away counterpart of the time-based rule only, again without the FreeItemBx items.
        /// </summary>
        public List<SalesOrderItem> CancelledOrderItemsTakeAway {
            get {
                var res = new List<SalesOrderItem>();
                if (OrderItems != null) {
                    res = OrderItems.Where(x => x.Deleted == true && x.CreatedAt < PostedAt && x.UpdatedAt > PostedAt && x.Note.Contains("[TAKE-AWAY]")).ToList();
                }
                return res;
            }
        }

        /// <summary>
        /// isAdditional takes precedence, so when both flags are true, cancelled items are never
        /// checked. The result comes from the first item in OrderItems order, not the earliest
        /// time. It falls back to OrderTime when the chosen list is empty or both flags are false.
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

        /// <summary>
        /// Shows the cashier alone, or the cashier followed by the server in parentheses, for
        /// example "CASHIER (SERVER)".
        /// </summary>
        public string FCashierServeByName {
            get {
                if (ServeByName == null || ServeByName.Length == 0) {
                    return CashierName;
                }
                return string.Format("{0} ({1})", CashierName, ServeByName);
            }
        }

        /// <summary>
        /// Substitutes the literal "ONLINE" when there is no cashier name.
        /// </summary>
        public string FOnlineCashierName {
            get {
                if (CashierName == null || CashierName.Length == 0) {
                    return "ONLINE";
                }
                return CashierName;
            }
        }

        /// <summary>
        /// With a table, the result is "&lt;cashier or ONLINE&gt; | &lt;Remark&gt; - &lt;table
        /// label&gt; &lt;TableNo&gt;". Without a table, only the text before the first '-' in
        /// Remark is kept. Example: Remark "TAKE-AWAY" gives "ONLINE | TAKE". A null Remark throws
        /// in the no-table branch.
        /// </summary>
        public string FSelfOrderMode {
            get {
                var res = "ONLINE";
                if (CashierName != null && CashierName.Length > 0) {
                    res = CashierName;
                }
                if (TableNo != null && TableNo.Length > 0) {
                    return string.Format("{0} | {1} - {2} {3}", res, Remark, Properties.Resources.table, TableNo);
                } else {
                    string[] split = Remark.Split('-');
                    var remarkPrefix = split[0];
                    return string.Format("{0} | {1}", res, remarkPrefix);
                }
            }
        }

        /// <summary>
        /// Always includes both Remark and CustomerName, even when they are empty, so the result
        /// can be " | ".
        /// </summary>
        public string FRemarkTableCustomerName {
            get {
                if (TableNo != null && TableNo.Length > 0) {
                    return string.Format("{0} - {1} {2} | {3}", Remark, Properties.Resources.table, TableNo, CustomerName);
                }
                return string.Format("{0} | {1}", Remark, CustomerName);
            }
        }

        /// <summary>
        /// Builds a label in priority order: table, then customer name, then remark, and "-" when
        /// all are empty. Example: TableNo "5", an empty CustomerName and Remark "X" give "5 - X".
        /// A "DINE-IN" remark without a table or customer adds the guest count.
        /// </summary>
        public string FCustomerName {
            get {
                if (TableNo != null && TableNo.Length > 0) {
                    if (CustomerName != null && CustomerName.Length > 0) {
                        return string.Format("{0} - {1}", TableNo, CustomerName);
                    } else if (Remark != null && Remark.Length > 0) {
                        return string.Format("{0} - {1}", TableNo, Remark);
                    } else {
                        return string.Format("{0}", TableNo);
                    }
                } else if (CustomerName != null && CustomerName.Length > 0) {
                    return string.Format("{0}", CustomerName);
                } else if (Remark != null && Remark.Length > 0) {
                    if (Remark == "DINE-IN") {
                        return string.Format("{0} ({1} Pax)", Remark, TotalGuest);
                    }
                    return string.Format("{0}", Remark);
                }
                return "-";
            }
        }

        /// <summary>
        /// Follows the same priority ladder as FCustomerName and adds a referral suffix whenever
        /// the Extra JSON has a ReferralName. When everything else is empty, the result is the
        /// suffix alone, with its leading space, or "-". For DINE-IN, the suffix sits inside the
        /// Pax parentheses.
        /// </summary>
        public string FCustomerNameWithCommision {
            get {
                // Extra is parsed once here, and the parsed value is reused for every branch
                // below.
                var extra = ExtraDeserialize;
                if (TableNo != null && TableNo.Length > 0) {
                    if (CustomerName != null && CustomerName.Length > 0) {
                        return string.Format("{0} - {1}{2}", TableNo, CustomerName, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                    } else if (Remark != null && Remark.Length > 0) {
                        return string.Format("{0} - {1}{2}", TableNo, Remark, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                    } else {
                        return string.Format("{0}{1}", TableNo, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                    }
                } else if (CustomerName != null && CustomerName.Length > 0) {
                    return string.Format("{0}{1}", CustomerName, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                } else if (Remark != null && Remark.Length > 0) {
                    if (Remark == "DINE-IN") {
                        return string.Format("{0} ({1} Pax{2})", Remark, TotalGuest, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                    }
                    return string.Format("{0}{1}", Remark, !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "");
                }
                return !string.IsNullOrEmpty(extra.ReferralName) ? string.Format(" (Refferal : {0})", extra.ReferralName) : "-";
            }
        }

        /// <summary>
        /// With a second payment mode, it lists both payments on separate lines, each with its own
        /// amount and optional reference. Otherwise it shows the mode name and any reference. If
        /// PaymentDueDate is on or after OrderDate, the credit branch replaces all of that with the
        /// total and due date, followed by one line per credit payment. Status must be non-null for
        /// the final void check.
        /// </summary>
        public string FPaymentInfo {
            get {
                var res = "";
                if (PaymentModeName2 != null && PaymentModeName2.Length > 0) {
                    if (PaymentRef != null && PaymentRef.Length > 0) {
                        res = string.Format("{0} {1} - {2} (Ref. {3})", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount), PaymentModeName, PaymentRef);
                    } else {
                        res = string.Format("{0} {1} - {2}", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount), PaymentModeName);
                    }
                    if (PaymentRef2 != null && PaymentRef2.Length > 0) {
                        res += string.Format("\n{0} {1} - {2} (Ref. {3})", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount2), PaymentModeName2, PaymentRef2);
                    } else {
                        res += string.Format("\n{0} {1} - {2}", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount2), PaymentModeName2);
                    }
                } else if (PaymentRef != null && PaymentRef.Length > 0) {
                    res = string.Format("{0} (Ref. {1})", PaymentModeName, PaymentRef);
                } else {
                    res = PaymentModeName;
                }

                var t = PaymentDueDate;
                // Because this assignment overwrites res, a credit order never shows the
                // split-payment text built above.
                if (PaymentDueDate >= OrderDate) {
                    res = string.Format("{0} {1}, {2} due {3}", PaymentCurrencySymbol, NumberFormat.ToString(TotalAmount), PaymentModeName, PaymentDueDate.ToString("dd MMM yyyy"));
                    if (CreditPayments != null && CreditPayments.Count > 0) {
                        foreach (var item in CreditPayments) {
                            res += string.Format("\n({0} {1}, by {2} on {3}", PaymentCurrencySymbol, NumberFormat.ToString(item.PaymentAmount), item.PaymentModeName, item.PaymentDate.ToString("dd MMM yyyy"));
                        }
                    }
                }

                // Status.Equals is called without a null check here, so a null Status throws.
                if (Status.Equals("X"))
                {
                    res = string.Format("{0} ({1})", res, Properties.Resources.voided);
                }

                return res;
            }
        }

        /// <summary>
        /// Builds the same text as FPaymentInfo, except that credit-payment lines have no leading
        /// parenthesis. It then appends a status word for P, A, S, T, R, Z and X. A null Status is
        /// tolerated, and any other letter adds nothing.
        /// </summary>
        public string FOnlinePaymentInfo {
            get {
                var res = "";
                if (PaymentModeName2 != null && PaymentModeName2.Length > 0) {
                    if (PaymentRef != null && PaymentRef.Length > 0) {
                        res = string.Format("{0} {1} - {2} (Ref. {3})", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount), PaymentModeName, PaymentRef);
                    } else {
                        res = string.Format("{0} {1} - {2}", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount), PaymentModeName);
                    }
                    if (PaymentRef2 != null && PaymentRef2.Length > 0) {
                        res += string.Format("\n{0} {1} - {2} (Ref. {3})", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount2), PaymentModeName2, PaymentRef2);
                    } else {
                        res += string.Format("\n{0} {1} - {2}", PaymentCurrencySymbol, NumberFormat.ToString(PaymentAmount2), PaymentModeName2);
                    }
                } else if (PaymentRef != null && PaymentRef.Length > 0) {
                    res = string.Format("{0} (Ref. {1})", PaymentModeName, PaymentRef);
                } else {
                    res = PaymentModeName;
                }

                var t = PaymentDueDate;
                if (PaymentDueDate >= OrderDate) {
                    res = string.Format("{0} {1}, {2} due {3}", PaymentCurrencySymbol, NumberFormat.ToString(TotalAmount), PaymentModeName, PaymentDueDate.ToString("dd MMM yyyy"));
                    if (CreditPayments != null && CreditPayments.Count > 0) {
                        foreach (var item in CreditPayments) {
                            res += string.Format("\n{0} {1}, by {2} on {3}", PaymentCurrencySymbol, NumberFormat.ToString(item.PaymentAmount), item.PaymentModeName, item.PaymentDate.ToString("dd MMM yyyy"));
                        }
                    }
                }

                if (Status != null) {
                    if (Status.Equals("P"))
                    {
                        res = string.Format("{0} ({1})", res, "PENDING");
                    }
                    else if (Status.Equals("A"))
                    {
                        res = string.Format("{0} ({1})", res, "CONFIRMED");
                    }
                    else if (Status.Equals("S"))
                    {
                        res = string.Format("{0} ({1})", res, "DELIVERING");
                    }
                    else if (Status.Equals("T"))
                    {
                        res = string.Format("{0} ({1})", res, "DELIVERED");
                    }
                    else if (Status.Equals("R"))
                    {
                        res = string.Format("{0} ({1})", res, "RECEIVED");
                    }
                    else if (Status.Equals("Z"))
                    {
                        res = string.Format("{0} ({1})", res, "COMPLETED");
                    }
                    else if (Status.Equals("X"))
                    {
                        res = string.Format("{0} ({1})", res, "VOIDED");
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Paid orders show the total with the paid label and the mode name. Unpaid orders show the
        /// total with the unpaid label. The amount ignores NoDecimal and HideAmount.
        /// </summary>
        public string FSelfOrderPaymentInfo
        {
            get
            {
                var res = "";
                if (IsPaid) {
                    res = string.Format("{0} - {1} ({2})", NumberFormat.ToString(TotalAmount), Properties.Resources.paid, this.PaymentModeName);
                }
                else {
                    res = string.Format("{0} - {1}", NumberFormat.ToString(TotalAmount), Properties.Resources.unpaid);
                }
                return res;
            }
        }

        /// <summary>
        /// Returns one fixed hex colour for paid orders and another for unpaid ones.
        /// </summary>
        public string FSelfOrderPaidColor
        {
            get
            {
                if (IsPaid)
                {
                    return "#009688";
                }
                return "#ff9800";
            }
        }

        /// <summary>
        /// NoDecimal switches to NumberFormat.ToStringInt; this pattern repeats in the amount
        /// properties below.
        /// </summary>
        public string FOrderAmount => NoDecimal ? NumberFormat.ToStringInt(OrderAmount): NumberFormat.ToString(OrderAmount);

        public string FTotalAmount => NoDecimal ? NumberFormat.ToStringInt(TotalAmount) : NumberFormat.ToString(TotalAmount);

        /// <summary>
        /// HideAmount masks the value as "?". The NoDecimal path returns the number without
        /// CurrencySymbol, while the other path prefixes the symbol.
        /// </summary>
        public string FCurrencyTotalAmount {
            get {
                if (HideAmount) {
                    return "?";
                }
                return NoDecimal ? NumberFormat.ToStringInt(TotalAmount) : string.Format("{0} {1}", CurrencySymbol, NumberFormat.ToString(TotalAmount));
            }
        }

        /// <summary>
        /// Has no case for "R", so a received order reads "UNKNOWN" here even though
        /// FOnlinePaymentInfo labels it RECEIVED.
        /// </summary>
        public string FStatusName
        {
            get
            {
                switch (Status)
                {
                    case "P":
                        return "PENDING";
                    case "A":
                        return "CONFIRMED";
                    case "S":
                        return "DELIVERING";
                    case "T":
                        return "DELIVERED";
                    case "Z":
                        return "COMPLETED";
                    case "X":
                        return "VOIDED";
                    default:
                        return "UNKNOWN";
                }
            }
        }

        /// <summary>
        /// A, S and T share one colour. Unlisted codes, including null, get the default.
        /// </summary>
        public string FStatusColor
        {
            get
            {
                switch (Status)
                {
                    case "P":
                        return "#ff9800";
                    case "A":
                        return "#0275d8";
                    case "S":
                        return "#0275d8";
                    case "T":
                        return "#0275d8";
                    case "Z":
                        return "#5cb85c";
                    case "X":
                        return "#d9534f";
                    default:
                        return "#55595c";
                }
            }
        }

        /// <summary>
        /// Simply negates HasOutstandingCreditPayment, so it throws for the same null Status.
        /// </summary>
        public bool NoOutstandingCreditPayment
        {
            get
            {
                return !HasOutstandingCreditPayment;
            }
        }

        /// <summary>
        /// An order is outstanding when it is on credit terms, unpaid, and neither X nor Y. If both
        /// PaymentDueDate and OrderDate are left at their defaults, they are equal, so the test
        /// passes for any unpaid order. A null Status throws once the first two conditions hold.
        /// </summary>
        public bool HasOutstandingCreditPayment {
            get {
                var t = PaymentDueDate; 
                if (PaymentDueDate >= OrderDate 
                    && IsPaid == false 
                    && !Status.Equals("X") 
                    && !Status.Equals("Y")) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null and empty order numbers both count as absent.
        /// </summary>
        public bool HasOrderNo {
            get {
                if (OrderNo != null && OrderNo.Length > 0) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null and empty references both count as absent.
        /// </summary>
        public bool HasPaymentRef {
            get {
                if (PaymentRef != null && PaymentRef.Length > 0) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires a paid order whose status is one of P, A, S, T or R. Z and X never qualify.
        /// </summary>
        public bool OnlineCanCompleteStatus
        {
            get
            {
                if (IsPaid && Status != null)
                {
                    if ((Status.Equals("P") || Status.Equals("A") || Status.Equals("S") || Status.Equals("T") || Status.Equals("R")))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only a paid, completed (Z) order with an empty Station can be saved.
        /// </summary>
        public bool OnlineCanSave {
            get {
                if (IsPaid && Status != null && Status.Equals("Z"))
                {
                    if (Station == null || Station.Length == 0) // Only Local Order Can Update
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Requires status A and a Remark containing "DELIVERY", matched case-sensitively.
        /// </summary>
        public bool SelfOrderCanDeliveringStatus {
            get {
                if (Status != null && Status.Equals("A") && Remark != null && Remark.Contains("DELIVERY")) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Unlike OnlineCanCompleteStatus, this does not require IsPaid and excludes P.
        /// </summary>
        public bool SelfOrderCanCompleteStatus {
            get {
                if (Status != null) {
                    if ((Status.Equals("A") || Status.Equals("S") || Status.Equals("T") || Status.Equals("R"))) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Unpaid orders are payable unless their status is X or Z. A null Status makes the order
        /// not payable.
        /// </summary>
        public bool OnlineIsPayable
        {
            get
            {
                if (IsPaid == false && Status != null)
                {
                    if (!Status.Equals("X") && !Status.Equals("Z"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Unlike OnlineIsPayable, an unpaid Z order still counts as payable here.
        /// </summary>
        public bool SelfOrderIsPayable {
            get {
                if (IsPaid == false && Status != null) {
                    if (!Status.Equals("X")) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Treats both D and P as pending. A status of D therefore makes this false while
        /// StatusIsPending is also false.
        /// </summary>
        public bool StatusIsNotPending {
            get {
                if (Status != null && !Status.Equals("D") && !Status.Equals("P")) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks for P only, so it is not the exact negation of StatusIsNotPending.
        /// </summary>
        public bool StatusIsPending
        {
            get
            {
                if (Status != null && Status.Equals("P"))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A null Status counts as voided here, so this returns false.
        /// </summary>
        public bool StatusIsNotVoided
        {
            get
            {
                if (Status != null && !Status.Equals("X"))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires a non-null, non-X status on a paid order.
        /// </summary>
        public bool StatusCanPrintReceipt {
            get {
                if (Status != null && !Status.Equals("X") && IsPaid) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Matches the courier id "GSN" exactly, case-sensitively.
        /// </summary>
        public bool isGoSendCourier {
            get {
                var res = false;
                if (ShippingCourierId == "GSN") {
                    res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// Status is only touched when the courier matches, so a null Status throws only for GSN
        /// orders.
        /// </summary>
        public bool isGoSendCourierOnConfirmed
        {
            get
            {
                var res = false;
                if (ShippingCourierId == "GSN" && Status.Equals("A"))
                {
                    res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// An order counts as searching when the courier is GSN, its status is S, and no non-empty
        /// driver name is recorded. A missing driver detail keeps isMatch true. Extra is checked
        /// for null only, and malformed JSON throws because nothing catches it.
        /// </summary>
        public bool isGoSendCourierOnSearch {
            get {
                bool isMatch = true;
                if (Extra != null)
                {
                    var Extra_ = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                    if(Extra_ != null && Extra_.ShippingLog != null && Extra_.ShippingLog.Gosend != null 
                        && Extra_.ShippingLog.Gosend.Detail != null && Extra_.ShippingLog.Gosend.Detail.DriverName != null)
                    {
                        isMatch = Extra_.ShippingLog.Gosend.Detail.DriverName.Equals("");
                    }
                }
                var res = (ShippingCourierId == "GSN" && Status.Equals("S") && isMatch)? true: false;
                return res;
            }
        }

        /// <summary>
        /// Mirrors isGoSendCourierOnSearch. For a GSN order in status S, exactly one of the two is
        /// true, because a missing or empty driver name means searching and a non-empty one means a
        /// driver was found.
        /// </summary>
        public bool isGoSendCourierOnGotDriver {
            get {
                bool res = false;
                if (Extra != null)
                {
                    var Extra_ = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                    if (Extra_ != null && Extra_.ShippingLog != null && Extra_.ShippingLog.Gosend != null
                        && Extra_.ShippingLog.Gosend.Detail != null && Extra_.ShippingLog.Gosend.Detail.DriverName != null)
                    {
                        res = ShippingCourierId == "GSN" && Status.Equals("S") && !Extra_.ShippingLog.Gosend.Detail.DriverName.Equals("");
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Adds one line per non-empty collection field, and each line ends with a newline. Date
        /// strings are parsed with Convert.ToDateTime under the current culture and rewritten as
        /// dd-MMM-yyyy HH:mm. Any exception, such as malformed JSON or an unparsable date, discards
        /// all the lines and returns an empty string.
        /// </summary>
        public string FCollectionInfo {
            get {
                try {

                    var sb = new System.Text.StringBuilder();

                    if (Extra != null && Extra.Length > 0) {

                        var extra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                        if (extra != null && extra.CollectionInfo != null) {
                            if (extra.CollectionInfo.ReceivedFrom != null && extra.CollectionInfo.ReceivedFrom.Length > 0) {
                                sb.Append(string.Format("{0} : {1}", Properties.Resources.received_from, extra.CollectionInfo.ReceivedFrom));
                                sb.Append("\n");
                            }
                                
                            if (extra.CollectionInfo.ReceivedDate != null && extra.CollectionInfo.ReceivedDate.Length > 0) {
                                var collectionReceivedDate = Convert.ToDateTime(extra.CollectionInfo.ReceivedDate);
                                sb.Append(string.Format("{0} : {1}\n", Properties.Resources.received, collectionReceivedDate.ToString("dd-MMM-yyyy HH:mm")));
                            }
                            if (extra.CollectionInfo.CompletedDate != null && extra.CollectionInfo.CompletedDate.Length > 0) {
                                var collectionCompletedDate = Convert.ToDateTime(extra.CollectionInfo.CompletedDate);
                                sb.Append(string.Format("{0} : {1}\n", Properties.Resources.completed, collectionCompletedDate.ToString("dd-MMM-yyyy HH:mm")));
                            }
                            if (extra.CollectionInfo.CollectedBy != null && extra.CollectionInfo.CollectedBy.Length > 0) {
                                sb.Append(string.Format("{0} : {1}\n", Properties.Resources.collected_by, extra.CollectionInfo.CollectedBy));
                            }
                            if (extra.CollectionInfo.CollectedDate != null && extra.CollectionInfo.CollectedDate.Length > 0) {
                                var collectionCollectedDate = Convert.ToDateTime(extra.CollectionInfo.CollectedDate);
                                sb.Append(string.Format("{0} : {1}\n", Properties.Resources.collected_, collectionCollectedDate.ToString("dd-MMM-yyyy HH:mm")));
                            }
                            if (extra.CollectionInfo.Notes != null && extra.CollectionInfo.Notes.Length > 0) {
                                sb.Append(string.Format("Notes : {0}", extra.CollectionInfo.Notes));
                                sb.Append("\n");
                            }
                            if (extra.CollectionInfo.CollectionStatusName != null && extra.CollectionInfo.CollectionStatusName.Length > 0) {
                                sb.Append(string.Format("Status : {0}", extra.CollectionInfo.CollectionStatusName));
                                sb.Append("\n");
                            }

                        }
                    }

                    return sb.ToString();

                }
                catch (Exception ex) {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns 0 when Extra is empty, parses to null or fails to parse, so callers cannot tell
        /// a missing value from a zero.
        /// </summary>
        public decimal GrabFundPromo {
            get {
                try {

                    if (Extra != null && Extra.Length > 0) {
                        SalesOrderExtra salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                        if (salesOrderExtra != null) {
                            return salesOrderExtra.GrabFundPromo;
                        }
                    }
                    return 0;
                }

                catch (Exception ex) {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns null when Extra is empty or cannot be parsed, and otherwise returns whatever
        /// ShippingLl holds.
        /// </summary>
        public String ShippingGeolocation {
            get {
                try {

                    if (Extra != null && Extra.Length > 0) {
                        SalesOrderExtra salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                        if (salesOrderExtra != null) {
                            return salesOrderExtra.ShippingLl;
                        }
                    }
                    return null;
                }

                catch (Exception ex) {
                    return null;
                }
            }
        }

        /// <summary>
        /// Follows the same fallback pattern as GrabFundPromo, returning 0 on empty or unreadable
        /// Extra.
        /// </summary>
        public decimal OnlineTransFeeAmount {
            get {
                try {

                    if (Extra != null && Extra.Length > 0) {
                        SalesOrderExtra salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                        if (salesOrderExtra != null) {
                            return salesOrderExtra.TransFeeAmount;
                        }
                    }
                    return 0;
                }

                catch (Exception ex) {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds the whole FCollectionInfo string just to test its length. Unreadable Extra
        /// therefore yields false.
        /// </summary>
        public bool WithCollectionInfo {
            get {
                var collectionInfo = this.FCollectionInfo;
                return collectionInfo != null && collectionInfo.Length > 0;
            }
        }

        /// <summary>
        /// The outstanding amount is TotalAmount minus CreditPaymentAmount. Example: 150000 minus
        /// 50000 gives 100000. The pay label is prefixed only while HasOutstandingCreditPayment
        /// holds, so this inherits that property's null-Status behaviour.
        /// </summary>
        public string FCurrencyOutstandingCreditAmount {
            get {
                if (HasOutstandingCreditPayment) {
                    return string.Format("{0} {1} {2}", Properties.Resources.pay, CurrencySymbol, NoDecimal ? NumberFormat.ToStringInt(TotalAmount - CreditPaymentAmount) : NumberFormat.ToString(TotalAmount - CreditPaymentAmount));
                } else {
                    return string.Format("{0} {1}", CurrencySymbol, NoDecimal ? NumberFormat.ToStringInt(TotalAmount - CreditPaymentAmount) : NumberFormat.ToString(TotalAmount - CreditPaymentAmount));
                }
            }
        }

        /// <summary>
        /// Converts the stored fraction to a percent; for example, 0.1 displays as 10. It ignores
        /// HideAmount and NoDecimal.
        /// </summary>
        public string FDiscountPercent => NumberFormat.ToString(DiscountRate * 100);

        public string FDiscountAmount => HideAmount ? "?" : NoDecimal ? NumberFormat.ToStringInt(DiscountAmount) : NumberFormat.ToString(DiscountAmount);

        /// <summary>
        /// Unlike the tax and payment-charge percents, this one is masked by HideAmount.
        /// </summary>
        public string FServiceChargePercent => HideAmount ? "?" : NumberFormat.ToString(ServiceChargeRate * 100);

        public string FServiceChargeAmount => HideAmount ? "?" : NoDecimal ? NumberFormat.ToStringInt(ServiceChargeAmount) : NumberFormat.ToString(ServiceChargeAmount);

        public string FTaxPercent => NoDecimal ? NumberFormat.ToStringInt(TaxRate * 100) : NumberFormat.ToString(TaxRate * 100);

        public string FTaxAmount => HideAmount ? "?" : NoDecimal ? NumberFormat.ToStringInt(TaxAmount) : NumberFormat.ToString(TaxAmount);

        public string FPaymentChargePercent => NoDecimal ? NumberFormat.ToStringInt(PaymentChargeRate * 100) : NumberFormat.ToString(PaymentChargeRate * 100);

        public string FPaymentChargeAmount => HideAmount ? "?" : NoDecimal ? NumberFormat.ToStringInt(PaymentChargeAmount) : NumberFormat.ToString(PaymentChargeAmount);

        public string FShippingCost => NoDecimal ? NumberFormat.ToStringInt(ShippingCost) : NumberFormat.ToString(ShippingCost);

        public string FRedeemedPoints => NoDecimal ? NumberFormat.ToStringInt(RedeemedPoints) : NumberFormat.ToString(RedeemedPoints);

        public string FRedeemedAmount => NoDecimal ? NumberFormat.ToStringInt(RedeemedAmount) : NumberFormat.ToString(RedeemedAmount);

        /// <summary>
        /// Negates the value before formatting, so a RoundedAmount of 200 is formatted from -200.
        /// </summary>
        public string FRoundedAmount => NoDecimal ? NumberFormat.ToStringInt(RoundedAmount * -1) : NumberFormat.ToString(RoundedAmount * -1);

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when the order is unposted and
        /// has an order number, or whenever ShowPosting is set. The PostedFailed field is not read.
        /// </summary>
        public bool IsPostedFailed {
            get { return Posted == false && OrderNo != null && OrderNo.Length > 0 || ShowPosting; }
        }

        /// <summary>
        /// Excludes statuses X and Y and the four listed payment mode ids, checking only the first
        /// payment slot. A null Status throws.
        /// </summary>
        public bool IsRefundable {
            get { return !Status.Equals("X") && !Status.Equals("Y") && PaymentModeId != 16 && PaymentModeId != 29 && PaymentModeId != 62 && PaymentModeId != 27; }
        }

        /// <summary>
        /// Requires a voided order in which either payment slot uses mode 3 and carries a
        /// reference. The next three properties use the same test with modes 6, 7 and 4.
        /// </summary>
        public bool IsVoidableOVOPayment {
            get { return Status.Equals("X") && (PaymentModeId == 3 && PaymentRef != null && PaymentRef.Length > 0 || PaymentModeId2 == 3 && PaymentRef2 != null && PaymentRef2.Length > 0); }
        }

        public bool IsVoidableShopeepayPayment {
            get { return Status.Equals("X") && (PaymentModeId == 6 && PaymentRef != null && PaymentRef.Length > 0 || PaymentModeId2 == 6 && PaymentRef2 != null && PaymentRef2.Length > 0); }
        }

        public bool IsVoidableDanaPayment {
            get { return Status.Equals("X") && (PaymentModeId == 7 && PaymentRef != null && PaymentRef.Length > 0 || PaymentModeId2 == 7 && PaymentRef2 != null && PaymentRef2.Length > 0); }
        }

        public bool IsVoidableTCashPayment {
            get { return Status.Equals("X") && (PaymentModeId == 4 && PaymentRef != null && PaymentRef.Length > 0 || PaymentModeId2 == 4 && PaymentRef2 != null && PaymentRef2.Length > 0); }
        }

        /// <summary>
        /// Accepts any mode id above 10 in either slot, as long as that slot has a reference.
        /// </summary>
        public bool IsVoidableEDCPayment {
            get { return Status.Equals("X") && (PaymentModeId > 10 && PaymentRef != null && PaymentRef.Length > 0 || PaymentModeId2 > 10 && PaymentRef2 != null && PaymentRef2.Length > 0); }
        }

        /// <summary>
        /// Looks at every item, including deleted ones, for ProductId 1 with a positive variant id.
        /// </summary>
        public bool IsDepositItems {
            get {
                if (OrderItems == null) {
                    return false;
                }
                if (OrderItems.Count <= 0) {
                    return false;
                }
                var deposit = OrderItems.Where(x => x.ProductId == 1 && x.ProductVariantId > 0).ToList();
                if (deposit == null) {
                    return false;
                }
                if (deposit.Count > 0) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Is true when deposit lines exist, when PaymentModeId is 22, or when the mode name is
        /// "DEPOSIT" in any case. PaymentModeName is read only when the first two tests fail, and a
        /// null name then throws.
        /// </summary>
        public bool IsDepositTransaction {
            get {
                if (IsDepositItems) {
                    return true;
                }
                if (PaymentModeId == 22 || PaymentModeName.ToUpper() == "DEPOSIT") {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Sums the Amount of the active items only, so order-level discount, service charge, tax
        /// and rounding are left out.
        /// </summary>
        public decimal TotalAmountIgnoredTax {
            get { return ActiveOrderItems.Sum(tot => tot.Amount); }
        }

        /// <summary>
        /// The tax base is TotalAmount, or the item sum when the store taxes before discount, minus
        /// the inclusive tax, and it never goes below zero. Example: a total of 111000 at a 0.11
        /// rate has 11000 of inclusive tax, which gives 100000. A positive result is scaled by
        /// store.Tax11_12 when usetax11_12 is set.
        /// </summary>
        public decimal GetDPP(Store store, bool isnod_printtag, bool usetax11_12 = false) {
            var taxInclusive = GetInclusiveTaxAmount(store, usetax11_12);
            var activeAmount = store.TaxBeforeDisc ? TotalAmountIgnoredTax : TotalAmount;
            var dpp = Math.Max(0, activeAmount - taxInclusive);
            if (dpp > 0) {
                if (usetax11_12) {
                    dpp = dpp * store.Tax11_12;
                }
            }
            if (isnod_printtag == true) {
                // The cast truncates toward zero, and a decimal above int.MaxValue (2147483647)
                // throws OverflowException.
                dpp = (int)dpp;
            }
            return dpp;
        }

        /// <summary>
        /// Extracts the tax contained in a tax-inclusive amount, as amount - amount / (1 + rate).
        /// With usetax11_12, a fixed rate of 0.11 replaces the store's rate. NonTaxAmount from
        /// Extra is removed from the base first. Example: 111000 with 11000 non-taxed leaves a base
        /// of 100000, giving 9909.90, which truncates to 9909.
        /// </summary>
        public decimal GetInclusiveTaxAmount(Store store, bool usetax11_12 = false) {

            decimal res;
            res = 0;
            var taxRate = store.TaxRate;
            if (usetax11_12) {
                taxRate = 0.11m;
            }
            if (taxRate > 0) {
                var activeAmount = TotalAmount;
                if (store.TaxBeforeDisc == true) {
                    activeAmount = TotalAmountIgnoredTax;
                }
                if (Extra != null && Extra.Length > 0) {
                    SalesOrderExtra salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                    if (salesOrderExtra.NonTaxAmount > 0)
                        activeAmount -= salesOrderExtra.NonTaxAmount;
                }
                res = activeAmount - (activeAmount / (1 + taxRate));
            }
            // Drops the fraction toward zero before the negative check; a zero or negative rate
            // skips the calculation and returns 0.
            res = (long)res;
            if (res < 0)
                res = 0;

            return res;
        }

        /// <summary>
        /// Parses Extra without a try block, so malformed JSON throws. Empty Extra returns 0.
        /// </summary>
        public long GetLoadedById() {
            if (Extra != null && Extra.Length > 0) {
                var salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                return salesOrderExtra.LoadedById;
            }
            return 0;
        }

        /// <summary>
        /// Returns an empty string for empty Extra, and throws on malformed JSON.
        /// </summary>
        public string GetLoadedByName() {
            if (Extra != null && Extra.Length > 0) {
                var salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(Extra);
                return salesOrderExtra.LoadedByName;
            }
            return "";
        }

        /// <summary>
        /// Works out to minus discount, plus tax and service charge, minus rounding. Example:
        /// discount 5000, tax 1000, service 500 and rounding 200 give -3700.
        /// </summary>
        public decimal OtherAmount { get { return DiscountAmount * -1 + TaxAmount + ServiceChargeAmount + RoundedAmount * -1; } }

        /// <summary>
        /// Holds the OrderFrom codes that mark an online order.
        /// </summary>
        private string[] OnlineOrder = new string[] { "1", "2" };

        public bool OrderFromOnline {
            get {
                // Uses a substring test, so any OrderFrom containing "1" or "2", such as "12",
                // counts as online. A missing value becomes "" and gives false.
                var orderFromOnline = OnlineOrder.Any(x => (this.ExtraDeserialize?.OrderFrom ?? "").Contains(x));
                return orderFromOnline;
            }
        }

        /// <summary>
        /// Maps "1" and "2" to two fixed names and returns null for any other value, including one
        /// the substring test in OrderFromOnline would accept.
        /// </summary>
        public string OrderFrom {
            get {
                var res = ExtraDeserialize?.OrderFrom;
                switch (res) {
                    case "1":
                        return "antarinmakan";
                    case "2":
                        return "antarinbarang";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Clears only the order-level discount fields. Item discounts and the order's amounts are
        /// not recalculated here.
        /// </summary>
        public void ResetDiscount() {
            DiscountRate = 0;
            DiscountAmount = 0;
            DiscountVoucherId = 0;
            DiscountVoucherCode = "";
            DiscountName = "";
        }

        /// <summary>
        /// For each active item whose Price differs from OriginalPrice, this reloads the catalog
        /// price from the combo, then from the product, and otherwise uses 0. It does not restore
        /// OriginalPrice. Amount is recomputed without AddonPrice, and nothing is saved.
        /// </summary>
        public void ResetPrice() {
            if (ActiveOrderItems?.Count > 0) {
                foreach (var item in ActiveOrderItems) {
                    if(item.OriginalPrice != item.Price) {
                        var productCombo = DataAccess.Instance.GetProductComboById(item.ProductComboId);
                        var product = DataAccess.Instance.GetProductById(item.ProductId);
                        item.Price = productCombo?.SellPrice ?? product?.SellPrice ?? 0;
                        item.Amount = item.Price * item.Qty;
                    }
                }
            } 
        }

        /// <summary>
        /// Returns a new, empty SalesOrderExtra when Utility.ValidString rejects Extra. Otherwise
        /// it parses Extra on every read, so changes made to the returned object are lost unless
        /// they are serialized back into Extra.
        /// </summary>
        public SalesOrderExtra ExtraDeserialize {
            get {
                if(!Utility.ValidString(this.Extra)) {
                    return new SalesOrderExtra();
                }
                return JsonConvert.DeserializeObject<SalesOrderExtra>(this.Extra);
            }
        }

        /// <summary>
        /// Looks at the decimal digits of the mode id. Ids with fewer than two digits are false,
        /// and ids starting with "21" are true. Example: 21 and 2105 give true, while 12 gives
        /// false.
        /// </summary>
        public bool IsDebitCreditPayment {
            get {
                var pmId = this.PaymentModeId.ToString();
                if(pmId.Length < 2) {
                    return false;
                }
                return pmId.Substring(0, 2).Contains("21");
            }
        }

        /// <summary>
        /// Pairs each active item with the voucher whose Id equals the item's ProductComboId
        /// negated, for example combo -7 with voucher 7, keeping only vouchers coded FI or BX. The
        /// item list is built before the loop, so marking items Deleted does not change which ones
        /// are visited. Each matched item is soft-deleted through conn.
        /// </summary>
        public void ResetDiscountItems(SQLiteConnection conn, List<DiscountVoucher> listDiscountVoucher) {
            var items = ActiveOrderItems.Join(listDiscountVoucher, item => item.ProductComboId * -1, disc => disc.Id, (item, disc) => new { item, disc}).Where(a => a.disc.Code == "FI" || a.disc.Code == "BX").Select(a => a.item);
            foreach (var item in items) {
                item.Deleted = true;
                item.UpdatedAt = DateTime.Now;
                item.SoftDelete(conn);
            }
        }

        /// <summary>
        /// A null voucher clears the voucher data on every active item; otherwise only items tagged
        /// with that voucher's Id are cleared. Amount is recomputed as (AddonPrice + Price) * Qty,
        /// so price 10, addon 2 and quantity 3 give 36. Items are written back only when conn is
        /// supplied. Returns true if any item was reset.
        /// </summary>
        public bool IsResetDiscountItem(DiscountVoucher discountVoucher = null, SQLiteConnection conn = null) {
            if(ActiveOrderItems?.Count <= 0) {
                return false;
            }
            var res = false;
            foreach (var item in ActiveOrderItems) {
                var itemExtra = item.ExtraDeserialize;
                if (discountVoucher == null || itemExtra.DiscountVoucherId == discountVoucher.Id) {
                    itemExtra.DiscountVoucherId = 0;
                    itemExtra.DiscountVoucherCode = "";
                    itemExtra.DiscountVoucherName = "";
                    itemExtra.DiscountVoucherData = null;
                    itemExtra.DiscountVoucherManually = false;
                    // The edited extra must be serialized back into item.Extra, because the
                    // deserialized object is a separate value and changes to it alone would be
                    // lost.
                    item.Extra = JsonConvert.SerializeObject(itemExtra);
                    item.Amount = (item.AddonPrice + item.Price) * item.Qty;
                    item.DiscountAmount = 0;
                    item.DiscountRate = 0;
                    if (conn != null) {
                        item.Update(conn);
                    }
                    res = true;
                }
            }
            return res;
        }
    }
}
