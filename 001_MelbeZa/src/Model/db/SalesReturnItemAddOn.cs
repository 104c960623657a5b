/*
 * Holds one add-on on a sales return line, under the same snake_case names for DataContract and
 * Newtonsoft.Json. Its quantity is not a column of its own: Qty reads and writes a field inside
 * the Extra JSON string, using SalesOrderItemAddOnExtra as the shape.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class SalesReturnItemAddOn
    {
        [DataMember(Name = "id")]
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [DataMember(Name = "db_id")]
        [JsonProperty(PropertyName = "db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty(PropertyName = "store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "sales_return_item_id")]
        [JsonProperty(PropertyName = "sales_return_item_id")]
        public string SalesReturnItemId { get; set; }

        [DataMember(Name = "product_addon_id")]
        [JsonProperty(PropertyName = "product_addon_id")]
        public long ProductAddonId { get; set; }

        [DataMember(Name = "product_id")]
        [JsonProperty(PropertyName = "product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; } = "";

        [DataMember(Name = "price")]
        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty(PropertyName = "extra")]
        public string Extra { get; set; } = "";

        [DataMember(Name = "deleted")]
        [JsonProperty(PropertyName = "deleted")]
        public bool Deleted { get; set; }

        /// <summary>
        /// Set to the local time when the object is built; deserialization replaces it when
        /// created_at is present.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DataMember(Name = "updated_at")]
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Has no DataMember under the class's DataContract, so neither serializer writes it.
        /// </summary>
        public int MultiplierQty { get; set; } = 1;

        /// <summary>
        /// Parses Extra on every read; the returned object is a new copy, so changing it does not
        /// change Extra.
        /// </summary>
        public SalesOrderItemAddOnExtra ExtraDeserialize
        {
            get
            {
                return JsonConvert.DeserializeObject<SalesOrderItemAddOnExtra>(Extra);
            }
        }


        /// <summary>
        /// When ExtraDeserialize gives null or its Qty is null, this falls back to 1. The int cast
        /// drops any fraction, so a stored 2.5 reads back as 2.
        /// </summary>
        public decimal Qty
        {
            get
            {
                //related to ExtraDeserialize
                return (int)(ExtraDeserialize?.Qty ?? 1);
            }

            // Reads the current Extra, replaces only Qty, and writes the whole object back. Values
            // below 1 are raised to 1, so setting 0 stores 1.
            set
            {
                var get = ExtraDeserialize ?? new SalesOrderItemAddOnExtra();

                get.Qty = Math.Max(value, 1);

                Extra = JsonConvert.SerializeObject(get);
            }
        }
    }
}
