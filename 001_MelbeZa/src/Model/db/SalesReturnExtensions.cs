/*
 * Extension methods store a SalesReturn row in SQLite, binding the object's properties by name to
 * the @ parameters of each statement on the caller's connection. Save inserts every column; Update
 * rewrites the editable columns; Posted, PostedFailed and ResetPostedFailed change only the
 * posting-state columns. Apart from Save, each statement finds its row by Id, so Id must be set
 * before they are called.
 */
using System.Linq;
using MelbeZa.Data;
using static Dapper.SqlMapper;

namespace MelbeZa.Model.db
{
    public static class SalesReturnExtensions
    {
        /// <summary>
        /// Returns SQLite's last inserted rowid for this connection, which is the table's internal
        /// row number rather than the Id value that was inserted.
        /// </summary>
        public static long Save(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesReturn (Id, DbId, StoreId, Station, OrderNo, ReturnNo, ReturnDate, ReturnTime, CashierId, CashierName, 
                    CustomerTypeId, CustomerTypeName, CustomerId, CustomerName, CustomerCode, CurrencyId, CurrencySymbol, ExchangeRate, 
                    AdditionalDescription, AdditionalAmount, SubtotalAmount, TotalAmount, RefundedPoints, Notes, 
                    Extra, Status, Posted, PostedFailed, PostedAt, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @Station, @OrderNo, @ReturnNo, @ReturnDate, @ReturnTime, @CashierId, @CashierName, 
                    @CustomerTypeId, @CustomerTypeName, @CustomerId, @CustomerName, @CustomerCode, @CurrencyId, @CurrencySymbol, @ExchangeRate, 
                    @AdditionalDescription, @AdditionalAmount, @SubtotalAmount, @TotalAmount, @RefundedPoints, @Notes, 
                    @Extra, @Status, @Posted, @PostedFailed, @PostedAt, @CreatedAt, @UpdatedAt)", salesReturn);
            return connection.LastInsertRowId;
        }

        /// <summary>
        /// Id is bound as its string form; a null Id binds NULL, and "Id = NULL" matches no row, so
        /// the result is false.
        /// </summary>
        public static bool ExistsInDb(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM SalesReturn WHERE Id = @Id", new { Id = salesReturn.Id?.ToString() }).First().Count > 0;
        }

        /// <summary>
        /// Posted, PostedFailed, PostedAt and CreatedAt are left out of SET, so editing a return
        /// keeps its posting state and creation time.
        /// </summary>
        public static void Update(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturn
                SET DbId = @DbId, StoreId = @StoreId, Station = @Station, OrderNo = @OrderNo, ReturnNo = @ReturnNo, ReturnDate = @ReturnDate, ReturnTime = @ReturnTime, CashierId = @CashierId, CashierName = @CashierName, 
                    CustomerTypeId = @CustomerTypeId, CustomerTypeName = @CustomerTypeName, CustomerId = @CustomerId, CustomerName = @CustomerName, CustomerCode = @CustomerCode, CurrencyId = @CurrencyId, CurrencySymbol = @CurrencySymbol, ExchangeRate = @ExchangeRate, 
                    AdditionalDescription = @AdditionalDescription, AdditionalAmount = @AdditionalAmount, SubtotalAmount =  @SubtotalAmount, TotalAmount = @TotalAmount, RefundedPoints = @RefundedPoints, Notes = @Notes, 
                    Extra = @Extra, Status = @Status, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesReturn);
        }

        /// <summary>
        /// Copies DbId, Posted and PostedAt from the object, so the caller sets them before calling
        /// this.
        /// </summary>
        public static void Posted(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturn
                SET
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt
                WHERE Id = @Id", salesReturn);
        }

        /// <summary>
        /// Same as Posted, but also writes the PostedFailed value taken from the object.
        /// </summary>
        public static void PostedFailed(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturn
                SET
                DbId = @DbId, Posted = @Posted, PostedAt = @PostedAt, PostedFailed = @PostedFailed
                WHERE Id = @Id", salesReturn);
        }

        /// <summary>
        /// Clears only the failure flag; DbId, Posted and PostedAt keep their stored values.
        /// </summary>
        public static void ResetPostedFailed(this SalesReturn salesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesReturn
                SET PostedFailed = 0
                WHERE Id = @Id", salesReturn);
        }

        /// <summary>
        /// When no row has this Id, the statement deletes nothing.
        /// </summary>
        public static void Delete(this SalesReturn SalesReturn, System.Data.SQLite.SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesReturn WHERE Id = @Id", SalesReturn);
        }
    }
}
