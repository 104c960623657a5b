/*
 * Describes one item inside a product combo as read from JSON, linking it to its combo, group,
 * product, variant and unit of measure, along with its quantity, extra price and photo. Items nest
 * through Replacements, each itself a ProductComboItem. Unmapped computed properties build display
 * text from these values, formatting numbers through NumberFormat.ToString.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class ProductComboItem
    {
        [DataMember(Name = "id"), JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Not mapped, so JSON never sets it; it starts false.
        /// </summary>
        public bool UomOnOff { set; get; } = false;

        [DataMember(Name = "parent_id"), JsonProperty("parent_id")]
        public long? ParentId { get; set; }

        [DataMember(Name = "product_combo_id"), JsonProperty("product_combo_id")]
        public long? ProductComboId { get; set; }

        [DataMember(Name = "product_group_id"), JsonProperty("product_group_id")]
        public long? ProductGroupId { get; set; }

        [DataMember(Name = "product_group_name"), JsonProperty("product_group_name")]
        public string ProductGroupName { get; set; }

        [DataMember(Name = "product_id"), JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "product_name"), JsonProperty("product_name")]
        public string ProductName { get; set; }

        [DataMember(Name = "product_sku"), JsonProperty("product_sku")]
        public string ProductSku { get; set; }

        [DataMember(Name = "product_uom_id"), JsonProperty("product_uom_id")]
        public long? ProductUomId { get; set; }

        [DataMember(Name = "product_variant_id"), JsonProperty("product_variant_id")]
        public long? ProductVariantId { get; set; }

        [DataMember(Name = "product_variant_sku"), JsonProperty("product_variant_sku")]
        public string ProductVariantSku { get; set; }

        [DataMember(Name = "product_variant_name"), JsonProperty("product_variant_name")]
        public string ProductVariantName { get; set; }

        [DataMember(Name = "product_has_variant"), JsonProperty("product_has_variant")]
        public int? ProductHasVariant { get; set; }

        [DataMember(Name = "qty"), JsonProperty("qty")]
        public decimal Qty { get; set; }

        [DataMember(Name = "additional_price"), JsonProperty("additional_price")]
        public decimal? AdditionalPrice { get; set; }

        [DataMember(Name = "photo_file"), JsonProperty("photo_file")]
        public string PhotoFile { get; set; }

        [DataMember(Name = "photo_url"), JsonProperty("photo_url")]
        public string PhotoUrl { get; set; }

        /// <summary>
        /// Nullable, so an absent has_replacement stays null rather than false; the lower-case name
        /// is kept as declared.
        /// </summary>
        [DataMember(Name = "has_replacement"), JsonProperty("has_replacement")]
        public bool? has_replacement { get; set; }

        /// <summary>
        /// Each replacement is a full ProductComboItem and may hold its own Replacements; the list
        /// is null when the JSON omits it.
        /// </summary>
        [DataMember(Name = "replacements"), JsonProperty("replacements")]
        public List<ProductComboItem> Replacements { get; set; }

        [DataMember(Name = "uom_id"), JsonProperty("uom_id")]
        public string UomID { get; set; }

        [DataMember(Name = "uom_name"), JsonProperty("uom_name")]
        public string UomName { get; set; }

        [DataMember(Name = "uom_qty"), JsonProperty("uom_qty")]
        public decimal UomQty { get; set; }

        [DataMember(Name = "converter"), JsonProperty("converter")]
        public decimal Converter { get; set; }

        /// <summary>
        /// Gives the unit in brackets with a leading space, so UomName "pcs" yields " (pcs)"; a
        /// null or empty UomName yields an empty string, so no empty brackets appear.
        /// </summary>
        public string Unit
        {
            get
            {
                if (!string.IsNullOrEmpty(UomName))
                {
                    return $" ({UomName})";
                }
                else
                {
                    return $"";
                }
            }
        }

        public string ProductVariantNameUnit
        {
            get
            {
                // Appends Unit to the variant name; a null ProductVariantName interpolates as
                // empty, so with UomName "pcs" and no variant name the result is just " (pcs)".
                return $"{ProductVariantName}{Unit}";
            }
        }

        [DataMember(Name = "pos_hidden"), JsonProperty("pos_hidden")]
        public bool? PosHidden { get; set; }

        [DataMember(Name = "kitchen_display"), JsonProperty("kitchen_display")]
        public int? KitchenDisplay { get; set; }

        public string FQty
        {
            get
            {
                return NumberFormat.ToString(Qty);
            }
        }

        public string FQtyProductName
        {
            get
            {
                // Produces "<qty>x <product> (+<price>)", treating a null AdditionalPrice as 0;
                // Qty 2, ProductName "Tea" and no extra price give the formatted 2, "x Tea (+",
                // the formatted 0, then ")".
                return string.Format("{0}x {1} (+{2})", NumberFormat.ToString(Qty), ProductName, NumberFormat.ToString(AdditionalPrice ?? 0));
            }
        }

        public string FQtyProducVarianttName
        {
            get
            {
                // Only null drops the variant part; an empty ProductVariantName still takes the
                // second format, so ProductName "Tea" gives "<qty>x Tea - " with a trailing dash.
                if (ProductVariantName == null)
                {
                    return string.Format("{0}x {1}", NumberFormat.ToString(Qty), ProductName);
                }
                return string.Format("{0}x {1} - {2}", NumberFormat.ToString(Qty), ProductName, ProductVariantName);
            }
        }
    }
}
