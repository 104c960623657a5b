/*
 * Inserts, checks and removes ShiftBalanceAdditional rows on a connection the caller supplies,
 * binding the row object's properties as named SQL parameters.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Model.db {
    public static class ShiftBalanceAdditionalExtensions {
        /// <summary>
        /// Id is a string supplied by the row, so the returned value is the SQLite rowid, not the
        /// Id.
        /// </summary>
        public static long Save(this ShiftBalanceAdditional shiftBalanceAdditional, SQLiteConnection connection) {
            connection.ExecuteNonQuery(@"
                INSERT INTO ShiftBalanceAdditional (Id, DbId, StoreId, ShiftBalanceId, PaymentModeId, PaymentModeName, SalesAmount, RefundAmount, VoidAmount, ExpectedAmount, ActualAmount, DifferenceAmount, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @ShiftBalanceId, @PaymentModeId, @PaymentModeName, @SalesAmount, @RefundAmount, @VoidAmount, @ExpectedAmount, @ActualAmount, @DifferenceAmount, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", shiftBalanceAdditional);
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this ShiftBalanceAdditional shiftBalanceAdditional, SQLiteConnection connection) {
            // Counts rows by Id regardless of the Deleted column.
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM ShiftBalanceAdditional WHERE Id = @Id", new { shiftBalanceAdditional.Id }).First().Count > 0;
        }

        /// <summary>
        /// A hard delete keyed on Id alone; of the passed row, only Id is used.
        /// </summary>
        public static void Delete(this ShiftBalanceAdditional shiftBalanceAdditional, SQLiteConnection connection) {
            connection.ExecuteNonQuery("DELETE FROM ShiftBalanceAdditional WHERE Id = @Id", shiftBalanceAdditional);
        }
    }
}
