/*
 * Extension methods for a StoreInfo row on a SQLite connection, each keyed on the object's Id.
 * Save creates the row with only its Id. Each Update method then writes one setting, or one
 * related pair, from the object's current property values. A caller changes the property on the
 * object first and then calls the matching Update. Changing a property without calling its Update
 * leaves the row unchanged, and an Update on an Id with no row changes nothing.
 */
using Dapper;
using MelbeZa.Data;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Data.SQLite;

namespace MelbeZa.Model.db
{
    public static class StoreInfoExtensions
    {
        /// <summary>
        /// Only Id is inserted; every other column starts with whatever the table gives unset
        /// columns, until the Update methods fill it in.
        /// </summary>
        public static long Save(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(
                @"
                INSERT INTO StoreInfo (Id) VALUES (@Id)",
                storeInfo
            );

            // Returns the rowid SQLite gave the new row on this connection.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // The Id is written into the SQL text as a quoted literal; COUNT(1) always gives one
            // row, so First does not fail.
            var value = connection
                .Query(string.Format("SELECT COUNT(1) as 'Count' FROM StoreInfo WHERE Id = '{0}'", storeInfo.Id))
                .First().Count;

            return (int)value > 0;
        }

        public static void UpdateProductGroupSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes only ProductGroupSyncTime; other properties changed on the object are not
            // saved by this call.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                ProductGroupSyncTime = @ProductGroupSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateProductSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Same single-column pattern, for ProductSyncTime.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                ProductSyncTime = @ProductSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateProductComboSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Stores ProductComboSyncTime as the string held on the object, with no parsing or
            // check.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                ProductComboSyncTime = @ProductComboSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateProductStockSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Single-column update of ProductStockSyncTime for this Id.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                ProductStockSyncTime = @ProductStockSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateProductVariantStockSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Single-column update of ProductVariantStockSyncTime for this Id.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                ProductVariantStockSyncTime = @ProductVariantStockSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }
        public static void UpdateRestoLayoutSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes RestoLayoutSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                RestoLayoutSyncTime = @RestoLayoutSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateCountrySyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes CountrySyncTime only; with no row for this Id, nothing changes.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                CountrySyncTime = @CountrySyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }
        public static void UpdateStateSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes StateSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                StateSyncTime = @StateSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateCitySyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes CitySyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                CitySyncTime = @CitySyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }
        public static void UpdateSubdistrictSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes SubdistrictSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                SubdistrictSyncTime = @SubdistrictSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }
        public static void UpdateCustomerTypeSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes CustomerTypeSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                CustomerTypeSyncTime = @CustomerTypeSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdatePaymentModeSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes PaymentModeSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                PaymentModeSyncTime = @PaymentModeSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateCustomerSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes CustomerSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                CustomerSyncTime = @CustomerSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateInExTransTypeSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes only the InExTransTypeSyncTime column, taking its value from the parameter of
            // that name.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                InExTransTypeSyncTime = @InExTransTypeSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateDiscountVoucherSyncTime(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes DiscountVoucherSyncTime only.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                DiscountVoucherSyncTime = @DiscountVoucherSyncTime 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateLocalServer(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Address and activation flag are set in one statement, so the stored pair always
            // comes from the same object; LocalServerPath is not written.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                LocalServerIP = @LocalServerIP,
                LocalServerActivated = @LocalServerActivated 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateCustomerDisplay(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Writes the customer display address and flag together; CustomerDisplayPath is not
            // written.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                CustomerDisplayIP = @CustomerDisplayIP,
                CustomerDisplayActivated = @CustomerDisplayActivated 
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateWaiterMode(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Stores the WaiterMode flag; NotWaiterMode is computed on the object and has no
            // column here.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                WaiterMode = @WaiterMode
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void UpdateLastOrderNo(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Stores LastOrderNo exactly as held on the object; it neither reads nor increments
            // the stored value, so the caller supplies the next number.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                LastOrderNo = @LastOrderNo
                WHERE Id = @Id",
                    storeInfo
            );
        }
        public static void UpdateLastReturnNo(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Same as the order number: stores LastReturnNo as given, with no increment.
            connection.ExecuteNonQuery(@"
                UPDATE StoreInfo
                SET
                LastReturnNo = @LastReturnNo
                WHERE Id = @Id",
                    storeInfo
            );
        }

        public static void Delete(this StoreInfo storeInfo, System.Data.SQLite.SQLiteConnection connection)
        {
            // Removes the row matching this Id; only the Id is read from the object.
            connection.ExecuteNonQuery(
                "DELETE FROM StoreInfo WHERE Id = @Id",
                storeInfo
            );
        }
    }
}
