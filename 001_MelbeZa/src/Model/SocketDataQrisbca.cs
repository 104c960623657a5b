/*
 * Json.NET shapes for socket notifications: SocketNotif<T> carries a notif_type, a remark and a
 * payload of type T, and SocketDataQrisbca is one such payload, holding a reference id, a source
 * transaction id and a status.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model
{
    public class SocketDataQrisbca
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("ref_id")]
        public string RefId { get; set; }

        [JsonProperty("source_trx_id")]
        public string SourceTransactionId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class SocketNotif<T>
    {
        [JsonProperty("notif_type")]
        public string NotifType { get; set; }

        [JsonProperty("notif_remark")]
        public string NotifMark { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
