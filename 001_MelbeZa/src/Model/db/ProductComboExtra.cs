/*
 * Holds extra per-combo settings read from JSON: tax and service-charge exclusion flags stored as
 * ints, a buy price, and a list of ojek online marking prices, each under a snake_case name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    public class ProductComboExtra
    {
        [DataMember(Name = "non_taxable"), JsonProperty("non_taxable")]
        public int NonTaxable { get; set; }

        [DataMember(Name = "non_service_charge"), JsonProperty("non_service_charge")]
        public int NonServiceCharge { get; set; }

        [DataMember(Name = "buy_price"), JsonProperty("buy_price")]
        public decimal BuyPrice { get; set; }

        [DataMember(Name = "ojek_online_marking_prices"), JsonProperty("ojek_online_marking_prices")]
        public List<ProductOjekOnlineMarkingPrice> OjekOnlineMarkingPrices { get; set; }
    }
}
