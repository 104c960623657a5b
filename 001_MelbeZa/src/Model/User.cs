/*
 * Describes a user with id, name, email and photo link, marked as a data contract so both the
 * contract serializer and Newtonsoft read and write the same snake_case keys.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    [DataContract]
    public class User
    {
        /// <summary>
        /// Id is a 64-bit long, so values beyond the int range fit.
        /// </summary>
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "email")]
        [JsonProperty("email")]
        public string Email { get; set; }

        [DataMember(Name = "photo_url")]
        [JsonProperty("photo_url")]
        public string PhotoUrl { get; set; }
    }
}
