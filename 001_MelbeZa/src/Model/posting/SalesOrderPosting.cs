/*
 * Holds a flat, serializable snapshot of a sales order, and a factory that fills it from a
 * SalesOrder in one pass. Each property carries a JsonProperty and a DataMember attribute with the
 * same snake_case key, so Json.NET reads and writes keys such as db_id and order_no instead of the
 * C# names. FromSalesOrder copies the source's values across one by one with no conversion or
 * checks, and sets IsSoundbox to 0. A field added to the model needs both a property here and an
 * assignment in the factory, or it is silently left at its default. The list properties are
 * assigned by reference, so the snapshot and its source share the same list instances.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.posting
{
    /// <summary>
    /// Plain data holder with no behaviour beyond FromSalesOrder. Most string properties start as
    /// empty strings and the rest start as null. Value-typed properties start at their type
    /// defaults: 0, false or DateTime.MinValue. A JSON document missing a key leaves the matching
    /// property at that starting value.
    /// </summary>
    public class SalesOrderPosting
    {
        /// <summary>
        /// Id, SalesOrderId and Status have no initializer, so they stay null on a new instance
        /// unlike most other strings here. Id and SalesOrderId are strings while DbId is a long, so
        /// they are serialized as JSON strings and a number respectively.
        /// </summary>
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
        /// The empty-string initializer only matters for instances built with new or deserialized
        /// without a station key. FromSalesOrder replaces it with whatever the source holds,
        /// including null.
        /// </summary>
        [DataMember(Name = "station")]
        [JsonProperty("station")]
        public string Station { get; set; } = "";

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; } = "";

        /// <summary>
        /// OrderDate and OrderTime are both full DateTime values and are stored independently.
        /// Nothing here strips the time from one or the date from the other. When either is absent
        /// from JSON it stays DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "order_date")]
        [JsonProperty("order_date")]
        public DateTime OrderDate { get; set; }

        [DataMember(Name = "order_time")]
        [JsonProperty("order_time")]
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// Each person or customer appears as a long id plus a display string. The pairs are copied
        /// side by side, and nothing here checks that a name matches its id.
        /// </summary>
        [DataMember(Name = "serve_by_id")]
        [JsonProperty("serve_by_id")]
        public long ServeById { get; set; }

        [DataMember(Name = "serve_by_name")]
        [JsonProperty("serve_by_name")]
        public string ServeByName { get; set; } = "";

        [DataMember(Name = "cashier_id")]
        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "cashier_name")]
        [JsonProperty("cashier_name")]
        public string CashierName { get; set; } = "";

        [DataMember(Name = "customer_type_id")]
        [JsonProperty("customer_type_id")]
        public long CustomerTypeId { get; set; }

        [DataMember(Name = "customer_type_name")]
        [JsonProperty("customer_type_name")]
        public string CustomerTypeName { get; set; } = "";

        [DataMember(Name = "customer_id")]
        [JsonProperty("customer_id")]
        public long CustomerId { get; set; }

        [DataMember(Name = "customer_name")]
        [JsonProperty("customer_name")]
        public string CustomerName { get; set; } = "";

        [DataMember(Name = "customer_code")]
        [JsonProperty("customer_code")]
        public string CustomerCode { get; set; } = "";

        [DataMember(Name = "table_no")]
        [JsonProperty("table_no")]
        public string TableNo { get; set; } = "";

        /// <summary>
        /// TotalGuest is an int, so Json.NET needs a whole JSON number. A fractional value such as
        /// 2.5 cannot be stored here.
        /// </summary>
        [DataMember(Name = "total_guest")]
        [JsonProperty("total_guest")]
        public int TotalGuest { get; set; }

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

        /// <summary>
        /// ShippingCountryId is a string, while the state, city and subdistrict ids below are ints.
        /// Without their keys in JSON, the country id reads as an empty string and the other three
        /// read as 0.
        /// </summary>
        [DataMember(Name = "shipping_country_id")]
        [JsonProperty("shipping_country_id")]
        public string ShippingCountryId { get; set; } = "";

        [DataMember(Name = "shipping_country_name")]
        [JsonProperty("shipping_country_name")]
        public string ShippingCountryName { get; set; } = "";

        [DataMember(Name = "shipping_state_id")]
        [JsonProperty("shipping_state_id")]
        public int ShippingStateId { get; set; }

        [DataMember(Name = "shipping_state_name")]
        [JsonProperty("shipping_state_name")]
        public string ShippingStateName { get; set; } = "";

        [DataMember(Name = "shipping_city_id")]
        [JsonProperty("shipping_city_id")]
        public int ShippingCityId { get; set; }

        [DataMember(Name = "shipping_city_name")]
        [JsonProperty("shipping_city_name")]
        public string ShippingCityName { get; set; } = "";

        [DataMember(Name = "shipping_subdistrict_id")]
        [JsonProperty("shipping_subdistrict_id")]
        public int ShippingSubdistrictId { get; set; }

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

        /// <summary>
        /// ShippingLog has no initializer, so it stays null unless the source or the JSON provides
        /// it. When set, Json.NET writes it as a nested object under shipping_log.
        /// </summary>
        [DataMember(Name = "shipping_log")]
        [JsonProperty("shipping_log")]
        public GosendShippingLog ShippingLog { get; set; }

        [DataMember(Name = "currency_id")]
        [JsonProperty("currency_id")]
        public string CurrencyId { get; set; } = "";

        [DataMember(Name = "currency_symbol")]
        [JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; } = "";

        /// <summary>
        /// Rates and amounts use decimal, so values such as 0.1 keep their exact decimal value
        /// through JSON and are not subject to binary floating-point rounding. ExchangeRate reads
        /// as 0 when the key is absent.
        /// </summary>
        [DataMember(Name = "exchange_rate")]
        [JsonProperty("exchange_rate")]
        public decimal ExchangeRate { get; set; }

        [DataMember(Name = "discount_name")]
        [JsonProperty("discount_name")]
        public string DiscountName { get; set; } = "";

        [DataMember(Name = "discount_voucher_id")]
        [JsonProperty("discount_voucher_id")]
        public long DiscountVoucherId { get; set; }

        [DataMember(Name = "discount_voucher_code")]
        [JsonProperty("discount_voucher_code")]
        public string DiscountVoucherCode { get; set; } = "";

        /// <summary>
        /// The order amounts are stored exactly as supplied. This class never computes TotalAmount
        /// or any other figure from the others, so a sender must keep them consistent itself.
        /// </summary>
        [DataMember(Name = "order_amount")]
        [JsonProperty("order_amount")]
        public decimal OrderAmount { get; set; }

        /// <summary>
        /// Each rate is paired with an amount, for example DiscountRate with DiscountAmount. Both
        /// values travel independently and neither is derived from the other here.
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
        /// CreditPaymentAmount is a single decimal, while the CreditPayments list below holds
        /// individual records. The class does not check that the list adds up to this amount.
        /// </summary>
        [DataMember(Name = "credit_payment_amount")]
        [JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }

        [DataMember(Name = "payment_currency_id")]
        [JsonProperty("payment_currency_id")]
        public string PaymentCurrencyId { get; set; } = "";

        [DataMember(Name = "payment_currency_symbol")]
        [JsonProperty("payment_currency_symbol")]
        public string PaymentCurrencySymbol { get; set; } = "";

        /// <summary>
        /// PaymentExchangeRate is separate from ExchangeRate above, so the order currency and the
        /// payment currency each keep their own rate, id and symbol.
        /// </summary>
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
        /// PaymentAmount2 goes with PaymentModeId2, PaymentModeName2 and PaymentRef2 as a second
        /// set parallel to the first. Nothing here requires the second set to be filled or ties it
        /// to the first.
        /// </summary>
        [DataMember(Name = "payment_amount2")]
        [JsonProperty("payment_amount2")]
        public decimal PaymentAmount2 { get; set; }

        [DataMember(Name = "change_amount")]
        [JsonProperty("change_amount")]
        public decimal ChangeAmount { get; set; }

        /// <summary>
        /// PaymentTerms is an int and PaymentDueDate is stored separately. The due date is not
        /// calculated from the terms here, so both must be supplied.
        /// </summary>
        [DataMember(Name = "payment_terms")]
        [JsonProperty("payment_terms")]
        public int PaymentTerms { get; set; }

        [DataMember(Name = "payment_due_date")]
        [JsonProperty("payment_due_date")]
        public DateTime PaymentDueDate { get; set; }

        /// <summary>
        /// PaymentDate reads as DateTime.MinValue when absent, which is also what an unset date
        /// serializes to.
        /// </summary>
        [DataMember(Name = "payment_date")]
        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [DataMember(Name = "payment_mode_id")]
        [JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        [DataMember(Name = "payment_mode_name")]
        [JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; } = "";

        [DataMember(Name = "payment_ref")]
        [JsonProperty("payment_ref")]
        public string PaymentRef { get; set; } = "";

        [DataMember(Name = "payment_mode_id2")]
        [JsonProperty("payment_mode_id2")]
        public long PaymentModeId2 { get; set; }

        [DataMember(Name = "payment_mode_name2")]
        [JsonProperty("payment_mode_name2")]
        public string PaymentModeName2 { get; set; } = "";

        [DataMember(Name = "payment_ref2")]
        [JsonProperty("payment_ref2")]
        public string PaymentRef2 { get; set; } = "";

        /// <summary>
        /// The four points figures are stored as given. BalancePoints is not computed from
        /// BeginningPoints, EarnedPoints and RedeemedPoints in this class.
        /// </summary>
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

        [DataMember(Name = "remark")]
        [JsonProperty("remark")]
        public string Remark { get; set; } = "";

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        /// <summary>
        /// IsPaid is a plain bool and reads as false when absent. It is independent of the payment
        /// amounts, and nothing here keeps the two in agreement.
        /// </summary>
        [DataMember(Name = "is_paid")]
        [JsonProperty("is_paid")]
        public bool IsPaid { get; set; }

        /// <summary>
        /// Extra is an opaque string that is carried through unchanged.
        /// </summary>
        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Posted and PostedFailed are separate bools, and nothing here stops both from being true
        /// or both false at once.
        /// </summary>
        [DataMember(Name = "posted")]
        [JsonProperty("posted")]
        public bool Posted { get; set; }

        [DataMember(Name = "posted_failed")]
        [JsonProperty("posted_failed")]
        public bool PostedFailed { get; set; }

        /// <summary>
        /// PostedAt stays DateTime.MinValue until a value is supplied, so that value can appear on
        /// records that have never been posted.
        /// </summary>
        [DataMember(Name = "posted_at")]
        [JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        /// <summary>
        /// DateTime.Now is evaluated each time an instance is constructed, in local time.
        /// FromSalesOrder overwrites it with the source's value. Deserializing JSON without
        /// created_at keeps the construction moment instead of a stored one.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// OrderItems and CreditPayments have no initializer and stay null unless assigned. Code
        /// that enumerates them must handle null.
        /// </summary>
        [DataMember(Name = "order_items")]
        [JsonProperty("order_items")]
        public List<SalesOrderItem> OrderItems { get; set; }

        [DataMember(Name = "credit_payments")]
        [JsonProperty("credit_payments")]
        public List<CreditPayment> CreditPayments { get; set; }

        /// <summary>
        /// Uid and UserId are separate longs, copied independently from the source.
        /// </summary>
        [DataMember(Name = "uid")]
        [JsonProperty("uid")]
        public long Uid { get; set; }

        [DataMember(Name = "user_id")]
        [JsonProperty("user_id")]
        public long UserId { get; set; }

        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Token, DeviceId and PaymentQrString are plain strings that serialize like any other
        /// property. Nothing here excludes them from the JSON output.
        /// </summary>
        [DataMember(Name = "token")]
        [JsonProperty("token")]
        public string Token { get; set; }

        [DataMember(Name = "payment_qr_string")]
        [JsonProperty("payment_qr_string")]
        public string PaymentQrString { get; set; }

        /// <summary>
        /// RecipientEmail, RecipientMobile and Mobile are carried as given, with no format checks.
        /// </summary>
        [DataMember(Name = "recipient_email")]
        [JsonProperty("recipient_email")]
        public string RecipientEmail { get; set; }

        [DataMember(Name = "recipient_mobile")]
        [JsonProperty("recipient_mobile")]
        public string RecipientMobile { get; set; }

        [DataMember(Name = "mobile")]
        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        /// <summary>
        /// ProductGroups is shared with the source by FromSalesOrder and stays null unless set.
        /// </summary>
        [DataMember(Name = "product_groups")]
        [JsonProperty("product_groups")]
        public List<LocalProductGroup> ProductGroups { get; set; }

        /// <summary>
        /// Error is carried as a string and is null on a fresh instance.
        /// </summary>
        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// IsSoundbox is an int rather than a bool, so JSON holds a number such as 0 or 1.
        /// FromSalesOrder always sets it to 0, so any other value must be assigned afterwards.
        /// </summary>
        [DataMember(Name = "is_soundbox")]
        [JsonProperty("is_soundbox")]
        public int IsSoundbox { get; set; }
        /// <summary>
        /// Builds a snapshot by reading each source property once. A null salesOrder throws
        /// NullReferenceException on the first member access. Property initializers run before the
        /// object initializer's assignments, so a null source string replaces the empty-string
        /// default: if salesOrder.Remark is null, the result's Remark is null too. The lists are
        /// shared, so adding an item to the result's OrderItems also adds it to
        /// salesOrder.OrderItems.
        /// </summary>
        public static SalesOrderPosting FromSalesOrder(SalesOrder salesOrder)
        {
            // The object initializer assigns the properties in the order written. If any source
            // getter throws, no instance is returned. IsSoundbox is not read from the source and
            // is set to 0 regardless of what it holds.
            return new SalesOrderPosting
            {
                Id = salesOrder.Id,
                DbId = salesOrder.DbId,
                SalesOrderId = salesOrder.SalesOrderId,
                StoreId = salesOrder.StoreId,
                Station = salesOrder.Station,
                OrderNo = salesOrder.OrderNo,
                OrderDate = salesOrder.OrderDate,
                OrderTime = salesOrder.OrderTime,
                ServeById = salesOrder.ServeById,
                ServeByName = salesOrder.ServeByName,
                CashierId = salesOrder.CashierId,
                CashierName = salesOrder.CashierName,
                CustomerTypeId = salesOrder.CustomerTypeId,
                CustomerTypeName = salesOrder.CustomerTypeName,
                CustomerId = salesOrder.CustomerId,
                CustomerName = salesOrder.CustomerName,
                CustomerCode = salesOrder.CustomerCode,
                TableNo = salesOrder.TableNo,
                TotalGuest = salesOrder.TotalGuest,
                ShippingTo = salesOrder.ShippingTo,
                ShippingAddress = salesOrder.ShippingAddress,
                ShippingPostalCode = salesOrder.ShippingPostalCode,
                ShippingPhone = salesOrder.ShippingPhone,
                ShippingCountryId = salesOrder.ShippingCountryId,
                ShippingCountryName = salesOrder.ShippingCountryName,
                ShippingStateId = salesOrder.ShippingStateId,
                ShippingStateName = salesOrder.ShippingStateName,
                ShippingCityId = salesOrder.ShippingCityId,
                ShippingCityName = salesOrder.ShippingCityName,
                ShippingSubdistrictId = salesOrder.ShippingSubdistrictId,
                ShippingSubdistrictName = salesOrder.ShippingSubdistrictName,
                DropshipStoreName = salesOrder.DropshipStoreName,
                DropshipSenderName = salesOrder.DropshipSenderName,
                DropshipContactPhone = salesOrder.DropshipContactPhone,
                ShippingCourierId = salesOrder.ShippingCourierId,
                ShippingServiceType = salesOrder.ShippingServiceType,
                ShippingLog = salesOrder.ShippingLog,
                CurrencyId = salesOrder.CurrencyId,
                CurrencySymbol = salesOrder.CurrencySymbol,
                ExchangeRate = salesOrder.ExchangeRate,
                DiscountName = salesOrder.DiscountName,
                DiscountVoucherId = salesOrder.DiscountVoucherId,
                DiscountVoucherCode = salesOrder.DiscountVoucherCode,
                OrderAmount = salesOrder.OrderAmount,
                DiscountRate = salesOrder.DiscountRate,
                DiscountAmount = salesOrder.DiscountAmount,
                ServiceChargeRate = salesOrder.ServiceChargeRate,
                ServiceChargeAmount = salesOrder.ServiceChargeAmount,
                ShippingCost = salesOrder.ShippingCost,
                TaxRate = salesOrder.TaxRate,
                TaxAmount = salesOrder.TaxAmount,
                RedeemedAmount = salesOrder.RedeemedAmount,
                RoundedAmount = salesOrder.RoundedAmount,
                PaymentChargeRate = salesOrder.PaymentChargeRate,
                PaymentChargeAmount = salesOrder.PaymentChargeAmount,
                TotalAmount = salesOrder.TotalAmount,
                TipsAmount = salesOrder.TipsAmount,
                CreditPaymentAmount = salesOrder.CreditPaymentAmount,
                PaymentCurrencyId = salesOrder.PaymentCurrencyId,
                PaymentCurrencySymbol = salesOrder.PaymentCurrencySymbol,
                PaymentExchangeRate = salesOrder.PaymentExchangeRate,
                TenderedAmount = salesOrder.TenderedAmount,
                PaymentAmount = salesOrder.PaymentAmount,
                PaymentAmount2 = salesOrder.PaymentAmount2,
                ChangeAmount = salesOrder.ChangeAmount,
                PaymentTerms = salesOrder.PaymentTerms,
                PaymentDueDate = salesOrder.PaymentDueDate,
                PaymentDate = salesOrder.PaymentDate,
                PaymentModeId = salesOrder.PaymentModeId,
                PaymentModeName = salesOrder.PaymentModeName,
                PaymentRef = salesOrder.PaymentRef,
                PaymentModeId2 = salesOrder.PaymentModeId2,
                PaymentModeName2 = salesOrder.PaymentModeName2,
                PaymentRef2 = salesOrder.PaymentRef2,
                BeginningPoints = salesOrder.BeginningPoints,
                EarnedPoints = salesOrder.EarnedPoints,
                RedeemedPoints = salesOrder.RedeemedPoints,
                BalancePoints = salesOrder.BalancePoints,
                TotalWeight = salesOrder.TotalWeight,
                Remark = salesOrder.Remark,
                Notes = salesOrder.Notes,
                IsPaid = salesOrder.IsPaid,
                Extra = salesOrder.Extra,
                Status = salesOrder.Status,
                Posted = salesOrder.Posted,
                PostedFailed = salesOrder.PostedFailed,
                PostedAt = salesOrder.PostedAt,
                CreatedAt = salesOrder.CreatedAt,
                UpdatedAt = salesOrder.UpdatedAt,
                OrderItems = salesOrder.OrderItems,
                CreditPayments = salesOrder.CreditPayments,
                Uid = salesOrder.Uid,
                UserId = salesOrder.UserId,
                DeviceId = salesOrder.DeviceId,
                Token = salesOrder.Token,
                PaymentQrString = salesOrder.PaymentQrString,
                RecipientEmail = salesOrder.RecipientEmail,
                RecipientMobile = salesOrder.RecipientMobile,
                Mobile = salesOrder.Mobile,
                ProductGroups = salesOrder.ProductGroups,
                Error = salesOrder.Error,
                IsSoundbox = 0,
            };
        }

    }

}
