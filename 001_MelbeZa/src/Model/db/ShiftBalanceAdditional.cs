/*
 * Carries one payment-mode line of a shift balance, linked to its parent through ShiftBalanceId.
 * Its sales, refund, void, expected, actual and difference amounts are stored values that nothing
 * here recomputes. ShiftBalance sums the ExpectedAmount of these rows into its additional expected
 * amount, and credit data is parsed from the Extra JSON on demand.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db {
    [DataContract]
    public class ShiftBalanceAdditional {
        [DataMember(Name = "id"), JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "db_id"), JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id"), JsonProperty("store_id")]
        public long StoreId { get; set; }

        /// <summary>
        /// A string key that matches ShiftBalance.Id, which is also a string.
        /// </summary>
        [DataMember(Name = "shift_balance_id"), JsonProperty("shift_balance_id")]
        public string ShiftBalanceId { get; set; }

        [DataMember(Name = "payment_mode_id"), JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        [DataMember(Name = "payment_mode_name"), JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; }

        [DataMember(Name = "sales_amount"), JsonProperty("sales_amount")]
        public decimal SalesAmount { get; set; }

        [DataMember(Name = "refund_amount"), JsonProperty("refund_amount")]
        public decimal RefundAmount { get; set; }

        [DataMember(Name = "void_amount"), JsonProperty("void_amount")]
        public decimal VoidAmount { get; set; }

        /// <summary>
        /// The only amount that ShiftBalance.CalculateAdditionalExpectedAmount reads from this row.
        /// </summary>
        [DataMember(Name = "expected_amount"), JsonProperty("expected_amount")]
        public decimal ExpectedAmount { get; set; }

        [DataMember(Name = "actual_amount"), JsonProperty("actual_amount")]
        public decimal ActualAmount { get; set; }

        [DataMember(Name = "difference_amount"), JsonProperty("difference_amount")]
        public decimal DifferenceAmount { get; set; }

        [DataMember(Name = "extra"), JsonProperty("extra")]
        public string Extra { get; set; }

        /// <summary>
        /// An integer flag that Save writes as given; the Delete extension removes the row outright
        /// instead of setting this flag.
        /// </summary>
        [DataMember(Name = "deleted"), JsonProperty("deleted")]
        public int Deleted { get; set; }

		[DataMember(Name = "updated_at"), JsonProperty("updated_at")]
		public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Parses Extra with ShiftBalanceExtra, not the similarly shaped class below, on every
        /// read; null or empty Extra yields 0.
        /// </summary>
        public decimal CreditPaymentAmount {
            get {
                if (Extra != null && Extra.Length > 0) {
                    ShiftBalanceExtra extra = JsonConvert.DeserializeObject<ShiftBalanceExtra>(Extra);
                    return extra.CreditPaymentAmount;
                }
                return 0;
            }
        }
        [DataMember(Name = "created_at"), JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Declares the same credit_payment_amount key as ShiftBalanceExtra.
    /// </summary>
    public class ShiftBalanceAddititonalExtra {
        [DataMember(Name = "credit_payment_amount"), JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }
    }
}
