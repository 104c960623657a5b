/*
 * Wraps a single payment_amount as a decimal, which keeps money values exact in base ten.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class PaymentAmountType
    {
        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }
    }
}
