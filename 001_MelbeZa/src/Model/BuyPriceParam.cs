/*
 * Builds a buy-price change payload: a device id and a list of items, each naming a product by
 * product, variant, combo and unit ids with its current and new buy price. Json.NET reads and
 * writes the snake_case keys from the JsonProperty attributes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class BuyPriceRequest
    {
        [DataMember(Name = "items")]
        [JsonProperty("items")]
        public List<BuyPriceItem> Items { get; set; }

        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
    }

    public class BuyPriceItem
    {
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public int ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public int ProductVariantId { get; set; }

        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public int ProductComboId { get; set; }

        [DataMember(Name = "product_uom_id")]
        [JsonProperty("product_uom_id")]
        public int ProductUomId { get; set; }

        [DataMember(Name = "buy_price")]
        [JsonProperty("buy_price")]
        public decimal BuyPrice { get; set; }

        [DataMember(Name = "new_buy_price")]
        [JsonProperty("new_buy_price")]
        public decimal NewBuyPrice { get; set; }
    }
}
