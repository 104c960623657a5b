/*
 * Holds a shift's reconciliation figures for serialization and display, and recomputes the derived
 * totals from the stored inputs. Pay-in and pay-out are summed from InexTransactionsList and feed
 * CashExpectedAmount. The payment-mode rows in ShiftBalanceAdditionals feed
 * AdditionalExpectedAmount. CalculateTotalAmount adds the two together and compares the result
 * with TotalActualAmount. Because CalculateTotalAmount only reads stored values, its inputs must
 * be current before it runs.
 */
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db {
    /// <summary>
    /// Because the class carries DataContract, Newtonsoft.Json also works opt-in here, so the
    /// computed properties without DataMember or JsonProperty are not written.
    /// </summary>
    [DataContract]
    public class ShiftBalance {
        [DataMember(Name = "id"), JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "db_id"), JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id"), JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "station"), JsonProperty("station")]
        public string Station { get; set; }

        [DataMember(Name = "cashier_id"), JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "cashier_name"), JsonProperty("cashier_name")]
        public string CashierName { get; set; }

        [DataMember(Name = "shift_date"), JsonProperty("shift_date")]
        public DateTime ShiftDate { get; set; }

        [DataMember(Name = "start_time"), JsonProperty("start_time")]
        public DateTime StartTime { get; set; }

        [DataMember(Name = "end_time"), JsonProperty("end_time")]
        public DateTime EndTime { get; set; }

        [DataMember(Name = "currency_id"), JsonProperty("currency_id")]
        public string CurrencyId { get; set; }

        [DataMember(Name = "currency_symbol"), JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; }

        [DataMember(Name = "cash_begin_amount"), JsonProperty("cash_begin_amount")]
        public decimal CashBeginAmount { get; set; }

        [DataMember(Name = "cash_sales_amount"), JsonProperty("cash_sales_amount")]
        public decimal CashSalesAmount { get; set; }

        [DataMember(Name = "cash_refund_amount"), JsonProperty("cash_refund_amount")]
        public decimal CashRefundAmount { get; set; }

        [DataMember(Name = "cash_void_amount"), JsonProperty("cash_void_amount")]
        public decimal CashVoidAmount { get; set; }

        [DataMember(Name = "cash_pay_in_amount"), JsonProperty("cash_pay_in_amount")]
        public decimal CashPayInAmount { get; set; }

        [DataMember(Name = "cash_pay_out_amount"), JsonProperty("cash_pay_out_amount")]
        public decimal CashPayOutAmount { get; set; }

        [DataMember(Name = "cash_expected_amount"), JsonProperty("cash_expected_amount")]
        public decimal CashExpectedAmount { get; set; }

        [DataMember(Name = "cash_actual_amount"), JsonProperty("cash_actual_amount")]
        public decimal CashActualAmount { get; set; }

        [DataMember(Name = "cash_difference_amount"), JsonProperty("cash_difference_amount")]
        public decimal CashDifferenceAmount { get; set; }

        [DataMember(Name = "additional_expected_amount"), JsonProperty("additional_expected_amount")]
        public decimal AdditionalExpectedAmount { get; set; }

        [DataMember(Name = "total_expected_amount"), JsonProperty("total_expected_amount")]
        public decimal TotalExpectedAmount { get; set; }

        [DataMember(Name = "total_actual_amount"), JsonProperty("total_actual_amount")]
        public decimal TotalActualAmount { get; set; }

        [DataMember(Name = "total_difference_amount"), JsonProperty("total_difference_amount")]
        public decimal TotalDifferenceAmount { get; set; }

        [DataMember(Name = "extra"), JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "status"), JsonProperty("status")]
        public string Status { get; set; }

        [DataMember(Name = "posted"), JsonProperty("posted")]
        public bool Posted { get; set; }

        [DataMember(Name = "posted_at"), JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        [DataMember(Name = "updated_at"), JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [DataMember(Name = "shift_balance_additionals"), JsonProperty("shift_balance_additionals")]
        public List<ShiftBalanceAdditional> ShiftBalanceAdditionals { get; set; }

        [DataMember(Name = "inex_transactions"), JsonProperty("inex_transactions")]
        public List<InExTrans> InexTransactionsList { get; set; }

        [DataMember(Name = "uid"), JsonProperty("uid")]
        public long Uid { get; set; }

        [DataMember(Name = "device_id"), JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [DataMember(Name = "token"), JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Uses the current culture's day and month names and a 24-hour clock.
        /// </summary>
        public string FStartTime => StartTime.ToString("ddd, dd MMM yyyy HH:mm:ss");

        /// <summary>
        /// Net cash movement; negative when pay-outs exceed pay-ins, e.g. 50 in and 80 out gives
        /// -30.
        /// </summary>
        public decimal CashPayInOutAmount => CashPayInAmount - CashPayOutAmount;

        public string FCashPayInOutAmount => NumberFormat.ToString(CashPayInOutAmount);

        public string FCashExpectedAmount => NumberFormat.ToString(CashExpectedAmount);

        public string FTotalExpectedAmount => NumberFormat.ToString(TotalExpectedAmount);

        public string PostedColor {
            get {
                if (Posted) {
                    return "#212121";
                } else {
                    return "#F57C00";
                }
            }
        }

        /// <summary>
        /// Any non-zero difference, short or over, gets the same colour; only an exact zero keeps
        /// the default.
        /// </summary>
        public string DifferenceColor {
            get {
                if (TotalDifferenceAmount == 0) {
                    return "#212121";
                } else {
                    return "#D32F2F";
                }
            }
        }

        /// <summary>
        /// Deserializes Extra on every read instead of caching it; null or empty Extra gives 0, and
        /// JSON without credit_payment_amount also gives 0 as the decimal default.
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

        /// <summary>
        /// Cash balance built from the stored components, e.g. 100 begin + 500 sales - 20 refund -
        /// 10 void + 50 pay-in - 30 pay-out = 590. It does not refresh the totals, so
        /// CalculateTotalAmount must follow when this is called directly.
        /// </summary>
        public void CalculateCashExpectedAmount() {
            CashExpectedAmount = CashBeginAmount + CashSalesAmount - CashRefundAmount - CashVoidAmount + CashPayInAmount - CashPayOutAmount;
        }

        /// <summary>
        /// Sums ExpectedAmount over the payment-mode rows, treating a null list as 0, then
        /// subtracts the credit amount passed in; e.g. rows of 200 and 150 with 50 credit give 300.
        /// The cash side is not recomputed, so CashExpectedAmount must already be current.
        /// </summary>
        public void CalculateAdditionalExpectedAmount(decimal totalCreditPaymentMode) {
            decimal expectedAmount = 0;
            if (ShiftBalanceAdditionals != null) {
                foreach (ShiftBalanceAdditional shiftBalanceAdditional in ShiftBalanceAdditionals) {
                    expectedAmount += shiftBalanceAdditional.ExpectedAmount;
                }
            }
            AdditionalExpectedAmount = expectedAmount - totalCreditPaymentMode;
            CalculateTotalAmount();
        }

        /// <summary>
        /// Rebuilds CashPayInAmount from scratch, counting only entries whose TransTypeType equals
        /// "I" by a case-sensitive ordinal match; each entry needs a non-null TransTypeType because
        /// Equals is called on it. The cash figure is then refreshed before the totals, because the
        /// totals read it.
        /// </summary>
        public void CalculatCashPayInAmount() {
            decimal cashPayInAmount = 0;
            if (InexTransactionsList != null) {
                foreach (InExTrans inexTrans in InexTransactionsList) {
                    if (inexTrans.TransTypeType.Equals("I")) {
                        cashPayInAmount += inexTrans.Amount;
                    }
                }
            }
            CashPayInAmount = cashPayInAmount;
            CalculateCashExpectedAmount();
            CalculateTotalAmount();
        }

        /// <summary>
        /// Mirrors the pay-in calculation for entries typed "E"; CashPayInAmount is left as stored,
        /// so calling only this method keeps whatever pay-in value was already there.
        /// </summary>
        public void CalculatCashPayOutAmount() {
            decimal cashPayOutAmount = 0;
            if (InexTransactionsList != null) {
                foreach (InExTrans inexTrans in InexTransactionsList) {
                    if (inexTrans.TransTypeType.Equals("E")) {
                        cashPayOutAmount += inexTrans.Amount;
                    }
                }
            }
            CashPayOutAmount = cashPayOutAmount;
            CalculateCashExpectedAmount();
            CalculateTotalAmount();
        }
        /// <summary>
        /// Reads TotalActualAmount as stored, so set it first; e.g. 590 cash + 300 additional = 890
        /// expected, and 880 actual gives a difference of -10.
        /// </summary>
        public void CalculateTotalAmount() {
            TotalExpectedAmount = CashExpectedAmount + AdditionalExpectedAmount;
            TotalDifferenceAmount = TotalActualAmount - TotalExpectedAmount;
        }

        /// <summary>
        /// Defaults to the local time at construction; a created_at value in deserialized JSON
        /// replaces it.
        /// </summary>
        [DataMember(Name = "created_at"), JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Target type for parsing the Extra JSON of both ShiftBalance and ShiftBalanceAdditional; only
    /// credit_payment_amount is read.
    /// </summary>
    public class ShiftBalanceExtra {
        [DataMember(Name = "credit_payment_amount"), JsonProperty("credit_payment_amount")]
        public decimal CreditPaymentAmount { get; set; }
    }
}
