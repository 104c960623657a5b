/*
 * Maps a reply for Newtonsoft with a list of sales orders, blocked RestoLayoutItem entries, an
 * error text and loaded table numbers, each bound to its snake_case key; a key that is absent
 * leaves its property null.
 */
using Newtonsoft.Json;
using MelbeZa.Model.posting;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    public class LocalServerResult
    {
        [DataMember(Name = "data"), JsonProperty("data")]
        public List<SalesOrder> Data { get; set; }
        
        [DataMember(Name = "blocked_tables"), JsonProperty("blocked_tables")]
        public List<RestoLayoutItem> BlockedTables { get; set; }
        
        [DataMember(Name = "error"), JsonProperty("error")]
        public string Error { get; set; }
        
        [DataMember(Name = "loaded_table_nos"), JsonProperty("loaded_table_nos")]
        public List<string> LoadedTableNos { get; set; }
    }
}
