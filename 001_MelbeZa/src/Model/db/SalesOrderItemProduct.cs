/*
 * Models one product component line of a sales order item and saves these lines to SQLite. The
 * line's additional price, unit of measure and completed quantity are packed into a JSON Extra
 * string. Every unit-related property goes through ExtraDeserialize, which builds a fresh payload
 * object on each call. Setters change that copy and serialize it back, so the Extra string is the
 * only place this state is held. The conversion factor and the printed unit text are derived from
 * that unit, with fallbacks when none is set. The extension methods insert, check, update or
 * delete one row keyed on Id.
 */
using System;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Runtime.Serialization;

using MelbeZa.Data;
using MelbeZa.Helper;



namespace MelbeZa.Model.db
{
    /// <summary>
    /// Payload held in the Extra string; members missing from the JSON stay at 0 or null.
    /// </summary>
    public class SalesOrderItemProductExtra
    {
        [DataMember(Name = "additional_price")]
        [JsonProperty("additional_price")]
        public decimal AdditionalPrice { get; set; }


        [DataMember(Name = "uom")]
        [JsonProperty("uom")]
        public UomExtraCombo Uom { get; set; }

        [DataMember(Name = "completed_qty")]
        [JsonProperty("completed_qty")]
        public int CompletedQty { get; set; }

        public SalesOrderItemProductExtra()
        {

        }
    }
    /// <summary>
    /// A component line of a combo order item. Its additional price and unit of measure live in
    /// the Extra JSON (SalesOrderItemProductExtra).
    /// </summary>
    public class SalesOrderItemProduct
    {
        /// <summary>
        /// Row key set by the caller; every extension method below matches rows on it.
        /// </summary>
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

        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "product_variant_id")]
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }

        [DataMember(Name = "product_group_id")]
        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }

        [DataMember(Name = "item_name")]
        [JsonProperty("item_name")]
        public string ItemName { get; set; } = "";

        [DataMember(Name = "item_variant_name")]
        [JsonProperty("item_variant_name")]
        public string ItemVariantName { get; set; } = "";

        [DataMember(Name = "item_photo_url")]
        [JsonProperty("item_photo_url")]
        public string ItemPhotoUrl { get; set; } = "";

        [DataMember(Name = "serial_no")]
        [JsonProperty("serial_no")]
        public string SerialNo { get; set; } = "";

        /// <summary>
        /// A real column, unlike the add-on quantity, which is kept inside Extra.
        /// </summary>
        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";

        [DataMember(Name = "deleted")]
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// A fresh copy of Extra, or an empty one when Extra is empty.
        /// </summary>
        [JsonIgnore]
        public SalesOrderItemProductExtra ExtraDeserialize
        {
            get
            {
                // An Extra rejected by Utility.ValidString yields an empty payload, so
                // AdditionalPrice and Uom always have an object to read from.
                if (!Utility.ValidString(Extra))
                    return new SalesOrderItemProductExtra();
                return JsonConvert.DeserializeObject<SalesOrderItemProductExtra>(Extra);
            }
        }

        [JsonIgnore]
        public decimal AdditionalPrice { get { return ExtraDeserialize.AdditionalPrice; } }

        /// <summary>
        /// The component's unit, read from and written back into Extra; the other Extra fields
        /// are kept.
        /// </summary>
        [JsonIgnore]
        public UomExtraCombo Uom
        {
            get { return ExtraDeserialize.Uom; }
            set
            {
                var extra = ExtraDeserialize;
                extra.Uom = value;
                // Assigning null stores a null uom in the JSON; after that UomId and Unit return
                // null and Converter returns 1.
                Extra = JsonConvert.SerializeObject(extra);
            }
        }

        [JsonIgnore]
        public string UomId
        {
            // Null when Extra holds no unit.
            get { return Uom?.UomID; }
            set
            {
                var uom = Uom;
                // Without a unit there is nothing to hold the id, so the value is dropped and no
                // unit is created.
                if (uom == null)
                    return;
                uom.UomID = value;
                // Reassigning through Uom is required: the unit came from a fresh parse, so
                // changing its id alone would leave Extra untouched.
                Uom = uom;
            }
        }

        /// <summary>
        /// Base units per unit of this line: the unit's converter, or 1 without a unit.
        /// </summary>
        [JsonIgnore]
        public decimal Converter
        {
            get
            {
                // Read once into a local, so Extra is parsed a single time for this result.
                var uom = Uom;
                // A zero converter counts as missing: converter 12 gives 12, while converter 0 or
                // no unit gives 1.
                return uom == null || uom.Converter == 0 ? 1m : uom.Converter;
            }
        }

        /// <summary>
        /// " (unit)" to append to a printed line, or null without a unit.
        /// </summary>
        [JsonIgnore]
        public string Unit
        {
            get
            {
                var uom = Uom;
                // A unit with a null id is treated like no unit; an id of BOX gives " (BOX)".
                if (uom?.UomID == null) return null;
                return $" ({uom.UomID})";
            }
        }
    }

    public static class SalesOrderItemProductExtensions
    {
        /// <summary>
        /// Inserts every column with the Id the caller set and returns the SQLite rowid of this
        /// insert.
        /// </summary>
        public static long Save(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {            
            connection.ExecuteNonQuery(@"
                INSERT INTO SalesOrderItemProduct (Id, DbId, StoreId, SalesOrderItemId, ProductId, ProductVariantId, ProductGroupId, ItemName, ItemVariantName, ItemPhotoUrl, SerialNo, Qty, Extra, Deleted, CreatedAt, UpdatedAt)
                VALUES (@Id, @DbId, @StoreId, @SalesOrderItemId, @ProductId, @ProductVariantId, @ProductGroupId, @ItemName, @ItemVariantName, @ItemPhotoUrl, @SerialNo, @Qty, @Extra, @Deleted, @CreatedAt, @UpdatedAt)", salesOrderItemProduct);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            // COUNT returns one row even when nothing matches, so First() always has a row to
            // read.
            var result = connection.Query("SELECT COUNT(1) as 'Count' FROM SalesOrderItemProduct WHERE Id = @Id", new { salesOrderItemProduct.Id });
            return (int)result.First().Count > 0;
        }

         /// <summary>
         /// Overwrites all columns except Id and CreatedAt. Extra is written whole, so any change
         /// made through Uom or UomId is saved here.
         /// </summary>
         public static void Update(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE SalesOrderItemProduct
                SET DbId = @DbId, StoreId =  @StoreId, SalesOrderItemId = @SalesOrderItemId, ProductId = @ProductId, ProductVariantId = @ProductVariantId, ProductGroupId = @ProductGroupId, 
                ItemName = @ItemName, ItemVariantName = @ItemVariantName, ItemPhotoUrl = @ItemPhotoUrl, SerialNo = @SerialNo, Qty = @Qty, 
                Extra = @Extra, Deleted = @Deleted, UpdatedAt = @UpdatedAt
                WHERE Id = @Id", salesOrderItemProduct);
        }

        /// <summary>
        /// Removes the row outright by Id rather than setting the Deleted column.
        /// </summary>
        public static void Delete(this SalesOrderItemProduct salesOrderItemProduct, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM SalesOrderItemProduct WHERE Id = @Id", salesOrderItemProduct);
        }
    }
}
