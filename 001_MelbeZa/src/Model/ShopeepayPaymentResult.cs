/*
 * Maps a payment reply onto the keys in the attributes: a QR url and content, status, reference
 * and transaction numbers, error and debug text, and further request and store fields.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class ShopeepayPaymentResult
    {
        [DataMember(Name = "qr_url")]
        [JsonProperty("qr_url")]
        public string QrUrl { get; set; }

        [DataMember(Name = "qr_content")]
        [JsonProperty("qr_content")]
        public string QrContent { get; set; }

        /// <summary>
        /// A missing payment_status key leaves this at 0.
        /// </summary>
        [DataMember(Name = "payment_status")]
        [JsonProperty("payment_status")]
        public int PaymentStatus { get; set; }

        /// <summary>
        /// The property is private, yet Json.NET reads and writes it because of JsonProperty. Other
        /// code cannot reach the value.
        /// </summary>
        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        private string PaymentAmount { get; set; }

        [DataMember(Name = "payment_reference_id")]
        [JsonProperty("payment_reference_id")]
        public string PaymentReferenceId { get; set; }

        [DataMember(Name = "transaction_sn")]
        [JsonProperty("transaction_sn")]
        public string TransactionSn { get; set; }

        /// <summary>
        /// A missing err_code key leaves this at 0.
        /// </summary>
        [DataMember(Name = "err_code")]
        [JsonProperty("err_code")]
        public int Errcode { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        [DataMember(Name = "nmid")]
        [JsonProperty("nmid")]
        public string NMID { get; set; }

        [DataMember(Name = "request_id")]
        [JsonProperty("request_id")]
        public string RequestId { get; set; }

        [DataMember(Name = "debug_msg")]
        [JsonProperty("debug_msg")]
        public string DebugMsg { get; set; }

        /// <summary>
        /// StoreName binds to the key store_nam. JSON that carries the name under any other key
        /// leaves it null.
        /// </summary>
        [DataMember(Name = "store_nam")]
        [JsonProperty("store_nam")]
        public string StoreName { get; set; }

        [DataMember(Name = "transaction_req_id")]
        [JsonProperty("transaction_req_id")]
        public string TransactionReqId { get; set; }

        [DataMember(Name = "rrn_id")]
        [JsonProperty("rrn_id")]
        public string RrnId { get; set; }
    }
}
