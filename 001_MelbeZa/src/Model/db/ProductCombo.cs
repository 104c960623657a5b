/*
 * Describes a product combo as exchanged in JSON, with snake_case names taken from the DataMember
 * and JsonProperty attributes. The combo's components arrive as raw JSON text in Items, and
 * ItemsDeserialize parses them into ProductComboItem objects on demand.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Because the class carries [DataContract], Json.NET serializes only attributed members, so
    /// ViewOrder and ItemsDeserialize are left out of the JSON.
    /// </summary>
    [DataContract]
    public class ProductCombo
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        [JsonProperty("sku")]
        public string SKU { get; set; }

        [DataMember(Name = "currency_id")]
        [JsonProperty("currency_id")]
        public string CurrencyId { get; set; }

        [DataMember(Name = "market_price")]
        [JsonProperty("market_price")]
        public Decimal MarketPrice { get; set; }

        [DataMember(Name = "sell_price")]
        [JsonProperty("sell_price")]
        public Decimal SellPrice { get; set; }

        [DataMember(Name = "sell_price_dynamic")]
        [JsonProperty("sell_price_dynamic")]
        public Boolean SellPriceDynamic { get; set; }

        [DataMember(Name = "loyalty_points")]
        [JsonProperty("loyalty_points")]
        public Decimal LoyaltyPoints { get; set; }

        [DataMember(Name = "weight")]
        [JsonProperty("weight")]
        public Decimal Weight { get; set; }

        [DataMember(Name = "items")]
        [JsonProperty("items")]
        public string Items { get; set; }

        [DataMember(Name = "photo_url")]
        [JsonProperty("photo_url")]
        public string PhotoUrl { get; set; }

        /// <summary>
        /// The serialized value lives in this nullable field, so a missing or null view_order is
        /// accepted and ViewOrder then reads 0.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private int? viewOrder;

        public int ViewOrder { get { return viewOrder ?? 0; } set { viewOrder = value; } }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public Boolean Active { get; set; }

        /// <summary>
        /// Parses Items again on every read, with no caching, so each call returns a new list; an
        /// Items value of "[]" gives an empty list.
        /// </summary>
        public List<ProductComboItem> ItemsDeserialize
        {
            get
            {
                return JsonConvert.DeserializeObject<List<ProductComboItem>>(Items);
            }
        }
    }
}
