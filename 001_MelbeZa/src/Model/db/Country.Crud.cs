/*
 * Extension methods that insert, count, update and delete Country rows on a SQLite connection,
 * passing the Country object as the source of the named parameters and matching rows on its string
 * Id.
 */
using Dapper;
using MelbeZa.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace MelbeZa.Model.db
{
    public static class CountryExtensions
    {
        /// <summary>
        /// Unlike the City and ProductGroup Save methods, this one returns the object's own Id, not
        /// the connection's last rowid.
        /// </summary>
        public static string Save(this Country country, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO Country (
                    Id,
                    Name,
                    ViewOrder,
                    Active
                )
                VALUES (
                    @Id,
                    @Name,
                    @ViewOrder,
                    @Active
                )",
                country);

            return country.Id;
        }

        public static bool ExistsInDb(this Country country, System.Data.SQLite.SQLiteConnection connection)
        {
            // The Id is bound as a parameter through an anonymous object; COUNT(1) always gives
            // one row, so First does not fail.
            var value = connection
                .Query("SELECT COUNT(1) as 'Count' FROM Country WHERE Id = @Id", new { country.Id })
                .First().Count;

            return (int)value > 0;
        }

        public static void Update(this Country country, System.Data.SQLite.SQLiteConnection connection)
        {
            // Id is only the match key and is never changed; with no matching row, nothing is
            // updated.
            connection.ExecuteNonQuery(@"
                UPDATE Country
                SET
                Name = @Name,
                ViewOrder = @ViewOrder,
                Active = @Active
                WHERE Id = @Id",
                    country
            );
        }

        public static void Delete(this Country country, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                "DELETE FROM Country WHERE Id = @Id",
                country
            );
        }
    }
}
