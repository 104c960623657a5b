/*
 * Plain data objects for the point-of-sale model: stock rows, payment gateway results, order and
 * return page results, cashier and kiosk records, printer data and sales report rows. Most are
 * plain property bags filled by JSON or by other code. A few add read-only properties that turn
 * stored values into display text, colors or flags. Those properties work out their value on every
 * read. ProductSalesDTO is the richest: it parses its ItemExtra JSON on demand and derives unit
 * quantity and formatted text from it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    /// <summary>
    /// Pairs qty with stock_qty for one product or variant, plus a list of material stock rows;
    /// JsonProperty maps each member to its snake_case key.
    /// </summary>
    public class ProductStockDTO
    {
        [JsonProperty("product_id")]
        public long ProductId { get; set; }
        [JsonProperty("product_variant_id")]
        public long ProductVariantId { get; set; }
        [JsonProperty("item_name")]
        public string ItemName { get; set; }
        [JsonProperty("qty")]
        public decimal Qty { get; set; }
        [JsonProperty("stock_qty")]
        public decimal StockQty { get; set; }

        [JsonProperty("materials")]
        public List<ProductMaterialStockDTO> Materials { get; set; }
    }

    /// <summary>
    /// Property names are already snake_case, so Newtonsoft matches keys such as
    /// payment_reference_id by name without JsonProperty attributes.
    /// </summary>
    public class TCashSocketResult
    {
        public string payment_reference_id { get; set; }
        public int payment_status { get; set; }
        public string transaction_sn { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Errcode and Error sit next to the QR string and status, so one object can carry either a
    /// usable payment or a failure.
    /// </summary>
    public class TCashPaymentResult
    {
        public string QrString { get; set; }
        public int PaymentStatus { get; set; }
        public string PaymentReferenceId { get; set; }
        public string TransactionSn { get; set; }
        public int Errcode { get; set; }
        public string Error { get; set; }
    }

    public class OvoPaymentResult
    {
        public string ResponseCode { get; set; }
        public string ApprovalCode { get; set; }
        public string ResponseMessage { get; set; }
        public string InvoiceNo { get; set; }
        public string Error { get; set; }
    }


    /// <summary>
    /// Keeps the row being split (SalesOrderItem) together with the chosen Qty, its MaxQty ceiling
    /// and the QtyOptions list offered for picking.
    /// </summary>
    public class SplitOrderItemDTO
    {
        public string Title { get; set; }
        public decimal Qty { get; set; }
        public decimal MaxQty { get; set; }
        public IList<decimal> QtyOptions { get; set; }
        public db.SalesOrderItem SalesOrderItem { get; set; }
    }

    public class OrderStatusDTO
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Each member carries both DataMember and JsonProperty names, so the same snake_case keys
    /// apply to either serializer.
    /// </summary>
    public class Cashier
    {

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }
        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [DataMember(Name = "email")]
        [JsonProperty("email")]
        public string Email { get; set; }

        [DataMember(Name = "role_id")]
        [JsonProperty("role_id")]
        public string RoleId { get; set; }

        /// <summary>
        /// Code is not set here and stays null until assigned, so CodeEmail falls back to Email for
        /// objects built this way.
        /// </summary>
        public Cashier(long id, string name, string email, string roleId)
        {
            Id = id;
            Name = name;
            Email = email;
            RoleId = roleId;
        }

        /// <summary>
        /// A null Name gives an empty string, so the helper is never called with null.
        /// </summary>
        public string IconContent
        {
            get {
                if (Name == null)
                    return "";
                return Helper.Utility.GetFirstTwoChars(Name); }
        }

        /// <summary>
        /// Uses Code when it is non-null and non-empty, otherwise Email; e.g. Code "" and Email
        /// "a@b" give "a@b"; both missing gives null.
        /// </summary>
        public string CodeEmail   
        {
            get {
                var tmp = Code;
                if (tmp == null || tmp.Length == 0)
                    tmp = Email;
                return tmp;
            }
        }

    }

    /// <summary>
    /// Marked DataContract, so DataContractSerializer writes only the DataMember members; JSON
    /// names come from JsonProperty, which uses a capital first letter for the OVO flag key.
    /// </summary>
    [DataContract]
    public class Kiosk
    {

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }
        [DataMember(Name = "primary_color")]
        [JsonProperty("primary_color")]
        public string PrimaryColor { get; set; }


        [DataMember(Name = "table_no")]
        [JsonProperty("table_no")]
        public string TableNo { get; set; }

        [DataMember(Name = "payment_mode_ids")]
        [JsonProperty("payment_mode_ids")]
        public string PaymentModeIds { get; set; }

        [DataMember(Name = "product_group_ids")]
        [JsonProperty("product_group_ids")]
        public string ProductGroupIds { get; set; }

        [DataMember(Name = "payment_ovo_activated")]
        [JsonProperty("Payment_ovo_activated")]
        public bool PaymentOvoActivated { get; set; }

        [DataMember(Name = "payment_tcash_activated")]
        [JsonProperty("payment_tcash_activated")]
        public bool PaymentTcashActivated { get; set; }

        [DataMember(Name = "activated")]
        [JsonProperty("activated")]
        public bool Activated { get; set; }
    }

    public class ColorNameDTO
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class PrintingStatusDTO
    {
        public db.PrinterSetting PrinterSetting { get; set; }
        public bool IsSuccess { get; set; }
    }

    public class OnlineSalesOrderResult
    {
        public int CurrentPage { get; set; }
        public int LastPage { get; set; }
        public decimal TotalAmount { get; set; }
        public List<db.SalesOrder> Data { get; set; }
        public string Error { get; set; }
    }

    public class OnlineSalesReturnResult
    {
        public int CurrentPage { get; set; }
        public int LastPage { get; set; }
        public decimal TotalAmount { get; set; }
        public List<db.SalesReturn> Data { get; set; }
        public string Error { get; set; }
    }

    public class SelfSalesOrderResult
    {
        public int CurrentPage { get; set; }
        public int LastPage { get; set; }
        public int Total { get; set; }
        public List<db.SalesOrder> Data { get; set; }
        public string Error { get; set; }
    }

    public class SelfSalesOrderCountResult
    {
        public int Count { get; set; }
        public string Error { get; set; }
    }

    public class UpdateCollectionResult
    {
        public int Success { get; set; }
        public string Error { get; set; }
    }

    public class BitmapData
    {
        public System.Collections.BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public class PrinterNameDTO
    {
        public string Name { get; set; }
        public bool IsOPOS { get; set; }
    }

    public class ProductSalesDTO
    {
        public long ProductId { get; set; }
        public long ProductVariantId { get; set; }

        public long ProductAddonId { get; set; }

        public long ProductComboId { get; set; }
        public long ProductGroupId { get; set; }
        public string ItemName { get; set; }

        public string ItemVariantName { get; set; }

        
        public string ProductGroupName { get; set; }
        public decimal Qty { get; set; }
        public decimal Amount { get; set; }

        public bool IsGroup { get; set; }

        public string ItemExtra { get; set; }
        /// <summary>
        /// Parses ItemExtra again on every read; when the helper rejects the string, a new empty
        /// SalesOrderItemExtra is returned instead.
        /// </summary>
        public db.SalesOrderItemExtra ExtraDeserialize
        {
            get
            {
                if (!Helper.Utility.ValidString(ItemExtra))
                    return new db.SalesOrderItemExtra();
                else
                    return JsonConvert.DeserializeObject<db.SalesOrderItemExtra>(ItemExtra);
            }
        }

        
        /// <summary>
        /// Multiplies Qty by the unit converter from the parsed extra using lifted nullable math,
        /// e.g. Qty 3 with Converter 12 gives 36; with no Uom or Converter the product is null and
        /// the result is 1, not Qty.
        /// </summary>
        public decimal QtyUOM
        {
            get
            {
                decimal? result = Qty * ExtraDeserialize?.Uom?.Converter;
                return result ?? 1;
            }
        }

        /// <summary>
        /// Puts the variant name on a second line only when it is non-empty, e.g. "Tea\nLarge";
        /// otherwise just ItemName.
        /// </summary>
        public string FName
        {
            get {
                if (ItemVariantName != null && ItemVariantName.Length > 0)
                    return String.Format("{0}\n{1}", ItemName, ItemVariantName);
                else
                    return ItemName;
            }
        }

        /// <summary>
        /// Both branches produce Qty above Amount on two lines, each formatted by
        /// NumberFormat.ToString.
        /// </summary>
        public string FQtyAmount
        {
            get {
                string result;
                if (IsGroup)
                    result = String.Format("{0}\n{1}", Helper.NumberFormat.ToString(Qty), Helper.NumberFormat.ToString(Amount));
                else
                    result = String.Format("{0}\n{1}", Helper.NumberFormat.ToString(Qty),Helper.NumberFormat.ToString(Amount));
                return result;
            }
        }

        /// <summary>
        /// Non-group rows get two trailing spaces after the amount; group rows get the bare
        /// formatted amount.
        /// </summary>
        public string FAmount
        { 
            get {
                string result;
                if (IsGroup)
                    result = Helper.NumberFormat.ToString(Amount);
                else
                    result = String.Format("{0}  ", Helper.NumberFormat.ToString(Amount));
                return result;
            }
        }
        /// <summary>
        /// Group rows are "Bold" with margin "5 6 5 2"; other rows are "Normal" with "5 6".
        /// </summary>
        public string FontWeight { get {
                if (IsGroup)
                    return "Bold";
                else
                    return "Normal";
            } }
        public string Margin { get {
                if (IsGroup)
                    return "5 6 5 2";
                else
                    return "5 6";
            } }
        /// <summary>
        /// Negation of IsGroup, exposed as its own property.
        /// </summary>
        public bool IsNotGroup { get { return !IsGroup; } }
    }

    public class BooleanDTO
    {
        public string Text { get; set; }
        public bool Value { get; set; }
    }

    /// <summary>
    /// Exposes the same IconContent and CodeEmail members as Cashier, so either object can fill the
    /// same fields.
    /// </summary>
    public class ServedBy
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }
        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        public string IconContent
        {
            get
            {
                if (Name == null)
                    return "";
                return Helper.Utility.GetFirstTwoChars(Name);
            }
        }

        /// <summary>
        /// ServedBy has no email, so this returns Code unchanged, null included.
        /// </summary>
        public string CodeEmail
        {
            get
            {
                return Code;
            }
        }
    }
}
