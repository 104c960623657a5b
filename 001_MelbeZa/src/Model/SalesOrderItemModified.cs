/*
 * Defines two shapes of one sales order line, each bound to the same snake_case JSON names through
 * both DataMember and Json.NET attributes. SalesOrderItem is the stored line: it computes the
 * gross amount and a capped discount, and keeps voucher, unit and editor data in the Extra JSON
 * string, which every accessor parses again and the unit setter writes back.
 * SalesOrderItemModified is built from a SalesOrderItem by copying each field, turning its
 * ModifiedBy() lookup into a plain string and its two child lists into new lists. It adds display
 * text on top, including integer-only formatting when NoDecimal is set and a two-line item name
 * built from the variant and unit.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MelbeZa.Helper;

namespace MelbeZa.Model
{
    /// <summary>
    /// A snapshot of a SalesOrderItem for display; once built it keeps no link to the source line,
    /// so later edits to either reach the other only through the item objects the two lists share.
    /// </summary>
    public class SalesOrderItemModified
    {

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }
        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }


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
        public string SerialNo { get; set; } = "";
        [DataMember(Name = "original_price")]
        [JsonProperty("original_price")]
        public decimal OriginalPrice { get; set; }
        [DataMember(Name = "price")]
        [JsonProperty("price")]
        public decimal Price { get; set; }
        [DataMember(Name = "addon_price")]
        [JsonProperty("addon_price")]
        public decimal AddonPrice { get; set; }
        [DataMember(Name = "weight")]
        [JsonProperty("weight")]
        public decimal Weight { get; set; }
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
        [DataMember(Name = "note")]
        [JsonProperty("note")]
        public string Note { get; set; } = "";
        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";
        /// <summary>
        /// The constructor replaces this DateTime.Now default with the source line's CreatedAt.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// A plain copy of the source line's ModifiedBy(), taken once at construction; it is not
        /// read from Extra again later.
        /// </summary>
        [DataMember(Name = "modified_by")]
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "order_item_products")]
        [JsonProperty("order_item_products")]
        public List<SalesOrderItemProduct> OrderItemProducts { get; set; }

        [DataMember(Name = "order_item_addons")]
        [JsonProperty("order_item_addons")]
        public List<SalesOrderItemAddOn> OrderItemAddons { get; set; }

        /// <summary>
        /// Both child lists of s must be non-null, because the List&lt;T&gt; copy constructor
        /// throws ArgumentNullException on null. The copies are new lists holding the same item
        /// objects, so adding or removing items here leaves the source's lists unchanged.
        /// </summary>
        public SalesOrderItemModified(SalesOrderItem s)
        {
            Id = s.Id;
            DbId = s.DbId;
            StoreId = s.StoreId;
            SalesOrderId = s.SalesOrderId;
            ProductGroupId = s.ProductGroupId;
            ProductId = s.ProductId;
            ProductVariantId = s.ProductVariantId;
            ProductComboId = s.ProductComboId;
            ItemName = s.ItemName;
            ItemVariantName = s.ItemVariantName;
            ItemPhotoUrl = s.ItemPhotoUrl;
            SerialNo = s.SerialNo;
            OriginalPrice = s.OriginalPrice;
            Price = s.Price;
            AddonPrice = s.AddonPrice;
            Weight = s.Weight;
            Qty = s.Qty;
            DiscountRate = s.DiscountRate;
            DiscountAmount = s.DiscountAmount;
            Amount = s.Amount;
            TotalWeight = s.TotalWeight;
            LoyaltyPoints = s.LoyaltyPoints;
            TotalLoyaltyPoints = s.TotalLoyaltyPoints;
            RefundedQty = s.RefundedQty;
            Note = s.Note;
            Extra = s.Extra;
            Deleted = s.Deleted;
            CreatedAt = s.CreatedAt;
            UpdatedAt = s.UpdatedAt;
            // ModifiedBy() parses s.Extra, so malformed Extra JSON makes this constructor throw.
            this.ModifiedBy = s.ModifiedBy();
            OrderItemProducts = new List<SalesOrderItemProduct>(s.OrderItemProducts);
            OrderItemAddons = new List<SalesOrderItemAddOn>(s.OrderItemAddons);
        }
        /// <summary>
        /// A combo line is one with a positive ProductComboId; zero or a negative id counts as a
        /// single product.
        /// </summary>
        public bool IsCombo
        {
            get { return ProductComboId > 0; }
        }
       /// <summary>
       /// False by default; when set, every numeric F-prefixed property below uses
       /// NumberFormat.ToStringInt instead of NumberFormat.ToString or ToString3.
       /// </summary>
       public bool NoDecimal;
     
        /// <summary>
        /// In decimal mode the quantity goes through ToString3, unlike the money fields, which use
        /// ToString.
        /// </summary>
        public string FQty { get { return NoDecimal ? NumberFormat.ToStringInt(this.Qty) : NumberFormat.ToString3(this.Qty); } }
        public string FPrice { get { return NoDecimal ? NumberFormat.ToStringInt(this.Price) : NumberFormat.ToString(this.Price); } }
        /// <summary>
        /// Returns null, not a formatted zero, when AddonPrice is 0; a negative AddonPrice is still
        /// formatted, although HasAddOnPrice reports false for it.
        /// </summary>
        public string FAddOnPrice {
            get
            {
                if (AddonPrice == 0)
                {
                    return null;
                }
                return NoDecimal ? NumberFormat.ToStringInt(this.AddonPrice) : NumberFormat.ToString(this.AddonPrice);
            }
        }
        /// <summary>
        /// Price per single unit including add-ons, not multiplied by Qty: Price 20000 and
        /// AddonPrice 5000 give 25000.
        /// </summary>
        public string FPriceAndAddOn { get { return NoDecimal ? NumberFormat.ToStringInt(this.Price + this.AddonPrice) : NumberFormat.ToString(this.Price + this.AddonPrice); } }

        /// <summary>
        /// DiscountRate is held as a fraction and shown as a percent, so 0.15 is shown as 15.
        /// </summary>
        public string FDiscountPercent { get { return NoDecimal ? NumberFormat.ToStringInt(this.DiscountRate * 100) : NumberFormat.ToString(this.DiscountRate * 100); } }
        public string FDiscountAmount { get { return NoDecimal ? NumberFormat.ToStringInt(this.DiscountAmount) : NumberFormat.ToString(this.DiscountAmount); } }
        public string FAmount { get { return NoDecimal ? NumberFormat.ToStringInt(this.Amount) : NumberFormat.ToString(this.Amount); } }
        public bool HasAddOnPrice { get { return AddonPrice > 0; } }
        public bool HasVariant { get { return ItemVariantName != null && ItemVariantName.Length > 0; } }
        /// <summary>
        /// A line counts as saved once it carries a non-empty SalesOrderId.
        /// </summary>
        public bool IsSaved { get { return SalesOrderId != null && SalesOrderId.Length > 0; } }
        public bool HasPhoto { get { return ItemPhotoUrl != null && ItemPhotoUrl.Length > 0; } }
        public bool NoPhoto { get { return !HasPhoto; } }
        /// <summary>
        /// Removes every take-away marker together with its newline, leaving the rest of the note;
        /// a null Note stays null.
        /// </summary>
        public string FNote { get { return Note?.Replace("[TAKE-AWAY]\n", ""); } }
        public bool IsTakeAway => (Note != null && Note.Contains("[TAKE-AWAY]\n"));

        /// <summary>
        /// Recomputes AddonPrice as the sum of the add-ons' Price, so add-ons of 3000 and 2000 give
        /// 5000, and a null list gives 0. AddonPrice is not updated when OrderItemAddons changes
        /// until this runs.
        /// </summary>
        public void CalculateAddOnPrice()
        {   decimal sum = 0;
            if (OrderItemAddons != null)
            {
                foreach (SalesOrderItemAddOn addon in OrderItemAddons)
                {
                    sum += addon.Price;
                }
            }
            AddonPrice = sum;
        }

        /// <summary>
        /// Returns "" unless the line has a variant name. With ItemName Tea, variant Large and unit
        /// Cup it gives "Tea\nLarge (Cup)"; with no unit the variant itself is wrapped, giving
        /// "Tea\n(Large)". The unit is added only when its name passes Utility.ValidString and its
        /// ProductUomID is positive.
        /// </summary>
        public string FItemName
        {
            get
            {
                // Each access to ExtraDeserialize parses Extra again, so one read of this property
                // parses it several times.
                Boolean is_add_uom_name = Utility.ValidString(this.ExtraDeserialize.ProductUomName);
                Boolean is_variant = this.HasVariant && Utility.ValidString(this.ItemVariantName);
                if (is_variant)
                {
                    var list = new List<string>();
                    if (is_variant)
                    {
                        list.Add(this.ItemVariantName);
                    }
                    if (is_add_uom_name)
                    {
                        if (ExtraDeserialize != null)
                        {
                            if (ExtraDeserialize.Uom != null)
                            {
                                if (ExtraDeserialize.Uom.ProductUomID > 0)
                                {
                                    list.Add(ExtraDeserialize.ProductUomName);
                                }
                            }
                        }
                    }
                    // The variant name is always in the list at this point, so the last index is
                    // never negative.
                    int last_index_data = list.Count - 1;
                    list[last_index_data] = $"({list[last_index_data]})";
                    return $"{ItemName}\n{string.Join(" ", list)}";
                }
                return "";
            }
        }

        
        /// <summary>
        /// Parses Extra on every read and returns a new object, so changes to it are lost unless
        /// serialized back into Extra, as the UnitMeasurement setter does. A string that fails
        /// Utility.ValidString gives a default object; malformed JSON throws.
        /// </summary>
        public SalesOrderItemExtra ExtraDeserialize {
            get {
                if (!Utility.ValidString(Extra)) {
                    return new SalesOrderItemExtra();
                }
                SalesOrderItemExtra ret = JsonConvert.DeserializeObject<SalesOrderItemExtra>(Extra);
                return ret;
            }
        }

        /// <summary>
        /// Null when Extra has no unit or its ProductUomID is 0; the converter is written with the
        /// invariant culture, so its decimal separator does not depend on the device locale.
        /// </summary>
        public UOM UnitMeasurement
        {
            get
            {
                var foodSoi = ExtraDeserialize;
                if ((foodSoi?.Uom?.ProductUomID ?? 0) == 0) return null;
                return new UOM()
                {
                    ID = foodSoi.Uom.ProductUomID,
                    UomID = foodSoi.Uom.ProductUomName,
                    Converter = foodSoi.Uom.Converter.ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
            }
            // The value must not be null here, since its fields are read to build the new
            // UomExtra. The other SalesOrderItemExtra fields survive the parse-and-serialize round
            // trip.
            set
            {
                var foodSoi = ExtraDeserialize;
                foodSoi.Uom = new UomExtra()
                {
                    ProductUomID = value.ID,
                    ProductUomName = value.UomID,
                    Converter = value.DecimalConverter
                };
                Extra = JsonConvert.SerializeObject(foodSoi);
            }
        }

        /// <summary>
        /// The unit name as " (Cup)" to append to the item text, or null without a unit; it reads
        /// UnitMeasurement twice, parsing Extra each time.
        /// </summary>
        public string Unit
        {
            get
            {
                if (UnitMeasurement?.UomID != null) return $" ({UnitMeasurement.UomID})";
                return null;
            }
        }
    }
}

namespace MelbeZa.Model.db
{
    /// <summary>
    /// An order line. The F-prefixed properties return formatted text built from the numeric
    /// fields. Voucher, unit of measure and who changed the line live in the Extra JSON
    /// (SalesOrderItemExtra).
    /// </summary>
    public class SalesOrderItem
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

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
        public string SerialNo { get; set; } = "";

        [DataMember(Name = "original_price")]
        [JsonProperty("original_price")]
        public decimal OriginalPrice { get; set; }

        [DataMember(Name = "price")]
        [JsonProperty("price")]
        public decimal Price { get; set; }

        [DataMember(Name = "addon_price")]
        [JsonProperty("addon_price")]
        public decimal AddonPrice { get; set; }

        [DataMember(Name = "weight")]
        [JsonProperty("weight")]
        public decimal Weight { get; set; }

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

        /// <summary>
        /// total weigth
        /// </summary>
        [DataMember(Name = "total_weight")]
        [JsonProperty("total_weight")]
        public decimal TotalWeight { get; set; }

        [DataMember(Name = "loyalty_points")]
        [JsonProperty("loyalty_points")]
        public decimal LoyaltyPoints { get; set; }

        /// <summary>
        /// as total
        /// </summary>
        [DataMember(Name = "total_loyalty_points")]
        [JsonProperty("total_loyalty_points")]
        public decimal TotalLoyaltyPoints { get; set; }

        [DataMember(Name = "refunded_qty")]
        [JsonProperty("refunded_qty")]
        public decimal RefundedQty { get; set; }

        [DataMember(Name = "deleted")]
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [DataMember(Name = "note")]
        [JsonProperty("note")]
        public string Note { get; set; } = "";

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = System.DateTime.Now;

        /// <summary>
        /// Both child lists must be non-null before a SalesOrderItemModified is built from this
        /// line, because its constructor copies them.
        /// </summary>
        [DataMember(Name = "order_item_products")]
        [JsonProperty("order_item_products")]
        public List<SalesOrderItemProduct> OrderItemProducts { get; set; }

        [DataMember(Name = "order_item_addons")]
        [JsonProperty("order_item_addons")]
        public List<SalesOrderItemAddOn> OrderItemAddons { get; set; }

        /// <summary>
        /// The last unit-of-measure check of the line, shown beside it; empty when it passed.
        /// </summary>
        [JsonIgnore]
        public string UomError { get; set; }

        /// <summary>
        /// Unlike SalesOrderItemModified, these formatters have no integer-only mode. Getter-only
        /// properties without [JsonIgnore], such as the F-prefixed ones, are still written by
        /// Json.NET when the line is serialized.
        /// </summary>
        public string FQty { get { return NumberFormat.ToString3(Qty); } }

        public string FPrice { get { return NumberFormat.ToString(Price); } }

        /// <summary>
        /// Null rather than a formatted zero when there is no add-on price.
        /// </summary>
        public string FAddOnPrice { get {
                if(AddonPrice == 0)
                {
                    return null;
                }
                return NumberFormat.ToString(AddonPrice);
            } }

        public string FDiscountAmount
        {
            get
            {
                return NumberFormat.ToString(DiscountAmount);
            }
        }

        public string FAmount { get { return NumberFormat.ToString(Amount); } }

        /// <summary>
        /// Unit price plus add-ons, times the quantity: the line's gross amount.
        /// </summary>
        public decimal PriceAddonQty { get { return (Price + AddonPrice) * Qty; } }

        /// <summary>
        /// AddonPrice becomes the sum of the add-on prices, or 0 for a null list; run it before
        /// PriceAddonQty or CalcMaxDiscount read AddonPrice.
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

            this.AddonPrice = d;
        }

        /// <summary>
        /// The discount of the line at its DiscountRate, capped at maxDiscount when that is above
        /// zero. For example, 10 % of 2 × 60000 is 12000, capped at 10000.
        /// </summary>
        public decimal CalcMaxDiscount(decimal? maxDiscount)
        {
            decimal discount = DiscountRate * PriceAddonQty;
            // A null maxDiscount compares false with 0, so null, like zero or a negative cap,
            // leaves the discount uncapped.
            if (maxDiscount > 0 && discount > maxDiscount)
            {
                discount = maxDiscount.Value;
            }
            return discount;
        }

        public bool HasAddOnPrice { get { return AddonPrice > 0; } }

        public bool HasVariant { get { return ItemVariantName != null && ItemVariantName.Length > 0; } }

        /// <summary>
        /// A null Note is returned unchanged; otherwise every take-away marker and its newline are
        /// removed.
        /// </summary>
        public string FNote { get { if (Note != null) { return Note.Replace("[TAKE-AWAY]\n", ""); } return Note; } }

        public bool IsTakeAway => (Note != null && Note.Contains("[TAKE-AWAY]\n"));

        public bool IsSaved { get { return SalesOrderId != null && SalesOrderId.Length > 0; } }

        [JsonIgnore]
        public SalesOrderItemExtra ExtraDeserialize {
            get {
                if (!Utility.ValidString(Extra)) {
                    return new SalesOrderItemExtra();
                }
                // A new object on each read: edit it and assign the serialized result to Extra to
                // keep the changes, as ExtraUom does. Malformed JSON throws.
                return JsonConvert.DeserializeObject<SalesOrderItemExtra>(Extra);
            }
        }

        /// <summary>
        /// Who last changed the line, as kept in Extra.
        /// </summary>
        public string ModifiedBy()
        {
            // Parses Extra on each call, so malformed Extra JSON throws here.
            return ExtraDeserialize.ModifiedBy;
        }

        /// <summary>
        /// True when the line's voucher discount was changed by hand, so promos leave it alone.
        /// </summary>
        [JsonIgnore]
        public bool IsVoucherManual { get { return ExtraDeserialize.DiscountVoucherManually; } }

        /// <summary>
        /// The unit the line is sold in, read from and written back into Extra (other Extra
        /// fields are kept); null when the line has no unit of its own. Setting null removes it.
        /// </summary>
        [JsonIgnore]
        public UOM ExtraUom
        {
            get
            {
                var extra = ExtraDeserialize;
                // A unit with ProductUomID 0 is treated the same as no unit.
                if ((extra?.Uom?.ProductUomID ?? 0) == 0) return null;
                return new UOM()
                {
                    ID = extra.Uom.ProductUomID,
                    UomID = extra.Uom.ProductUomName,
                    Converter = extra.Uom.Converter.ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
            }
            set
            {
                var extra = ExtraDeserialize;
                extra.Uom = value == null ? null : new UomExtra()
                {
                    ProductUomID = value.ID,
                    ProductUomName = value.UomID,
                    Converter = value.DecimalConverter
                };
                // Re-serializing writes only the properties SalesOrderItemExtra declares, so JSON
                // fields in Extra that the class does not know are dropped.
                Extra = JsonConvert.SerializeObject(extra);
            }
        }

        /// <summary>
        /// True when the line picked a unit of its own.
        /// </summary>
        [JsonIgnore]
        public bool OwnUom { get { return ExtraUom != null; } }

        /// <summary>
        /// Base units per unit of the line: the unit's converter, or 1 without a unit.
        /// </summary>
        [JsonIgnore]
        public decimal Converter
        {
            get
            {
                var uom = ExtraDeserialize.Uom;
                // Falls back to 1 for a zero converter as well as for no unit, so callers that
                // multiply or divide by it never get zero; a unit with converter 12 gives 12.
                return uom == null || uom.ProductUomID == 0 || uom.Converter == 0 ? 1m : uom.Converter;
            }
        }

        /// <summary>
        /// Unit name wrapped as " (name)" to append to a printed line, or null without a unit.
        /// </summary>
        [JsonIgnore]
        public string PUnit
        {
            get
            {
                var uom = ExtraUom;
                if (uom?.UomID != null) return $" ({uom.UomID})";
                return null;
            }
        }
    }
}
