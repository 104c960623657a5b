/*
 * Pairs a product and variant id and an item name with two quantities, qty and stock_qty. Json.NET
 * reads them from the keys in the attributes.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model
{
    public class ProductMaterialStockDTO
    {
        [JsonProperty("product_id")]
        public long ProductId { get; set; }
        
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }
        
        [JsonProperty("item_name")]
        public string ItemName { get; set; }
        
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
        
        [JsonProperty("stock_qty")]
        public decimal StockQty { get; set; }
    }
}
