/*
 * Carries one integer flag, serialized under the JSON name is_soundbox.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class SalesOrderParam
    {
        [DataMember(Name = "is_soundbox")]
        [JsonProperty("is_soundbox")]
        public int IsSoundbox { get; set; }

    }
}
