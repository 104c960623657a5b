/*
 * Holds a single product variant with the same snake_case names for DataContract and
 * Newtonsoft.Json, and the same unit-of-measure and stock helpers as Product, here computed from
 * the variant's own stock and Extra. Several JSON members bind to private nullable fields behind
 * public properties, so when a value is missing or null the property reads false or 0 instead. The
 * display properties build labels from the name, SKU, price and ready stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MelbeZa.Helper;
using MelbeZa.Properties;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class ProductVariant
    {
        [DataMember(Name = "id")]
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        [DataMember(Name = "product_id")]
        [JsonProperty(PropertyName = "product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty(PropertyName = "store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [DataMember(Name = "sku")]
        [JsonProperty(PropertyName = "sku")]
        public String SKU { get; set; }

        [DataMember(Name = "currency_id")]
        [JsonProperty(PropertyName = "currency_id")]
        public String CurrencyId { get; set; }

        [DataMember(Name = "market_price")]
        [JsonProperty(PropertyName = "market_price")]
        public decimal MarketPrice { get; set; }

        [DataMember(Name = "sell_price")]
        [JsonProperty(PropertyName = "sell_price")]
        public decimal SellPrice { get; set; }

        /// <summary>
        /// The attributes sit on the private nullable field, so a missing or null track_inventory
        /// stays null there and TrackInventory reads it as false.
        /// </summary>
        [DataMember(Name = "track_inventory")]
        [JsonProperty(PropertyName = "track_inventory")]
        private bool? trackInventory;
        public bool TrackInventory { get => trackInventory ?? false; set => trackInventory = value; }

        [DataMember(Name = "stock_qty")]
        [JsonProperty(PropertyName = "stock_qty")]
        public decimal StockQty { get; set; }

        [DataMember(Name = "hold_qty")]
        [JsonProperty(PropertyName = "hold_qty")]
        public decimal HoldQty { get; set; }

        [DataMember(Name = "low_stock_alert")]
        [JsonProperty(PropertyName = "low_stock_alert")]
        private decimal? lowStockAlert;
        public decimal LowStockAlert { get => lowStockAlert ?? 0 ; set => lowStockAlert = value; }

        [DataMember(Name = "serials")]
        [JsonProperty(PropertyName = "serials")]
        public String Serials { get; set; }

        [DataMember(Name = "loyalty_points")]
        [JsonProperty(PropertyName = "loyalty_points")]
        public decimal LoyaltyPoints { get; set; }

        /// <summary>
        /// Bound to the JSON name "vweight", not "weight" as in Product; a missing value reads as
        /// 0.
        /// </summary>
        [DataMember(Name = "vweight")]
        [JsonProperty(PropertyName = "vweight")]
        private decimal? weight;
        public decimal Weight { get => weight ?? 0; set => weight = value; }

        [DataMember(Name = "photo_url")]
        [JsonProperty(PropertyName = "photo_url")]
        public String PhotoUrl { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty(PropertyName = "extra")]
        public String Extra { get; set; }

        /// <summary>
        /// A missing view_order reads as 0.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty(PropertyName = "view_order")]
        private int? viewOrder;
        public int ViewOrder { get => viewOrder ?? 0; set => viewOrder = value; }

        [DataMember(Name = "active")]
        [JsonProperty(PropertyName = "active")]
        public Boolean Active { get; set; }

        /// <summary>
        /// Adds the SKU in brackets only when it is non-empty, e.g. Name "Red" and SKU "R-01" give
        /// "Red (R-01)"; otherwise the name alone.
        /// </summary>
        public string NameSKU
        {
            get
            {
                if(null != SKU && SKU.Length > 0)
                {
                    return String.Format("{0} ({1})", Name, SKU);
                }
                return Name;
            }
        }

        /// <summary>
        /// With inventory tracked, appends Resources.left and the ready stock (StockQty - HoldQty)
        /// in brackets after the price; otherwise it gives the same text as FSellPriceOnly.
        /// </summary>
        public String FSellPrice
        {
            get
            {
                if (TrackInventory)
                {
                    return String.Format("{0} ({1} {2})",
                        NumberFormat.ToString(SellPrice),
                        Resources.left,
                        NumberFormat.ToString(StockQty - HoldQty)
                    );
                }
                return NumberFormat.ToString(SellPrice);
            }
        }

        public String FSellPriceOnly
        {
            get
            {
                return NumberFormat.ToString(SellPrice);
            }
        }

        public UOM SelUom { get; set; }

        /// <summary>
        /// Works like Product.Uoms: the default unit comes first, each unit gets this variant's
        /// ready stock, and the result is null when Extra has no unit list.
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
        /// False both when the unit list is absent and when it is empty.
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

        public decimal StockReady
        {
            get
            {
                return StockQty - HoldQty;
            }
        }

        /// <summary>
        /// Returns an empty string for a null name; otherwise the result comes from
        /// Utility.GetFirstTwoChars.
        /// </summary>
        public String IconContent
        {
            get
            {
                if (null == Name)
                    return "";
                return Utility.GetFirstTwoChars(Name);
            }
        }

        /// <summary>
        /// Parsed again on each read, so edits to the returned object are lost; when
        /// Utility.ValidString rejects Extra, an empty ProductVariantExtra is returned.
        /// </summary>
        public ProductVariantExtra ExtraDeserialize
        {
            get
            {
                if (!Utility.ValidString(Extra))
                    return new ProductVariantExtra();
                return JsonConvert.DeserializeObject<ProductVariantExtra>(Extra);
            }
        }

        public string Tstring { get; set; }
    }
}
