using Newtonsoft.Json;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// A way to redeem loyalty points, as customer/checkpointwithoptions lists them: so many
    /// points for Qty of a product. Id 0 stands for the redeem-points form (points for money).
    /// </summary>
    public class RedeemOption
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("redeemed_points")]
        public decimal RedeemedPoints { get; set; }
    }
}
