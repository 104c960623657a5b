/*
 * Describes a store, identified by store id, code, name and reference, with each string property
 * bound to a snake_case JSON key through the Newtonsoft attributes.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class Airport
    {
        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public string StoreId { get; set; }

        [DataMember(Name = "airport_code")]
        [JsonProperty("airport_code")]
        public string AirportCode { get; set; }

        [DataMember(Name = "store_name")]
        [JsonProperty("store_name")]
        public string StoreName { get; set; }

        [DataMember(Name = "store_reference")]
        [JsonProperty("store_reference")]
        public string StoreReference { get; set; }
    }
}
