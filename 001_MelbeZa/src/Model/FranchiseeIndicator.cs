/*
 * Holds one franchisee's indicator record: category, locking cost, status, dates and several
 * indicator values, almost all kept as strings exactly as the JSON supplies them. Many keys come
 * in pairs, where a second key with an f prefix carries a separate string. No member here
 * converts, parses or checks either form. Only Id, CategoryId and FreezeStore are typed, as two
 * longs and one bool.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class FranchiseeIndicator
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "url_outlet")]
        [JsonProperty("url_outlet")]
        public string UrlOutlet { get; set; }

        [DataMember(Name = "category_id")]
        [JsonProperty("category_id")]
        public long CategoryId { get; set; }

        [DataMember(Name = "category")]
        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// LockingCost is a string, not a number, so any arithmetic on it needs parsing by the
        /// caller.
        /// </summary>
        [DataMember(Name = "locking_cost")]
        [JsonProperty("locking_cost")]
        public string LockingCost { get; set; }

        [DataMember(Name = "locking_cost_description")]
        [JsonProperty("locking_cost_description")]
        public string LockingCostDescription { get; set; }

        [DataMember(Name = "status_added")]
        [JsonProperty("status_added")]
        public string StatusAdded { get; set; }

        [DataMember(Name = "fstatus_added")]
        [JsonProperty("fstatus_added")]
        public string FstatusAdded { get; set; }

        /// <summary>
        /// Dates stay plain strings and no DateTime parsing happens here, so their format and time
        /// zone are whatever the JSON carries.
        /// </summary>
        [DataMember(Name = "add_date")]
        [JsonProperty("add_date")]
        public string AddDate { get; set; }

        [DataMember(Name = "fadd_date")]
        [JsonProperty("fadd_date")]
        public string FaddDate { get; set; }

        [DataMember(Name = "accepted_date")]
        [JsonProperty("accepted_date")]
        public string AcceptedDate { get; set; }

        [DataMember(Name = "faccepted_date")]
        [JsonProperty("faccepted_date")]
        public string FacceptedDate { get; set; }

        /// <summary>
        /// The profit, fix opex, hpp and royalty indicators are all strings with f-prefixed
        /// partners, and each pair is filled independently.
        /// </summary>
        [DataMember(Name = "profit_indicator")]
        [JsonProperty("profit_indicator")]
        public string ProfitIndicator { get; set; }

        [DataMember(Name = "fix_opex_indicator")]
        [JsonProperty("fix_opex_indicator")]
        public string FixOpexIndicator { get; set; }

        [DataMember(Name = "fprofit_indicator")]
        [JsonProperty("fprofit_indicator")]
        public string FprofitIndicator { get; set; }

        [DataMember(Name = "ffix_opex_indicator")]
        [JsonProperty("ffix_opex_indicator")]
        public string FfixOpexIndicator { get; set; }

        [DataMember(Name = "hpp_indicator")]
        [JsonProperty("hpp_indicator")]
        public string HppIndicator { get; set; }

        [DataMember(Name = "royalty_indicator")]
        [JsonProperty("royalty_indicator")]
        public string RoyaltyIndicator { get; set; }

        [DataMember(Name = "fhpp_indicator")]
        [JsonProperty("fhpp_indicator")]
        public string FhppIndicator { get; set; }

        [DataMember(Name = "froyalty_indicator")]
        [JsonProperty("froyalty_indicator")]
        public string FroyaltyIndicator { get; set; }

        /// <summary>
        /// FreezeStore defaults to false when the key is missing, the same value as an explicit
        /// false.
        /// </summary>
        [DataMember(Name = "freeze_store")]
        [JsonProperty("freeze_store")]
        public bool FreezeStore { get; set; }
    }
}
