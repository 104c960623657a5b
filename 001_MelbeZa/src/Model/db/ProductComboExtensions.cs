/*
 * Persists ProductCombo rows in a SQLite table, passing the combo itself as the source for every
 * @-named SQL parameter, so each @Name is filled from the same-named property. Save inserts under
 * the combo's own Id, ExistsInDb counts rows with that Id, and Update and Delete match on it, so
 * Id must be set before any of these calls.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    public static class ProductComboExtensions
    {
        public static long Save(this ProductCombo productCombo, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO ProductCombo (Id, StoreId, Name, SKU, CurrencyId, MarketPrice, SellPrice, SellPriceDynamic, LoyaltyPoints, Weight, Items, PhotoUrl, Extra, Active)
                VALUES (@Id, @StoreId, @Name, @SKU, @CurrencyId, @MarketPrice, @SellPrice, @SellPriceDynamic, @LoyaltyPoints, @Weight, @Items, @PhotoUrl, @Extra, @Active)", productCombo);

            // Returns the connection's most recent inserted rowid, not the combo's Id property.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this ProductCombo productCombo, SQLiteConnection connection)
        {
            var data = connection.Query<dynamic>("SELECT COUNT(1) as 'Count' FROM ProductCombo WHERE Id = @Id", new { productCombo.Id });
            // COUNT(1) always yields exactly one row, so First finds a row even when nothing
            // matches, giving 0; any count above zero means the Id exists.
            return (int)data.First().Count > 0;
        }

        public static void Update(this ProductCombo productCombo, SQLiteConnection connection)
        {
            // Rewrites every column except Id, so unset properties on the combo overwrite the
            // stored values.
            connection.ExecuteNonQuery(@"
                UPDATE ProductCombo
                SET
                StoreId = @StoreId, Name = @Name, SKU = @SKU, CurrencyId = @CurrencyId, MarketPrice = @MarketPrice, SellPrice = @SellPrice, SellPriceDynamic = @SellPriceDynamic, LoyaltyPoints = @LoyaltyPoints, Weight = @Weight, Items = @Items, PhotoUrl = @PhotoUrl, Extra = @Extra, Active = @Active
                WHERE Id = @Id", productCombo);
        }

        public static void Delete(this ProductCombo productCombo, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM ProductCombo WHERE Id = @Id", productCombo);
        }
    }
}
