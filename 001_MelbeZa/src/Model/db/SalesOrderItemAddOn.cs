/*
 * Defines the add-on line attached to a sales order item, the JSON payload kept in its Extra
 * string, a per-channel marking price record, and SQLite persistence for the add-on. Quantity is
 * not a column of its own: it lives inside Extra, and the Qty property parses and rewrites that
 * string on each access. Save, Update and Delete each send one statement keyed on Id, with the
 * add-on's properties as the @ parameters. ExistsInDb lets a caller choose between Save and
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;

using MelbeZa.Data;
using MelbeZa.Helper;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Because the class is a DataContract, Json.NET serializes only the marked members, so FPrice,
    /// ExtraDeserialize and Qty stay out of the JSON; quantity travels inside extra instead.
    /// </summary>
    [DataContract]
    public class SalesOrderItemAddOn
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public string Id { get; set; }


        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }


        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }


        [DataMember(Name = "sales_order_item_id")]
        [JsonProperty("sales_order_item_id")]
        public string SalesOrderItemId { get; set; }


        [DataMember(Name = "product_addon_id")]
        [JsonProperty("product_addon_id")]
        public long ProductAddonId { get; set; }


        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }


        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [DataMember(Name = "price")]
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Price as display text via NumberFormat.ToString; it is computed on each read and not
        /// stored.
        /// </summary>
        public string FPrice => NumberFormat.ToString(Price);

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        /// <summary>
        /// Parses Extra again on every read, so changes to the returned object are lost unless it
        /// is serialized back into Extra. An empty Extra gives null.
        /// </summary>
        public SalesOrderItemAddOnExtra ExtraDeserialize => Extra != "" ? JsonConvert.DeserializeObject<SalesOrderItemAddOnExtra>(Extra) : null;

        /// <summary>
        /// Carried in JSON only; neither Save nor Update writes this list to the table.
        /// </summary>
        [DataMember(Name = "ojek_online_marking_prices")]
        [JsonProperty("ojek_online_marking_prices")]
        public List<OjekOnlineMarkingPrice> OjekOnlineMarkingPrice { get; set; }


        public decimal Qty
        {
            get
            {
                // Reads 1 when Extra is empty, and also when the JSON lacks qty, because the extra
                // class defaults Qty to 1.
                return ExtraDeserialize?.Qty ?? 1;
            }
            set
            {
                // Starts from the current payload so an existing MarkingPrice is kept when Extra
                // is rewritten.
                var extra = ExtraDeserialize ?? new SalesOrderItemAddOnExtra();
                // The quantity is never stored below 1: setting 0 or 0.5 stores 1, while setting 3
                // stores 3.
                extra.Qty = Math.Max(value, 1);
                Extra = JsonConvert.SerializeObject(extra);
            }
        }

        [DataMember(Name = "deleted")]
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }


        /// <summary>
        /// Set at construction; JSON input carrying created_at replaces it, and Update never writes
        /// it back.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;


        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// The defaults apply to any key missing from the parsed JSON and to a newly created payload.
    /// </summary>
    public class SalesOrderItemAddOnExtra
    {        
        [JsonProperty("qty")]
        public decimal Qty { get; set; } = 1;

        [JsonProperty("marking_price")]
        public decimal MarkingPrice { get; set; } = 1;
    }

    public class OjekOnlineMarkingPrice
    {
        [DataMember(Name = "ojek_online_id")]
        [JsonProperty("ojek_online_id")]
        public int OjekOnlineId { get; set; }

        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }

        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }

        [DataMember(Name = "prod_addon_id")]
        [JsonProperty("prod_addon_id")]
        public long ProdAddonId { get; set; }

        [DataMember(Name = "marking_rate")]
        [JsonProperty("marking_rate")]
        public decimal MarkingRate { get; set; }

        [DataMember(Name = "marking_price")]
        [JsonProperty("marking_price")]
        public decimal MarkingPrice { get; set; }
    }

    public static class SalesOrderItemAddOnExtensions
    {
        /// <summary>
        /// Inserts all twelve columns, including the Id the caller set, and returns the SQLite
        /// rowid of this insert.
        /// </summary>
        public static long Save(this SalesOrderItemAddOn salesOrderItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesOrderItemAddOn (Id, DbId, StoreId, SalesOrderItemId, ProductAddonId, ProductId, Name, Price, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesOrderItemId, @ProductAddonId, @ProductId, @Name, @Price, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", salesOrderItemAddOn);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesOrderItemAddOn salesOrderItemAddOn, SQLiteConnection connection)
        {
            // COUNT returns one row even without a match, so First() does not fail for a missing
            // add-on.
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesOrderItemAddOn WHERE Id = @Id", new { salesOrderItemAddOn.Id });
            return (int)result.First().Count > 0;
        }

        /// <summary>
        /// Rewrites every column except Id and CreatedAt. Extra is included, so a Qty change
        /// reaches the table through this call.
        /// </summary>
        public static void Update(this SalesOrderItemAddOn salesOrderItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrderItemAddOn
                SET DbId = @DbId, StoreId =  @StoreId, SalesOrderItemId = @SalesOrderItemId, ProductAddonId = @ProductAddonId, ProductId = @ProductId, Name = @Name, 
                Price = @Price, Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesOrderItemAddOn);
        }

        /// <summary>
        /// Removes the row outright rather than setting the Deleted column; nothing changes when no
        /// row has this Id.
        /// </summary>
        public static void Delete(this SalesOrderItemAddOn salesOrderItemAddOn, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesOrderItemAddOn WHERE Id = @Id", salesOrderItemAddOn);
        }
    }
}
