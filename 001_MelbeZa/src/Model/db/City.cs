/*
 * Data contract for a city, mapped to snake_case names for both DataContract and Json.NET
 * serialization and passed as the parameter source by the City CRUD extensions.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class City
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public Int32 Id { get; set; }

        [DataMember(Name = "state_id")]
        [JsonProperty("state_id")]
        public Int32 StateId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public String Name { get; set; }

        /// <summary>
        /// A null or absent view_order stays null in this private field, and ViewOrder then reads
        /// it as 0; setting ViewOrder always stores a value.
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

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public Boolean Active { get; set; }
    }
}
