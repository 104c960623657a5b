using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Insert, update, existence check and stock update for Product rows, keyed on Id.
    /// </summary>
    public static class ProductExtensions
    {
        public static long Save(this Product product, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO Product (Id, StoreId, Name, SKU, VariantLabel, ProductGroupId, ProductGroupName, CurrencyId, MarketPrice, SellPrice, POSSellPriceDynamic, LoyaltyPoints, TrackInventory, StockQty, HoldQty, LowStockAlert, IsPopular, HasVariant, HasAddOn, AddOns, Serials, PriceTiers, PredefinedOrderNotes, Favorite, OrderWithSerial, Weight, PhotoUrl, Extra, Active, Deleted)
                VALUES (@Id, @StoreId, @Name, @SKU, @VariantLabel, @ProductGroupId, @ProductGroupName, @CurrencyId, @MarketPrice, @SellPrice, @POSSellPriceDynamic, @LoyaltyPoints, @TrackInventory, @StockQty, @HoldQty, @LowStockAlert, @IsPopular, @HasVariant, @HasAddOn, @AddOns, @Serials, @PriceTiers, @PredefinedOrderNotes, @Favorite, @OrderWithSerial, @Weight, @PhotoUrl, @Extra, @Active, @Deleted)", product);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this Product product, SQLiteConnection connection)
        {
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM Product WHERE Id = @Id", new { product.Id }).First().Count > 0;
        }

        public static void Update(this Product product, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE Product
                SET StoreId = @StoreId, Name = @Name, SKU = @SKU, VariantLabel = @VariantLabel, ProductGroupId = @ProductGroupId, ProductGroupName = @ProductGroupName, CurrencyId = @CurrencyId, MarketPrice = @MarketPrice, SellPrice = @SellPrice, POSSellPriceDynamic = @POSSellPriceDynamic, LoyaltyPoints = @LoyaltyPoints, TrackInventory = @TrackInventory, StockQty = @StockQty, HoldQty = @HoldQty, LowStockAlert = @LowStockAlert, IsPopular = @IsPopular, HasVariant = @HasVariant, HasAddOn = @HasAddOn, AddOns = @AddOns, Serials = @Serials, PriceTiers = @PriceTiers, PredefinedOrderNotes = @PredefinedOrderNotes, Favorite = @Favorite, OrderWithSerial = @OrderWithSerial, Weight = @Weight, PhotoUrl = @PhotoUrl, Extra = @Extra, Active = @Active, Deleted = @Deleted
                WHERE Id = @Id", product);
        }

        /// <summary>
        /// Writes only StockQty and HoldQty, as ProductVariantExtensions.UpdateStockQty does.
        /// </summary>
        public static void UpdateStockQty(this Product product, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE Product
                SET StockQty = @StockQty, HoldQty = @HoldQty
                WHERE Id = @Id", product);
        }
    }
}
