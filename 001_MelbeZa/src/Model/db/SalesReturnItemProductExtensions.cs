/*
 * Adds extension methods that store a SalesReturnItemProduct in SQLite's SalesReturnItemProduct
 * table: insert, existence check, update and delete, with every row matched by its Id column. Each
 * statement passes the item itself as the source of its @-named values.
 */
using System.Linq;
using Dapper;
using MelbeZa.Data;
using MelbeZa.Helper;
using Newtonsoft.Json;
using System.Data.SQLite;

namespace MelbeZa.Model.db
{
    public static class SalesReturnItemProductExtensions
    {
        /// <summary>
        /// Inserts the row every time without checking whether it exists. The return value is the
        /// connection's last inserted rowid, not the item's Id.
        /// </summary>
        public static long Save(this SalesReturnItemProduct salesReturnItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                @"
                INSERT INTO SalesReturnItemProduct (Id, DbId, StoreId, SalesReturnItemId, ProductId, ProductVariantId, ProductGroupId, ItemName, ItemVariantName, ItemPhotoUrl, SerialNo, Qty, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesReturnItemId, @ProductId, @ProductVariantId, @ProductGroupId, @ItemName, @ItemVariantName, @ItemPhotoUrl, @SerialNo, @Qty, @Extra, @Deleted, @CreatedAt, @UpdatedAt)",
                salesReturnItemProduct);
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesReturnItemProduct salesReturnItemProduct, SQLiteConnection connection)
        {
            // Counts the rows with this Id, so the result is true when one or more rows match.
            var count = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesReturnItemProduct WHERE Id = @Id", new { Id = salesReturnItemProduct.Id }).First();
            return (int)count.Count > 0;
        }

        /// <summary>
        /// Overwrites every column except Id and CreatedAt for the row with this Id; when no row
        /// matches, nothing changes.
        /// </summary>
        public static void Update(this SalesReturnItemProduct salesReturnItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                @"
                UPDATE SalesReturnItemProduct
                SET DbId = @DbId, StoreId = @StoreId, SalesReturnItemId = @SalesReturnItemId, ProductId = @ProductId, ProductVariantId = @ProductVariantId, ProductGroupId = @ProductGroupId, ItemName = @ItemName, ItemVariantName = @ItemVariantName, ItemPhotoUrl = @ItemPhotoUrl, SerialNo = @SerialNo, Qty = @Qty, 
                Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id",
                salesReturnItemProduct
                );
        }

        /// <summary>
        /// Removes the row outright; this is separate from setting the Deleted column through
        /// Update.
        /// </summary>
        public static void Delete(this SalesReturnItemProduct salesReturnItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                @"DELETE FROM SalesReturnItemProduct WHERE Id = @Id",
                salesReturnItemProduct);
        }
    }
}
