using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Extra data of a product stored as JSON in Product.Extra; compare ProductVariantExtra and
    /// ProductComboExtra. The flags are ints to match the JSON.
    /// </summary>
    public class ProductExtra
    {
        [DataMember(Name = "brand_id"), JsonProperty("brand_id")]
        public long BrandId { get; set; }

        [DataMember(Name = "non_taxable"), JsonProperty("non_taxable")]
        public int NonTaxable { get; set; }

        [DataMember(Name = "non_service_charge"), JsonProperty("non_service_charge")]
        public int NonServiceCharge { get; set; }

        [DataMember(Name = "materials"), JsonProperty("materials")]
        public List<ProductMaterial> Materials { get; set; }

        [DataMember(Name = "ojek_online_marking_prices"), JsonProperty("ojek_online_marking_prices")]
        public List<ProductOjekOnlineMarkingPrice> OjekOnlineMarkingPrices { get; set; }

        [DataMember(Name = "uom"), JsonProperty("uom")]
        public string Uom { get; set; }

        [DataMember(Name = "uoms"), JsonProperty("uoms")]
        public List<UOM> Uoms { get; set; }
    }
}
