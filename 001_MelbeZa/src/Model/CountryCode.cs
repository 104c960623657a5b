using Newtonsoft.Json;

namespace MelbeZa.Model
{
    /// <summary>
    /// A phone country code of the WhatsApp share; an empty Id is the entry for a code typed by
    /// hand.
    /// </summary>
    public class CountryCode
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
