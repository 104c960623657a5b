/*
 * Holds a payment reply with a QR payload, error fields, and a payment reference id, status and
 * transaction number, bound to the keys in the attributes.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class DanaPaymentResult
    {
        /// <summary>
        /// QrisCode, Errcode and Error have no attribute, so Json.NET binds them by property name
        /// and falls back to a case-insensitive match when reading.
        /// </summary>
        public string QrisCode { get; set; }
        public int Errcode { get; set; }
        public string Error { get; set; }

        [DataMember(Name = "payment_reference_id")]
        [JsonProperty("payment_reference_id")]
        public string PaymentReferenceId { get; set; }

        [DataMember(Name = "payment_status")]
        [JsonProperty("payment_status")]
        public int PaymentStatus { get; set; }

        [DataMember(Name = "transaction_sn")]
        [JsonProperty("transaction_sn")]
        public string TransactionSn { get; set; }

        [DataMember(Name = "responseCode")]
        [JsonProperty("responseCode")]
        public string ResponseCode { get; set; }

        [DataMember(Name = "responseMessage")]
        [JsonProperty("responseMessage")]
        public string ResponseMessage { get; set; }

        [DataMember(Name = "qrContent")]
        [JsonProperty("qrContent")]
        public string QRContent { get; set; }
    }
}
