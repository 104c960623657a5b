/*
 * One material entry naming a material product and variant by id, with a quantity and a Uom
 * conversion factor, mapped to snake_case JSON keys. Qty is a double while UomConversion is a
 * decimal.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    [DataContract]
    public class ProductMaterial
    {
        [DataMember(Name = "material_product_id")]
        [JsonProperty("material_product_id")]
        public long MaterialProductId { get; set; }

        [DataMember(Name = "material_product_variant_id")]
        [JsonProperty("material_product_variant_id")]
        public long MaterialProductVariantId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public double Qty { get; set; }

        [DataMember(Name = "uom_conversion")]
        [JsonProperty("uom_conversion")]
        public Decimal UomConversion { get; set; }
    }
}
