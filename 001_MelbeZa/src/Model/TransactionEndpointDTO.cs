/*
 * Shapes the JSON exchanged when posting transactions to a server. CombineLocalOrdersParam is a
 * request body that wraps each order id in its own object. PostingResult and
 * Pending24PostingResult read replies through nullable fields. The remaining result classes carry
 * per-record outcomes and have no JSON attributes.
 */
using Newtonsoft.Json;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class CombineLocalOrdersParam
    {
        [DataMember(Name="store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "user_id")]
        [JsonProperty("user_id")]
        public long UserId { get; set; }

        [DataMember(Name = "token")]
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Serialized as an array of objects, such as [{"id":"a"},{"id":"b"}], not as bare strings.
        /// </summary>
        [DataMember(Name = "order_ids")]
        [JsonProperty("order_ids")]
        public List<CombineLocalOrderId> OrderIds { get; set; }

        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
    }

    public class CombineLocalOrderId
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public String Id { get; set; }
    }

    /// <summary>
    /// Every field is nullable, so a reply that omits a key leaves null and callers can tell an
    /// absent flag or id from false or zero. Both "success" and "succeed" are read, so either key
    /// in a reply is captured.
    /// </summary>
    public class PostingResult
    {
        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        [DataMember(Name = "success")]
        [JsonProperty("success")]
        public bool? Success { get; set; }

        [DataMember(Name = "succeed")]
        [JsonProperty("succeed")]
        public bool? Succeed { get; set; }

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long? Id { get; set; }

        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long? DbId { get; set; }

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// Sales order and sales return results use Success, while the shift balance and InExTrans
    /// results use Succeed.
    /// </summary>
    public class SalesOrderPostingResult
    {
        public long Id { get; set; }
        public string Error { get; set; }
        public bool Success { get; set; }
    }

    public class SalesReturnPostingResult
    {
        public long Id { get; set; }
        public string Error { get; set; }
        public bool Success { get; set; }
    }

    public class ShiftBalancePostingResult
    {
        public long Id { get; set; }
        public string Error { get; set; }
        public bool Succeed { get; set; }
    }

    public class InExTransPostingResult
    {
        public long Id { get; set; }
        /// <summary>
        /// Unlike the other results, this error is a structured PostingError rather than a string.
        /// </summary>
        public PostingError Error { get; set; }
        public bool Succeed { get; set; }
    }

    /// <summary>
    /// Adds an "error_tagging" text beside the error; id and succeed are nullable so that missing
    /// keys stay null.
    /// </summary>
    public class Pending24PostingResult
    {
        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        [DataMember(Name = "error_tagging")]
        [JsonProperty("error_tagging")]
        public string ErrorTagging { get; set; }

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long? Id { get; set; }

        [DataMember(Name = "succeed")]
        [JsonProperty("succeed")]
        public bool? Succeed { get; set; }
    }


    /// <summary>
    /// Has no serializer attributes, so any mapping depends on the property names as written,
    /// including the underscores in Status_Code and Error_Code.
    /// </summary>
    public class PostingError
    {
        public String Message { get; set; }
        public int Status_Code { get; set; }
        public int Error_Code { get; set; }
        public String Error { get; set; }
    }
}
