/*
 * Describes a franchisor read from snake_case JSON: its identity, location, logos and social links
 * as flat fields, plus a nested indicator object. It has the same identity and location keys as a
 * franchisee, but no reference id, budgeting or parent link, and it adds three link fields.
 * Json.NET binds by the JsonProperty names. Strings and the indicator stay null and longs stay 0
 * when their keys are absent.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class Franchisor
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "url_id")]
        [JsonProperty("url_id")]
        public string UrlId { get; set; }

        [DataMember(Name = "business_type_id")]
        [JsonProperty("business_type_id")]
        public long BusinessTypeId { get; set; }

        [DataMember(Name = "business_type_name")]
        [JsonProperty("business_type_name")]
        public string BusinessTypeName { get; set; }

        [DataMember(Name = "city_id")]
        [JsonProperty("city_id")]
        public long CityId { get; set; }

        [DataMember(Name = "city_name")]
        [JsonProperty("city_name")]
        public string CityName { get; set; }

        [DataMember(Name = "state_id")]
        [JsonProperty("state_id")]
        public long StateId { get; set; }

        [DataMember(Name = "state_name")]
        [JsonProperty("state_name")]
        public string StateName { get; set; }

        /// <summary>
        /// As on the franchisee, CountryId is a string while the city and state ids are long.
        /// </summary>
        [DataMember(Name = "country_id")]
        [JsonProperty("country_id")]
        public string CountryId { get; set; }

        [DataMember(Name = "country_name")]
        [JsonProperty("country_name")]
        public string CountryName { get; set; }

        [DataMember(Name = "logo")]
        [JsonProperty("logo")]
        public string Logo { get; set; }

        [DataMember(Name = "logo_md")]
        [JsonProperty("logo_md")]
        public string LogoMd { get; set; }

        [DataMember(Name = "logo_xs")]
        [JsonProperty("logo_xs")]
        public string LogoXs { get; set; }

        /// <summary>
        /// The link fields are stored as given, and nothing here checks that they are well-formed
        /// URLs.
        /// </summary>
        [DataMember(Name = "link_facebook")]
        [JsonProperty("link_facebook")]
        public string LinkFacebook { get; set; }


        [DataMember(Name = "link_instagram")]
        [JsonProperty("link_instagram")]
        public string LinkInstagram { get; set; }

        [DataMember(Name = "link_tiktok")]
        [JsonProperty("link_tiktok")]
        public string LinkTiktok { get; set; }

        /// <summary>
        /// Indicator is null when the JSON omits it, so callers reading its values must check it
        /// first.
        /// </summary>
        [DataMember(Name = "indicator")]
        [JsonProperty("indicator")]
        public FranchisorIndicator Indicator { get; set; }
    }
}
