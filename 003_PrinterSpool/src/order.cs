/*
 * Defines the JSON shapes for sales orders: order-level extras, tax and deposit summaries, courier
 * shipping logs, collection details, order items and their add-ons. Each serialized member maps a
 * C# property to a snake_case key through JsonProperty, and most also carry a matching DataMember
 * name. Most classes are plain property bags. The logic sits in three places: SalesOrderExtra
 * turns an untyped deposit value back into a DepositSummary; SalesOrderItem sums its add-on prices
 * and exposes formatted strings through NumberFormat; SalesOrderItemAddOn keeps its quantity
 * inside the JSON text of its Extra string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PrinterSpool
{
    /// <summary>
    /// Extra data attached to a sales order, read from and written to JSON by the keys below.
    /// </summary>
    public class SalesOrderExtra {
        [DataMember(Name = "non_tax_amount")]
        [JsonProperty("non_tax_amount")]
        public decimal NonTaxAmount { get; set; }

        [DataMember(Name = "loaded_by_id")]
        [JsonProperty("loaded_by_id")]
        public long LoadedById { get; set; }

        [DataMember(Name = "loaded_by_name")]
        [JsonProperty("loaded_by_name")]
        public string LoadedByName { get; set; }

        [DataMember(Name = "grab_fund_promo")]
        [JsonProperty("grab_fund_promo")]
        public decimal GrabFundPromo { get; set; }

        [DataMember(Name = "trans_fee_amount")]
        [JsonProperty("trans_fee_amount")]
        public decimal TransFeeAmount { get; set; }

        [DataMember(Name = "collection_info")]
        [JsonProperty("collection_info")]
        public CollectionInfo CollectionInfo { get; set; }

        [DataMember(Name = "self_order_no")]
        [JsonProperty("self_order_no")]
        public string SelfOrderNo { get; set; }

        [DataMember(Name = "shipping_ll")]
        [JsonProperty("shipping_ll")]
        public string ShippingLl { get; set; }

        [DataMember(Name = "is_deposit")]
        [JsonProperty("is_deposit")]
        public bool IsDeposit { get; set; }

        /// <summary>
        /// Typed as object so it can hold a DepositSummary instance, a pipe-delimited string or a
        /// parsed JSON object; callers get a typed value through DepositSummaryConverter instead of
        /// casting this themselves.
        /// </summary>
        [DataMember(Name = "deposit_summary")]
        [JsonProperty("deposit_summary")]
        public object DepositSummary { get; set; }

        [DataMember(Name = "shipping_log")]
        [JsonProperty("shipping_log")]
        public GosendShippingLog ShippingLog { get; set; }

        [DataMember(Name = "posted_to_backoffice")]
        [JsonProperty("posted_to_backoffice")]
        public bool PostedToBackoffice { get; set; }

        [DataMember(Name = "logger")]
        [JsonProperty("logger")]
        public List<TransLogPosting> Logger { get; set; }

        [DataMember(Name = "summary_tax")]
        [JsonProperty("summary_tax")]
        public SummaryTax SummaryTax { get; set; }

        [DataMember(Name = "custom_queue")]
        [JsonProperty("custom_queue")]
        public string CustomQueue { get; set; }

        /// <summary>
        /// Excluded from JSON so only DepositSummary is serialized, and the same data is not
        /// written twice under two keys.
        /// </summary>
        [JsonIgnore]
        public DepositSummary DepositSummaryConverter
        {
            // Tries three forms in turn: a direct cast, then a "beginning|topup|balance" string,
            // then JSON text. A null DepositSummary casts to null without throwing, so the getter
            // returns null in that case.
            get
            {
                try
                {
                    // Succeeds when a DepositSummary instance was stored, for example through the
                    // setter below. Any other runtime type throws InvalidCastException, which
                    // falls into the catch.
                    return (DepositSummary)this.DepositSummary;
                }
                catch {
                    // A string value gives back its own text, while a Json.NET JObject gives its
                    // JSON text, so one ToString call serves both fallback branches.
                    var raw = this.DepositSummary.ToString();

                    if (raw.Contains("|"))
                    {
                        // Parts are read by position, so "100|50|150" gives Beginning 100, Topup
                        // 50 and Balance 150. Fewer than three parts, or text that decimal.Parse
                        // rejects, throws from inside the catch, and that exception reaches the
                        // caller.
                        var parts = raw.Split('|');
                        return new DepositSummary()
                        {
                            Beginning = decimal.Parse(parts[0]),
                            Topup = decimal.Parse(parts[1]),
                            Balance = decimal.Parse(parts[2])
                        };
                    } else
                    {
                        // Handles the JSON-object form, for example
                        // {"beginning":100,"topup":50,"balance":150}, using the key names declared
                        // on DepositSummary.
                        return JsonConvert.DeserializeObject<DepositSummary>(raw);
                    }
                }
            }
            // Stores the typed instance, so the next get returns it through the direct cast
            // without any parsing.
            set { this.DepositSummary = value; }
        }

        /// <summary>
        /// Only builds and returns a new summary; nothing on this instance changes. To keep the
        /// result, the caller must assign it through DepositSummaryConverter.
        /// </summary>
        public DepositSummary DepositSummaryAdd(decimal begin, decimal topup, decimal balance)
        {
            return new DepositSummary()
            {
                Beginning = begin,
                Topup = topup,
                Balance = balance,
            };
        }
    }

    /// <summary>
    /// Tax settings and the tax amount recorded for an order, carried as plain serialized fields
    /// with no logic of their own.
    /// </summary>
    public class SummaryTax
    {
        [DataMember(Name = "tax_rate")]
        [JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }

        [DataMember(Name = "price_tax_included")]
        [JsonProperty("price_tax_included")]
        public bool PriceTaxIncluded { get; set; }

        [DataMember(Name = "is_tax_11_12")]
        [JsonProperty("is_tax_11_12")]
        public bool IsTax11_12 { get; set; }

        [DataMember(Name = "tax_included_amount")]
        [JsonProperty("tax_included_amount")]
        public decimal TaxIncludedAmount { get; set; }
    }

    /// <summary>
    /// Three deposit amounts, in the same order as the pipe-delimited form parsed by
    /// SalesOrderExtra.DepositSummaryConverter.
    /// </summary>
    public class DepositSummary
    {

        [DataMember(Name = "beginning")]
        [JsonProperty("beginning")]
        public decimal Beginning { get; set; }

        [DataMember(Name = "topup")]
        [JsonProperty("topup")]
        public decimal Topup { get; set; }

        [DataMember(Name = "balance")]
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// Wrapper that places the courier data under a "gosend" key inside the order's shipping_log.
    /// </summary>
    public class GosendShippingLog
    {
        [DataMember(Name = "gosend")]
        [JsonProperty("gosend")]
        public Gosend Gosend { get; set; }
    }

    /// <summary>
    /// Courier booking state: whether a booking can be made, plus the booking detail.
    /// </summary>
    public class Gosend
    {
        [DataMember(Name = "can_booking")]
        [JsonProperty("can_booking")]
        public bool CanBooking { get; set; }

        [DataMember(Name = "detail")]
        [JsonProperty("detail")]
        public GosendDetail Detail { get; set; }
    }

    /// <summary>
    /// One courier booking. Times, distance and price are kept as the strings received, and nothing
    /// here parses them.
    /// </summary>
    public class GosendDetail
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }

        /// <summary>
        /// Defaults to "0" rather than null, so a payload without a price key still gives a
        /// numeric-looking string.
        /// </summary>
        [DataMember(Name = "price")]
        [JsonProperty("price")]
        public string Price { get; set; } = "0";

        /// <summary>
        /// Defaults to empty, so a payload without the key leaves this as "" rather than null.
        /// </summary>
        [DataMember(Name = "driver_name")]
        [JsonProperty("driver_name")]
        public string DriverName { get; set; } = "";

        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        [DataMember(Name = "status_desc")]
        [JsonProperty("status_desc")]
        public string StatusDesc { get; set; }

        [DataMember(Name = "booking_type")]
        [JsonProperty("booking_type")]
        public string BookingType { get; set; }

        [DataMember(Name = "cancelled_by")]
        [JsonProperty("cancelled_by")]
        public string CancelledBy { get; set; }

        [DataMember(Name = "pickup_eta_start")]
        [JsonProperty("pickup_eta_start")]
        public string PickupEtaStart { get; set; }

        [DataMember(Name = "pickup_eta_end")]
        [JsonProperty("pickup_eta_end")]
        public string PickupEtaEnd { get; set; }

        [DataMember(Name = "fpickup_eta_start")]
        [JsonProperty("fpickup_eta_start")]
        public string FpickupEtaStart { get; set; }

        [DataMember(Name = "fpickup_eta_end")]
        [JsonProperty("fpickup_eta_end")]
        public string FpickupEtaEnd { get; set; }

        [DataMember(Name = "delivery_eta_start")]
        [JsonProperty("delivery_eta_start")]
        public string DeliveryEtaStart { get; set; }

        [DataMember(Name = "delivery_eta_end")]
        [JsonProperty("delivery_eta_end")]
        public string DeliveryEtaEnd { get; set; }

        [DataMember(Name = "fdelivery_eta_start")]
        [JsonProperty("fdelivery_eta_start")]
        public string FdeliveryEtaStart { get; set; }

        [DataMember(Name = "fdelivery_eta_end")]
        [JsonProperty("fdelivery_eta_end")]
        public string FdeliveryEtaEnd { get; set; }

        [DataMember(Name = "driver_phone")]
        [JsonProperty("driver_phone")]
        public string DriverPhone { get; set; }

        [DataMember(Name = "driver_phone2")]
        [JsonProperty("driver_phone2")]
        public string DriverPhone2 { get; set; }

        [DataMember(Name = "driver_phone3")]
        [JsonProperty("driver_phone3")]
        public string DriverPhone3 { get; set; }

        [DataMember(Name = "receiver_name")]
        [JsonProperty("receiver_name")]
        public string ReceiverName { get; set; }

        [DataMember(Name = "destination_type")]
        [JsonProperty("destination_type")]
        public string DestinationType { get; set; }

        [DataMember(Name = "driver_photo_url")]
        [JsonProperty("driver_photo_url")]
        public string DriverPhotoUrl { get; set; }

        [DataMember(Name = "live_tracking_url")]
        [JsonProperty("live_tracking_url")]
        public string liveTrackingUrl { get; set; }

        [DataMember(Name = "cancellation_reason")]
        [JsonProperty("cancellation_reason")]
        public string CancellationReason { get; set; }

        [DataMember(Name = "total_distance_in_kms")]
        [JsonProperty("total_distance_in_kms")]
        public string TotalDistanceInKms { get; set; }

        /// <summary>
        /// Null unless the JSON supplies a logs array, since no default list is set.
        /// </summary>
        [DataMember(Name = "logs")]
        [JsonProperty("logs")]
        public List<GoSendLog> Logs { get; set; }
    }

    /// <summary>
    /// One entry in a courier booking's log, holding the same ETA and cancellation fields as the
    /// detail for a single event.
    /// </summary>
    public class GoSendLog
    {
        [DataMember(Name = "gosend_booking_id")]
        [JsonProperty("gosend_booking_id")]
        public long gosendBookingId { get; set; }

        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string status { get; set; }

        [DataMember(Name = "fstatus")]
        [JsonProperty("fstatus")]
        public string fstatus { get; set; }

        [DataMember(Name = "booking_id")]
        [JsonProperty("booking_id")]
        public string bookingId { get; set; }

        [DataMember(Name = "event_date")]
        [JsonProperty("fevent_date")]
        public string FeventDate { get; set; }

        [DataMember(Name = "event_date_time")]
        [JsonProperty("event_date_time")]
        public string EventDateTime { get; set; }

        [DataMember(Name = "fevent_date_time")]
        [JsonProperty("fevent_date_time")]
        public string FeventDateTime { get; set; }

        [DataMember(Name = "pickup_eta_start")]
        [JsonProperty("pickup_eta_start")]
        public string PickupEtaStart { get; set; }

        [DataMember(Name = "pickup_eta_end")]
        [JsonProperty("pickup_eta_end")]
        public string PickupEtaEnd { get; set; }

        [DataMember(Name = "fpickup_eta_start")]
        [JsonProperty("fpickup_eta_start")]
        public string FpickupEtaStart { get; set; }

        [DataMember(Name = "fpickup_eta_end")]
        [JsonProperty("fpickup_eta_end")]
        public string FpickupEtaEnd { get; set; }

        [DataMember(Name = "delivery_eta_start")]
        [JsonProperty("delivery_eta_start")]
        public string DeliveryEtaStart { get; set; }

        [DataMember(Name = "delivery_eta_end")]
        [JsonProperty("delivery_eta_end")]
        public string DeliveryEtaEnd { get; set; }

        [DataMember(Name = "fdelivery_eta_start")]
        [JsonProperty("fdelivery_eta_start")]
        public string FdeliveryEtaStart { get; set; }

        [DataMember(Name = "fdelivery_eta_end")]
        [JsonProperty("fdelivery_eta_end")]
        public string FdeliveryEtaEnd { get; set; }

        [DataMember(Name = "receiver_name")]
        [JsonProperty("receiver_name")]
        public string ReceiverName { get; set; }

        [DataMember(Name = "cancelled_by")]
        [JsonProperty("cancelled_by")]
        public string CancelledBy { get; set; }

        [DataMember(Name = "cancellation_reason")]
        [JsonProperty("cancellation_reason")]
        public string CancellationReason { get; set; }
    }

    /// <summary>
    /// Collection details for an order. Every value, dates and status id included, is held as a
    /// string with no conversion.
    /// </summary>
    public class CollectionInfo
    {
        [DataMember(Name = "received_from")]
        [JsonProperty("received_from")]
        public string ReceivedFrom { get; set; }

        [DataMember(Name = "received_date")]
        [JsonProperty("received_date")]
        public string ReceivedDate { get; set; }

        [DataMember(Name = "completed_date")]
        [JsonProperty("completed_date")]
        public string CompletedDate { get; set; }

        [DataMember(Name = "collected_by")]
        [JsonProperty("collected_by")]
        public string CollectedBy { get; set; }

        [DataMember(Name = "collected_date")]
        [JsonProperty("collected_date")]
        public string CollectedDate { get; set; }

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [DataMember(Name = "collection_status_id")]
        [JsonProperty("collection_status_id")]
        public string CollectionStatusId { get; set; }

        [DataMember(Name = "collection_status_name")]
        [JsonProperty("collection_status_name")]
        public string CollectionStatusName { get; set; }
    }

    /// <summary>
    /// A line within a course, pairing an order item with one of its products and the quantity of
    /// each; it has JsonProperty names only.
    /// </summary>
    public class CourseLineOrderItem
    {
        [JsonProperty("order_item_id")]
        public string OrderItemId { get; set; }

        [JsonProperty("order_item_product_id")]
        public string OrderItemProductId { get; set; }

        [JsonProperty("order_item_name")]
        public string OrderItemName { get; set; }

        [JsonProperty("order_item_qty")]
        public decimal OrderItemQty { get; set; }

        [JsonProperty("order_item_product_name")]
        public string OrderItemProductName { get; set; }

        [JsonProperty("order_item_product_qty")]
        public decimal OrderItemProductQty { get; set; }
    }


    /// <summary>
    /// One line of a sales order. The raw serialized fields are followed by display helpers:
    /// F-prefixed strings formatted through NumberFormat, and boolean checks derived from those
    /// fields.
    /// </summary>
    public class SalesOrderItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [JsonProperty("sales_order_id")]
        public string SalesOrderId { get; set; }

        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }

        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }

        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }

        /// <summary>
        /// These string fields default to "", so HasVariant and HasPhoto get false rather than a
        /// null value when the JSON omits the key.
        /// </summary>
        [JsonProperty("item_name")]
        public string ItemName { get; set; } = "";

        [JsonProperty("item_variant_name")]
        public string ItemVariantName { get; set; } = "";

        [JsonProperty("item_photo_url")]
        public string ItemPhotoUrl { get; set; } = "";

        [JsonProperty("serial_no")]
        public string SerialNo { get; set; } = "";

        [JsonProperty("original_price")]
        public decimal OriginalPrice { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("addon_price")]
        public decimal AddonPrice { get; set; }

        [JsonProperty("weight")]
        public decimal Weight { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("discount_rate")]
        public decimal DiscountRate { get; set; }

        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Whatever the JSON or caller supplies; nothing in this class recomputes it from price,
        /// quantity or discount.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        
        /// <summary>
        /// total weigth
        /// </summary>
        [JsonProperty("total_weight")]
        public decimal TotalWeight { get; set; }

        [JsonProperty("loyalty_points")]
        public decimal LoyaltyPoints { get; set; }

        /// <summary>
        /// as total
        /// </summary>
        [JsonProperty("total_loyalty_points")]
        public decimal TotalLoyaltyPoints { get; set; }

        [JsonProperty("refunded_qty")]
        public decimal RefundedQty { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; } = "";

        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Set to local time when the object is constructed, then overwritten if the JSON carries
        /// created_at. UpdatedAt has no default and starts as DateTime.MinValue.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = System.DateTime.Now;

        /// <summary>
        /// Both lists stay null unless the JSON or a caller fills them; CalculateAddOnPrice treats
        /// a null add-on list as having no add-ons.
        /// </summary>
        [JsonProperty("order_item_products")]
        public List<SalesOrderItemProduct> OrderItemProducts { get; set; }

        [JsonProperty("order_item_addons")]
        public List<SalesOrderItemAddOn> OrderItemAddons { get; set; }

        /// <summary>
        /// A product combo id of 0 or below counts as not a combo.
        /// </summary>
        public bool IsCombo { get { return ProductComboId > 0; } }

        /// <summary>
        /// Quantity is formatted with NumberFormat.ToString3, while the money fields below use
        /// NumberFormat.ToString.
        /// </summary>
        public string FQty { get { return NumberFormat.ToString3(Qty); } }

        public string FPrice { get { return NumberFormat.ToString(Price); } }

        /// <summary>
        /// Returns null instead of a formatted zero when AddonPrice is exactly 0. Any other value,
        /// including a negative one, is formatted.
        /// </summary>
        public string FAddOnPrice { get {
                if(AddonPrice == 0)
                {
                    return null;
                }
                return NumberFormat.ToString(AddonPrice);
            } }

        /// <summary>
        /// Formats the sum of the two stored fields, so Price 20000 with AddonPrice 5000 formats
        /// 25000. AddonPrice is only up to date after CalculateAddOnPrice has run.
        /// </summary>
        public string FPriceAndAddOn { get { return NumberFormat.ToString(Price + AddonPrice); } }

        /// <summary>
        /// DiscountRate is held as a fraction and scaled to a percentage here: 0.15 formats as 15.
        /// </summary>
        public string FDiscountPercent { get {
                return NumberFormat.ToString((DiscountRate * 100M));
            }
        }

        public string FDiscountAmount
        {
            get
            {
                return NumberFormat.ToString(DiscountAmount);
            }
        }

        public string FAmount { get { return NumberFormat.ToString(Amount); } }

        /// <summary>
        /// Adds each add-on's Price once into AddonPrice, whatever that add-on's Qty or Deleted
        /// flag. Add-ons priced 3000 and 2000 give 5000, and a null list gives 0. Call it again
        /// after the add-on list changes, since AddonPrice is a stored field that FAddOnPrice,
        /// FPriceAndAddOn and HasAddOnPrice all read.
        /// </summary>
        public void CalculateAddOnPrice()
        {
            decimal d = 0;

            if (this.OrderItemAddons != null)
            {
                foreach (var row in this.OrderItemAddons)
                {
                    d = d + row.Price;
                }
            }

            // Overwrites rather than adds, so running the method twice gives the same value.
            this.AddonPrice = d;
        }

        /// <summary>
        /// True only for a strictly positive total, while FAddOnPrice tests for exactly zero. A
        /// negative total therefore shows a formatted value but reports false here.
        /// </summary>
        public bool HasAddOnPrice { get { return AddonPrice > 0; } }

        public bool HasVariant { get { return ItemVariantName != null && ItemVariantName.Length > 0; } }

        /// <summary>
        /// Removes every "[TAKE-AWAY]" marker that is followed by a newline, so "[TAKE-AWAY]\nno
        /// ice" shows as "no ice". A marker without the newline stays, and a null Note returns
        /// null.
        /// </summary>
        public string FNote { get { if (Note != null) { return Note.Replace("[TAKE-AWAY]\n", ""); } return Note; } }

        /// <summary>
        /// An item counts as saved once it carries a non-empty parent order id; both null and ""
        /// count as unsaved.
        /// </summary>
        public bool IsSaved { get { return SalesOrderId != null && SalesOrderId.Length > 0; } }

        public bool HasPhoto { get { return ItemPhotoUrl != null && ItemPhotoUrl.Length > 0; } }

        public bool NoPhoto { get { return !HasPhoto; } }
    }

    /// <summary>
    /// Item-level extras. The nullable fields let JSON distinguish an absent value from zero or
    /// false.
    /// </summary>
    public class SalesOrderItemExtra
    {
        [DataMember(Name = "discount_voucher_id")]
        [JsonProperty("discount_voucher_id")]
        public long? DiscountVoucherId { get; set; }

        [DataMember(Name = "discount_voucher_code")]
        [JsonProperty("discount_voucher_code")]
        public string DiscountVoucherCode { get; set; }

        [DataMember(Name = "discount_voucher_name")]
        [JsonProperty("discount_voucher_name")]
        public string DiscountVoucherName { get; set; }

        /// <summary>
        /// Defaults to false, but a JSON null still sets it to null.
        /// </summary>
        [DataMember(Name = "discount_voucher_manually")]
        [JsonProperty("discount_voucher_manually")]
        public bool? DiscountVoucherManually { get; set; } = false;

        [DataMember(Name = "modified_by")]
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "earned_amount")]
        [JsonProperty("earned_amount")]
        public decimal? EarnedAmount { get; set; }

        [DataMember(Name = "free_item_bx")]
        [JsonProperty("free_item_bx")]
        public BxInfo FreeItemBx { get; set; }

        /// <summary>
        /// Has no DataMember name, unlike the other fields in this class.
        /// </summary>
        [JsonProperty("completed_qty")]
        public int? CompletedQty { get; set; }
    }

    /// <summary>
    /// Fields read from the free_item_bx entry of an item's extras: a base quantity, a flag and a
    /// print quantity.
    /// </summary>
    public class BxInfo
    {
        [JsonProperty("base_qty")]
        public decimal BaseQty { get; set; }
        [JsonProperty("flag")]
        public int Flag { get; set; }
        [JsonProperty("print_qty")]
        public decimal PrintQty { get; set; }
    }

    /// <summary>
    /// An add-on chosen for an order item. Its price is summed by
    /// SalesOrderItem.CalculateAddOnPrice, and its quantity lives in the JSON string Extra instead
    /// of a field of its own.
    /// </summary>
    public class SalesOrderItemAddOn
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [JsonProperty("sales_order_item_id")]
        public string SalesOrderItemId { get; set; }

        [JsonProperty("product_addon_id")]
        public long ProductAddonId { get; set; }

        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = System.DateTime.Now;

        public string FPrice { get { return NumberFormat.ToString(Price); } }

        /// <summary>
        /// Parses Extra on every access and returns a new object each time, so changes made to the
        /// returned object never reach Extra; use the Qty setter to store a quantity. An empty
        /// Extra gives null.
        /// </summary>
        public SalesOrderItemAddOnExtra ExtraDeserialize { get
            {
                if (this.Extra != "")
                {
                    var s = JsonConvert.DeserializeObject< SalesOrderItemAddOnExtra>(this.Extra);

                    return s;
                }
                return null;
                
            } }

        public int Qty
        {
            get
            {
                // Returns 1 when Extra is empty. A stored JSON object without a qty key also gives
                // 1, through the default in SalesOrderItemAddOnExtra. A fractional stored quantity
                // is truncated by the int cast, so 2.7 reads as 2. Extra is parsed twice per read.
                return (int)((this.ExtraDeserialize == null) ? 1 : (this.ExtraDeserialize?.Qty ?? 1));
            }
            set
            {
                // Starts from the current extra when there is one. The object is then written back
                // with only the fields SalesOrderItemAddOnExtra declares, so any other keys in the
                // old Extra text are dropped.
                var ex = this.ExtraDeserialize ?? new SalesOrderItemAddOnExtra();
                // Clamps the quantity to at least 1: setting 0 or -3 stores 1.
                ex.Qty = Math.Max(value, 1);
                // Replaces Extra with fresh JSON, which the getter and ExtraDeserialize will then
                // read.
                this.Extra = JsonConvert.SerializeObject(ex);
            }
        }
    }

    /// <summary>
    /// The shape of the JSON kept in SalesOrderItemAddOn.Extra.
    /// </summary>
    public class SalesOrderItemAddOnExtra
    {
        /// <summary>
        /// Defaults to 1, so an Extra such as "{}" still reads as a quantity of one.
        /// </summary>
        [JsonProperty("qty")]
        public decimal Qty { get; set; } = 1;
    }
}
