/*
 * Maps a payment record tied to an order between its JSON or data-contract form and the SQLite
 * CreditPayment table. The class holds the record. Each extension method takes it plus an open
 * connection and runs one SQL statement, with the object's properties supplying the @-named
 * parameters. Rows are found, updated and deleted by the string Id, while Save returns SQLite's
 * own row id for the insert. Cancel and Posted write only a few columns, so the caller sets those
 * properties on the object before calling them.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Each property has both a DataMember and a JsonProperty name, so the data-contract serializer
    /// and Newtonsoft JSON use the same snake_case keys. The SQL in CreditPaymentExtensions binds
    /// the PascalCase property names instead.
    /// </summary>
    [DataContract]
    public class CreditPayment
    {
        /// <summary>
        /// Every UPDATE, DELETE and existence check below matches on this string key. It is not the
        /// SQLite row id that Save returns.
        /// </summary>
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Written only by the insert; none of the update statements below change it.
        /// </summary>
        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "station")]
        [JsonProperty("station")]
        public string Station { get; set; }

        [DataMember(Name = "order_id")]
        [JsonProperty("order_id")]
        public string OrderId { get; set; }

        [DataMember(Name = "order_no")]
        [JsonProperty("order_no")]
        public string OrderNo { get; set; }

        [DataMember(Name = "cashier_id")]
        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "cashier_name")]
        [JsonProperty("cashier_name")]
        public string CashierName { get; set; }

        [DataMember(Name = "payment_date")]
        [JsonProperty("payment_date")]
        public DateTime PaymentDate { get; set; }

        [DataMember(Name = "payment_mode_id")]
        [JsonProperty("payment_mode_id")]
        public long PaymentModeId { get; set; }

        [DataMember(Name = "payment_mode_name")]
        [JsonProperty("payment_mode_name")]
        public string PaymentModeName { get; set; }

        [DataMember(Name = "payment_ref")]
        [JsonProperty("payment_ref")]
        public string PaymentRef { get; set; }

        [DataMember(Name = "payment_amount")]
        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The Posted extension writes this together with PostedAt. Cancel also rewrites Posted but
        /// leaves the stored PostedAt as it was.
        /// </summary>
        [DataMember(Name = "posted")]
        [JsonProperty("posted")]
        public bool Posted { get; set; }

        [DataMember(Name = "posted_at")]
        [JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Set to the local time when the object is constructed, so a new payment saved directly
        /// gets a creation stamp. Deserialization replaces it when the key is present.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    public static class CreditPaymentExtensions
    {

        /// <summary>
        /// Inserts all twenty columns in one statement, each value taken from the property of the
        /// same name.
        /// </summary>
        public static long Save(this CreditPayment creditPayment, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO CreditPayment (Id, DbId, StoreId, Station, OrderId, OrderNo, CashierId, CashierName, PaymentDate, PaymentModeId, PaymentModeName, PaymentRef, PaymentAmount, Notes, Extra, Status, Posted, PostedAt, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @Station, @OrderId, @OrderNo, @CashierId, @CashierName, @PaymentDate, @PaymentModeId, @PaymentModeName, @PaymentRef, @PaymentAmount, @Notes, @Extra, @Status, @Posted, @PostedAt, @CreatedAt, @UpdatedAt)", creditPayment);

            // Read from the same connection right after the insert, so it is the new row's SQLite
            // rowid. Another insert on this connection in between would change it.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this CreditPayment creditPayment, SQLiteConnection connection)
        {
            // Counts matching rows instead of loading them, so the query always yields exactly one
            // row and First never meets an empty sequence. Any count above zero gives true.
            var result = connection.Query<dynamic>("SELECT COUNT(1) as 'Count' FROM CreditPayment WHERE Id = @Id", new { Id = creditPayment.Id });

            return (int)result.First().Count > 0;
        }

        /// <summary>
        /// Writes only Status, Posted and UpdatedAt, so the caller sets those properties to their
        /// cancelled values first. If the Id is not stored, no row changes.
        /// </summary>
        public static void Cancel(this CreditPayment creditPayment, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE CreditPayment
                SET
                Status = @Status, Posted = @Posted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", creditPayment);
        }

        /// <summary>
        /// Copies Posted and PostedAt for the matching Id and leaves Status and UpdatedAt
        /// untouched.
        /// </summary>
        public static void Posted(this CreditPayment creditPayment, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE CreditPayment
                SET
                Posted = @Posted, PostedAt = @PostedAt
                WHERE Id = @Id", creditPayment);
        }


        /// <summary>
        /// Removes the row by Id; no other property of the object is read.
        /// </summary>
        public static void Delete(this CreditPayment creditPayment, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"DELETE FROM CreditPayment WHERE Id = @Id", creditPayment);
        }

    }
}
