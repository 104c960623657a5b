/*
 * Carries a franchisee's budgeting figures: a wrapper whose only member is a summary of decimal
 * totals, each paired with a string under the same key prefixed with f. The numeric and string
 * forms arrive as separate JSON fields, and neither is derived from the other here.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class FranchiseeBudgeting
    {
        /// <summary>
        /// Summary is null when the JSON omits "summary", so readers must check it before reading
        /// any total.
        /// </summary>
        [DataMember(Name = "summary")]
        [JsonProperty("summary")]
        public BudgetingSummary Summary { get; set; }
    }

    public class BudgetingSummary
    {
        [DataMember(Name = "performance")]
        [JsonProperty("performance")]
        public decimal Performance { get; set; }

        [DataMember(Name = "performance_description")]
        [JsonProperty("performance_description")]
        public string PerformanceDescription { get; set; }

        /// <summary>
        /// A missing decimal key deserializes as 0, which cannot be told apart from a real zero
        /// total.
        /// </summary>
        [DataMember(Name = "total_royalty")]
        [JsonProperty("total_royalty")]
        public decimal TotalRoyalty { get; set; }

        [DataMember(Name = "total_retained_funds")]
        [JsonProperty("total_retained_funds")]
        public decimal TotalRetainedFunds { get; set; }


        [DataMember(Name = "total_amount_omset")]
        [JsonProperty("total_amount_omset")]
        public decimal TotalAmountOmset { get; set; }

        [DataMember(Name = "total_budgeting_amount")]
        [JsonProperty("total_budgeting_amount")]
        public decimal TotalBudgetingAmount { get; set; }

        [DataMember(Name = "total_balance_budgeting_amount")]
        [JsonProperty("total_balance_budgeting_amount")]
        public decimal TotalBalanceBudgetingAmount { get; set; }


        /// <summary>
        /// The f-prefixed strings are set independently of the decimals above, and changing one
        /// does not update its partner.
        /// </summary>
        [DataMember(Name = "ftotal_royalty")]
        [JsonProperty("ftotal_royalty")]
        public string FtotalRoyalty { get; set; }

        [DataMember(Name = "ftotal_retained_funds")]
        [JsonProperty("ftotal_retained_funds")]
        public string FtotalRetainedFunds { get; set; }


        [DataMember(Name = "ftotal_amount_omset")]
        [JsonProperty("ftotal_amount_omset")]
        public string FtotalAmountOmset { get; set; }

        [DataMember(Name = "ftotal_budgeting_amount")]
        [JsonProperty("ftotal_budgeting_amount")]
        public string FtotalBudgetingAmount { get; set; }

        [DataMember(Name = "ftotal_balance_budgeting_amount")]
        [JsonProperty("ftotal_balance_budgeting_amount")]
        public string FtotalBalanceBudgetingAmount { get; set; }
    }
}
