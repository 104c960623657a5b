/*
 * Carries the fields of a payment response deserialized from JSON. Each property is bound to its
 * exact wire key through JsonProperty, with a matching DataMember name, so a property can be
 * renamed without changing the format, but editing an attribute string changes which key it reads.
 * Values are held as strings except ExpiredIn, VirtualAccountData and QRImage. Any key missing
 * from the payload leaves its property null.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa {
    public class JakpreneurPaymentResult {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id {
            get;
            set;
        }

        [DataMember(Name = "payment_reference_id")]
        [JsonProperty("payment_reference_id")]
        public string PaymentReferenceId {
            get;
            set;
        }

        [DataMember(Name = "trxId")]
        [JsonProperty("trxId")]
        public string TrxId {
            get;
            set;
        }

        [DataMember(Name = "paymentMethod")]
        [JsonProperty("paymentMethod")]
        public string PaymentMethod {
            get;
            set;
        }

        [DataMember(Name = "expiredTs")]
        [JsonProperty("expiredTs")]
        public string ExpiredTs {
            get;
            set;
        }

        /// <summary>
        /// Nullable so that a missing or null expiredIn stays null rather than becoming 0.
        /// </summary>
        [DataMember(Name = "expiredIn")]
        [JsonProperty("expiredIn")]
        public long? ExpiredIn {
            get;
            set;
        }

        [DataMember(Name = "paymentUrl")]
        [JsonProperty("paymentUrl")]
        public string PaymentUrl {
            get;
            set;
        }

        /// <summary>
        /// Bound to a JSON array; an absent key or a null value leaves it null.
        /// </summary>
        [DataMember(Name = "virtualAccountData")]
        [JsonProperty("virtualAccountData")]
        public string[] VirtualAccountData {
            get;
            set;
        }

        /// <summary>
        /// Typed as object so that whatever JSON shape qrImage has is kept. With Newtonsoft, an
        /// object or array arrives as a JToken and a scalar as its primitive value, so callers must
        /// check the runtime type.
        /// </summary>
        [DataMember(Name = "qrImage")]
        [JsonProperty("qrImage")]
        public object QRImage {
            get;
            set;
        }

        [DataMember(Name = "terminalId")]
        [JsonProperty("terminalId")]
        public string TerminalId {
            get;
            set;
        }

        [DataMember(Name = "nmid")]
        [JsonProperty("nmid")]
        public string Nmid {
            get;
            set;
        }

        [DataMember(Name = "createdTs")]
        [JsonProperty("createdTs")]
        public string CreatedTs {
            get;
            set;
        }

        /// <summary>
        /// Amounts stay strings as received, so callers must parse them before doing any
        /// arithmetic.
        /// </summary>
        [DataMember(Name = "feeAmount")]
        [JsonProperty("feeAmount")]
        public string FeeAmount {
            get;
            set;
        }

        [DataMember(Name = "totalAmount")]
        [JsonProperty("totalAmount")]
        public string TotalAmount {
            get;
            set;
        }

        [DataMember(Name = "merchantLocation")]
        [JsonProperty("merchantLocation")]
        public string MerchantLocation {
            get;
            set;
        }

        /// <summary>
        /// This key and transaction_sn use snake_case, unlike most neighbouring camelCase keys, so
        /// their attribute strings must keep that exact spelling.
        /// </summary>
        [DataMember(Name = "payment_status")]
        [JsonProperty("payment_status")]
        public string PaymentStatus {
            get;
            set;
        }

        [DataMember(Name = "transaction_sn")]
        [JsonProperty("transaction_sn")]
        public string TransactionSN {
            get;
            set;
        }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error {
            get;
            set;
        }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code {
            get;
            set;
        }
    }
}
