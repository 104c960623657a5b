using System.Linq;
using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Runtime.Serialization;

using MelbeZa.Data;



namespace MelbeZa.Model.db
{
    /// <summary>
    /// Shape of the JSON kept in SalesOrderItemProduct.Extra. The key names must stay as they are
    /// to read rows already stored.
    /// </summary>
    public class SalesOrderItemProductExtra
    {
        [DataMember(Name = "additional_price")]
        [JsonProperty("additional_price")]
        public decimal AdditionalPrice { get; set; }


        [DataMember(Name = "uom")]
        [JsonProperty("uom")]
        public UomExtraCombo Uom { get; set; }

        [DataMember(Name = "completed_qty")]
        [JsonProperty("completed_qty")]
        public int CompletedQty { get; set; }

        public SalesOrderItemProductExtra()
        {

        }
    }
    public static class SalesOrderItemProductExtensions
    {
        /// <summary>
        /// Inserts with the caller's Id. The return value is SQLite's last rowid on this
        /// connection, not that Id.
        /// </summary>
        public static long Save(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {            
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesOrderItemProduct (Id, DbId, StoreId, SalesOrderItemId, ProductId, ProductVariantId, ProductGroupId, ItemName, ItemVariantName, ItemPhotoUrl, SerialNo, Qty, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesOrderItemId, @ProductId, @ProductVariantId, @ProductGroupId, @ItemName, @ItemVariantName, @ItemPhotoUrl, @SerialNo, @Qty, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", salesOrderItemProduct);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesOrderItemProduct WHERE Id = @Id", new { salesOrderItemProduct.Id });
            // SQLite's COUNT comes back as a long, and this cast unboxes it. COUNT always returns
            // one row, so First() cannot fail.
            return (int)result.First().Count > 0;
        }

         /// <summary>
         /// Rewrites all columns except CreatedAt. Setting Deleted to true here is a soft delete,
         /// while Delete below removes the row entirely.
         /// </summary>
         public static void Update(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrderItemProduct
                SET DbId = @DbId, StoreId =  @StoreId, SalesOrderItemId = @SalesOrderItemId, ProductId = @ProductId, ProductVariantId = @ProductVariantId, ProductGroupId = @ProductGroupId, 
                ItemName = @ItemName, ItemVariantName = @ItemVariantName, ItemPhotoUrl = @ItemPhotoUrl, SerialNo = @SerialNo, Qty = @Qty, 
                Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesOrderItemProduct);
        }

        public static void Delete(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesOrderItemProduct WHERE Id = @Id", salesOrderItemProduct);
        }
    }
}
