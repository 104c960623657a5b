using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace PrinterSpool
{
    /// <summary>
    /// A payment against a credit order, with the members that the receipts print.
    /// </summary>
    public class CreditPayment
    {
        [DataMember(Name = "payment_date")]
        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [DataMember(Name = "payment_mode_name")]
        [JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; }

        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }
    }
}
