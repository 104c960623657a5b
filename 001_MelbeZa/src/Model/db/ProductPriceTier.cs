/*
 * Defines a three-level price tier structure read from JSON: each ProductPriceTier holds a list of
 * ProductSubTier entries, and each of those holds a list of UomPriceTier entries. Only
 * ProductPriceTier is marked [DataContract]. The other two classes get their JSON names from the
 * JsonProperty attributes, since DataMember names take effect only inside a data contract. The
 * classes hold values only and contain no logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class ProductPriceTier
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Typed as long rather than Boolean, so the JSON value must be a number.
        /// </summary>
        [DataMember(Name = "all_customer_type")]
        [JsonProperty("all_customer_type")]
        public long AllCustomerType  { get; set; }

        [DataMember(Name = "customer_type_id")]
        [JsonProperty("customer_type_id")]
        public long CustomerTypeId { get; set; }

        [DataMember(Name = "customer_type_name")]
        [JsonProperty("customer_type_name")]
        public string CustomerTypeName { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }

        [DataMember(Name = "product_variant_name")]
        [JsonProperty("product_variant_name")]
        public string ProductVariantName { get; set; }

        [DataMember(Name = "qty_from")]
        [JsonProperty("qty_from")]
        public Decimal QtyFrom { get; set; }

        [DataMember(Name = "sell_price")]
        [JsonProperty("sell_price")]
        public Decimal SellPrice { get; set; }

        /// <summary>
        /// Left null when the JSON has no subtiers key, so callers that iterate it must check for
        /// null first.
        /// </summary>
        [DataMember(Name = "subtiers")]
        [JsonProperty("subtiers")]
        public List<ProductSubTier> Subtiers { get; set; }
    } //end productPriceTier

    /// <summary>
    /// Without [DataContract], Json.NET uses opt-out rules here, so every public property is
    /// serialized under its JsonProperty name.
    /// </summary>
    public class ProductSubTier
    {
        /// <summary>
        /// Both ids are nullable, so a JSON null or an absent key stays null instead of becoming 0.
        /// </summary>
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long? ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long? ProductVariantId { get; set; }

        [DataMember(Name = "product_variant_name")]
        [JsonProperty("product_variant_name")]
        public string ProductVariantName { get; set; }

        [DataMember(Name = "photo_id")]
        [JsonProperty("photo_id")]
        public string PhotoId { get; set; }

        [DataMember(Name = "file_name")]
        [JsonProperty("file_name")]
        public string FileName { get; set; }

        /// <summary>
        /// Left null when the JSON has no uompricetiers key.
        /// </summary>
        [DataMember(Name = "uompricetiers")]
        [JsonProperty("uompricetiers")]
        public List<UomPriceTier> UomPriceTiers { get; set; }
    } //end ProductSubTier

    public class UomPriceTier
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "price_tier_id")]
        [JsonProperty("price_tier_id")]
        public long PriceTierId { get; set; }

        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long? ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long? ProductVariantId { get; set; }

        [DataMember(Name = "product_uom_id")]
        [JsonProperty("product_uom_id")]
        public long ProductUomId { get; set; }

        [DataMember(Name = "uom_id")]
        [JsonProperty("uom_id")]
        public string UomId { get; set; }

        [DataMember(Name = "uom_name")]
        [JsonProperty("uom_name")]
        public string UomName { get; set; }

        /// <summary>
        /// Converter, QtyFrom and SellPrice are Decimal, so JSON numbers keep exact decimal digits
        /// instead of taking binary floating-point rounding.
        /// </summary>
        [DataMember(Name = "converter")]
        [JsonProperty("converter")]
        public Decimal Converter { get; set; }

        [DataMember(Name = "qty_from")]
        [JsonProperty("qty_from")]
        public Decimal QtyFrom { get; set; }

        [DataMember(Name = "sell_price")]
        [JsonProperty("sell_price")]
        public Decimal SellPrice { get; set; }

        /// <summary>
        /// CreatedTime is a non-nullable DateTime, so a missing value becomes DateTime.MinValue.
        /// ModifiedTime below is kept as raw string text, and DeletedAt is a nullable DateTime.
        /// </summary>
        [DataMember(Name = "created_time")]
        [JsonProperty("created_time")]
        public DateTime CreatedTime { get; set; }

        [DataMember(Name = "created_by")]
        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [DataMember(Name = "created_from")]
        [JsonProperty("created_from")]
        public string CreatedFrom { get; set; }

        [DataMember(Name = "modified_time")]
        [JsonProperty("modified_time")]
        public string ModifiedTime { get; set; }

        [DataMember(Name = "modified_by")]
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "modified_from")]
        [JsonProperty("modified_from")]
        public string ModifiedFrom { get; set; }

        [DataMember(Name = "deleted_at")]
        [JsonProperty("deleted_at")]
        public DateTime? DeletedAt { get; set; }

        //FORMATTING
        [DataMember(Name = "fconverter")]
        [JsonProperty("fconverter")]
        public string FConverter { get; set; }

        /// <summary>
        /// These F-prefixed strings are set independently of the Decimal fields. Nothing in this
        /// class derives one from the other, so the two can disagree.
        /// </summary>
        [DataMember(Name = "fsell_price")]
        [JsonProperty("fsell_price")]
        public string FSellPrice { get; set; }

        [DataMember(Name = "fqty_from")]
        [JsonProperty("fqty_from")]
        public string FQtyFrom { get; set; }
    }
}
