using MelbeZa.Helper;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// A returned combo component, copied from its SalesOrderItemProduct with the same Extra.
    /// </summary>
    public class SalesReturnItemProduct
    {
        [DataMember(Name = "id")] [JsonProperty("id")] public string Id { get; set; }
        [DataMember(Name = "db_id")] [JsonProperty("db_id")] public long DbId { get; set; }
        [DataMember(Name = "store_id")] [JsonProperty("store_id")] public long StoreId { get; set; }
        [DataMember(Name = "sales_return_item_id")] [JsonProperty("sales_return_item_id")] public string SalesReturnItemId { get; set; }
        [DataMember(Name = "product_id")] [JsonProperty("product_id")] public long ProductId { get; set; }
        [DataMember(Name = "product_variant_id")] [JsonProperty("product_variant_id")] public long ProductVariantId { get; set; }
        [DataMember(Name = "product_group_id")] [JsonProperty("product_group_id")] public long ProductGroupId { get; set; }
        [DataMember(Name = "item_name")] [JsonProperty("item_name")] public string ItemName { get; set; } = "";
        [DataMember(Name = "item_variant_name")] [JsonProperty("item_variant_name")] public string ItemVariantName { get; set; } = "";
        [DataMember(Name = "item_photo_url")] [JsonProperty("item_photo_url")] public string ItemPhotoUrl { get; set; } = "";
        [DataMember(Name = "serial_no")] [JsonProperty("serial_no")] public string SerialNo { get; set; } = "";
        [DataMember(Name = "qty")] [JsonProperty("qty")] public decimal Qty { get; set; }
        [DataMember(Name = "extra")] [JsonProperty("extra")] public string Extra { get; set; } = "";
        [DataMember(Name = "deleted")] [JsonProperty("deleted")] public bool Deleted { get; set; }
        [DataMember(Name = "created_at")] [JsonProperty("created_at")] public DateTime CreatedAt { get; set; } = DateTime.Now;
        [DataMember(Name = "updated_at")] [JsonProperty("updated_at")] public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// The additional price kept in Extra (the same JSON as the order's combo component).
        /// </summary>
        [JsonIgnore]
        public decimal AdditionalPrice
        {
            get
            {
                if (!Utility.ValidString(Extra))
                    return 0;
                return JsonConvert.DeserializeObject<SalesOrderItemProductExtra>(Extra).AdditionalPrice;
            }
        }
    }
}
