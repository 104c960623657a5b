/*
 * Links an ojek online id to a product, variant and combo with a marking price and rate, all under
 * snake_case keys.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    /// <summary>
    /// Because DataContract is present, DataContractSerializer uses the DataMember names and skips
    /// any member without the attribute. Json.NET honors the same attributes, with JsonProperty
    /// taking precedence.
    /// </summary>
    [DataContract]
    public class ProductOjekOnlineMarkingPrice
    {
        [DataMember(Name = "ojek_online_id")]
        [JsonProperty("ojek_online_id")]
        public long OjekOnlineId { get; set; }

        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }

        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }

        [DataMember(Name = "marking_price")]
        [JsonProperty("marking_price")]
        public decimal MarkingPrice { get; set; }

        [DataMember(Name = "marking_rate")]
        [JsonProperty("marking_rate")]
        public decimal MarkingRate { get; set; }
    }
}
