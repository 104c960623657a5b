/*
 * Describes a sales return that moves between JSON (Newtonsoft) and data-contract serialization
 * under the same snake_case keys, with its lines held in ReturnItems. Read-only properties turn
 * stored values into display text: formatted times and amounts, "-" for blank names, and the
 * return number joined to a payment mode parsed on demand from the Extra JSON string. Posting
 * state comes from two flags, Posted and PostedFailed, which are read together rather than on
 * their own.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class SalesReturn
    {
        /// <summary>
        /// Id is a string key, separate from the numeric DbId, and both are serialized.
        /// </summary>
        [DataMember(Name = "id")] [JsonProperty("id")] public string Id { get; set; }
        [DataMember(Name = "db_id")] [JsonProperty("db_id")] public long DbId { get; set; }
        [DataMember(Name = "store_id")] [JsonProperty("store_id")] public long StoreId { get; set; }
        [DataMember(Name = "station")] [JsonProperty("station")] public string Station { get; set; } = "";
        [DataMember(Name = "order_no")] [JsonProperty("order_no")] public string OrderNo { get; set; } = "";
        [DataMember(Name = "return_no")] [JsonProperty("return_no")] public string ReturnNo { get; set; } = "";
        [DataMember(Name = "return_date")] [JsonProperty("return_date")] public DateTime ReturnDate { get; set; }
        [DataMember(Name = "return_time")] [JsonProperty("return_time")] public DateTime ReturnTime { get; set; }
        [DataMember(Name = "cashier_id")] [JsonProperty("cashier_id")] public long CashierId { get; set; }
        [DataMember(Name = "cashier_name")] [JsonProperty("cashier_name")] public string CashierName { get; set; } = "";
        [DataMember(Name = "customer_type_id")] [JsonProperty("customer_type_id")] public long CustomerTypeId { get; set; }
        [DataMember(Name = "customer_type_name")] [JsonProperty("customer_type_name")] public string CustomerTypeName { get; set; } = "";
        [DataMember(Name = "customer_id")] [JsonProperty("customer_id")] public long CustomerId { get; set; }
        [DataMember(Name = "customer_name")] [JsonProperty("customer_name")] public string CustomerName { get; set; } = "";
        [DataMember(Name = "customer_code")] [JsonProperty("customer_code")] public string CustomerCode { get; set; } = "";
        [DataMember(Name = "currency_id")] [JsonProperty("currency_id")] public string CurrencyId { get; set; } = "";
        [DataMember(Name = "currency_symbol")] [JsonProperty("currency_symbol")] public string CurrencySymbol { get; set; } = "";
        [DataMember(Name = "exchange_rate")] [JsonProperty("exchange_rate")] public decimal ExchangeRate { get; set; }
        [DataMember(Name = "additional_description")] [JsonProperty("additional_description")] public string AdditionalDescription { get; set; } = "";
        [DataMember(Name = "additional_amount")] [JsonProperty("additional_amount")] public decimal AdditionalAmount { get; set; }
        [DataMember(Name = "subtotal_amount")] [JsonProperty("subtotal_amount")] public decimal SubtotalAmount { get; set; }
        [DataMember(Name = "total_amount")] [JsonProperty("total_amount")] public decimal TotalAmount { get; set; }
        [DataMember(Name = "refunded_points")] [JsonProperty("refunded_points")] public decimal RefundedPoints { get; set; }
        [DataMember(Name = "notes")] [JsonProperty("notes")] public string Notes { get; set; } = "";
        [DataMember(Name = "extra")] [JsonProperty("extra")] public string Extra { get; set; } = "";
        [DataMember(Name = "status")] [JsonProperty("status")] public string Status { get; set; } = "";
        [DataMember(Name = "posted")] [JsonProperty("posted")] public bool Posted { get; set; }
        [DataMember(Name = "posted_failed")] [JsonProperty("posted_failed")] public bool PostedFailed { get; set; }
        [DataMember(Name = "posted_at")] [JsonProperty("posted_at")] public DateTime PostedAt { get; set; }
        /// <summary>
        /// CreatedAt is stamped with local time when the object is built, and JSON that carries
        /// created_at replaces it on deserialization. UpdatedAt and PostedAt stay at
        /// DateTime.MinValue until they are set.
        /// </summary>
        [DataMember(Name = "created_at")] [JsonProperty("created_at")] public DateTime CreatedAt { get; set; } = DateTime.Now;
        [DataMember(Name = "updated_at")] [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// ReturnItems has no initializer, so it is null until assigned or deserialized.
        /// ReturnItemsTotalAmount needs it to be set.
        /// </summary>
        [DataMember(Name = "return_items")] [JsonProperty("return_items")] public List<SalesReturnItem> ReturnItems { get; set; }

        /// <summary>
        /// Uid, DeviceId and Token are serialized with the return but have no defaults, so they
        /// stay zero or null unless assigned.
        /// </summary>
        [DataMember(Name = "uid")] [JsonProperty("uid")] public long Uid { get; set; }
        [DataMember(Name = "device_id")] [JsonProperty("device_id")] public string DeviceId { get; set; }
        [DataMember(Name = "token")] [JsonProperty("token")] public string Token { get; set; }

        /// <summary>
        /// Sums Amount over every item, so items of 10.50 and 4.50 give 15.00. The result is
        /// separate from TotalAmount, which is stored rather than computed here.
        /// </summary>
        public decimal ReturnItemsTotalAmount { get { return ReturnItems.Sum(i => i.Amount); } }
        /// <summary>
        /// The pattern gives a two-digit day, the month name abbreviated in the current culture, a
        /// four-digit year and a 24-hour time.
        /// </summary>
        public string FReturnTimeLong { get { return ReturnTime.ToString("dd MMM yyyy HH:mm"); } }
        /// <summary>
        /// A null or empty name shows as "-", and FCashierName below follows the same rule.
        /// </summary>
        public string FCustomerName { get { return CustomerName != null && CustomerName.Length > 0 ? CustomerName : "-"; } }
        public string FCashierName { get { return CashierName != null && CashierName.Length > 0 ? CashierName : "-"; } }
        public string FTotalAmount { get { return NumberFormat.ToString(TotalAmount); } }
        /// <summary>
        /// Gives the symbol, a space, then the total from NumberFormat, so an empty symbol leaves a
        /// leading space.
        /// </summary>
        public string FCurrencyTotalAmount { get { return string.Format("{0} {1}", CurrencySymbol, NumberFormat.ToString(TotalAmount)); } }
        /// <summary>
        /// Puts the localized confirm resource string in front of the same symbol-and-total text.
        /// </summary>
        public string FConfirmTotalAmount { get { return string.Format("{0} {1} {2}", Resources.confirm, CurrencySymbol, NumberFormat.ToString(TotalAmount)); } }
        /// <summary>
        /// The two flags give three states. Posted true is success, Posted false with PostedFailed
        /// true is failure, and both false counts as not failed.
        /// </summary>
        public bool IsPostedFailed { get { return Posted == false && PostedFailed == true; } }
        /// <summary>
        /// This is the exact negation of IsPostedFailed, so exactly one of the two is true, and a
        /// return never posted (both flags false) reads as success.
        /// </summary>
        public bool IsPostedSuccess { get { return Posted == true || PostedFailed == false; } }

        /// <summary>
        /// A null or empty ReturnNo means no number is assigned, and NoReturnNo is simply the
        /// negation.
        /// </summary>
        public bool HasReturnNo { get { return ReturnNo != null && ReturnNo.Length > 0; } }
        public bool NoReturnNo { get { return HasReturnNo == false; } }

        /// <summary>
        /// Parses Extra on every read. ReturnNo "R-12" with payment mode name "Cash" gives "R-12
        /// (Cash)", while a missing Extra or blank name returns ReturnNo unchanged.
        /// </summary>
        public string FReturnNoPaymentMode
        {
            get
            {
                if (Extra != null && Extra.Length > 0)
                {
                    // Malformed JSON in Extra raises the deserializer's exception here instead of
                    // falling back to the plain number.
                    SalesReturnExtra extra = JsonConvert.DeserializeObject<SalesReturnExtra>(this.Extra);
                    if (extra.PaymentModeName != null && extra.PaymentModeName.Length > 0)
                        return string.Format("{0} ({1})", ReturnNo, extra.PaymentModeName);
                }
                return ReturnNo;
            }
        }
    }
}
