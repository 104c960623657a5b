using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// The answer of customer/checkpointwithoptions: the customer's point balance and the ways the
    /// points may be redeemed, or an error.
    /// </summary>
    public class CustomerPointResult
    {
        [JsonProperty("balance_points")]
        public decimal BalancePoints { get; set; }

        [JsonProperty("redeem_options")]
        public List<RedeemOption> RedeemOptions { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
