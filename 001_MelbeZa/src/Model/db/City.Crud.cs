/*
 * Extension methods that insert, count, update and delete City rows on a SQLite connection,
 * passing the City object as the source of the named parameters. Save inserts the Id held by the
 * object rather than letting the database pick one, and Update and Delete match on that same Id.
 */
using Dapper;
using MelbeZa.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data.SQLite;

namespace MelbeZa.Model.db
{
    public static class CityExtensions
    {
        public static long Save(this City city, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO City (
                    Id,
                    StateId,
                    Name,
                    ViewOrder,
                    Active
                )
                VALUES (
                    @Id,
                    @StateId,
                    @Name,
                    @ViewOrder,
                    @Active
                )",
                city);

            // Returns the rowid SQLite gave the inserted row on this connection, not City.Id read
            // back from the object.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this City city, System.Data.SQLite.SQLiteConnection connection)
        {
            // The untyped Query yields dynamic rows; COUNT(1) always returns exactly one row, so
            // First does not fail even when nothing matches.
            var value = connection
                .Query(string.Format("SELECT COUNT(1) as 'Count' FROM City WHERE Id = '{0}'", city.Id))
                .First().Count;

            // Any count above zero means at least one row has this Id.
            return (int)value > 0;
        }

        public static void Update(this City city, System.Data.SQLite.SQLiteConnection connection)
        {
            // Every column except Id is overwritten from the object; if no row has this Id,
            // nothing changes.
            connection.ExecuteNonQuery(@"
                UPDATE City
                SET
                Name = @Name,
                StateId = @StateId,
                ViewOrder = @ViewOrder,
                Active = @Active
                WHERE Id = @Id",
                    city
            );
        }

        public static void Delete(this City city, System.Data.SQLite.SQLiteConnection connection)
        {
            // Only the Id is read from the object.
            connection.ExecuteNonQuery(
                "DELETE FROM City WHERE Id = @Id",
                city
            );
        }
    }
}
