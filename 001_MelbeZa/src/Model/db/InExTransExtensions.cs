/*
 * Persists InExTrans records to the SQLite InExTrans table through extension methods that bind the
 * object's properties to @-named SQL parameters. Save inserts a full row with the caller's Id.
 * Update rewrites every column except Id and CreatedAt. Posted touches only the posting fields,
 * and Delete removes the row. ExistsInDb lets a caller check an Id before choosing between Save
 * and Update.
 */
using Dapper;
using MelbeZa.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;

namespace MelbeZa.Model.db
{
    public static class InExTransExtensions
    {
        /// <summary>
        /// Returns the connection's last inserted rowid, read right after the insert, so it
        /// reflects this insert only if nothing else inserts on the same connection in between.
        /// </summary>
        public static long Save(this InExTrans inExTrans, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO InExTrans (Id, DbId, StoreId, ShiftBalanceId, Station, CashierId, CashierName, TransNo, TransSource, TransDate, TransTime, TransTypeId, TransTypeType, TransTypeName, CurrencyId, CurrencySymbol, Amount, Notes, Extra, HasShiftBalance, Deleted, Posted, PostedAt, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @ShiftBalanceId, @Station, @CashierId, @CashierName, @TransNo, @TransSource, @TransDate, @TransTime, @TransTypeId, @TransTypeType, @TransTypeName, @CurrencyId, @CurrencySymbol, @Amount, @Notes, @Extra, @HasShiftBalance, @Deleted, @Posted, @PostedAt, @CreatedAt, @UpdatedAt)", inExTrans);
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this InExTrans inExTrans, SQLiteConnection connection)
        {
            // COUNT(1) with an alias gives a single row whose Count column is read dynamically
            // below; an unknown Id gives 0 and so returns false.
            var count = connection.Query("SELECT COUNT(1) as 'Count' FROM InExTrans WHERE Id = @Id", new { inExTrans.Id });
            return (int)count.First().Count > 0;
        }

        /// <summary>
        /// Writes only DbId, Posted and PostedAt for the row with this Id and leaves every other
        /// column untouched, so those three properties must be set before calling.
        /// </summary>
        public static void Posted(this InExTrans inExTrans, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE InExTrans
                SET 
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt
                WHERE Id = @Id", inExTrans);
        }

        /// <summary>
        /// CreatedAt is left out of SET, so an update keeps the original creation time.
        /// </summary>
        public static void Update(this InExTrans inExTrans, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE InExTrans
                SET
                DbId = @DbId, StoreId = @StoreId, ShiftBalanceId = @ShiftBalanceId, Station = @Station, CashierId = @CashierId, CashierName = @CashierName, TransNo = @TransNo, TransSource = @TransSource, TransDate = @TransDate, TransTime = @TransTime, TransTypeId = @TransTypeId, TransTypeType = @TransTypeType, TransTypeName = @TransTypeName, CurrencyId = @CurrencyId, CurrencySymbol = @CurrencySymbol, Amount = @Amount, Notes = @Notes, Extra = @Extra, HasShiftBalance = @HasShiftBalance, Deleted = @Deleted, Posted = @Posted, PostedAt = @PostedAt, UpdatedAt = @UpdatedAt 
                WHERE Id = @Id", inExTrans);
        }

        /// <summary>
        /// Removes the row outright, unlike the Deleted column, which is just another value written
        /// by Save and Update.
        /// </summary>
        public static void Delete(this InExTrans inExTrans, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"DELETE FROM InExTrans WHERE Id = @Id", inExTrans);
        }
    }
}
