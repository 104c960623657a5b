/*
 * Defines a JSON payload of discount voucher details, a log list, unit-of-measure data, quantities
 * and a BxInfo block. Each property maps to a snake_case key for both Newtonsoft.Json and
 * DataContract serialization, and the nested types are written as nested objects.
 */
using MelbeZa.Model.posting;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db {
    public class SalesOrderItemExtra {
        [DataMember(Name = "discount_voucher_id"), JsonProperty("discount_voucher_id")]
        public long DiscountVoucherId { get; set; }

        [DataMember(Name = "discount_voucher_code"), JsonProperty("discount_voucher_code")]
        public string DiscountVoucherCode { get; set; }

        [DataMember(Name = "discount_voucher_name"), JsonProperty("discount_voucher_name")]
        public string DiscountVoucherName { get; set; }

        /// <summary>
        /// Written as a nested object holding the whole DiscountVoucher, in addition to the
        /// separate id, code and name keys above.
        /// </summary>
        [DataMember(Name = "discount_voucher_data"), JsonProperty("discount_voucher_data")]
        public DiscountVoucher DiscountVoucherData { get; set; }

        [DataMember(Name = "discount_voucher_manually"), JsonProperty("discount_voucher_manually")]
        public bool DiscountVoucherManually { get; set; }

        [DataMember(Name = "modified_by"), JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "logger"), JsonProperty("logger")]
        public List<TransLogPosting> Logger { get; set; }

        [DataMember(Name = "earned_amount"), JsonProperty("earned_amount")]
        public decimal EarnedAmount { get; set; }

        /// <summary>
        /// Read-only shortcut into Uom that returns null when Uom is null; JsonIgnore keeps it out
        /// of the JSON, so only the uom object is written and read back.
        /// </summary>
        [JsonIgnore]
        public string ProductUomName => Uom?.ProductUomName;
        [DataMember(Name = "uom"), JsonProperty("uom")]
        public UomExtra Uom { get; set; }

        [DataMember(Name = "completed_qty"), JsonProperty("completed_qty")]
        public int CompletedQty { get; set; }

        [DataMember(Name="free_item_bx"), JsonProperty("free_item_bx")]
        public BxInfo FreeItemBx { get; set; }
    }

    /// <summary>
    /// Nested object written under free_item_bx; its quantities are decimals, while CompletedQty
    /// above is an int.
    /// </summary>
    public class BxInfo {
        [DataMember(Name = "base_qty"), JsonProperty("base_qty")]
        public decimal BaseQty { get; set; }
        [DataMember(Name = "flag"), JsonProperty("flag")]
        public int Flag { get; set; }
        [DataMember(Name = "print_qty"), JsonProperty("print_qty")]
        public decimal PrintQty { get; set; }
    }
}
