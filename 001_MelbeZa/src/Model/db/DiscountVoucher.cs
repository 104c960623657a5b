/*
 * Describes a discount voucher row that is stored in SQLite and exchanged as JSON, together with
 * the JSON shapes nested inside it. Extra holds a DiscountVoucherExtra object, whose Promo field
 * is a further JSON string parsed into DiscountPromo with its buy lists and free products. Reading
 * a promo's rules therefore takes two deserialization steps. The extension methods insert, test
 * for, update and delete a voucher by Id on a connection the caller supplies, passing the voucher
 * itself as the source of the @-named values.
 */
using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// One promo requirement: items from the product group ProductGroupId in quantity Qty. Qty is
    /// decimal, so fractional quantities parse too.
    /// </summary>
    public class DiscountPromoBuyProductGroup
    {
        [DataMember(Name = "product_group_id")]
        [JsonProperty("product_group_id")]
        public long ProductGroupId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    /// <summary>
    /// One promo requirement met by buying the combo ProductComboId in quantity Qty.
    /// </summary>
    public class DiscountPromoBuyProductCombo
    {
        [DataMember(Name = "product_combo_id")]
        [JsonProperty("product_combo_id")]
        public long ProductComboId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    /// <summary>
    /// One promo requirement met by buying items of the brand BrandId in quantity Qty.
    /// </summary>
    public class DiscountPromoBuyBrand
    {
        [DataMember(Name = "brand_id")]
        [JsonProperty("brand_id")]
        public long BrandId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    /// <summary>
    /// A product a promo gives free, named by product and variant, in quantity Qty.
    /// </summary>
    public class DiscountPromoFreeProduct
    {
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "variant_id")]
        [JsonProperty("variant_id")]
        public long VariantId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    /// <summary>
    /// A discount voucher or promo as synced from the server. Code "BX", "DQ", "DA" and "FI" mark
    /// the automatic promos, whose rules are the DiscountPromo JSON inside Extra.Promo. A rate is
    /// a fraction (0.1 is 10 %).
    /// </summary>
    public class DiscountVoucher
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [DataMember(Name = "title")]
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// ActiveDate is not nullable. ExpiryDate is nullable, and NoExpiry is a separate flag
        /// stored in its own column next to it.
        /// </summary>
        [DataMember(Name = "active_date")]
        [JsonProperty("active_date")]
        public DateTime ActiveDate { get; set; }

        [DataMember(Name = "no_expiry")]
        [JsonProperty("no_expiry")]
        public bool NoExpiry { get; set; }

        [DataMember(Name = "expiry_date")]
        [JsonProperty("expiry_date")]
        public DateTime? ExpiryDate { get; set; }

        [DataMember(Name = "min_order_amount")]
        [JsonProperty("min_order_amount")]
        public decimal MinOrderAmount { get; set; }

        [DataMember(Name = "once_per_customer")]
        [JsonProperty("once_per_customer")]
        public bool OncePerCustomer { get; set; }

        /// <summary>
        /// DiscountAmount is a fixed sum, and DiscountRate is the fraction described above. For
        /// example, a rate of 0.15 on a 20000 line gives 3000, which MaxDiscountAmount may then
        /// cap.
        /// </summary>
        [DataMember(Name = "discount_amount")]
        [JsonProperty("discount_amount")]
        public decimal DiscountAmount { get; set; }

        [DataMember(Name = "discount_rate")]
        [JsonProperty("discount_rate")]
        public decimal DiscountRate { get; set; }

        [DataMember(Name = "show_in_pos")]
        [JsonProperty("show_in_pos")]
        public bool ShowInPOS { get; set; }

        [DataMember(Name = "valid_for_all_products")]
        [JsonProperty("valid_for_all_products")]
        public bool ValidForAllProducts { get; set; }

        [DataMember(Name = "valid_for_all_product_combos")]
        [JsonProperty("valid_for_all_product_combos")]
        public bool ValidForAllProductCombos { get; set; }

        [DataMember(Name = "valid_for_all_customers")]
        [JsonProperty("valid_for_all_customers")]
        public bool ValidForAllCustomers { get; set; }

        /// <summary>
        /// Exists only in JSON: neither Save nor Update below names this column.
        /// </summary>
        [DataMember(Name = "valid_discount_voucher_ids")]
        [JsonProperty("valid_discount_voucher_ids")]
        public string ValidDiscountVoucherIds { get; set; }

        [DataMember(Name = "valid_product_group_ids")]
        [JsonProperty("valid_product_group_ids")]
        public string ValidProductGroupIds { get; set; }

        [DataMember(Name = "valid_product_ids")]
        [JsonProperty("valid_product_ids")]
        public string ValidProductIds { get; set; }

        [DataMember(Name = "valid_product_combo_ids")]
        [JsonProperty("valid_product_combo_ids")]
        public string ValidProductComboIds { get; set; }

        [DataMember(Name = "valid_customer_type_ids")]
        [JsonProperty("valid_customer_type_ids")]
        public string ValidCustomerTypeIds { get; set; }

        [DataMember(Name = "valid_customer_ids")]
        [JsonProperty("valid_customer_ids")]
        public string ValidCustomerIds { get; set; }

        /// <summary>
        /// Raw JSON text of a DiscountVoucherExtra. It is stored as-is in the Extra column and
        /// parsed only when a derived property such as MaxDiscountAmount is read.
        /// </summary>
        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Set to local time when the object is built, and replaced by any created_at value in
        /// incoming JSON. The SQL statements below never write it.
        /// </summary>
        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// The most a percentage voucher takes off a line, kept in Extra; 0 means no cap.
        /// </summary>
        [JsonIgnore]
        public decimal MaxDiscountAmount
        {
            get
            {
                // A null or empty Extra skips parsing and gives the 0 "no cap" value directly.
                if (Extra == null || Extra.Length == 0)
                    return 0;
                // Extra is parsed again on every read, with no caching. A missing
                // max_discount_amount key leaves the decimal default, so {"use_dine_in":true}
                // gives 0 and {"max_discount_amount":25000} gives 25000. Malformed JSON makes
                // Newtonsoft throw here.
                return JsonConvert.DeserializeObject<DiscountVoucherExtra>(Extra).MaxDiscountAmount;
            }
        }

        /// <summary>
        /// The cap when the voucher is applied by hand to an item: the same MaxDiscountAmount.
        /// </summary>
        [JsonIgnore]
        public decimal MaxDiscountManual { get { return MaxDiscountAmount; } }
    }

    /// <summary>
    /// JSON kept in DiscountVoucher.Extra. Promo is itself a JSON string (DiscountPromo). The
    /// Use* flags limit the voucher to the order types named in the order's remark.
    /// </summary>
    public class DiscountVoucherExtra
    {
        /// <summary>
        /// Stored as an encoded JSON string inside Extra's JSON rather than as a nested object, so
        /// PromoDeserialize has to parse it a second time.
        /// </summary>
        [DataMember(Name = "promo")]
        [JsonProperty("promo")]
        public string Promo { get; set; }

        [DataMember(Name = "max_discount_amount")]
        [JsonProperty("max_discount_amount")]
        public decimal MaxDiscountAmount { get; set; }

        [DataMember(Name = "use_dine_in")]
        [JsonProperty("use_dine_in")]
        public bool UseDineIn { get; set; }

        [DataMember(Name = "use_take_away")]
        [JsonProperty("use_take_away")]
        public bool UseTakeAway { get; set; }

        [DataMember(Name = "use_delivery")]
        [JsonProperty("use_delivery")]
        public bool UseDelivery { get; set; }

        [DataMember(Name = "use_reservation")]
        [JsonProperty("use_reservation")]
        public bool UseReservation { get; set; }

        /// <summary>
        /// Typed int, unlike the bool ValidFor* flags on DiscountVoucher. ValidBrandIds below is
        /// kept as plain text.
        /// </summary>
        [DataMember(Name = "valid_for_all_brands")]
        [JsonProperty("valid_for_all_brands")]
        public int ValidForAllBrands { get; set; }

        [DataMember(Name = "valid_brand_ids")]
        [JsonProperty("valid_brand_ids")]
        public string ValidBrandIds { get; set; }

        /// <summary>
        /// Comma list of "productId|variantId" entries.
        /// </summary>
        [DataMember(Name = "valid_product_variant_ids")]
        [JsonProperty("valid_product_variant_ids")]
        public string ValidProductVariantIds { get; set; }

        [JsonIgnore]
        public DiscountPromo PromoDeserialize
        {
            get
            {
                // A null or empty Promo yields null rather than an empty DiscountPromo, so callers
                // must check for null before reading any rule.
                if (Promo == null || Promo.Length == 0)
                    return null;
                // Parses on every access and returns a new object each time. Changes made to the
                // returned DiscountPromo are not written back into Promo.
                return JsonConvert.DeserializeObject<DiscountPromo>(Promo);
            }
        }
    }

    /// <summary>
    /// The rules of an automatic promo: what must be bought (products, variants, groups, combos
    /// or brands, each with a quantity), on which days (ValidDays: DayOfWeek numbers, Sunday 0)
    /// and hours (StartTime/EndTime "HH:mm:ss"), and what is free.
    /// </summary>
    public class DiscountPromo
    {
        [DataMember(Name = "apply_line_item")]
        [JsonProperty("apply_line_item")]
        public bool ApplyLineItem { get; set; }

        [DataMember(Name = "valid_days")]
        [JsonProperty("valid_days")]
        public string ValidDays { get; set; }

        [DataMember(Name = "start_time")]
        [JsonProperty("start_time")]
        public string StartTime { get; set; }

        [DataMember(Name = "end_time")]
        [JsonProperty("end_time")]
        public string EndTime { get; set; }

        [DataMember(Name = "buy_qty")]
        [JsonProperty("buy_qty")]
        public decimal BuyQty { get; set; }

        [DataMember(Name = "is_buy_combination")]
        [JsonProperty("is_buy_combination")]
        public bool IsBuyCombination { get; set; }

        [DataMember(Name = "multipliable")]
        [JsonProperty("multipliable")]
        public bool Multipliable { get; set; }

        [DataMember(Name = "max_discount_amount")]
        [JsonProperty("max_discount_amount")]
        public decimal MaxDiscountAmount { get; set; }

        /// <summary>
        /// Nothing here initializes these lists, so each one stays null when its key is absent from
        /// the promo JSON.
        /// </summary>
        [DataMember(Name = "buy_products")]
        [JsonProperty("buy_products")]
        public List<DiscountPromoBuyProduct> BuyProducts { get; set; }

        [DataMember(Name = "buy_product_groups")]
        [JsonProperty("buy_product_groups")]
        public List<DiscountPromoBuyProductGroup> BuyProductGroups { get; set; }

        [DataMember(Name = "buy_product_combos")]
        [JsonProperty("buy_product_combos")]
        public List<DiscountPromoBuyProductCombo> BuyProductCombos { get; set; }

        [DataMember(Name = "buy_brands")]
        [JsonProperty("buy_brands")]
        public List<DiscountPromoBuyBrand> BuyBrands { get; set; }

        [DataMember(Name = "free_products")]
        [JsonProperty("free_products")]
        public List<DiscountPromoFreeProduct> FreeProducts { get; set; }
    }

    /// <summary>
    /// A product to buy; VariantId 0 means any variant.
    /// </summary>
    public class DiscountPromoBuyProduct
    {
        [DataMember(Name = "product_id")]
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "variant_id")]
        [JsonProperty("variant_id")]
        public long VariantId { get; set; }

        [DataMember(Name = "qty")]
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
    }

    /// <summary>
    /// Keeps the DiscountVoucher table in line with a voucher object. Each method sends one SQL
    /// statement on the connection it is given, binding each @ name to the voucher property of the
    /// same name.
    /// </summary>
    public static class DiscountVoucherExtensions
    {
        /// <summary>
        /// Inserts the voucher under its own Id instead of letting SQLite choose one.
        /// ValidDiscountVoucherIds and CreatedAt are not among the columns written.
        /// </summary>
        public static long Save(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
           
            connection.ExecuteNonQuery(@"
                INSERT INTO DiscountVoucher (Id, StoreId, Code, Title, ActiveDate, NoExpiry, ExpiryDate, MinOrderAmount, OncePerCustomer, DiscountAmount, DiscountRate, ShowInPOS, ValidForAllProducts, ValidForAllProductCombos, ValidForAllCustomers, ValidProductGroupIds, ValidProductIds, ValidProductComboIds, ValidCustomerTypeIds, ValidCustomerIds, Extra, Active)
                VALUES (@Id, @StoreId, @Code, @Title, @ActiveDate, @NoExpiry, @ExpiryDate, @MinOrderAmount, @OncePerCustomer, @DiscountAmount, @DiscountRate, @ShowInPOS, @ValidForAllProducts, @ValidForAllProductCombos, @ValidForAllCustomers, @ValidProductGroupIds, @ValidProductIds, @ValidProductComboIds, @ValidCustomerTypeIds, @ValidCustomerIds, @Extra, @Active)", discountVoucher);

            // LastInsertRowId is the rowid of the newest insert on this connection, so it has to
            // be read before any other insert runs there. If Id is an INTEGER PRIMARY KEY column,
            // the value equals the voucher's Id.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
            // COUNT(1) without GROUP BY always returns exactly one row, holding 0 when no voucher
            // matches, so First() below always finds a row.
            var exists = connection.Query("SELECT COUNT(1) as 'Count' FROM DiscountVoucher WHERE Id = @Id", new { discountVoucher.Id });
            // The dynamic row exposes the aliased Count column. SQLite hands it back as a 64-bit
            // integer, which the cast narrows to int before the comparison.
            return (int)exists.First().Count > 0;
        }

        /// <summary>
        /// Rewrites every listed column of the row matching the voucher's Id. StoreId is left out
        /// of the SET list, so an update keeps the stored StoreId. If no row matches, nothing
        /// changes and no error is raised.
        /// </summary>
        public static void Update(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
           
            connection.ExecuteNonQuery(@"
                UPDATE DiscountVoucher
                SET
                Code = @Code, Title = @Title, ActiveDate = @ActiveDate, NoExpiry = @NoExpiry, ExpiryDate = @ExpiryDate, MinOrderAmount = @MinOrderAmount, OncePerCustomer = @OncePerCustomer, DiscountAmount = @DiscountAmount, DiscountRate = @DiscountRate, ShowInPOS = @ShowInPOS, ValidForAllProducts = @ValidForAllProducts, ValidForAllProductCombos = @ValidForAllProductCombos, ValidForAllCustomers = @ValidForAllCustomers, ValidProductGroupIds = @ValidProductGroupIds, ValidProductIds = @ValidProductIds, ValidProductComboIds = @ValidProductComboIds, ValidCustomerTypeIds = @ValidCustomerTypeIds, ValidCustomerIds = @ValidCustomerIds, Extra = @Extra, Active = @Active
                WHERE Id = @Id", discountVoucher);
        }

        public static void Delete(this DiscountVoucher discountVoucher, SQLiteConnection connection)
        {
            // Only Id is read from the voucher, and deleting an Id that is not in the table
            // changes nothing.
            connection.ExecuteNonQuery("DELETE FROM DiscountVoucher WHERE Id = @Id", discountVoucher);
        }
    }
}
