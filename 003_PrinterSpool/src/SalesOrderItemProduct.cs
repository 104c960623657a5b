using Newtonsoft.Json;

namespace PrinterSpool
{
    /// <summary>
    /// A product inside a package order line (its columns as 001 stores them), with the members
    /// that the printouts read.
    /// </summary>
    public class SalesOrderItemProduct
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }

        [JsonProperty("item_name")]
        public string ItemName { get; set; } = "";

        [JsonProperty("item_variant_name")]
        public string ItemVariantName { get; set; } = "";

        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }
}
