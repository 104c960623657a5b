/*
 * Models a master deposit entry with payable and earned decimals. Get-only properties format those
 * decimals through Helper.NumberFormat and derive an icon string from the name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class MasterDeposit
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "payable_amount")]
        [JsonProperty("payable_amount")]
        public decimal PayableAmount { get; set; }

        [DataMember(Name = "earned_amount")]
        [JsonProperty("earned_amount")]
        public decimal EarnedAmount { get; set; }

        public string FPayableAmount { get { return Helper.NumberFormat.ToString(PayableAmount); } }
        public string FEarnedAmount { get { return Helper.NumberFormat.ToString(EarnedAmount); } }

        public string FAmountInfo
        {
            get
            {
                // For payable 100 and earned 110, the result is the formatted 100, then " (Value
                // ", then the formatted 110 and a closing ")".
                return $"{Helper.NumberFormat.ToString(PayableAmount)} (Value {Helper.NumberFormat.ToString(EarnedAmount)})";
            }
        }

        public string IconContent
        {
            get
            {
                // Guards against a null Name so the helper is never called with null, and the icon
                // text comes out empty instead.
                if (Name == null)
                    return "";
                return Helper.Utility.GetFirstTwoChars(Name);
            }
        }

    }
}
