/*
 * Holds two sales order item object ids, one under a resto key, and an action time, all as
 * strings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class TransLogObjectId
    {
        [DataMember(Name = "object_sales_order_item_id")]
        [JsonProperty("object_sales_order_item_id")]
        public string ObjectSalesOrderItemId { get; set; }

        [DataMember(Name = "object_sales_order_item_id_resto")]
        [JsonProperty("object_sales_order_item_id_resto")]
        public string ObjectSalesOrderItemIdResto { get; set; }

        /// <summary>
        /// Kept as a string rather than a DateTime, so a missing key leaves null instead of
        /// DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "object_action_time")]
        [JsonProperty("object_action_time")]
        public string ObjectActionTime { get; set; }
    }
}
