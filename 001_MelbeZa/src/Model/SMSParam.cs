/*
 * Collects one order together with a recipient mobile number. It holds device, store and order
 * ids, serving staff, cashier and customer, table and guests, and shipping and dropship details.
 * It also holds currency, every amount from order amount to change, two sets of payment fields,
 * payment terms and dates, loyalty points, flags, free text, and the lists of order items and
 * credit payments. Json.NET maps each property to the snake_case key in its JsonProperty
 * attribute. Nothing here computes or checks values; each field holds only what is set or what the
 * JSON supplies.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    /// <summary>
    /// Amounts, rates, points and weight are decimal so money sums stay exact in base ten. Ids are
    /// long, except the string ones and the three nullable int shipping ids.
    /// </summary>
    public class SMSParam
    {
        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [DataMember(Name = "recipient_mobile")]
        [JsonProperty("recipient_mobile")]
        public string RecipientMobile { get; set; }

        [DataMember(Name = "order_id")]
        [JsonProperty("order_id")]
        public string OrderId { get; set; }

        /// <summary>
        /// Like the other long ids here, a missing store_id key leaves 0.
        /// </summary>
        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "station")]
        [JsonProperty("station")]
        public string Station { get; set; }

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }

        /// <summary>
        /// DateTime is not nullable. A missing key leaves DateTime.MinValue, and a JSON null makes
        /// Json.NET throw when reading. The same holds for OrderTime, PaymentDueDate and
        /// PaymentDate.
        /// </summary>
        [DataMember(Name = "order_date")]
        [JsonProperty("order_date")]
        public DateTime OrderDate { get; set; }

        /// <summary>
        /// Stored apart from OrderDate as a full DateTime; nothing here joins the two.
        /// </summary>
        [DataMember(Name = "order_time")]
        [JsonProperty("order_time")]
        public DateTime OrderTime { get; set; }

        [DataMember(Name = "serve_by_id")]
        [JsonProperty("serve_by_id")]
        public long ServeById { get; set; }

        [DataMember(Name = "serve_by_name")]
        [JsonProperty("serve_by_name")]
        public string ServeByName { get; set; }

        [DataMember(Name = "cashier_id")]
        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "cashier_name")]
        [JsonProperty("cashier_name")]
        public string CashierName { get; set; }


        [DataMember(Name = "customer_id")]
        [JsonProperty("customer_id")]
        public long CustomerId { get; set; }

        [DataMember(Name = "customer_name")]
        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        /// <summary>
        /// The table number is a string, so leading zeros or letters are kept as sent.
        /// </summary>
        [DataMember(Name = "table_no")]
        [JsonProperty("table_no")]
        public string TableNo { get; set; }

        /// <summary>
        /// An absent total_guest key reads as 0.
        /// </summary>
        [DataMember(Name = "total_guest")]
        [JsonProperty("total_guest")]
        public int TotalGuest { get; set; }


        [DataMember(Name = "shipping_to")]
        [JsonProperty("shipping_to")]
        public string ShippingTo { get; set; }

        [DataMember(Name = "shipping_address")]
        [JsonProperty("shipping_address")]
        public string ShippingAddress { get; set; }

        [DataMember(Name = "shipping_postal_code")]
        [JsonProperty("shipping_postal_code")]
        public string ShippingPostalCode { get; set; }

        [DataMember(Name = "shipping_phone")]
        [JsonProperty("shipping_phone")]
        public string ShippingPhone { get; set; }

        /// <summary>
        /// The country id is a string, while the state, city and subdistrict ids below are nullable
        /// ints.
        /// </summary>
        [DataMember(Name = "shipping_country_id")]
        [JsonProperty("shipping_country_id")]
        public string ShippingCountryId { get; set; }

        [DataMember(Name = "shipping_country_name")]
        [JsonProperty("shipping_country_name")]
        public string ShippingCountryName { get; set; }

        /// <summary>
        /// Nullable, so an absent or null key stays null instead of becoming 0, and a JSON null
        /// does not throw. The city and subdistrict ids follow the same rule.
        /// </summary>
        [DataMember(Name = "shipping_state_id")]
        [JsonProperty("shipping_state_id")]
        public Nullable<int> ShippingStateId { get; set; }

        [DataMember(Name = "shipping_city_id")]
        [JsonProperty("shipping_city_id")] 
        public Nullable<int> ShippingCityId { get; set; }

        [DataMember(Name = "shipping_city_name")]
        [JsonProperty("shipping_city_name")]
        public string ShippingCityName { get; set; }

        [DataMember(Name = "shipping_subdistrict_id")]
        [JsonProperty("shipping_subdistrict_id")]
        public Nullable<int> ShippingSubdistrictId { get; set; }

        [DataMember(Name = "shipping_subdistrict_name")]
        [JsonProperty("shipping_subdistrict_name")]
        public string ShippingSubdistrictName { get; set; }

        /// <summary>
        /// Dropship store, sender and phone are separate from the shipping fields above. All are
        /// plain strings with no defaults.
        /// </summary>
        [DataMember(Name = "dropship_store_name")]
        [JsonProperty("dropship_store_name")]
        public string DropshipStoreName { get; set; }

        [DataMember(Name = "dropship_sender_name")]
        [JsonProperty("dropship_sender_name")]
        public string DropshipSenderName { get; set; }

        [DataMember(Name = "dropship_contact_phone")]
        [JsonProperty("dropship_contact_phone")]
        public string DropshipContactPhone { get; set; }

        [DataMember(Name = "shipping_courier_id")]
        [JsonProperty("shipping_courier_id")]
        public string ShippingCourierId { get; set; }

        [DataMember(Name = "shipping_service_type")]
        [JsonProperty("shipping_service_type")]
        public string ShippingServiceType { get; set; }




        [DataMember(Name = "currency_id")]
        [JsonProperty("currency_id")]
        public string CurrencyId { get; set; }

        [DataMember(Name = "currency_symbol")]
        [JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// PaymentExchangeRate further down is a separate value, and this class applies neither
        /// rate to any amount.
        /// </summary>
        [DataMember(Name = "exchange_rate")]
        [JsonProperty("exchange_rate")]
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// A numeric voucher id. The voucher code is kept separately as a string defaulting to "".
        /// </summary>
        [DataMember(Name = "discount_voucher_id")]
        [JsonProperty("discount_voucher_id")]
        public long DiscountVoucherId { get; set; }

        /// <summary>
        /// Order, discount, service charge, shipping, tax, redeemed, rounded, payment charge and
        /// total amounts are independent fields. The class never derives TotalAmount from the
        /// others, so each value is only what was set or read.
        /// </summary>
        [DataMember(Name = "order_amount")]
        [JsonProperty("order_amount")]
        public decimal OrderAmount { get; set; }

        [DataMember(Name = "discount_amount")]
        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Rates sit beside their amounts, and no amount is computed from its rate here.
        /// </summary>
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

        [DataMember(Name = "payment_charge_amount")]
        [JsonProperty("payment_charge_amount")]
        public decimal PaymentChargeAmount { get; set; }

        [DataMember(Name = "total_amount")]
        [JsonProperty("total_amount")]
        public decimal TotalAmount { get; set; }

        [DataMember(Name = "credit_payment_amount")]
        [JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }

        [DataMember(Name = "payment_exchange_rate")]
        [JsonProperty("payment_exchange_rate")]
        public decimal PaymentExchangeRate { get; set; }

        [DataMember(Name = "tendered_amount")]
        [JsonProperty("tendered_amount")]
        public decimal TenderedAmount { get; set; }

        /// <summary>
        /// PaymentAmount, PaymentModeId, PaymentModeName and PaymentRef pair with the fields ending
        /// in 2 to hold a second payment line.
        /// </summary>
        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }

        [DataMember(Name = "payment_amount2")]
        [JsonProperty("payment_amount2")]
        public decimal PaymentAmount2 { get; set; }

        /// <summary>
        /// Change is stored, not computed from the tendered and payment amounts.
        /// </summary>
        [DataMember(Name = "change_amount")]
        [JsonProperty("change_amount")]
        public decimal ChangeAmount { get; set; }


        /// <summary>
        /// An int with no unit stated. PaymentDueDate is stored separately and is not derived from
        /// it.
        /// </summary>
        [DataMember(Name = "payment_terms")]
        [JsonProperty("payment_terms")]
        public int PaymentTerms { get; set; }

        [DataMember(Name = "payment_due_date")]
        [JsonProperty("payment_due_date")]
        public DateTime PaymentDueDate { get; set; }

        [DataMember(Name = "payment_date")]
        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [DataMember(Name = "payment_mode_id")]
        [JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        [DataMember(Name = "payment_mode_id2")]
        [JsonProperty("payment_mode_id2")]
        public long PaymentModeId2 { get; set; }


        /// <summary>
        /// Points are decimal, so fractional point values are allowed. The balance is not computed
        /// here from the beginning, earned and redeemed points.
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

        /// <summary>
        /// A missing is_paid or is_posted key reads as false.
        /// </summary>
        [DataMember(Name = "is_paid")]
        [JsonProperty("is_paid")]
        public bool IsPaid { get; set; }


        /// <summary>
        /// The empty-string initializer makes a new instance write "" rather than null. A JSON null
        /// still sets null, because Json.NET includes null values by default. The string fields
        /// from DiscountVoucherCode to Remark behave the same way.
        /// </summary>
        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        [DataMember(Name = "is_posted")]
        [JsonProperty("is_posted")]
        public bool IsPosted { get; set; }

        /// <summary>
        /// Status has no initializer, so it stays null when unset.
        /// </summary>
        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }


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


        /// <summary>
        /// Null until assigned, and written as JSON null while unset. An empty JSON array gives an
        /// empty list.
        /// </summary>
        [DataMember(Name = "order_items")]
        [JsonProperty("order_items")]
        public List<db.SalesOrderItem> OrderItems { get; set; }

        /// <summary>
        /// Follows the same null rule as OrderItems.
        /// </summary>
        [DataMember(Name = "credit_payments")]
        [JsonProperty("credit_payments")]
        public List<db.CreditPayment> CreditPayments { get; set; }

    }
}
