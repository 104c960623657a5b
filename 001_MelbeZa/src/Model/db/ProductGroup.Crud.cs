/*
 * Extension methods that insert, count, update and delete ProductGroup rows on a SQLite
 * connection, passing the ProductGroup object as the source of the named parameters. Save writes
 * the object's own Id, and Update and Delete match on it. Because ParentId and ViewOrder are read
 * through getters that turn null into 0, a group with no parent or order is stored as 0, not NULL.
 */
using Dapper;
using MelbeZa.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data.SQLite;

namespace MelbeZa.Model.db
{
    public static class ProductGroupExtensions
    {
        public static long Save(this ProductGroup productGroup, System.Data.SQLite.SQLiteConnection connection)
        {
            // All seven columns are written, including the caller-supplied Id.
            connection.ExecuteNonQuery(@"
                INSERT INTO ProductGroup (
                    Id,
                    StoreId,
                    Name,
                    ParentId,
                    ViewOrder,
                    Extra,
                    Active
                )
                VALUES (
                    @Id,
                    @StoreId,
                    @Name,
                    @ParentId,
                    @ViewOrder,
                    @Extra,
                    @Active
                )",
                productGroup);

            // Returns the rowid SQLite gave the inserted row on this connection, not the object's
            // Id.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this ProductGroup productGroup, System.Data.SQLite.SQLiteConnection connection)
        {
            // The Id is written into the SQL text as a quoted literal; COUNT(1) always returns one
            // row, so First does not fail.
            var value = connection
                .Query(string.Format("SELECT COUNT(1) as 'Count' FROM ProductGroup WHERE Id = '{0}'", productGroup.Id))
                .First().Count;

            return (int)value > 0;
        }

        public static void Update(this ProductGroup productGroup, System.Data.SQLite.SQLiteConnection connection)
        {
            // Overwrites every column but Id; if no row has the Id, nothing changes.
            connection.ExecuteNonQuery(@"
                UPDATE ProductGroup
                SET
                StoreId = @StoreId, Name = @Name, ParentId = @ParentId,ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id",
                    productGroup
            );
        }

        public static void Delete(this ProductGroup productGroup, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                "DELETE FROM ProductGroup WHERE Id = @Id",
                productGroup
            );
        }
    }
}
