/*
 * Holds an income or expense transaction type that is exchanged as JSON and stored in the
 * InExTransType table. The extension methods insert, test for, update and delete a record by Id on
 * a connection the caller supplies, drawing each @ value from the matching property. ViewOrder
 * maps a missing view_order to 0.
 */
using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class InExTransType
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Under [DataContract] only attributed members serialize, so view_order travels through
        /// this private field, while the unattributed ViewOrder property wraps it.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private int? viewOrder;

        public int ViewOrder
        {
            get { return viewOrder.HasValue ? viewOrder.GetValueOrDefault() : 0; }
            set { this.viewOrder = value; }
        }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }
    }

    public static class InExTransTypeExtensions
    {
        public static long Save(this InExTransType inExTransType, SQLiteConnection connection)
        {
            
            // @ViewOrder binds the public property, so a record that arrived without view_order is
            // stored with 0.
            connection.ExecuteNonQuery(@"
                INSERT INTO InExTransType (Id, StoreId, Name, Type, ViewOrder, Extra, Active)
                VALUES (@Id, @StoreId, @Name, @Type, @ViewOrder, @Extra, @Active)", inExTransType);

            // The rowid of the newest insert on this connection, so it must be read before another
            // insert runs on it.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this InExTransType inExTransType, SQLiteConnection connection)
        {
            // The aggregate returns one row even when no Id matches, giving Count 0, so First()
            // always has a row to read.
            var exists = connection.Query("SELECT COUNT(1) as 'Count' FROM InExTransType WHERE Id = @Id", new { inExTransType.Id });
            return (int)exists.First().Count > 0;
        }

        public static void Update(this InExTransType inExTransType, SQLiteConnection connection)
        {
            
            // Unlike the voucher update, this one also rewrites StoreId. A missing Id changes no
            // rows and raises no error.
            connection.ExecuteNonQuery(@"
                UPDATE InExTransType
                SET
                StoreId = @StoreId, Name = @Name, Type = @Type, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", inExTransType);
        }

        public static void Delete(this InExTransType inExTransType, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM InExTransType WHERE Id = @Id", inExTransType);
        }
    }
}
