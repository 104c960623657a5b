/*
 * Carries one sales order line as posted JSON, bound to snake_case keys. It holds the line's
 * identifiers, text, pricing and quantity figures, its flags and timestamps, and nested lists of
 * products, add-ons and log entries. Text fields start as empty strings, CreatedAt starts at
 * construction time, and the three lists start null.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.posting
{
    public class SalesOrderItemPosting
    {
        /// <summary>
        /// The string Id and the numeric DbId are separate keys, id and db_id, so code matching
        /// lines must pick the right one.
        /// </summary>
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }
        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }
        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }
        /// <summary>
        /// SalesOrderId is a string while StoreId and the product ids are longs, so joining to an
        /// order compares strings.
        /// </summary>
        [DataMember(Name = "sales_order_id")]
        [JsonProperty("sales_order_id")]
        public string SalesOrderId { get; set; }

        [DataMember(Name = "product_group_id")]
        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }
        
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }
        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }
        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }
        /// <summary>
        /// The "" initializers mean these texts serialize as empty strings rather than null, unless
        /// a caller or an explicit JSON null overwrites them.
        /// </summary>
        [DataMember(Name = "item_name")]
        [JsonProperty("item_name")]
        public string ItemName { get; set; } = "";
        [DataMember(Name = "item_variant_name")]
        [JsonProperty("item_variant_name")]
        public string ItemVariantName { get; set; } = "";
        [DataMember(Name = "item_photo_url")]
        [JsonProperty("item_photo_url")]
        public string ItemPhotoUrl { get; set; } = "";
        [DataMember(Name = "serial_no")]
        [JsonProperty("serial_no")]
        public string SerialNo { get; set; }= "";
        [DataMember(Name = "note")]
        [JsonProperty("note")]
        public string Note { get; set; } = "";
        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";
        [DataMember(Name = "original_price")]
        [JsonProperty("original_price")]
        public decimal OriginalPrice { get; set; }
        /// <summary>
        /// Price, AddonPrice, DiscountAmount and Amount are stored as given; nothing here derives
        /// Amount from them, so callers must keep the figures consistent.
        /// </summary>
        [DataMember(Name = "price")]
        [JsonProperty("price")]
        public decimal Price { get; set; }
        [DataMember(Name = "addon_price")]
        [JsonProperty("addon_price")]
        public decimal AddonPrice { get; set; }
        [DataMember(Name = "weight")]
        [JsonProperty("weight")]
        public decimal Weight { get; set; }
        /// <summary>
        /// Qty and RefundedQty are decimal, so fractional quantities such as 1.5 are representable.
        /// </summary>
        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
        [DataMember(Name = "discount_rate")]
        [JsonProperty("discount_rate")]
        public decimal DiscountRate { get; set; }
        [DataMember(Name = "discount_amount")]
        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }
        [DataMember(Name = "amount")]
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [DataMember(Name = "total_weight")]
        [JsonProperty("total_weight")]
        public decimal TotalWeight { get; set; }
        [DataMember(Name = "loyalty_points")]
        [JsonProperty("loyalty_points")]
        public decimal LoyaltyPoints { get; set; }
        [DataMember(Name = "total_loyalty_points")]
        [JsonProperty("total_loyalty_points")]
        public decimal TotalLoyaltyPoints { get; set; }
        [DataMember(Name = "refunded_qty")]
        [JsonProperty("refunded_qty")]
        public decimal RefundedQty { get; set; }
        [DataMember(Name = "deleted")]
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
        /// <summary>
        /// Without an initializer UpdatedAt stays DateTime.MinValue until set or read from the
        /// payload.
        /// </summary>
        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// DateTime.Now is local time, taken when the object is built; deserialization replaces it
        /// only when created_at is present.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        /// <summary>
        /// These lists have no initializer and stay null when the key is absent, so readers must
        /// null-check before iterating.
        /// </summary>
        [DataMember(Name = "order_item_products")]
        [JsonProperty("order_item_products")]
        public List<SalesOrderItemProduct> OrderItemProducts { get; set; }
        [DataMember(Name = "order_item_addons")]
        [JsonProperty("order_item_addons")]
        public List<SalesOrderItemAddOn> OrderItemAddons { get; set; }
        /// <summary>
        /// Logger holds the line's TransLog entries and is likewise null unless assigned or
        /// supplied.
        /// </summary>
        [DataMember(Name = "logger")]
        [JsonProperty("logger")]
        public List<TransLog> Logger { get; set; }
    }
}
