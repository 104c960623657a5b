/*
 * Persists a shift balance record, the cash and total amounts for a cashier's shift, to the SQLite
 * ShiftBalance table. Each extension method runs one statement, with the object as the source of
 * the @-named parameters. Rows are matched by the Id property, while Save returns SQLite's own row
 * id. Posted and Update write different sets of columns, so which one is called decides what gets
 * stored.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db
{
    public static class ShiftBalanceExtensions
    {

        /// <summary>
        /// Inserts all thirty columns. The returned LastInsertRowId is this insert's rowid only
        /// when no other insert runs on the connection in between.
        /// </summary>
        public static long Save(this ShiftBalance shiftBalance, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO ShiftBalance (Id, DbId, StoreId, Station, CashierId, CashierName, ShiftDate, StartTime, EndTime, CurrencyId, CurrencySymbol, CashBeginAmount, CashSalesAmount, CashRefundAmount, CashVoidAmount, CashPayInAmount, CashPayOutAmount, CashExpectedAmount, CashActualAmount, CashDifferenceAmount, AdditionalExpectedAmount, TotalExpectedAmount, TotalActualAmount, TotalDifferenceAmount, Extra, Status, Posted, PostedAt, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @Station, @CashierId, @CashierName, @ShiftDate, @StartTime, @EndTime, @CurrencyId, @CurrencySymbol, @CashBeginAmount, @CashSalesAmount, @CashRefundAmount, @CashVoidAmount, @CashPayInAmount, @CashPayOutAmount, @CashExpectedAmount, @CashActualAmount, @CashDifferenceAmount, @AdditionalExpectedAmount, @TotalExpectedAmount, @TotalActualAmount, @TotalDifferenceAmount, @Extra, @Status, @Posted, @PostedAt, @CreatedAt, @UpdatedAt)", shiftBalance);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this ShiftBalance shiftBalance, SQLiteConnection connection)
        {
            // COUNT always returns one row, so First cannot find the result empty. Any count above
            // zero means the Id is stored.
            var result = connection.Query<dynamic>("SELECT COUNT(1) as 'Count' FROM ShiftBalance WHERE Id = @Id", new { Id = shiftBalance.Id });

            return (int)result.First().Count > 0;
        }

        /// <summary>
        /// Writes DbId besides Posted and PostedAt, so that value is set on the object before the
        /// call; no other column changes.
        /// </summary>
        public static void Posted(this ShiftBalance shiftBalance, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE ShiftBalance
                SET
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt
                WHERE Id = @Id", shiftBalance);
        }

        /// <summary>
        /// Rewrites every column except Id, DbId, StoreId and CreatedAt, so a stored DbId or
        /// creation time survives an edit. The amounts are stored as given and are not recomputed
        /// here.
        /// </summary>
        public static void Update(this ShiftBalance shiftBalance, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE ShiftBalance
                SET
                Station = @Station, CashierId = @CashierId, CashierName = @CashierName, ShiftDate = @ShiftDate, StartTime = @StartTime, EndTime = @EndTime, CurrencyId = @CurrencyId, CurrencySymbol = @CurrencySymbol, CashBeginAmount = @CashBeginAmount, CashSalesAmount = @CashSalesAmount, CashRefundAmount = @CashRefundAmount, CashVoidAmount = @CashVoidAmount, CashPayInAmount = @CashPayInAmount, CashPayOutAmount = @CashPayOutAmount, CashExpectedAmount = @CashExpectedAmount, CashActualAmount = @CashActualAmount, CashDifferenceAmount = @CashDifferenceAmount, AdditionalExpectedAmount = @AdditionalExpectedAmount, TotalExpectedAmount = @TotalExpectedAmount, TotalActualAmount = @TotalActualAmount, TotalDifferenceAmount = @TotalDifferenceAmount, Extra = @Extra, Status =  @Status, Posted = @Posted, PostedAt = @PostedAt, UpdatedAt = @UpdatedAt 
                WHERE Id = @Id", shiftBalance);
        }

        /// <summary>
        /// Deletes by Id alone; if the Id is not stored, no row changes.
        /// </summary>
        public static void Delete(this ShiftBalance shiftBalance, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"DELETE FROM ShiftBalance WHERE Id = @Id", shiftBalance);
        }

    }
}
