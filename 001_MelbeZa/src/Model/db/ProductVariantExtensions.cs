/*
 * Persists ProductVariant rows in SQLite, passing the variant itself as the source for every
 * @-named SQL parameter. Save inserts a row under the variant's own Id, ExistsInDb counts rows
 * with that Id, Update rewrites every column but Id, UpdateStockQty touches only the two stock
 * columns, and Delete removes by Id. Every call except Save keys its WHERE clause on Id, so Id
 * must be set before use.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    public static class ProductVariantExtensions
    {
        public static long Save(this ProductVariant productVariant, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO ProductVariant (Id, ProductId, StoreId, Name, SKU, CurrencyId, MarketPrice, SellPrice, LoyaltyPoints, TrackInventory, StockQty, HoldQty, LowStockAlert, Serials, Weight, PhotoUrl, ViewOrder, Extra, Active)
                VALUES (@Id, @ProductId, @StoreId, @Name, @SKU, @CurrencyId, @MarketPrice, @SellPrice, @LoyaltyPoints, @TrackInventory, @StockQty, @HoldQty, @LowStockAlert, @Serials, @Weight, @PhotoUrl, @ViewOrder, @Extra, @Active)", productVariant);

            // The connection's most recent inserted rowid, not read back from productVariant.Id.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this ProductVariant productVariant, SQLiteConnection connection)
        {
            var data = connection.Query<dynamic>("SELECT COUNT(1) as 'Count' FROM ProductVariant WHERE Id = @Id", new { productVariant.Id });
            // COUNT(1) always returns exactly one row, so First finds a row even on no match,
            // giving 0 when no variant has this Id.
            return (int)data.First().Count > 0;
        }

        public static void UpdateStockQty(this ProductVariant productVariant, SQLiteConnection connection)
        {
            // Writes only StockQty and HoldQty, leaving price, name and every other column as
            // stored, so stock can change without resending the rest of the variant.
            connection.ExecuteNonQuery(@"
                UPDATE ProductVariant
                SET
                StockQty = @StockQty, HoldQty = @HoldQty
                WHERE Id = @Id", productVariant);
        }

        public static void Update(this ProductVariant productVariant, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE ProductVariant
                SET
                StoreId = @StoreId, ProductId = @ProductId, Name = @Name, SKU = @SKU, CurrencyId = @CurrencyId, MarketPrice = @MarketPrice, SellPrice = @SellPrice, LoyaltyPoints = @LoyaltyPoints, TrackInventory = @TrackInventory, StockQty = @StockQty, HoldQty = @HoldQty, LowStockAlert = @LowStockAlert, Serials = @Serials, Weight = @Weight, PhotoUrl = @PhotoUrl, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", productVariant);
        }

        public static void Delete(this ProductVariant productVariant, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM ProductVariant WHERE Id = @Id", productVariant);
        }
    }
}
