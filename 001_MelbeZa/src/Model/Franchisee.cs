/*
 * Describes one franchisee as read from snake_case JSON, with its identity, location, logos and
 * reference id flat on the object and three nested objects for indicators, budgeting and its
 * franchisor. Json.NET binds each property by its JsonProperty name. Nested objects and strings
 * stay null when their key is absent, and numeric ids fall to 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class Franchisee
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
        /// Unlike the city and state ids, CountryId is typed as string, so code comparing it with
        /// the other ids cannot treat them alike.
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
        /// FranchisorReferenceId is held apart from the nested Franchisor object; nothing here
        /// checks that it equals Franchisor.Id.
        /// </summary>
        [DataMember(Name = "franchisor_reference_id")]
        [JsonProperty("franchisor_reference_id")]
        public long FranchisorReferenceId { get; set; }

        [DataMember(Name = "indicator")]
        [JsonProperty("indicator")]
        public FranchiseeIndicator Indicator { get; set; }

        [DataMember(Name = "budgeting")]
        [JsonProperty("budgeting")]
        public FranchiseeBudgeting Budgeting { get; set; }

        /// <summary>
        /// The nested Franchisor type holds no link back to a franchisee, so serialising this graph
        /// does not loop.
        /// </summary>
        [DataMember(Name = "franchisor")]
        [JsonProperty("franchisor")]
        public Franchisor Franchisor { get; set; }
    }
}
