/*
 * Holds a state record belonging to a country through CountryId, exchanged as JSON and stored in
 * the State table. The extension methods insert, test for, update and delete a state by its int Id
 * on a connection the caller supplies. ViewOrder maps a missing view_order to 0.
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
    public class State
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// A string, matching the string Id of Country.
        /// </summary>
        [DataMember(Name = "country_id")]
        [JsonProperty("country_id")]
        public string CountryId { get; set; }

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

    public static class StateExtensions
    {
        public static long Save(this State state, SQLiteConnection connection)
        {
            
            // The Id is inserted as given, and @ViewOrder binds the property, so an absent
            // view_order is stored as 0.
            connection.ExecuteNonQuery(@"
                INSERT INTO State (Id, CountryId, Name, ViewOrder, Active)
                VALUES (@Id, @CountryId, @Name, @ViewOrder, @Active)", state);

            // Returned as long even though State.Id is an int.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this State state, SQLiteConnection connection)
        {
            // The COUNT query yields one row even for an unknown Id, so First() never runs out of
            // rows.
            var exists = connection.Query("SELECT COUNT(1) as 'Count' FROM State WHERE Id = @Id", new { state.Id });
            return (int)exists.First().Count > 0;
        }

        public static void Update(this State state, SQLiteConnection connection)
        {
            
            // Only Id identifies the row and is never changed; a missing Id updates nothing.
            connection.ExecuteNonQuery(@"
                UPDATE State
                SET
                Name = @Name, CountryId = @CountryId, ViewOrder = @ViewOrder, Active = @Active
                WHERE Id = @Id", state);
        }

        public static void Delete(this State state, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM State WHERE Id = @Id", state);
        }
    }
}
