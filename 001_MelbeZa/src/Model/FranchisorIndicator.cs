/*
 * Holds a franchisor's loss and profit indicator values as strings, each with an f-prefixed string
 * partner, plus a flag named for using default outlet performance.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class FranchisorIndicator
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "loss_indicator")]
        [JsonProperty("loss_indicator")]
        public string LossIndicator { get; set; }

        [DataMember(Name = "profit_indicator")]
        [JsonProperty("profit_indicator")]
        public string ProfitIndicator { get; set; }

        [DataMember(Name = "floss_indicator")]
        [JsonProperty("floss_indicator")]
        public string FlossIndicator { get; set; }

        [DataMember(Name = "fprofit_indicator")]
        [JsonProperty("fprofit_indicator")]
        public string FprofitIndicator { get; set; }

        /// <summary>
        /// When the key is missing, this flag reads as false, so it cannot be told apart from an
        /// explicit false.
        /// </summary>
        [DataMember(Name = "use_default_outlet_performance")]
        [JsonProperty("use_default_outlet_performance")]
        public bool UseDefaultOutletPerformance { get; set; }
    }
}
