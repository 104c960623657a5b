/*
 * Describes one line of a sales return, serialized under snake_case keys like its parent, with
 * nested product and add-on lists. CalculateAddOnPrice rolls add-on cost into AddonPrice, and
 * display properties build quantity, price and name text. Extra holds JSON that ExtraDeserialize
 * reads as SalesOrderItemExtra, parsing it again on each access, and FItemName and Unit take the
 * unit-of-measure name from it. IsSaved tells whether SalesReturnId ties the line to a parent
 * return.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class SalesReturnItem
    {
        [DataMember(Name = "id")] [JsonProperty("id")] public string Id { get; set; }
        [DataMember(Name = "db_id")] [JsonProperty("db_id")] public long DbId { get; set; }
        [DataMember(Name = "store_id")][JsonProperty("store_id")] public long StoreId { get; set; }
        /// <summary>
        /// Links the line to its parent SalesReturn.Id, and IsSaved checks that it is non-empty.
        /// </summary>
        [DataMember(Name = "sales_return_id")] [JsonProperty("sales_return_id")] public string SalesReturnId { get; set; }
        [DataMember(Name = "order_item_id")] [JsonProperty("order_item_id")] public string OrderItemId { get; set; }
        [DataMember(Name = "product_group_id")] [JsonProperty("product_group_id")] public long ProductGroupId { get; set; }
        [DataMember(Name = "product_id")] [JsonProperty("product_id")] public long ProductId { get; set; }
        [DataMember(Name = "product_variant_id")] [JsonProperty("product_variant_id")] public long ProductVariantId { get; set; }
        [DataMember(Name = "product_combo_id")] [JsonProperty("product_combo_id")] public long ProductComboId { get; set; }
        [DataMember(Name = "item_name")] [JsonProperty("item_name")] public string ItemName { get; set; } = "";
        [DataMember(Name = "item_variant_name")] [JsonProperty("item_variant_name")] public string ItemVariantName { get; set; } = "";
        [DataMember(Name = "item_photo_url")] [JsonProperty("item_photo_url")] public string ItemPhotoUrl { get; set; } = "";
        [DataMember(Name = "serial_no")] [JsonProperty("serial_no")] public string SerialNo { get; set; } = "";
        [DataMember(Name = "price")] [JsonProperty("price")] public decimal Price { get; set; }
        [DataMember(Name = "addon_price")] [JsonProperty("addon_price")] public decimal AddonPrice { get; set; }
        [DataMember(Name = "qty")] [JsonProperty("qty")] public decimal Qty { get; set; }
        [DataMember(Name = "max_qty")] [JsonProperty("max_qty")] public decimal MaxQty { get; set; }
        [DataMember(Name = "discount_rate")] [JsonProperty("discount_rate")] public decimal DiscountRate { get; set; }
        [DataMember(Name = "discount_amount")] [JsonProperty("discount_amount")] public decimal DiscountAmount { get; set; }
        /// <summary>
        /// Amount is stored, not derived here. SalesReturn.ReturnItemsTotalAmount sums it across
        /// the lines.
        /// </summary>
        [DataMember(Name = "amount")] [JsonProperty("amount")] public decimal Amount { get; set; }
        [DataMember(Name = "loyalty_points")] [JsonProperty("loyalty_points")] public decimal LoyaltyPoints { get; set; }
        [DataMember(Name = "total_loyalty_points")] [JsonProperty("total_loyalty_points")] public decimal TotalLoyaltyPoints { get; set; }
        [DataMember(Name = "reason")] [JsonProperty("reason")] public string Reason { get; set; } = "";
        [DataMember(Name = "note")] [JsonProperty("note")] public string Note { get; set; } = "";
        /// <summary>
        /// JSON text read through ExtraDeserialize, where an empty value yields default extras.
        /// </summary>
        [DataMember(Name = "extra")] [JsonProperty("extra")] public string Extra { get; set; } = "";
        [DataMember(Name = "deleted")] [JsonProperty("deleted")] public bool Deleted { get; set; }
        [DataMember(Name = "created_at")] [JsonProperty("created_at")] public DateTime CreatedAt { get; set; } = DateTime.Now;
        [DataMember(Name = "updated_at")] [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }

        [DataMember(Name = "return_item_products")] [JsonProperty("return_item_products")]
        public List<SalesReturnItemProduct> ReturnItemProducts { get; set; }

        [DataMember(Name = "return_item_addons")] [JsonProperty("return_item_addons")]
        public List<SalesReturnItemAddOn> ReturnItemAddons { get; set; }

        /// <summary>
        /// Returns the very same list as ReturnItemAddons, including null.
        /// </summary>
        public List<SalesReturnItemAddOn> ReturnItemAddonsFilled { get { return ReturnItemAddons; } }

        /// <summary>
        /// Any positive ProductComboId marks the line as a combo.
        /// </summary>
        public bool IsCombo { get { return (ProductComboId > 0); } }
        public string FQty { get { return NumberFormat.ToString(Qty); } }
        public string FPrice { get { return NumberFormat.ToString(Price); } }
        /// <summary>
        /// Gives null rather than "0" when there is no add-on price, and it formats negative values
        /// too.
        /// </summary>
        public string FAddOnPrice { get { return AddonPrice != 0 ? NumberFormat.ToString(AddonPrice) : null; } }
        /// <summary>
        /// Only a positive value counts here, so a negative AddonPrice is formatted by FAddOnPrice
        /// yet reported as absent.
        /// </summary>
        public bool HasAddOnPrice { get { return AddonPrice > 0; } }

        public bool IsSaved { get { return SalesReturnId != null && SalesReturnId.Length > 0; } }

        /// <summary>
        /// Recomputes AddonPrice from scratch as the sum of Price times Qty over the add-ons. For
        /// example, 2.00 x 3 plus 1.50 x 2 gives 9.00, and a null list gives 0. It overwrites the
        /// stored value, so the value is only current after a call that follows the last change to
        /// the add-on list.
        /// </summary>
        public void CalculateAddOnPrice()
        {
            decimal addOnPrice = 0;

            if (ReturnItemAddons != null)
            {
                foreach (var addOn in ReturnItemAddons)
                {
                    addOnPrice += (addOn.Price * addOn.Qty);
                }
            }

            AddonPrice = addOnPrice;
        }

        /// <summary>
        /// Builds a second line from the variant and unit names, with the last one in parentheses.
        /// "Tea" with variant "Large" and unit "Cup" gives "Tea\nLarge (Cup)", and a variant alone
        /// gives "Tea\n(Large)". With neither name it returns an empty string, not ItemName.
        /// </summary>
        public string FItemName
        {
            get
            {
                bool isVariant = Utility.ValidString(ItemVariantName);
                bool isUOM = Utility.ValidString(ExtraDeserialize.ProductUomName);

                if (isVariant || isUOM)
                {
                    List<string> variantNames = new List<string>();
                    if (isVariant) variantNames.Add(ItemVariantName);
                    if (isUOM) variantNames.Add(ExtraDeserialize.ProductUomName);

                    // Only the last entry is wrapped, so when a unit is present it is the
                    // bracketed name.
                    int lastItemVariantLine = variantNames.Count - 1;
                    variantNames[lastItemVariantLine] = string.Format("({0})", variantNames[lastItemVariantLine]);

                    return string.Format("{0}\n{1}", ItemName, String.Join(" ", variantNames));
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Includes a leading space, as in " (Cup)", and is empty when there is no unit name.
        /// </summary>
        public string Unit { get { return Utility.ValidString(ExtraDeserialize.ProductUomName) ? string.Format(" ({0})", ExtraDeserialize.ProductUomName) : ""; } }

        /// <summary>
        /// Returns a fresh empty SalesOrderItemExtra when Extra fails Utility.ValidString, and
        /// otherwise a new object parsed from it. Edits to the result are therefore never written
        /// back to Extra.
        /// </summary>
        public SalesOrderItemExtra ExtraDeserialize
        {
            get
            {
                if (!Utility.ValidString(Extra))
                    return new SalesOrderItemExtra();

                return JsonConvert.DeserializeObject<SalesOrderItemExtra>(Extra);
            }
        }
    }
}
