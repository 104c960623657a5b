using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// One page of a sync endpoint: the rows changed since the last sync, the server's sync time to
    /// send next time, and the paging; or an error.
    /// </summary>
    public class SyncResult<T>
    {
        [JsonProperty("data")]
        public List<T> Data { get; set; }

        [JsonProperty("last_sync")]
        public string LastSync { get; set; }

        [JsonProperty("current_page")]
        public int CurrentPage { get; set; }

        [JsonProperty("last_page")]
        public int LastPage { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
