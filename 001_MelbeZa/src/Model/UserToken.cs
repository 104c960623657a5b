/*
 * Holds an access token, its expires_in count and a refresh token. DataContract is set, so both
 * DataContractSerializer and Json.NET use the snake_case names.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    [DataContract]
    public class UserToken
    {
        [DataMember(Name = "access_token")]
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "expires_in")]
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "refresh_token")]
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
