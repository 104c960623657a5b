/*
 * Groups notification templates by channel: email, SMS and "wa" each hold a list of the same
 * detail record, and a record's channel is given only by the list it sits in. Each detail carries
 * a numeric type id, a template file name, a type name and description, a subject and the template
 * text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class NotifyTempate
    {
        /// <summary>
        /// A channel whose key is missing leaves its list null rather than empty, so iterate with a
        /// null check.
        /// </summary>
        [DataMember(Name = "email")]
        [JsonProperty("email")]
        public List<DetailNotifyTempate> Email { get; set; }

        [DataMember(Name = "sms")]
        [JsonProperty("sms")]
        public List<DetailNotifyTempate> Sms { get; set; } 

        [DataMember(Name = "wa")]
        [JsonProperty("wa")]
        public List<DetailNotifyTempate> Wa { get; set; } 
    }

    public class DetailNotifyTempate
    {
        [DataMember(Name = "notify_type_id")]
        [JsonProperty("notify_type_id")]
        public long NotifyTypeId { get; set; }

        [DataMember(Name = "notify_template_file")]
        [JsonProperty("notify_template_file")]
        public string NotifyTemplateFile { get; set; }

        [DataMember(Name = "notify_type_name")]
        [JsonProperty("notify_type_name")]
        public string NotifyTypeName { get; set; }

        [DataMember(Name = "notify_type_description")]
        [JsonProperty("notify_type_description")]
        public string NotifyTypeDescription { get; set; }

        [DataMember(Name = "subject")]
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [DataMember(Name = "notify_type_template")]
        [JsonProperty("notify_type_template")]
        public string NotifyTypeTemplate { get; set; }
    }
}
