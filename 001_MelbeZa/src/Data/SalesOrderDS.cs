using System;
using System.Data;
using System.Linq;

namespace MelbeZa.Data
{
    /// <summary>
    /// Typed DataSet of the custom receipt (Crystal Reports): one table per part of an order, as
    /// ConvertSalesOrderToDataSet fills them. Each table's columns are its row class's properties.
    /// </summary>
    public class SalesOrderDS : DataSet
    {
        public StoreDataTable Store { get; } = new StoreDataTable();
        public SalesOrderDataTable SalesOrder { get; } = new SalesOrderDataTable();
        public SalesOrderItemDataTable SalesOrderItem { get; } = new SalesOrderItemDataTable();
        public SalesOrderItemProductDataTable SalesOrderItemProduct { get; } = new SalesOrderItemProductDataTable();
        public SalesOrderItemAddOnDataTable SalesOrderItemAddOn { get; } = new SalesOrderItemAddOnDataTable();
        public CreditPaymentDataTable CreditPayment { get; } = new CreditPaymentDataTable();

        public SalesOrderDS()
        {
            DataSetName = "SalesOrderDS";
            Tables.Add(Store);
            Tables.Add(SalesOrder);
            Tables.Add(SalesOrderItem);
            Tables.Add(SalesOrderItemProduct);
            Tables.Add(SalesOrderItemAddOn);
            Tables.Add(CreditPayment);
        }

        /// <summary>
        /// A table whose columns are the public properties of its row class TRow.
        /// </summary>
        public abstract class TypedTable<TRow> : DataTable where TRow : TypedRow
        {
            protected TypedTable(string name) : base(name)
            {
                foreach (var property in typeof(TRow).GetProperties().Where(p => p.DeclaringType == typeof(TRow)))
                {
                    Columns.Add(property.Name, property.PropertyType);
                }
            }

            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected TRow NewTypedRow()
            {
                return (TRow)NewRow();
            }
        }

        public abstract class TypedRow : DataRow
        {
            protected TypedRow(DataRowBuilder builder) : base(builder) { }

            protected T Get<T>(string column)
            {
                return IsNull(column) ? default(T) : (T)this[column];
            }

            protected void Set(string column, object value)
            {
                this[column] = value ?? DBNull.Value;
            }
        }

        public class StoreDataTable : TypedTable<StoreRow>
        {
            public StoreDataTable() : base("Store") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new StoreRow(builder); }

            public StoreRow NewStoreRow() { return NewTypedRow(); }

            public void AddStoreRow(StoreRow row) { Rows.Add(row); }
        }

        public class StoreRow : TypedRow
        {
            internal StoreRow(DataRowBuilder builder) : base(builder) { }

            public string Address { get { return Get<string>("Address"); } set { Set("Address", value); } }
            public bool HideOrderNo { get { return Get<bool>("HideOrderNo"); } set { Set("HideOrderNo", value); } }
            public long Id { get { return Get<long>("Id"); } set { Set("Id", value); } }
            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public string Phone1 { get { return Get<string>("Phone1"); } set { Set("Phone1", value); } }
            public string Phone2 { get { return Get<string>("Phone2"); } set { Set("Phone2", value); } }
            public string Phone3 { get { return Get<string>("Phone3"); } set { Set("Phone3", value); } }
            public bool PriceTaxIncluded { get { return Get<bool>("PriceTaxIncluded"); } set { Set("PriceTaxIncluded", value); } }
            public string ReceiptFooter { get { return Get<string>("ReceiptFooter"); } set { Set("ReceiptFooter", value); } }
            public string ReceiptHeader { get { return Get<string>("ReceiptHeader"); } set { Set("ReceiptHeader", value); } }
            public bool ReceiptPrintItemNotes { get { return Get<bool>("ReceiptPrintItemNotes"); } set { Set("ReceiptPrintItemNotes", value); } }
            public bool ReceiptPrintNumberItems { get { return Get<bool>("ReceiptPrintNumberItems"); } set { Set("ReceiptPrintNumberItems", value); } }
            public bool RestoMode { get { return Get<bool>("RestoMode"); } set { Set("RestoMode", value); } }
            public string TaxName { get { return Get<string>("TaxName"); } set { Set("TaxName", value); } }
            public decimal TaxRate { get { return Get<decimal>("TaxRate"); } set { Set("TaxRate", value); } }
            public bool TrackServer { get { return Get<bool>("TrackServer"); } set { Set("TrackServer", value); } }
            public bool WithLpoint { get { return Get<bool>("WithLpoint"); } set { Set("WithLpoint", value); } }
        }

