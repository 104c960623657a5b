/*
 * Extends Store with three optional debug settings. Each is bound to the same snake_case key for
 * both DataContract serialization and Json.NET, so both serializers map the same payload field.
 */
namespace MelbeZa.Model
{
    public class StoreDebug : Store
    {
        [System.Runtime.Serialization.DataMember(Name = "always_pass_key")]
        [Newtonsoft.Json.JsonProperty("always_pass_key")]
        public bool? AlwaysPassKey { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "pass_key_delay")]
        [Newtonsoft.Json.JsonProperty("pass_key_delay")]
        public int? PassKeyDelay { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "verify_product_serial")]
        [Newtonsoft.Json.JsonProperty("verify_product_serial")]
        public bool? VerifyProductSerial { get; set; }
    }
}
