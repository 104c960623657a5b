/*
 * Stores SalesReturnItemAddOn rows in SQLite, binding each @ parameter to the same-named property
 * of the add-on. Rows are matched by the string Id. ExistsInDb lets a caller choose between Save
 * for a new row and Update for an existing one.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    public static class SalesReturnItemAddOnExtensions
    {
        #region Save

        /// <summary>
        /// Inserts without checking for an existing Id. It returns SQLite's last inserted rowid on
        /// this connection, not the string Id.
        /// </summary>
        public static long Save(this SalesReturnItemAddOn salesReturnItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesReturnItemAddOn (Id, DbId, StoreId, SalesReturnItemId, ProductAddonId, ProductId, Name, Price, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesReturnItemId, @ProductAddonId, @ProductId, @Name, @Price, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", salesReturnItemAddOn);

            return connection.LastInsertRowId;
        }

        #endregion Save

        #region ExistsInDb

        public static bool ExistsInDb(this SalesReturnItemAddOn salesReturnItemAddOn, SQLiteConnection connection)
        {
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesReturnItemAddOn WHERE Id = @Id", new { Id = salesReturnItemAddOn.Id });
            // COUNT(1) always returns one row, so First has a result, and any count above zero
            // means the Id exists.
            return (int)result.First().Count > 0;
        }

        #endregion ExistsInDb

        #region Update

        /// <summary>
        /// Rewrites every column except Id and CreatedAt, so the creation time stays as first
        /// saved.
        /// </summary>
        public static void Update(this SalesReturnItemAddOn salesReturnItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturnItemAddOn
                SET DbId = @DbId, StoreId = @StoreId, SalesReturnItemId = @SalesReturnItemId, ProductAddonId = @ProductAddonId, ProductId = @ProductId, Name = @Name, Price = @Price, Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesReturnItemAddOn);
        }

        #endregion Update

        #region Delete

        /// <summary>
        /// Removes the row with a matching Id, and an Id with no row leaves the table unchanged.
        /// </summary>
        public static void Delete(this SalesReturnItemAddOn salesReturnItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesReturnItemAddOn WHERE Id = @Id", salesReturnItemAddOn);
        }

        #endregion Delete
    }
}
