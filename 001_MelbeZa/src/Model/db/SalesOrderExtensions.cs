/*
 * Persists SalesOrder objects to the SalesOrder table of a SQLite database through extension
 * methods that each run one SQL statement. Each statement takes the order itself as the parameter
 * source for its @ names. Save inserts a full row, and ExistsInDb tells whether a row with the
 * order's Id is already there, so a caller can choose between Save and Update. The remaining
 * methods rewrite narrow sets of columns, mostly posting state, keyed on Id. They read only the
 * properties their SQL names, so a caller must set those on the object before the call. None of
 * them opens or closes the connection or starts a transaction.
 */
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;

using MelbeZa.Data;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Stateless helpers: every method needs a connection the caller has already opened, and every
    /// statement except the insert finds its row by the order's Id.
    /// </summary>
    public static class SalesOrderExtensions
    {
        /// <summary>
        /// Inserts every column, Id included, so the caller must assign Id before saving. The
        /// return value is the connection's LastInsertRowId, the SQLite rowid of the most recent
        /// insert on this connection, read right after the INSERT.
        /// </summary>
        public static long Save(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesOrder (Id, DbId, StoreId, Station, OrderNo, OrderDate, OrderTime, ServeById, ServeByName, CashierId, CashierName, 
                    CustomerTypeId, CustomerTypeName, CustomerId, CustomerName, CustomerCode, TableNo, TotalGuest, ShippingTo, ShippingAddress, ShippingPostalCode, 
                    ShippingPhone, ShippingCountryId, ShippingCountryName, ShippingStateId, ShippingStateName, ShippingCityId, ShippingCityName, ShippingSubdistrictId, ShippingSubdistrictName,
                    DropshipStoreName, DropshipSenderName, DropshipContactPhone, ShippingCourierId, ShippingServiceType, CurrencyId, CurrencySymbol, ExchangeRate, 
                    DiscountName, DiscountVoucherId, DiscountVoucherCode, OrderAmount, DiscountRate, DiscountAmount, ServiceChargeRate, ServiceChargeAmount, ShippingCost,
                    TaxRate, TaxAmount, RedeemedAmount, RoundedAmount, PaymentChargeRate, PaymentChargeAmount, TotalAmount, TipsAmount, CreditPaymentAmount, PaymentCurrencyId, PaymentCurrencySymbol,
                    PaymentExchangeRate, TenderedAmount, PaymentAmount, PaymentAmount2, ChangeAmount, PaymentTerms, PaymentDueDate, PaymentDate, PaymentModeId, PaymentModeName, 
                    PaymentRef, PaymentModeId2, PaymentModeName2, PaymentRef2, BeginningPoints, EarnedPoints, RedeemedPoints, BalancePoints, TotalWeight, Remark, Notes, IsPaid,
                    Extra, Status, Posted, PostedFailed, PostedAt, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @Station, @OrderNo, @OrderDate, @OrderTime, @ServeById, @ServeByName, @CashierId, @CashierName, 
                    @CustomerTypeId, @CustomerTypeName, @CustomerId, @CustomerName, @CustomerCode, @TableNo, @TotalGuest, @ShippingTo, @ShippingAddress, @ShippingPostalCode, 
                    @ShippingPhone, @ShippingCountryId, @ShippingCountryName, @ShippingStateId, @ShippingStateName, @ShippingCityId, @ShippingCityName, @ShippingSubdistrictId, @ShippingSubdistrictName,
                    @DropshipStoreName, @DropshipSenderName, @DropshipContactPhone, @ShippingCourierId, @ShippingServiceType, @CurrencyId, @CurrencySymbol, @ExchangeRate, 
                    @DiscountName, @DiscountVoucherId, @DiscountVoucherCode, @OrderAmount, @DiscountRate, @DiscountAmount, @ServiceChargeRate, @ServiceChargeAmount, @ShippingCost,
                    @TaxRate, @TaxAmount, @RedeemedAmount, @RoundedAmount, @PaymentChargeRate, @PaymentChargeAmount, @TotalAmount, @TipsAmount, @CreditPaymentAmount, @PaymentCurrencyId, @PaymentCurrencySymbol,
                    @PaymentExchangeRate, @TenderedAmount, @PaymentAmount, @PaymentAmount2, @ChangeAmount, @PaymentTerms, @PaymentDueDate, @PaymentDate, @PaymentModeId, @PaymentModeName, 
                    @PaymentRef, @PaymentModeId2, @PaymentModeName2, @PaymentRef2, @BeginningPoints, @EarnedPoints, @RedeemedPoints, @BalancePoints, @TotalWeight, @Remark, @Notes, @IsPaid,
                    @Extra, @Status, @Posted, @PostedFailed, @PostedAt, @CreatedAt, @UpdatedAt)", salesOrder);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            // COUNT always yields exactly one row, so First() has a row to read even when no order
            // matches; only Id is sent as a parameter.
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesOrder WHERE Id = @Id", new { salesOrder.Id });
            // The count comes back through a dynamic row and is cast to int; any count above zero,
            // duplicates included, gives true.
            return (int)result.First().Count > 0;
        }

        /// <summary>
        /// Overwrites every column except Id, CreatedAt, PostedAt and PostedFailed with the
        /// object's values, so the stored creation time and posting-failure state survive; those
        /// two posting columns change only through the narrower methods below. When the Id is not
        /// in the table, no row matches and nothing changes.
        /// </summary>
        public static void Update(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                    DbId = @DbId, StoreId = @StoreId, Station = @Station, OrderNo = @OrderNo, OrderDate = @OrderDate, OrderTime = @OrderTime, ServeById = @ServeById, ServeByName = @ServeByName, CashierId = @CashierId, CashierName =  @CashierName, 
                    CustomerTypeId =  @CustomerTypeId, CustomerTypeName = @CustomerTypeName, CustomerId = @CustomerId, CustomerName = @CustomerName, CustomerCode = @CustomerCode, TableNo = @TableNo, TotalGuest = @TotalGuest, ShippingTo = @ShippingTo, ShippingAddress =  @ShippingAddress, ShippingPostalCode = @ShippingPostalCode, 
                    ShippingPhone = @ShippingPhone, ShippingCountryId = @ShippingCountryId, ShippingCountryName = @ShippingCountryName, ShippingStateId =  @ShippingStateId, ShippingStateName = @ShippingStateName, ShippingCityId = @ShippingCityId, ShippingCityName = @ShippingCityName, ShippingSubdistrictId = @ShippingSubdistrictId, ShippingSubdistrictName = @ShippingSubdistrictName,
                    DropshipStoreName = @DropshipStoreName, DropshipSenderName = @DropshipSenderName, DropshipContactPhone =  @DropshipContactPhone, ShippingCourierId = @ShippingCourierId, ShippingServiceType = @ShippingServiceType, CurrencyId = @CurrencyId, CurrencySymbol = @CurrencySymbol, ExchangeRate = @ExchangeRate, 
                    DiscountName = @DiscountName, DiscountVoucherId = @DiscountVoucherId, DiscountVoucherCode = @DiscountVoucherCode, OrderAmount = @OrderAmount, DiscountRate = @DiscountRate, DiscountAmount = @DiscountAmount, ServiceChargeRate = @ServiceChargeRate, ServiceChargeAmount = @ServiceChargeAmount, ShippingCost = @ShippingCost,
                    TaxRate = @TaxRate, TaxAmount = @TaxAmount, RedeemedAmount = @RedeemedAmount, RoundedAmount = @RoundedAmount, PaymentChargeRate = @PaymentChargeRate, PaymentChargeAmount = @PaymentChargeAmount, TotalAmount = @TotalAmount, TipsAmount = @TipsAmount, CreditPaymentAmount = @CreditPaymentAmount, PaymentCurrencyId = @PaymentCurrencyId, PaymentCurrencySymbol = @PaymentCurrencySymbol,
                    PaymentExchangeRate = @PaymentExchangeRate, TenderedAmount = @TenderedAmount, PaymentAmount = @PaymentAmount, PaymentAmount2 = @PaymentAmount2, ChangeAmount = @ChangeAmount, PaymentTerms = @PaymentTerms, PaymentDueDate = @PaymentDueDate, PaymentDate = @PaymentDate, PaymentModeId = @PaymentModeId, PaymentModeName = @PaymentModeName, 
                    PaymentRef = @PaymentRef, PaymentModeId2 = @PaymentModeId2, PaymentModeName2 = @PaymentModeName2, PaymentRef2 = @PaymentRef2, BeginningPoints = @BeginningPoints, EarnedPoints = @EarnedPoints, RedeemedPoints = @RedeemedPoints, BalancePoints = @BalancePoints, TotalWeight = @TotalWeight, Remark = @Remark, Notes = @Notes, IsPaid = @IsPaid,
                    Extra = @Extra, Posted = @Posted, Status = @Status, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Touches only TenderedAmount and UpdatedAt; other amounts on the object, such as
        /// ChangeAmount, are not written here even if they were changed.
        /// </summary>
        public static void UpdateTenderedAmount(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                TenderedAmount = @TenderedAmount, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Records a posting outcome from the object's DbId, Posted and PostedAt. UpdatedAt is not
        /// changed, and PostedFailed keeps its stored value.
        /// </summary>
        public static void Posted(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Same columns as Posted plus PostedFailed, so one call writes the flag, the DbId and the
        /// time of a failed attempt together.
        /// </summary>
        public static void PostedFailed(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt, PostedFailed = @PostedFailed
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Writes only the Extra column; UpdatedAt is left as it was.
        /// </summary>
        public static void UpdateExtra(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                Extra = @Extra
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Clears the flag with a literal 0 whatever the object's PostedFailed holds; only Id is
        /// read from the object, and the object's own property is not changed.
        /// </summary>
        public static void ResetPostedFailed(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET PostedFailed = 0
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Like Posted, but IsPaid is forced to 0 in the row regardless of the object's IsPaid. The
        /// object keeps its old value, so a caller holding it sees a different IsPaid from the
        /// table until it reloads or sets the property.
        /// </summary>
        public static void PostedUnpaid(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                DbId = @DbId,  Posted = @Posted, PostedAt = @PostedAt, IsPaid = 0
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Updates PostedAt alone, leaving Posted and DbId as stored.
        /// </summary>
        public static void PostedAt(this SalesOrder salesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrder
                SET
                PostedAt = @PostedAt
                WHERE Id = @Id", salesOrder);
        }

        /// <summary>
        /// Removes the row outright; the statement names only the SalesOrder table, and it changes
        /// nothing when no row has this Id.
        /// </summary>
        public static void Delete(this SalesOrder SalesOrder, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesOrder WHERE Id = @Id", SalesOrder);
        }


    }
}
