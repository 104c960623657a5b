/*
 * Defines RestoLayout, a named grid of Cols by Rows that lists its RestoLayoutItem entries. It
 * also provides extension methods that save, look up, update and delete the layout's row in the
 * SQLite RestoLayout table. The SQL touches only the layout's scalar columns. These statements do
 * not write Items; item rows go through RestoLayoutItemExtensions.
 */
using Dapper;
using MelbeZa.Data;
using MelbeZa.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using MelbeZa.Helper;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class RestoLayout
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

        [DataMember(Name = "cols")]
        [JsonProperty("cols")]
        public int Cols { get; set; }

        [DataMember(Name = "rows")]
        [JsonProperty("rows")]
        public int Rows { get; set; }

        /// <summary>
        /// Nullable backing field for the serialized view_order; ViewOrder reads 0 when it is null.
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

        [DataMember(Name = "items")]
        [JsonProperty("items")]
        public List<RestoLayoutItem> Items { get; set; }

        /// <summary>
        /// Not serialized, since it has no DataMember or JsonProperty attribute. A null Name yields
        /// an empty string instead of being passed to Utility.GetFirstTwoChars.
        /// </summary>
        public string IconContent
        {
            get
            {
                if (this.Name == null)
                {
                    return "";
                }

                return Utility.GetFirstTwoChars(this.Name);
            }
        }
    }

    public static class RestoLayoutExtensions
    {
        /// <summary>
        /// The caller's Id is inserted explicitly. The returned value is the connection's last
        /// inserted rowid, read right after the insert.
        /// </summary>
        public static long Save(this RestoLayout restoLayout, SQLiteConnection connection)
        {

            connection.ExecuteNonQuery(@"
                INSERT INTO RestoLayout (Id, StoreId, Name, Cols, Rows, ViewOrder, Extra, Active)
                VALUES (@Id, @StoreId, @Name, @Cols, @Rows, @ViewOrder, @Extra, @Active)", restoLayout);
            return connection.LastInsertRowId;
        }

        /// <summary>
        /// Returns true when a row with this Id is present, which lets a caller choose Update over
        /// Save.
        /// </summary>
        public static bool ExistsInDb(this RestoLayout restoLayout, SQLiteConnection connection)
        {
            var count = connection.Query("SELECT COUNT(1) as 'Count' FROM RestoLayout WHERE Id = @Id", new { restoLayout.Id });
            return (int)count.First().Count > 0;
        }

        /// <summary>
        /// Overwrites every scalar column except Id. Child items in Items keep their own rows and
        /// are untouched.
        /// </summary>
        public static void Update(this RestoLayout restoLayout, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE RestoLayout
                SET
                StoreId = @StoreId, Name = @Name, Cols = @Cols, Rows = @Rows, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", restoLayout);
        }

        public static void Delete(this RestoLayout restoLayout, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"DELETE FROM RestoLayout WHERE Id = @Id", restoLayout);
        }
    }
}
