/*
 * Carries one closing-sales report row deserialized from JSON under snake_case property names.
 * PrintClosingSalesData uses the header, group, summary and indent flags to choose how each title
 * and value is laid out.
 */
using Newtonsoft.Json;

namespace PrinterSpool
{
    public class ShiftBalanceListItemDTO
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("with_space")]
        public bool WithSpace { get; set; }

        [JsonProperty("is_cash_in_out")]
        public bool IsCashInOut { get; set; }

        [JsonProperty("is_header")]
        public bool IsHeader { get; set; }

        [JsonProperty("is_group")]
        public bool IsGroup { get; set; }

        [JsonProperty("is_summary")]
        public bool IsSummary { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
