using Newtonsoft.Json;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// The envelope of a JSON call (validatebuyprice): the data sent back, or an error.
    /// </summary>
    public class DEMS<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
