/*
 * Pairs a gender code with an f-prefixed string.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    [DataContract()]
    public class Gender
    {
        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }


        [DataMember(Name = "fgender")]
        [JsonProperty("fgender")]
        public string FGender { get; set; }

        /// <summary>
        /// With no parameterless constructor, Json.NET builds the object through this one, matching
        /// parameters to JSON keys case-insensitively.
        /// </summary>
        public Gender(string code, string fGender)
        {
            Code = code;
            FGender = fGender;
        }
    }
}
