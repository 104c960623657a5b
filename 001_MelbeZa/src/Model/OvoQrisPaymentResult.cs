/*
 * Maps a payment reply onto the snake_case keys in the attributes: a QR code, payment and refund
 * status, invoice and transaction numbers, a reference id and error fields.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class OvoQrisPaymentResult
    {
        [DataMember(Name = "qris_code")]
        [JsonProperty("qris_code")]
        public string QrisCode { get; set; }

        [DataMember(Name = "payment_status")]
        [JsonProperty("payment_status")]
        public int PaymentStatus { get; set; }

        /// <summary>
        /// The property is private, yet Json.NET still reads and writes it because of JsonProperty.
        /// Code outside the class cannot reach the value.
        /// </summary>
        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        private string PaymentAmount { get; set; }

        [DataMember(Name = "refund_status")]
        [JsonProperty("refund_status")]
        public int RefundStatus { get; set; }

        [DataMember(Name = "invoice_no")]
        [JsonProperty("invoice_no")]
        public string InvoiceNo { get; set; }

        [DataMember(Name = "transaction_sn")]
        [JsonProperty("transaction_sn")]
        public string TransactionSn { get; set; }

        [DataMember(Name = "payment_reference_id")]
        [JsonProperty("payment_reference_id")]
        public string PaymentReferenceId { get; set; }

        /// <summary>
        /// A missing err_code key leaves this at 0.
        /// </summary>
        [DataMember(Name = "err_code")]
        [JsonProperty("err_code")]
        public int Errcode { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
