/*
 * Data contract for a product group, with snake_case names for DataContract and Json.NET. Parent
 * and view order are kept in nullable private fields and exposed as non-null numbers that read 0
 * when unset, and the CRUD extensions take their parameters from this object.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class ProductGroup
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public Int64 StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public String Name { get; set; }

        /// <summary>
        /// A null or absent parent_id is held here as null and read as 0 through ParentId; after a
        /// set, the field always holds a value.
        /// </summary>
        [DataMember(Name = "parent_id")]
        [JsonProperty("parent_id")]
        private Nullable<Int64> parentId;

        public Int64 ParentId
        {
            set
            {
                this.parentId = value;
            }

            get
            {
                return this.parentId ?? 0;
            }
        }

        /// <summary>
        /// The same pattern as parentId: a missing view_order reads as 0.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private Nullable<Int32> viewOrder;

        public int ViewOrder
        {
            set
            {
                this.viewOrder = value;
            }

            get
            {
                return this.viewOrder ?? 0;
            }
        }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public String Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public Boolean Active { get; set; }
    }
}
