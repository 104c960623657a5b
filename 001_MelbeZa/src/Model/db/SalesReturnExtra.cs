/*
 * Holds the payment-mode fields that SalesReturn keeps as JSON in its Extra string and reads back
 * in FReturnNoPaymentMode.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    public class SalesReturnExtra
    {
		[DataMember(Name = "payment_mode_id")] [JsonProperty("payment_mode_id")] public long PaymentModeId { get; set; }
        [DataMember(Name = "payment_mode_name")] [JsonProperty("payment_mode_name")] public string PaymentModeName { get; set; }
    }
}
