/*
 * Follows the same pattern for SalesReturnItem rows: parameters bind to the item's properties,
 * rows are matched by the string Id, and ExistsInDb decides between Save and Update. Only the
 * item's scalar columns are written. The ReturnItemProducts and ReturnItemAddons lists are not
 * stored by these statements, and add-on rows go through SalesReturnItemAddOnExtensions instead.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    public static class SalesReturnItemExtensions
    {
        #region Save

        public static long Save(this SalesReturnItem SalesReturnItem, SQLiteConnection connection)
        {
            // The AddOnPrice column takes @AddonPrice, which is the property's spelling.
            // AddonPrice is stored as it stands, so CalculateAddOnPrice has to run first if the
            // add-ons changed.
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesReturnItem (Id, DbId, StoreId, SalesReturnId, OrderItemId, ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName, ItemPhotoUrl, 
                SerialNo, Price, AddOnPrice, Qty, MaxQty, DiscountRate, DiscountAmount, Amount, LoyaltyPoints, TotalLoyaltyPoints, Reason, Note, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesReturnId, @OrderItemId, @ProductGroupId, @ProductId, @ProductVariantId, @ProductComboId, @ItemName, @ItemVariantName, @ItemPhotoUrl, 
                @SerialNo, @Price, @AddonPrice, @Qty, @MaxQty, @DiscountRate, @DiscountAmount, @Amount, @LoyaltyPoints, @TotalLoyaltyPoints, @Reason, @Note, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", SalesReturnItem);

            // This is the SQLite rowid of the insert, not the item's string Id.
            return connection.LastInsertRowId;
        }

        #endregion Save

        #region ExistsInDb

        public static bool ExistsInDb(this SalesReturnItem SalesReturnItem, SQLiteConnection connection)
        {
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesReturnItem WHERE Id = @Id", new { Id = SalesReturnItem.Id });
            // COUNT returns a single row, and a count above zero means the Id is present.
            return (int)result.First().Count > 0;
        }

        #endregion ExistsInDb

        #region Update

        /// <summary>
        /// Every column except Id and CreatedAt is overwritten, including Deleted and AddOnPrice.
        /// </summary>
        public static void Update(this SalesReturnItem SalesReturnItem, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturnItem
                SET DbId = @DbId, StoreId = @StoreId, SalesReturnId = @SalesReturnId, OrderItemId = @OrderItemId, ProductGroupId = @ProductGroupId, ProductId = @ProductId, ProductVariantId =  @ProductVariantId, ProductComboId = @ProductComboId, ItemName = @ItemName, ItemVariantName = @ItemVariantName, ItemPhotoUrl = @ItemPhotoUrl, 
                SerialNo = @SerialNo, Price = @Price, AddOnPrice = @AddonPrice, Qty = @Qty, MaxQty = @MaxQty, DiscountRate = @DiscountRate, DiscountAmount = @DiscountAmount, Amount =  @Amount, LoyaltyPoints = @LoyaltyPoints, TotalLoyaltyPoints =  @TotalLoyaltyPoints, Reason = @Reason, Note = @Note, Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", SalesReturnItem);
        }

        #endregion Update

        #region Delete

        public static void Delete(this SalesReturnItem SalesReturnItem, SQLiteConnection connection)
        {
            // Deletes only the item row, and its rows in SalesReturnItemAddOn are left untouched
            // by this statement.
            connection.ExecuteNonQuery("DELETE FROM SalesReturnItem WHERE Id = @Id", SalesReturnItem);
        }

        #endregion Delete
    }
}
