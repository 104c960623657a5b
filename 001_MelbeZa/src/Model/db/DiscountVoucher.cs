using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Json and DataMember names match the service's snake_case fields; renaming a property is
    /// safe, changing the attribute name breaks the mapping.
    /// </summary>
    public class DiscountPromoBuyProductGroup
    {
        [DataMember(Name = "product_group_id")]
        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    public class DiscountPromoBuyProductCombo
    {
        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    public class DiscountPromoBuyBrand
    {
        [DataMember(Name = "brand_id")]
        [JsonProperty("brand_id")]
        public long BrandId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    public class DiscountPromoFreeProduct
    {
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "variant_id")]
        [JsonProperty("variant_id")]
        public long VariantId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    public static class DiscountVoucherExtensions
    {
        public static long Save(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
           
            // The insert writes Id explicitly, so the local row keeps the id the online service
            // assigned; inserting an Id that already exists fails on the primary key, so callers
            // check ExistsInDb first.
            connection.ExecuteNonQuery(@"
                INSERT INTO DiscountVoucher (Id, StoreId, Code, Title, ActiveDate, NoExpiry, ExpiryDate, MinOrderAmount, OncePerCustomer, DiscountAmount, DiscountRate, ShowInPOS, ValidForAllProducts, ValidForAllProductCombos, ValidForAllCustomers, ValidProductGroupIds, ValidProductIds, ValidProductComboIds, ValidCustomerTypeIds, ValidCustomerIds, Extra, Active)
                VALUES (@Id, @StoreId, @Code, @Title, @ActiveDate, @NoExpiry, @ExpiryDate, @MinOrderAmount, @OncePerCustomer, @DiscountAmount, @DiscountRate, @ShowInPOS, @ValidForAllProducts, @ValidForAllProductCombos, @ValidForAllCustomers, @ValidProductGroupIds, @ValidProductIds, @ValidProductComboIds, @ValidCustomerTypeIds, @ValidCustomerIds, @Extra, @Active)", discountVoucher);

            // With an explicit integer Id, this is normally that same Id; it reflects the last
            // insert on this connection, not necessarily this one if another insert ran in
            // between.
            return (long)connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
            // COUNT(1) always yields exactly one row, so First() never throws here even when no
            // voucher matches.
            var exists = connection.Query("SELECT COUNT(1) as 'Count' FROM DiscountVoucher WHERE Id = @Id", new { discountVoucher.Id });
            // The count comes back from SQLite as a 64-bit integer; the cast to int relies on it
            // unboxing to that type, and any count above zero means the Id is present.
            return (int)exists.First().Count > 0;
        }

        public static void Update(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
           
            // StoreId is not in the SET list, so an update never moves a voucher to another store;
            // only Id and StoreId survive from the stored row.
            connection.ExecuteNonQuery(@"
                UPDATE DiscountVoucher
                SET
                Code = @Code, Title = @Title, ActiveDate = @ActiveDate, NoExpiry = @NoExpiry, ExpiryDate = @ExpiryDate, MinOrderAmount = @MinOrderAmount, OncePerCustomer = @OncePerCustomer, DiscountAmount = @DiscountAmount, DiscountRate = @DiscountRate, ShowInPOS = @ShowInPOS, ValidForAllProducts = @ValidForAllProducts, ValidForAllProductCombos = @ValidForAllProductCombos, ValidForAllCustomers = @ValidForAllCustomers, ValidProductGroupIds = @ValidProductGroupIds, ValidProductIds = @ValidProductIds, ValidProductComboIds = @ValidProductComboIds, ValidCustomerTypeIds = @ValidCustomerTypeIds, ValidCustomerIds = @ValidCustomerIds, Extra = @Extra, Active = @Active
                WHERE Id = @Id", discountVoucher);
        }

        public static void Delete(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
            // Deleting an Id that is not stored affects no rows and raises no error.
            connection.ExecuteNonQuery("DELETE FROM DiscountVoucher WHERE Id = @Id", discountVoucher);
        }
    }
}
