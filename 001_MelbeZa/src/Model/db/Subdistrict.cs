/*
 * Holds a subdistrict record belonging to a city through its int CityId, exchanged as JSON and
 * stored in the Subdistrict table. The extension methods insert, test for, update and delete a
 * subdistrict by Id on a connection the caller supplies, taking each @ value from the matching
 * property. ViewOrder maps a missing view_order to 0.
 */
using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class Subdistrict
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public int Id { get; set; }

        [DataMember(Name = "city_id")]
        [JsonProperty("city_id")]
        public int CityId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Attributed private field, so under [DataContract] view_order serializes through it
        /// rather than through ViewOrder.
        /// </summary>
        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        private int? viewOrder;

        public int ViewOrder
        {
            get { return viewOrder.HasValue ? viewOrder.GetValueOrDefault() : 0; }
            set { this.viewOrder = value; }
        }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }
    }

    public static class SubdistrictExtensions
    {
        public static long Save(this Subdistrict subdistrict, SQLiteConnection connection)
        {
            
            // The Id is inserted as given, and @ViewOrder binds the property, so an absent
            // view_order is stored as 0.
            connection.ExecuteNonQuery(@"
                INSERT INTO Subdistrict (Id, CityId, Name, ViewOrder, Active)
                VALUES (@Id, @CityId, @Name, @ViewOrder, @Active)", subdistrict);

            // The rowid of the newest insert on this connection, returned as long although Id is
            // an int.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this Subdistrict subdistrict, SQLiteConnection connection)
        {
            // The COUNT query yields one row even for an unknown Id, so First() never runs out of
            // rows.
            var exists = connection.Query("SELECT COUNT(1) as 'Count' FROM Subdistrict WHERE Id = @Id", new { subdistrict.Id });
            return (int)exists.First().Count > 0;
        }

        public static void Update(this Subdistrict subdistrict, SQLiteConnection connection)
        {
            
            // Matches on Id, which is never rewritten; moving a subdistrict to another city only
            // needs CityId changed before the call.
            connection.ExecuteNonQuery(@"
                UPDATE Subdistrict
                SET
                Name = @Name, CityId = @CityId, ViewOrder = @ViewOrder, Active = @Active
                WHERE Id = @Id", subdistrict);
        }

        public static void Delete(this Subdistrict subdistrict, SQLiteConnection connection)
        {
            // Only Id is read from the object, and an Id not in the table deletes nothing.
            connection.ExecuteNonQuery("DELETE FROM Subdistrict WHERE Id = @Id", subdistrict);
        }
    }
}
