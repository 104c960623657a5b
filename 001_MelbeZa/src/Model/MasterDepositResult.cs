/*
 * Wraps a list of master deposits under "data" alongside an "error" string; Data is null if "data"
 * is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class MasterDepositResult
    {
        [DataMember(Name = "data")]
        [JsonProperty("data")]
        public List<MasterDeposit> Data { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

    }
}
