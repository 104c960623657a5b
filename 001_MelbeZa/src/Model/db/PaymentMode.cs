using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// A payment method of the store as synced from the server (paymentmode/sync). The icon is
    /// Images/ic_payment_mode_{PaymentTypeId}.png.
    /// </summary>
    public class PaymentMode
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "payment_type_id")]
        [JsonProperty("payment_type_id")]
        public string PaymentTypeId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A fraction of the amount, as the order's PaymentChargeRate.
        /// </summary>
        [DataMember(Name = "extra_charge_rate")]
        [JsonProperty("extra_charge_rate")]
        public decimal ExtraChargeRate { get; set; }

        [DataMember(Name = "view_order")]
        [JsonProperty("view_order")]
        public int ViewOrder { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// JSON kept in PaymentMode.Extra. EDC is "BCA|COMx|1" for a card terminal on a serial port.
    /// </summary>
    public class PaymentModeExtra
    {
        [DataMember(Name = "edc")]
        [JsonProperty("edc")]
        public string EDC { get; set; }

        [DataMember(Name = "extra_charge_name")]
        [JsonProperty("extra_charge_name")]
        public string ExtraChargeName { get; set; }
    }

    public static class PaymentModeExtensions
    {
        public static long Save(this PaymentMode paymentMode, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO PaymentMode (Id, StoreId, PaymentTypeId, Name, ExtraChargeRate, ViewOrder, Extra, Active)
                VALUES (@Id, @StoreId, @PaymentTypeId, @Name, @ExtraChargeRate, @ViewOrder, @Extra, @Active)", paymentMode);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this PaymentMode paymentMode, SQLiteConnection connection)
        {
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM PaymentMode WHERE Id = @Id", new { paymentMode.Id }).First().Count > 0;
        }

        public static void Update(this PaymentMode paymentMode, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE PaymentMode
                SET StoreId = @StoreId, PaymentTypeId = @PaymentTypeId, Name = @Name, ExtraChargeRate = @ExtraChargeRate, ViewOrder = @ViewOrder, Extra = @Extra, Active = @Active
                WHERE Id = @Id", paymentMode);
        }

        public static void UpdateExtra(this PaymentMode paymentMode, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("UPDATE PaymentMode SET Extra = @Extra WHERE Id = @Id", paymentMode);
        }
    }
}
