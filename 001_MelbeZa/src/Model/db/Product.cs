/*
 * Holds a product record that can be read and written under the same snake_case names by both
 * DataContract serialization and Newtonsoft.Json, plus read-only properties that parse its
 * JSON-in-string fields on demand. Units of measure come from the Extra string: each read builds a
 * fresh list, puts the default unit first, and stamps each unit with the ready stock expressed in
 * that unit. Add-on checks parse the AddOns string and compare each requested add-on quantity,
 * scaled by the order quantity, against the stock of its linked item. UomExtra, UomExtraCombo and
 * UOM are plain JSON shapes; UOM keeps its numbers as strings and parses them with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MelbeZa.Helper;
using Newtonsoft.Json;
using System.ComponentModel;
using MelbeZa.Properties;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class Product
    {
        [DataMember(Name = "id")]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty(PropertyName = "store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [DataMember(Name = "sku")]
        [JsonProperty(PropertyName = "sku")]
        public String SKU { get; set; }

        [DataMember(Name = "variant_label")]
        [JsonProperty(PropertyName = "variant_label")]
        public string VariantLabel { get; set; }

        [DataMember(Name = "product_group_id")]
        [JsonProperty(PropertyName = "product_group_id")]
        public long ProductGroupId { get; set; }

        [DataMember(Name = "product_group_name")]
        [JsonProperty(PropertyName = "product_group_name")]
        public String ProductGroupName { get; set; }

        [DataMember(Name = "currency_id")]
        [JsonProperty(PropertyName = "currency_id")]
        public String CurrencyId { get; set; }

        [DataMember(Name = "market_price")]
        [JsonProperty(PropertyName = "market_price")]
        public decimal MarketPrice { get; set; }

        [DataMember(Name = "sell_price")]
        [JsonProperty(PropertyName = "sell_price")]
        public decimal SellPrice { get; set; }

        [DataMember(Name = "pos_sell_price_dynamic")]
        [JsonProperty(PropertyName = "pos_sell_price_dynamic")]
        public bool POSSellPriceDynamic { get; set; }

        [DataMember(Name = "loyalty_points")]
        [JsonProperty(PropertyName = "loyalty_points")]
        public decimal LoyaltyPoints { get; set; }

        [DataMember(Name = "track_inventory")]
        [JsonProperty(PropertyName = "track_inventory")]
        public bool TrackInventory { get; set; }

        [DataMember(Name = "stock_qty")]
        [JsonProperty(PropertyName = "stock_qty")]
        public decimal StockQty { get; set; }

        [DataMember(Name = "hold_qty")]
        [JsonProperty(PropertyName = "hold_qty")]
        public decimal HoldQty { get; set; }

        [DataMember(Name = "low_stock_alert")]
        [JsonProperty(PropertyName = "low_stock_alert")]
        public decimal LowStockAlert { get; set; }

        [DataMember(Name = "is_popular")]
        [JsonProperty(PropertyName = "is_popular")]
        public Boolean IsPopular { get; set; }

        [DataMember(Name = "has_variant")]
        [JsonProperty(PropertyName = "has_variant")]
        public Boolean HasVariant { get; set; }

        [DataMember(Name = "has_addon")]
        [JsonProperty(PropertyName = "has_addon")]
        public Boolean HasAddOn { get; set; }

        [DataMember(Name = "addOns")]
        [JsonProperty(PropertyName = "addOns")]
        public String AddOns { get; set; }

        [DataMember(Name = "serials")]
        [JsonProperty(PropertyName = "serials")]
        public String Serials { get; set; }

        [DataMember(Name = "price_tiers")]
        [JsonProperty(PropertyName = "price_tiers")]
        public String PriceTiers { get; set; }

        [DataMember(Name = "predefined_order_notes")]
        [JsonProperty(PropertyName = "predefined_order_notes")]
        public string PredefinedOrderNotes { get; set; }

        [DataMember(Name = "favorite")]
        [JsonProperty(PropertyName = "favorite")]
        public Boolean Favorite { get; set; }

        [DataMember(Name = "order_with_serial")]
        [JsonProperty(PropertyName = "order_with_serial")]
        public Boolean OrderWithSerial { get; set; }

        [DataMember(Name = "weight")]
        [JsonProperty(PropertyName = "weight")]
        public decimal Weight { get; set; }

        [DataMember(Name = "photo_url")]
        [JsonProperty(PropertyName = "photo_url")]
        public String PhotoUrl { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty(PropertyName = "extra")]
        public String Extra { get; set; } 

        [DataMember(Name = "active")]
        [JsonProperty(PropertyName = "active")]
        public Boolean Active { get; set; }

        [DataMember(Name = "deleted")]
        [JsonProperty(PropertyName = "deleted")]
        public Boolean Deleted { get; set; }

        [DataMember(Name = "variants")]
        [JsonProperty(PropertyName = "variants")]
        public List<ProductVariant> Variants { get; set; }

        /// <summary>
        /// Returns an empty UOM when Extra has no unit list, the first unit whose Default is above
        /// zero, or null when the list exists but none is marked default.
        /// </summary>
        public UOM DefUom
        {
            get {
                if (null == ExtraDeserialize.Uoms)
                    return new UOM();
                return ExtraDeserialize.Uoms.Where(x => x.Default > 0).FirstOrDefault();
            }
        }

        /// <summary>
        /// Extra is parsed again on every read, so changes made to the returned object are not kept
        /// unless Extra is rewritten; when Utility.ValidString rejects Extra, an empty ProductExtra
        /// is returned instead.
        /// </summary>
        public ProductExtra ExtraDeserialize
        {
            get
            {
                if (!Utility.ValidString(Extra))
                    return new ProductExtra();
                return JsonConvert.DeserializeObject<ProductExtra>(Extra);
            }
        }

        /// <summary>
        /// Sorts by Default descending so the default unit comes first, then gives each unit its
        /// stock label from StockReady and TrackInventory. It returns null, not an empty list, when
        /// there is no unit list, so callers must check for null.
        /// </summary>
        public List<UOM> Uoms
        {
            get
            {
                if (null != ExtraDeserialize && null != ExtraDeserialize.Uoms)
                {
                    var uoms = ExtraDeserialize.Uoms.OrderByDescending(x => x.Default).ToList();
                    uoms.ForEach(x => x.SetStockCombox(StockReady, TrackInventory));
                    return uoms;
                }
                return null;
            }
        }

        /// <summary>
        /// False both when the unit list is absent and when it is empty; Uoms only returns null in
        /// the first case.
        /// </summary>
        public bool IncludeUom
        {
            get
            {
                if (null == ExtraDeserialize || null == ExtraDeserialize.Uoms)
                    return false;
                return ExtraDeserialize.Uoms.Count > 0;
            }
        }

        /// <summary>
        /// Parses AddOns again on each access, so every call returns new ProductAddOn objects.
        /// </summary>
        public List<ProductAddOn> ListAddOn
        {
            get
            {
                var a = JsonConvert.DeserializeObject<List<ProductAddOn>>(AddOns);
                return a;
            }
        }

        /// <summary>
        /// Returns only the message half of ListAddOn_Validation; an empty string means every
        /// add-on had enough stock.
        /// </summary>
        public string ListAddOn_StockMessage(List<SalesOrderItemAddOn> list_, int orderitemqty_)
        {
            var a = ListAddOn_Validation(list_, orderitemqty_);
            return a[0].ToString();
        }

        /// <summary>
        /// Returns a two-item array: element 0 is the joined shortage message (string) and element
        /// 1 holds the add-ons that passed (List&lt;SalesOrderItemAddOn&gt;). Add-ons are matched
        /// to their ProductAddOn by Id, and only those with a linked ProductID are checked against
        /// stock; the rest pass unchecked.
        /// </summary>
        public object[] ListAddOn_Validation(List<SalesOrderItemAddOn> list_, int orderitemqty_)
        {
            string res = "";
            var listAddOn_ = new List<SalesOrderItemAddOn>();
            foreach (var v in list_)
            {
                // ListAddOn parses AddOns again on each pass through the loop, so the lookup list
                // is rebuilt for every add-on.
                var detail = ListAddOn.Where(x => x.Id == v.ProductAddonId).FirstOrDefault();
                if (detail.LinkDetail.ProductID != null)
                {
                    var stockQty = detail.LinkDetail.Stock;
                    // The per-item add-on quantity is scaled by the order line quantity: with 2
                    // add-ons per item and 3 items, qty is 6, and a linked stock of 5 fails
                    // because 6 > 5.
                    var qty = v.Qty * orderitemqty_;
                    if (qty > stockQty)
                    {
                        // A short add-on adds one line with its name, the stock left and the
                        // requested quantity in brackets, and is left out of the returned list.
                        res += $"{v.Name} - {Resources.stock_left} : {stockQty} ({qty})" + "\n";
                        continue;
                    }
                }
                listAddOn_.Add(v);
            }

            return new object[] { res, listAddOn_ };
        }

        /// <summary>
        /// Stock that can still be sold: with StockQty 10 and HoldQty 3 this gives 7.
        /// </summary>
        public decimal StockReady
        {
            get
            {
                return StockQty - HoldQty;
            }
        }
    }
    /// <summary>
    /// Unlike UOM, Converter here is read straight into a decimal, not kept as a string.
    /// </summary>
    public class UomExtra
    {
        [JsonProperty("product_uom_id")]
        public long ProductUomID { get; set; }

        [JsonProperty("product_uom_name")]
        public String ProductUomName { get; set; }

        [JsonProperty("converter")]
        public Decimal Converter { get; set; }
    }

    public class UomExtraCombo : UomExtra
    {
        [JsonProperty("uom_id")]
        public String UomID { get; set; }

        [JsonProperty("uom_qty")]
        public decimal UomQty { get; set; }

        // combo
        [JsonProperty("product_combo_item_id")]
        public long ProductComboItemID { get; set; }
    }
    /// <summary>
    /// One unit of measure from the product's Extra JSON, with its numbers kept as strings. The
    /// Decimal* properties parse them when read, so each must hold an invariant-format number such
    /// as "12.5"; a null or non-numeric value throws.
    /// </summary>
    public class UOM
    {
        [JsonProperty("id")]
        public long ID { get; set; }

        [JsonProperty("product_id")]
        public long ProductID { get; set; }

        [JsonProperty("product_variant_id")]
        public long? ProductVariantID { get; set; }

        [JsonProperty("uom_id")]
        public String UomID { get; set; }

        [JsonProperty("uom_name")]
        public String UomName { get; set; }

        /// <summary>
        /// Used by DecimalConverter as the divisor that turns base-unit stock into this unit.
        /// </summary>
        [JsonProperty("converter")]
        public String Converter { get; set; }

        [JsonProperty("buy_price")]
        public String BuyPrice { get; set; }

        [JsonProperty("sell_price")]
        public String SellPrice { get; set; }

        [JsonProperty("sell_price_pos")]
        public String SellPricePos { get; set; }

        [JsonProperty("default")]
        public int Default { get; set; }

        [JsonProperty("status")]
        public String Status { get; set; }

        [JsonProperty("stock")]
        public String Stock { get; set; }



        [JsonProperty("fconverter")]
        public String FConverter { get; set; }

        [JsonProperty("fbuy_price")]
        public String FBuyPrice { get; set; }

        [JsonProperty("fsell_price")]
        public String FSellPrice { get; set; }

        [JsonProperty("fsell_price_pos")]
        public String FSellPricePos { get; set; }

        [JsonProperty("fstock")]
        public String FStock { get; set; }
        /// <summary>
        /// JsonIgnore keeps this flag out of Newtonsoft output; StockCombox has no such attribute.
        /// </summary>
        [JsonIgnore]
        public bool StockInventory { get; set; }
        public string StockCombox { get; set; }

        /// <summary>
        /// Fills StockCombox with the stock in this unit when inventory is tracked, or with an
        /// empty string when it is not. For example, a ready stock of 24 with Converter "12" passes
        /// 2 to NumberFormat.ToString2.
        /// </summary>
        public void SetStockCombox(decimal stock, bool inventory)
        {
            StockInventory = inventory;
            StockCombox = StockInventory ? NumberFormat.ToString2(stock / DecimalConverter) : "";
        }

        public decimal DecimalConverter
        {
            get
            {
                return Decimal.Parse(Converter, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Decimal.Round with no mode rounds halves to even, so a converter of "1.125" becomes
        /// 1.12.
        /// </summary>
        public decimal RDecimalConverter
        {
            get
            {
                return Decimal.Round(DecimalConverter, 2);
            }
        }

        public decimal DecimalStock
        {
            get
            {
                return Decimal.Parse(Stock, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public decimal RDecimalStock
        {
            get
            {
                return Decimal.Round(DecimalStock, 2);
            }
        }

        public decimal DecimalBuyPrice
        {
            get
            {
                return Decimal.Parse(BuyPrice, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public decimal DecimalSellPrice
        {
            get
            {
                return Decimal.Parse(SellPrice, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public decimal DecimalSellPricePos
        {
            get
            {
                return Decimal.Parse(SellPricePos, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Shows the formatted sell price, followed in brackets by Resources.left and the formatted
        /// stock, so a sell price "15000" with stock "3" gives the price followed by "(" +
        /// Resources.left + " 3)".
        /// </summary>
        public String PriceAndStock
        {
            get
            {
                return String.Format("{0} ({1} {2})", NumberFormat.ToString(DecimalSellPrice), Resources.left, NumberFormat.ToString(DecimalStock));
            }
        }
    }
}
