using MelbeZa.Model;
using Newtonsoft.Json;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// The answer of account/sync: the signed-in user and store as the server has them now.
    /// </summary>
    public class SyncAccountResult
    {
        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("store")]
        public Store Store { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }

    /// <summary>
    /// The same answer read with the store's optional flags, so missing ones can be given defaults.
    /// </summary>
    public class SyncAccountDebug
    {
        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("store")]
        public StoreDebug Store { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
