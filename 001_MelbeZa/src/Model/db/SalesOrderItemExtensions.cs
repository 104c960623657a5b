/*
 * Stores SalesOrderItem rows in SQLite by binding the item's own properties to named SQL
 * parameters on a connection the caller supplies. Save inserts every column including Id. Update
 * rewrites all columns except Id and CreatedAt. SoftDelete writes only the deletion flag and
 * timestamp. All of them key on Id, and ExistsInDb reports whether a row with that Id is present,
 * which separates the insert case from the update case.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db {
    public static class SalesOrderItemExtensions {

        /// <summary>
        /// Id comes from the item rather than being generated, so the returned value is SQLite's
        /// rowid for the new row, read from the same connection straight after the insert.
        /// </summary>
        public static long Save(this SalesOrderItem SalesOrderItem, SQLiteConnection connection) {
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesOrderItem (Id, DbId, StoreId, SalesOrderId, ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName, ItemPhotoUrl, 
                SerialNo, OriginalPrice, Price, AddonPrice, Weight, Qty, DiscountRate, DiscountAmount, Amount, TotalWeight, LoyaltyPoints, TotalLoyaltyPoints, RefundedQty, Note, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesOrderId, @ProductGroupId, @ProductId, @ProductVariantId, @ProductComboId, @ItemName, @ItemVariantName, @ItemPhotoUrl, 
                @SerialNo, @OriginalPrice, @Price, @AddonPrice, @Weight, @Qty, @DiscountRate, @DiscountAmount, @Amount, @TotalWeight, @LoyaltyPoints, @TotalLoyaltyPoints, @RefundedQty, @Note, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", SalesOrderItem);
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesOrderItem SalesOrderItem, SQLiteConnection connection) {
            // Matches on Id alone, so a row whose Deleted flag is set still counts as present.
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM SalesOrderItem WHERE Id = @Id", new { SalesOrderItem.Id }).First().Count > 0;
        }

        /// <summary>
        /// CreatedAt is left out of the SET list, so the original creation time survives; an Id
        /// with no stored row matches nothing.
        /// </summary>
        public static void Update(this SalesOrderItem SalesOrderItem, SQLiteConnection connection) {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrderItem
                SET DbId = @DbId, StoreId =  @StoreId, SalesOrderId = @SalesOrderId, ProductGroupId = @ProductGroupId, ProductId = @ProductId, ProductVariantId = @ProductVariantId, ProductComboId = @ProductComboId, ItemName = @ItemName, ItemVariantName = @ItemVariantName, ItemPhotoUrl = @ItemPhotoUrl, 
                SerialNo = @SerialNo, OriginalPrice = @OriginalPrice, Price = @Price, AddOnPrice = @AddonPrice, Weight = @Weight, Qty = @Qty, DiscountRate = @DiscountRate, DiscountAmount = @DiscountAmount, Amount = @Amount, TotalWeight = @TotalWeight, LoyaltyPoints = @LoyaltyPoints, TotalLoyaltyPoints = @TotalLoyaltyPoints, 
                RefundedQty = @RefundedQty, Note =  @Note, Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", SalesOrderItem);
        }

        /// <summary>
        /// Does not set Deleted or UpdatedAt itself; the caller puts both on the item before
        /// calling, and the row stays in the table.
        /// </summary>
        public static void SoftDelete(this SalesOrderItem SalesOrderItem, SQLiteConnection connection) {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrderItem
                SET Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", SalesOrderItem);
        }
    }
}
