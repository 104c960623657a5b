/*
 * Holds extra per-variant data read from JSON: buy price, weight, two material lists, an
 * out-of-stock flag stored as an int, and the variant's units of measure.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    public class ProductVariantExtra
    {
        [DataMember(Name = "buy_price"), JsonProperty("buy_price")]
        public decimal BuyPrice { get; set; }

        [DataMember(Name = "weight"), JsonProperty("weight")]
        public decimal Weight { get; set; }

        [DataMember(Name = "materials2"), JsonProperty("materials2")]
        public List<ProductMaterial> Materials2 { get; set; }

        [DataMember(Name = "materials"), JsonProperty("materials")]
        public List<ProductMaterial> Materials { get; set; }

        [DataMember(Name = "is_out_stock"), JsonProperty("is_out_stock")]
        public int IsOutStock { get; set; }

        [DataMember(Name = "uoms"), JsonProperty("uoms")]
        public List<UOM> Uoms { get; set; }

        public bool HasMaterial
        {
            get
            {
                // Looks only at Materials, not Materials2; true when the list is present and has
                // at least one entry, so a null list counts as none.
                return Materials != null && Materials.Count > 0;
            }
        }
    }
}
