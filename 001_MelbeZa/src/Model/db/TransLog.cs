using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// One entry of the audit trail of an object (an order): who did what and when. ObjectType
    /// holds a TransLogObjectType, ActionType a TransLogActionType name.
    /// </summary>
    public class TransLog
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "object_type")]
        [JsonProperty("object_type")]
        public int ObjectType { get; set; }

        [DataMember(Name = "object_id")]
        [JsonProperty("object_id")]
        public string ObjectId { get; set; }

        [DataMember(Name = "object_ref")]
        [JsonProperty("object_ref")]
        public string ObjectRef { get; set; }

        [DataMember(Name = "action_type")]
        [JsonProperty("action_type")]
        public string ActionType { get; set; }

        [DataMember(Name = "action_time")]
        [JsonProperty("action_time")]
        public DateTime ActionTime { get; set; }

        [DataMember(Name = "action_by_id")]
        [JsonProperty("action_by_id")]
        public long ActionById { get; set; }

        [DataMember(Name = "action_by_name")]
        [JsonProperty("action_by_name")]
        public string ActionByName { get; set; }

        [DataMember(Name = "action")]
        [JsonProperty("action")]
        public string Action { get; set; }

        [DataMember(Name = "reason")]
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// A TransLog as it is posted with its order. An item entry carries the TransLogObjectId JSON
    /// that its Action ends with (after " --") in Extra.
    /// </summary>
    public class TransLogPosting
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [JsonProperty("object_type")]
        public int ObjectType { get; set; }

        [JsonProperty("object_id")]
        public string ObjectId { get; set; }

        [JsonProperty("object_ref")]
        public string ObjectRef { get; set; }

        [JsonProperty("action_type")]
        public string ActionType { get; set; }

        [JsonProperty("action_time")]
        public DateTime ActionTime { get; set; }

        [JsonProperty("action_by_id")]
        public long ActionById { get; set; }

        [JsonProperty("action_by_name")]
        public string ActionByName { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("extra")]
        public string Extra { get; set; }

        [JsonIgnore]
        public bool IsItem { get; set; }

        public static List<TransLogPosting> FromTransLog(IEnumerable<TransLog> transLogs, bool isItem)
        {
            var list = new List<TransLogPosting>();
            if (transLogs == null)
                return list;

            foreach (var log in transLogs)
            {
                var action = log.Action;
                string extra = null;
                int at = action == null ? -1 : action.LastIndexOf(" --", StringComparison.Ordinal);
                if (isItem && at >= 0)
                {
                    extra = action.Substring(at + 3);
                    action = action.Substring(0, at);
                }

                list.Add(new TransLogPosting
                {
                    Id = log.Id,
                    StoreId = log.StoreId,
                    ObjectType = log.ObjectType,
                    ObjectId = log.ObjectId,
                    ObjectRef = log.ObjectRef,
                    ActionType = log.ActionType,
                    ActionTime = log.ActionTime,
                    ActionById = log.ActionById,
                    ActionByName = log.ActionByName,
                    Action = action,
                    Reason = log.Reason,
                    Extra = extra,
                    IsItem = isItem
                });
            }
            return list;
        }
    }

    public static class TransLogExtensions
    {
        public static long Save(this TransLog transLog, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO TransLog (Id, StoreId, ObjectType, ObjectId, ObjectRef, ActionType, ActionTime, ActionById, ActionByName, Action, Reason)
                VALUES (@Id, @StoreId, @ObjectType, @ObjectId, @ObjectRef, @ActionType, @ActionTime, @ActionById, @ActionByName, @Action, @Reason)", transLog);

            return connection.LastInsertRowId;
        }

        /// <summary>
        /// Writes only ObjectRef, as when an order gets its number after its entries were logged.
        /// </summary>
        public static void UpdateObjectRef(this TransLog transLog, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("UPDATE TransLog SET ObjectRef = @ObjectRef WHERE Id = @Id", transLog);
        }
    }
}
