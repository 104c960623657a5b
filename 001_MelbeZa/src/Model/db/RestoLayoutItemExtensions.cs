/*
 * Defines RestoLayoutItem, one object placed at a Col and Row cell of a RestoLayout and linked to
 * it by RestoLayoutId. The file also holds RestoLayoutItemExtra and the SQLite persistence
 * extensions for the RestoLayoutItem table. Save inserts a full row with the caller's Id, and
 * Update rewrites every column except Id. ExistsInDb counts rows with that Id, and Delete removes
 * the row.
 */
using Dapper;
using MelbeZa.Data;
using MelbeZa.Model;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class RestoLayoutItem
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "resto_layout_id")]
        [JsonProperty("resto_layout_id")]
        public long RestoLayoutId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "object_type")]
        [JsonProperty("object_type")]
        public string ObjectType { get; set; }

        [DataMember(Name = "col")]
        [JsonProperty("col")]
        public int Col { get; set; }

        [DataMember(Name = "row")]
        [JsonProperty("row")]
        public int Row { get; set; }

        /// <summary>
        /// HasOrder, TotalGuest, IsBlocked and BlockedReason are plain values stored by Save and
        /// Update, and nothing here keeps them consistent with each other.
        /// </summary>
        [DataMember(Name = "has_order")]
        [JsonProperty("has_order")]
        public Boolean HasOrder { get; set; }

        [DataMember(Name = "total_guest")]
        [JsonProperty("total_guest")]
        public int TotalGuest { get; set; }

        [DataMember(Name = "is_blocked")]
        [JsonProperty("is_blocked")]
        public Boolean IsBlocked { get; set; }

        [DataMember(Name = "blocked_reason")]
        [JsonProperty("blocked_reason")]
        public String BlockedReason { get; set; }

        /// <summary>
        /// This private nullable field holds the serialized view order, and a missing value reads
        /// as 0 through ViewOrder.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private int? viewOrder;
        public int ViewOrder { get { return viewOrder ?? 0; } set { viewOrder = value; } }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public Boolean Active { get; set; }
    }

    /// <summary>
    /// Carries no [DataContract], so Json.NET maps Duration by its JsonProperty name. Duration
    /// stays as text and is not parsed here.
    /// </summary>
    public class RestoLayoutItemExtra
    {
        [DataMember(Name = "duration")]
        [JsonProperty("duration")] 
        public string Duration { get; set; }
    }

    public static class RestoLayoutItemExtensions
    {
        /// <summary>
        /// The column list puts StoreId before RestoLayoutId. Each name in the VALUES list must
        /// stay in the same position as its column, or values land in the wrong fields.
        /// </summary>
        public static long Save(this RestoLayoutItem restoLayoutItem, SQLiteConnection connection)
        {

            connection.ExecuteNonQuery(@"
                INSERT INTO RestoLayoutItem (Id, StoreId, RestoLayoutId, Name, ObjectType, Col, Row, HasOrder, TotalGuest, IsBlocked, BlockedReason, ViewOrder, Extra, Active)
                VALUES (@Id, @StoreId, @RestoLayoutId, @Name, @ObjectType, @Col, @Row, @HasOrder, @TotalGuest, @IsBlocked, @BlockedReason, @ViewOrder, @Extra, @Active)", restoLayoutItem);
            return connection.LastInsertRowId;
        }

        /// <summary>
        /// An Id with no row gives a count of 0 and returns false.
        /// </summary>
        public static bool ExistsInDb(this RestoLayoutItem restoLayoutItem, SQLiteConnection connection)
        {
            var count = connection.Query("SELECT COUNT(1) as 'Count' FROM RestoLayoutItem WHERE Id = @Id", new { restoLayoutItem.Id });
            return (int)count.First().Count > 0;
        }

        /// <summary>
        /// Changing RestoLayoutId here moves the item to another layout, because the link is just
        /// this column.
        /// </summary>
        public static void Update(this RestoLayoutItem restoLayoutItem, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE RestoLayoutItem
                SET
                StoreId = @StoreId, RestoLayoutId = @RestoLayoutId, Name = @Name, ObjectType = @ObjectType, Col = @Col, Row = @Row, HasOrder = @HasOrder, TotalGuest = @TotalGuest, IsBlocked = @IsBlocked, BlockedReason = @BlockedReason, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", restoLayoutItem);
        }

        /// <summary>
        /// Deletes only this item's row by Id and leaves the parent layout row unaffected.
        /// </summary>
        public static void Delete(this RestoLayoutItem restoLayoutItem, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"DELETE FROM RestoLayoutItem WHERE Id = @Id", restoLayoutItem);
        }
    }
}
