/*
 * Product group node mapped to the JSON keys id, name, with_children and children. Children holds
 * nested groups of the same type, so groups form a tree of any depth.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    [DataContract]
    public class LocalProductGroup
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public String Name { get; set; }

        [DataMember(Name = "with_children")]
        [JsonProperty("with_children")]
        public bool WithChildren { get; set; }

        [DataMember(Name = "children")]
        [JsonProperty("children")]
        public List<LocalProductGroup> Children { get; set; }
    }

}