        public class SalesOrderDataTable : TypedTable<SalesOrderRow>
        {
            public SalesOrderDataTable() : base("SalesOrder") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SalesOrderRow(builder); }

            public SalesOrderRow NewSalesOrderRow() { return NewTypedRow(); }

            public void AddSalesOrderRow(SalesOrderRow row) { Rows.Add(row); }
        }

        public class SalesOrderRow : TypedRow
        {
            internal SalesOrderRow(DataRowBuilder builder) : base(builder) { }

            public decimal BalancePoints { get { return Get<decimal>("BalancePoints"); } set { Set("BalancePoints", value); } }
            public decimal BeginningPoints { get { return Get<decimal>("BeginningPoints"); } set { Set("BeginningPoints", value); } }
            public string CashierName { get { return Get<string>("CashierName"); } set { Set("CashierName", value); } }
            public decimal ChangeAmount { get { return Get<decimal>("ChangeAmount"); } set { Set("ChangeAmount", value); } }
            public string ColCollectedBy { get { return Get<string>("ColCollectedBy"); } set { Set("ColCollectedBy", value); } }
            public string ColCollectedDate { get { return Get<string>("ColCollectedDate"); } set { Set("ColCollectedDate", value); } }
            public string ColCompletedDate { get { return Get<string>("ColCompletedDate"); } set { Set("ColCompletedDate", value); } }
            public string ColNotes { get { return Get<string>("ColNotes"); } set { Set("ColNotes", value); } }
            public string ColReceivedDate { get { return Get<string>("ColReceivedDate"); } set { Set("ColReceivedDate", value); } }
            public string ColReceivedFrom { get { return Get<string>("ColReceivedFrom"); } set { Set("ColReceivedFrom", value); } }
            public string ColStatusId { get { return Get<string>("ColStatusId"); } set { Set("ColStatusId", value); } }
            public string ColStatusName { get { return Get<string>("ColStatusName"); } set { Set("ColStatusName", value); } }
            public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { Set("CreatedAt", value); } }
            public decimal CreditPaymentAmount { get { return Get<decimal>("CreditPaymentAmount"); } set { Set("CreditPaymentAmount", value); } }
            public string CurrencyId { get { return Get<string>("CurrencyId"); } set { Set("CurrencyId", value); } }
            public string CurrencySymbol { get { return Get<string>("CurrencySymbol"); } set { Set("CurrencySymbol", value); } }
            public string CustomerAddress { get { return Get<string>("CustomerAddress"); } set { Set("CustomerAddress", value); } }
            public string CustomerCity { get { return Get<string>("CustomerCity"); } set { Set("CustomerCity", value); } }
            public string CustomerCode { get { return Get<string>("CustomerCode"); } set { Set("CustomerCode", value); } }
            public string CustomerCountry { get { return Get<string>("CustomerCountry"); } set { Set("CustomerCountry", value); } }
            public string CustomerEmail { get { return Get<string>("CustomerEmail"); } set { Set("CustomerEmail", value); } }
            public string CustomerName { get { return Get<string>("CustomerName"); } set { Set("CustomerName", value); } }
            public string CustomerPhone { get { return Get<string>("CustomerPhone"); } set { Set("CustomerPhone", value); } }
            public string CustomerPostalCode { get { return Get<string>("CustomerPostalCode"); } set { Set("CustomerPostalCode", value); } }
            public string CustomerState { get { return Get<string>("CustomerState"); } set { Set("CustomerState", value); } }
            public string CustomerSubdistrict { get { return Get<string>("CustomerSubdistrict"); } set { Set("CustomerSubdistrict", value); } }
            public string CustomerType { get { return Get<string>("CustomerType"); } set { Set("CustomerType", value); } }
            public decimal DiscountAmount { get { return Get<decimal>("DiscountAmount"); } set { Set("DiscountAmount", value); } }
            public string DiscountName { get { return Get<string>("DiscountName"); } set { Set("DiscountName", value); } }
            public decimal DiscountRate { get { return Get<decimal>("DiscountRate"); } set { Set("DiscountRate", value); } }
            public string DiscountVoucherCode { get { return Get<string>("DiscountVoucherCode"); } set { Set("DiscountVoucherCode", value); } }
            public string DropshipContactPhone { get { return Get<string>("DropshipContactPhone"); } set { Set("DropshipContactPhone", value); } }
            public string DropshipSenderName { get { return Get<string>("DropshipSenderName"); } set { Set("DropshipSenderName", value); } }
            public string DropshipStoreName { get { return Get<string>("DropshipStoreName"); } set { Set("DropshipStoreName", value); } }
            public decimal EarnedPoints { get { return Get<decimal>("EarnedPoints"); } set { Set("EarnedPoints", value); } }
            public string Id { get { return Get<string>("Id"); } set { Set("Id", value); } }
            public bool IsPaid { get { return Get<bool>("IsPaid"); } set { Set("IsPaid", value); } }
            public string Notes { get { return Get<string>("Notes"); } set { Set("Notes", value); } }
            public decimal OrderAmount { get { return Get<decimal>("OrderAmount"); } set { Set("OrderAmount", value); } }
            public DateTime OrderDate { get { return Get<DateTime>("OrderDate"); } set { Set("OrderDate", value); } }
            public string OrderNo { get { return Get<string>("OrderNo"); } set { Set("OrderNo", value); } }
            public DateTime OrderTime { get { return Get<DateTime>("OrderTime"); } set { Set("OrderTime", value); } }
            public decimal PaymentAmount { get { return Get<decimal>("PaymentAmount"); } set { Set("PaymentAmount", value); } }
            public decimal PaymentAmount2 { get { return Get<decimal>("PaymentAmount2"); } set { Set("PaymentAmount2", value); } }
            public decimal PaymentChargeAmount { get { return Get<decimal>("PaymentChargeAmount"); } set { Set("PaymentChargeAmount", value); } }
            public decimal PaymentChargeRate { get { return Get<decimal>("PaymentChargeRate"); } set { Set("PaymentChargeRate", value); } }
            public string PaymentCurrencyId { get { return Get<string>("PaymentCurrencyId"); } set { Set("PaymentCurrencyId", value); } }
            public string PaymentCurrencySymbol { get { return Get<string>("PaymentCurrencySymbol"); } set { Set("PaymentCurrencySymbol", value); } }
            public DateTime PaymentDate { get { return Get<DateTime>("PaymentDate"); } set { Set("PaymentDate", value); } }
            public DateTime PaymentDueDate { get { return Get<DateTime>("PaymentDueDate"); } set { Set("PaymentDueDate", value); } }
            public decimal PaymentExchangeRate { get { return Get<decimal>("PaymentExchangeRate"); } set { Set("PaymentExchangeRate", value); } }
            public string PaymentModeName { get { return Get<string>("PaymentModeName"); } set { Set("PaymentModeName", value); } }
            public string PaymentModeName2 { get { return Get<string>("PaymentModeName2"); } set { Set("PaymentModeName2", value); } }
            public string PaymentRef { get { return Get<string>("PaymentRef"); } set { Set("PaymentRef", value); } }
            public string PaymentRef2 { get { return Get<string>("PaymentRef2"); } set { Set("PaymentRef2", value); } }
            public int PaymentTerms { get { return Get<int>("PaymentTerms"); } set { Set("PaymentTerms", value); } }
            public decimal RedeemedAmount { get { return Get<decimal>("RedeemedAmount"); } set { Set("RedeemedAmount", value); } }
            public decimal RedeemedPoints { get { return Get<decimal>("RedeemedPoints"); } set { Set("RedeemedPoints", value); } }
            public string Remark { get { return Get<string>("Remark"); } set { Set("Remark", value); } }
            public decimal RoundedAmount { get { return Get<decimal>("RoundedAmount"); } set { Set("RoundedAmount", value); } }
            public string ServedByName { get { return Get<string>("ServedByName"); } set { Set("ServedByName", value); } }
            public decimal ServiceChargeAmount { get { return Get<decimal>("ServiceChargeAmount"); } set { Set("ServiceChargeAmount", value); } }
            public decimal ServiceChargeRate { get { return Get<decimal>("ServiceChargeRate"); } set { Set("ServiceChargeRate", value); } }
            public string ShippingAddress { get { return Get<string>("ShippingAddress"); } set { Set("ShippingAddress", value); } }
            public string ShippingCity { get { return Get<string>("ShippingCity"); } set { Set("ShippingCity", value); } }
            public decimal ShippingCost { get { return Get<decimal>("ShippingCost"); } set { Set("ShippingCost", value); } }
            public string ShippingCountry { get { return Get<string>("ShippingCountry"); } set { Set("ShippingCountry", value); } }
            public string ShippingCourierId { get { return Get<string>("ShippingCourierId"); } set { Set("ShippingCourierId", value); } }
            public string ShippingPhone { get { return Get<string>("ShippingPhone"); } set { Set("ShippingPhone", value); } }
            public string ShippingPostalCode { get { return Get<string>("ShippingPostalCode"); } set { Set("ShippingPostalCode", value); } }
            public string ShippingServiceType { get { return Get<string>("ShippingServiceType"); } set { Set("ShippingServiceType", value); } }
            public string ShippingState { get { return Get<string>("ShippingState"); } set { Set("ShippingState", value); } }
            public string ShippingSubdisrict { get { return Get<string>("ShippingSubdisrict"); } set { Set("ShippingSubdisrict", value); } }
            public string ShippingTo { get { return Get<string>("ShippingTo"); } set { Set("ShippingTo", value); } }
            public string Station { get { return Get<string>("Station"); } set { Set("Station", value); } }
            public string Status { get { return Get<string>("Status"); } set { Set("Status", value); } }
            public long StoreId { get { return Get<long>("StoreId"); } set { Set("StoreId", value); } }
            public string TableNo { get { return Get<string>("TableNo"); } set { Set("TableNo", value); } }
            public decimal TaxAmount { get { return Get<decimal>("TaxAmount"); } set { Set("TaxAmount", value); } }
            public decimal TaxRate { get { return Get<decimal>("TaxRate"); } set { Set("TaxRate", value); } }
            public decimal TenderedAmount { get { return Get<decimal>("TenderedAmount"); } set { Set("TenderedAmount", value); } }
            public decimal TipsAmount { get { return Get<decimal>("TipsAmount"); } set { Set("TipsAmount", value); } }
            public decimal TotalAmount { get { return Get<decimal>("TotalAmount"); } set { Set("TotalAmount", value); } }
            public int TotalGuest { get { return Get<int>("TotalGuest"); } set { Set("TotalGuest", value); } }
            public decimal TotalWeight { get { return Get<decimal>("TotalWeight"); } set { Set("TotalWeight", value); } }
            public DateTime UpdatedAt { get { return Get<DateTime>("UpdatedAt"); } set { Set("UpdatedAt", value); } }
        }

        public class SalesOrderItemDataTable : TypedTable<SalesOrderItemRow>
        {
            public SalesOrderItemDataTable() : base("SalesOrderItem") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SalesOrderItemRow(builder); }

            public SalesOrderItemRow NewSalesOrderItemRow() { return NewTypedRow(); }

            public void AddSalesOrderItemRow(SalesOrderItemRow row) { Rows.Add(row); }
        }

        public class SalesOrderItemRow : TypedRow
        {
            internal SalesOrderItemRow(DataRowBuilder builder) : base(builder) { }

            public decimal AddOnPrice { get { return Get<decimal>("AddOnPrice"); } set { Set("AddOnPrice", value); } }
            public decimal Amount { get { return Get<decimal>("Amount"); } set { Set("Amount", value); } }
            public string BrandId { get { return Get<string>("BrandId"); } set { Set("BrandId", value); } }
            public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { Set("CreatedAt", value); } }
            public bool Deleted { get { return Get<bool>("Deleted"); } set { Set("Deleted", value); } }
            public decimal DiscountAmount { get { return Get<decimal>("DiscountAmount"); } set { Set("DiscountAmount", value); } }
            public decimal DiscountRate { get { return Get<decimal>("DiscountRate"); } set { Set("DiscountRate", value); } }
            public string ExtraVoucherCode { get { return Get<string>("ExtraVoucherCode"); } set { Set("ExtraVoucherCode", value); } }
            public string ExtraVoucherName { get { return Get<string>("ExtraVoucherName"); } set { Set("ExtraVoucherName", value); } }
            public string GroupId { get { return Get<string>("GroupId"); } set { Set("GroupId", value); } }
            public string GroupName { get { return Get<string>("GroupName"); } set { Set("GroupName", value); } }
            public string Id { get { return Get<string>("Id"); } set { Set("Id", value); } }
            public string ItemName { get { return Get<string>("ItemName"); } set { Set("ItemName", value); } }
            public string ItemSKU { get { return Get<string>("ItemSKU"); } set { Set("ItemSKU", value); } }
            public string ItemVariantName { get { return Get<string>("ItemVariantName"); } set { Set("ItemVariantName", value); } }
            public decimal LoyaltyPoints { get { return Get<decimal>("LoyaltyPoints"); } set { Set("LoyaltyPoints", value); } }
            public string Note { get { return Get<string>("Note"); } set { Set("Note", value); } }
            public string OrderItemProducts { get { return Get<string>("OrderItemProducts"); } set { Set("OrderItemProducts", value); } }
            public decimal OriginalPrice { get { return Get<decimal>("OriginalPrice"); } set { Set("OriginalPrice", value); } }
            public decimal Price { get { return Get<decimal>("Price"); } set { Set("Price", value); } }
            public decimal Qty { get { return Get<decimal>("Qty"); } set { Set("Qty", value); } }
            public string SalesOrderId { get { return Get<string>("SalesOrderId"); } set { Set("SalesOrderId", value); } }
            public string SerialNo { get { return Get<string>("SerialNo"); } set { Set("SerialNo", value); } }
            public long StoreId { get { return Get<long>("StoreId"); } set { Set("StoreId", value); } }
            public decimal TotalLoyaltyPoints { get { return Get<decimal>("TotalLoyaltyPoints"); } set { Set("TotalLoyaltyPoints", value); } }
            public decimal TotalWeight { get { return Get<decimal>("TotalWeight"); } set { Set("TotalWeight", value); } }
            public string Uom { get { return Get<string>("Uom"); } set { Set("Uom", value); } }
            public DateTime UpdatedAt { get { return Get<DateTime>("UpdatedAt"); } set { Set("UpdatedAt", value); } }
            public decimal Weight { get { return Get<decimal>("Weight"); } set { Set("Weight", value); } }
        }

        public class SalesOrderItemProductDataTable : TypedTable<SalesOrderItemProductRow>
        {
            public SalesOrderItemProductDataTable() : base("SalesOrderItemProduct") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SalesOrderItemProductRow(builder); }

            public SalesOrderItemProductRow NewSalesOrderItemProductRow() { return NewTypedRow(); }

            public void AddSalesOrderItemProductRow(SalesOrderItemProductRow row) { Rows.Add(row); }
        }

        public class SalesOrderItemProductRow : TypedRow
        {
            internal SalesOrderItemProductRow(DataRowBuilder builder) : base(builder) { }

            public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { Set("CreatedAt", value); } }
            public bool Deleted { get { return Get<bool>("Deleted"); } set { Set("Deleted", value); } }
            public string Id { get { return Get<string>("Id"); } set { Set("Id", value); } }
            public string ItemName { get { return Get<string>("ItemName"); } set { Set("ItemName", value); } }
            public string ItemVariantName { get { return Get<string>("ItemVariantName"); } set { Set("ItemVariantName", value); } }
            public decimal Qty { get { return Get<decimal>("Qty"); } set { Set("Qty", value); } }
            public string SalesOrderItemId { get { return Get<string>("SalesOrderItemId"); } set { Set("SalesOrderItemId", value); } }
            public string SerialNo { get { return Get<string>("SerialNo"); } set { Set("SerialNo", value); } }
            public long StoreId { get { return Get<long>("StoreId"); } set { Set("StoreId", value); } }
            public DateTime UpdatedAt { get { return Get<DateTime>("UpdatedAt"); } set { Set("UpdatedAt", value); } }
        }

        public class SalesOrderItemAddOnDataTable : TypedTable<SalesOrderItemAddOnRow>
        {
            public SalesOrderItemAddOnDataTable() : base("SalesOrderItemAddOn") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SalesOrderItemAddOnRow(builder); }

            public SalesOrderItemAddOnRow NewSalesOrderItemAddOnRow() { return NewTypedRow(); }

            public void AddSalesOrderItemAddOnRow(SalesOrderItemAddOnRow row) { Rows.Add(row); }
        }

        public class SalesOrderItemAddOnRow : TypedRow
        {
            internal SalesOrderItemAddOnRow(DataRowBuilder builder) : base(builder) { }

            public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { Set("CreatedAt", value); } }
            public bool Deleted { get { return Get<bool>("Deleted"); } set { Set("Deleted", value); } }
            public string Id { get { return Get<string>("Id"); } set { Set("Id", value); } }
            public string Name { get { return Get<string>("Name"); } set { Set("Name", value); } }
            public decimal Price { get { return Get<decimal>("Price"); } set { Set("Price", value); } }
            public string SalesOrderItemId { get { return Get<string>("SalesOrderItemId"); } set { Set("SalesOrderItemId", value); } }
            public long StoreId { get { return Get<long>("StoreId"); } set { Set("StoreId", value); } }
            public DateTime UpdatedAt { get { return Get<DateTime>("UpdatedAt"); } set { Set("UpdatedAt", value); } }
        }

        public class CreditPaymentDataTable : TypedTable<CreditPaymentRow>
        {
            public CreditPaymentDataTable() : base("CreditPayment") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CreditPaymentRow(builder); }

            public CreditPaymentRow NewCreditPaymentRow() { return NewTypedRow(); }

            public void AddCreditPaymentRow(CreditPaymentRow row) { Rows.Add(row); }
        }

        public class CreditPaymentRow : TypedRow
        {
            internal CreditPaymentRow(DataRowBuilder builder) : base(builder) { }

            public string CashierName { get { return Get<string>("CashierName"); } set { Set("CashierName", value); } }
            public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { Set("CreatedAt", value); } }
            public string Id { get { return Get<string>("Id"); } set { Set("Id", value); } }
            public string Notes { get { return Get<string>("Notes"); } set { Set("Notes", value); } }
            public decimal PaymentAmount { get { return Get<decimal>("PaymentAmount"); } set { Set("PaymentAmount", value); } }
            public DateTime PaymentDate { get { return Get<DateTime>("PaymentDate"); } set { Set("PaymentDate", value); } }
            public string PaymentMode { get { return Get<string>("PaymentMode"); } set { Set("PaymentMode", value); } }
            public string PaymentRef { get { return Get<string>("PaymentRef"); } set { Set("PaymentRef", value); } }
            public string SalesOrderId { get { return Get<string>("SalesOrderId"); } set { Set("SalesOrderId", value); } }
            public string Status { get { return Get<string>("Status"); } set { Set("Status", value); } }
            public long StoreId { get { return Get<long>("StoreId"); } set { Set("StoreId", value); } }
            public DateTime UpdatedAt { get { return Get<DateTime>("UpdatedAt"); } set { Set("UpdatedAt", value); } }
        }
    }
}
