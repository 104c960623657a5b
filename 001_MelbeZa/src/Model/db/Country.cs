/*
 * Holds one country record exchanged as JSON, keyed by a string Id. Its view_order value sits in a
 * nullable private field, which ViewOrder exposes as 0 when it is absent.
 */
using Dapper;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class Country
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The class is marked [DataContract], so serializers take only attributed members.
        /// view_order is therefore read and written through this private field, not through
        /// ViewOrder.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private int? viewOrder;

        public int ViewOrder
        {
            get { return viewOrder.HasValue ? viewOrder.GetValueOrDefault() : 0; }
            set { this.viewOrder = value; }
        }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
