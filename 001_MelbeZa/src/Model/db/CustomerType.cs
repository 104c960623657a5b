using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// A customer type as synced from the server (customertype/sync).
    /// </summary>
    public class CustomerType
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

        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        public int ViewOrder { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    public static class CustomerTypeExtensions
    {
        public static long Save(this CustomerType customerType, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO CustomerType (Id, StoreId, Name, ViewOrder, Extra, Active)
                VALUES (@Id, @StoreId, @Name, @ViewOrder, @Extra, @Active)", customerType);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this CustomerType customerType, SQLiteConnection connection)
        {
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM CustomerType WHERE Id = @Id", new { customerType.Id }).First().Count > 0;
        }

        public static void Update(this CustomerType customerType, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE CustomerType
                SET StoreId = @StoreId, Name = @Name, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", customerType);
        }
    }
}
