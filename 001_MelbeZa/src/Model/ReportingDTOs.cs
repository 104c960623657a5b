/*
 * Data-transfer classes for reporting and list screens, made of plain property bags plus read-only
 * computed properties that turn raw quantities, prices and dates into display strings and color
 * codes. StockSyncDTO is the one class with serializer attributes, giving snake_case wire names.
 * InventoryDTO carries both product-level and variant-level fields, and each of its getters that
 * chooses between them uses the same test: the variant value when VariantId is positive and
 * HasVariant is true, otherwise the product value. ShiftDateDTO and ReturnItemDTO hold a db entity
 * reference whose presence or absence switches what they display.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    /// <summary>
    /// Wire keys are "id", "stock_qty" and "hold_qty", set through JsonProperty and mirrored in
    /// DataMember.
    /// </summary>
    public class StockSyncDTO
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "stock_qty")]
        [JsonProperty("stock_qty")]
        public decimal StockQty { get; set; }



        [DataMember(Name = "hold_qty")]
        [JsonProperty("hold_qty")]
        public decimal HoldQty { get; set; }



    }

    /// <summary>
    /// Holds one sum per order component; nothing here derives TotalAmount from the other amounts,
    /// so whoever fills the object must set it.
    /// </summary>
    public class SalesOrderSumDTO {
        public decimal OrderAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ServiceChargeAmount { get; set; }
        public decimal ShippingCost { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal RedeemedAmount { get; set; }
        public decimal RoundedAmount { get; set; }
        public decimal PaymentChargeAmount { get; set; }
        public decimal TotalAmount { get; set; }
    }
    /// <summary>
    /// Same shape as ChartData plus an Id, so a chart slice can be traced back to its group.
    /// </summary>
    public class ProductGroupChartData {
        public long Id { get; set; }
        public string Label { get; set; }
        public decimal Value { get; set; }
    }
    public class ChartData
    {
        public string Label { get; set; }
        public decimal Value { get; set; }
    }

    public class InventoryDTO
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }

        public string ProductSku { get; set; }
        public string ProductPhotoUrl { get; set; }
        public decimal ProductSellPrice { get; set; }
        public decimal ProductStockQty { get; set; }
        public decimal ProductHoldQty { get; set; }
        public decimal LowStockAlert { get; set; }

        public bool HasVariant { get; set; }
        public bool TrackInventory { get; set; }

        public long VariantId { get; set; }
        public string VariantName { get; set; }
        public string VariantSku { get; set; }
        public string VariantPhotoUrl { get; set; }
        public decimal VariantSellPrice { get; set; }
        public decimal VariantStockQty { get; set; }
        public decimal VariantHoldQty { get; set; }


        /// <summary>
        /// Appends " - " and the variant name only when VariantName is non-null and non-empty, so
        /// "Shirt" with "Red" gives "Shirt - Red" and "Shirt" with "" gives "Shirt". This getter
        /// does not check VariantId or HasVariant.
        /// </summary>
        public string ProductNameVariant {
            get {
                return String.Format("{0}{1}", ProductName,
                    (VariantName != null && VariantName.Length > 0) ? String.Format(" - {0}", VariantName) : "");
            }
        }

        /// <summary>
        /// Both conditions are needed: with HasVariant true but VariantId 0, ProductSku is still
        /// returned.
        /// </summary>
        public string Sku {
            get {
                if (VariantId > 0 && HasVariant)
                    return VariantSku;
                else
                    return ProductSku;
            }
        }

        public string FStockQty
        {
            get
            {
                // Untracked items show the infinity sign before any quantity is looked at, so
                // stored quantities are ignored for them.
                if (!TrackInventory)
                    return "∞";

                if (VariantId > 0 && HasVariant)
                    return Helper.NumberFormat.ToString3(VariantStockQty);
                else
                    return Helper.NumberFormat.ToString3(ProductStockQty);
            }
        }

        public string FHoldQty
        {
            get
            {
                if (!TrackInventory)
                    return "∞";

                if (VariantId > 0 && HasVariant)
                    return Helper.NumberFormat.ToString3(VariantHoldQty);
                else
                    return Helper.NumberFormat.ToString3(ProductHoldQty);
            }
        }

        /// <summary>
        /// Returns a hex color for the stock figure: dark "#212121" for untracked or sufficient
        /// stock, orange "#F57C00" for low stock, red "#D32F2F" for none.
        /// </summary>
        public string StockQtyColor
        {
            get
            {
                if (!TrackInventory)
                    return "#212121";
                if (VariantId > 0 && HasVariant)
                {
                    // With LowStockAlert 5, a stock of 3 gives orange, 0 or below gives red, and 5
                    // or more gives dark. With LowStockAlert 0 the low-stock test can never hold,
                    // so every positive stock is dark.
                    if (VariantStockQty > 0 && VariantStockQty < LowStockAlert)
                        return "#F57C00";
                    if (VariantStockQty <= 0)
                        return "#D32F2F";
                    else
                        return"#212121";
                }
                else
                {
                    if (ProductStockQty > 0 && ProductStockQty < LowStockAlert)
                        return "#F57C00";
                    if (ProductStockQty <= 0)
                        return "#D32F2F";
                    else
                        return  "#212121";
                }
            }
        }

        /// <summary>
        /// Prices go through NumberFormat.ToString, while the quantity getters above use ToString3.
        /// </summary>
        public string FSellPrice
        {
            get
            {
                if (VariantId > 0 && HasVariant)
                    return Helper.NumberFormat.ToString(VariantSellPrice);
                else
                    return Helper.NumberFormat.ToString(ProductSellPrice);
            }
        }

        public string PhotoUrl
        {
            get
            {
                if (VariantId > 0 && HasVariant)
                    return VariantPhotoUrl;
                else
                    return ProductPhotoUrl;
            }
        }
    }



    /// <summary>
    /// Row description for a shift balance list; the flags mark the row kind and the getters below
    /// derive display values from them.
    /// </summary>
    public class ShiftBalanceListItemDTO
    {
        public string Title { get; set; }
        public bool WithSpace { get; set; }
        public bool IsCashInOut { get; set; }
        public bool IsHeader { get; set; }
        public bool IsGroup { get; set; }
        public bool IsSummary { get; set; }
        public string Value { get; set; }
        public bool Clickable { get; set; }

        /// <summary>
        /// Summary rows get a light gray "#eeeeee" background, every other row "White".
        /// </summary>
        public string BackgroundColor { get {
                if (IsSummary)
                    return "#eeeeee";
                else
                    return "White";
                } }
        public bool NotClickable { get { return !Clickable; } }

        /// <summary>
        /// True only for spacing rows that cannot be clicked.
        /// </summary>
        public bool WithSpaceNotClickable { get { return WithSpace && !Clickable; } }
    }
    public class ShiftBalanceOnlineTransaction
    {
        /// <summary>
        /// Nullable, so a transaction entry can exist without an id.
        /// </summary>
        public long? id { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
    }
    public class CultureDTO
    {
        public string Code { get; set; }
        public string LangCode { get; set; }
        public string LangName { get; set; }
        public string Icon { get; set; }
    }

    public class ShiftDateDTO
    {
        public DateTime Date { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public decimal Amount { get; set; }
        public bool WithAmount { get; set; }

        public db.ShiftBalance ShiftBalance { get; set; }

        public string FDate
        {
            get
            {
               // Abbreviated weekday, two-digit day, abbreviated month and four-digit year, with
               // names from the current culture.
               return Date.ToString("ddd, dd MMM yyyy");
            }
        }

        public string FShiftTimes
        {
            get
            {
                // Without a ShiftBalance the localized full_day text is shown and StartTime and
                // EndTime are ignored; otherwise both times are shown in 24-hour HH:mm:ss form.
                if (ShiftBalance != null)
                    return String.Format("{0} - {1}", StartTime.ToString("HH:mm:ss"), EndTime.ToString("HH:mm:ss"));
                else
                    return Properties.Resources.full_day;
            }
        }

        public string FAmount
        {
            get
            {
                // Gives an empty string when WithAmount is false, even if Amount is nonzero.
                if (WithAmount)
                    return Helper.NumberFormat.ToString(Amount);
                else
                    return "";
            }
        }
    }

    public class IconTextDTO
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Icon { get; set; }
    }

    public class RefundableItemDTO
    {
        public string Id { get; set; }
        public string ItemName { get; set; }
        public decimal Qty { get; set; }
        public decimal Price { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Keeps the source sales order item alongside the display copy of its name, quantity and
        /// price.
        /// </summary>
        public db.SalesOrderItem OrderItem { get; set; }

        public string FQty
        {
            get
            {
                return Helper.NumberFormat.ToString(Qty);
            }

        }
        
        public string FPrice
        {
            get
            {
                return Helper.NumberFormat.ToString(Price);
            }

        }
    }

    /// <summary>
    /// Amounts are held here as already formatted strings, unlike RefundableItemDTO, which formats
    /// its numbers on read.
    /// </summary>
    public class ReturnItemDTO
    {
        public long Id { get; set; }
        public string ItemName { get; set; }
        public string FQty { get; set; }
        public string FPrice { get; set; }
        public string FAddOnPrice { get; set; }
        public string FDiscount { get; set; }
        public string FAmount { get; set; }

        public string Additional { get; set; }
        public bool HasDiscount { get; set; }
        public bool IsTax { get; set; }
        public bool IsServiceCharge { get; set; }
        public db.SalesReturnItem ReturnItem { get; set; }

        /// <summary>
        /// A row without a ReturnItem counts as a summary row; IsNotSummary is always its exact
        /// opposite.
        /// </summary>
        public bool IsSummary { get { return ReturnItem == null; } }
        public bool IsNotSummary { get { return ReturnItem != null; } }
        
        
        /// <summary>
        /// Only null counts as absent here, so an empty string still reports an add-on price,
        /// whereas HasAdditional also requires non-empty text.
        /// </summary>
        public bool HasAddOnPrice { get { return FAddOnPrice != null; } }
        public bool HasAdditional { get { return Additional != null && Additional.Length > 0; } }


    }

    public class TitleDescriptionDTO
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
