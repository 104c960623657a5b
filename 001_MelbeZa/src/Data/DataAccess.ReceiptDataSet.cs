/*
 * Flattens a store and one sales order, including its customer, items, sub-products, add-ons and
 * credit payments, into the typed tables of a SalesOrderDS, with receipt fields such as header,
 * footer and tax settings on the store row. Further product, variant, group and customer details
 * come from lookups that run during the conversion. The remaining members are Dapper queries on
 * the shared connection _dbConn. They load sales returns with their nested items, list active
 * credit payments, and page through active combos, products, variants, customers and layouts. The
 * paged queries use SQLite's "LIMIT offset, count" form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Data;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Helper;
using System.Windows;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Builds one Store row and one SalesOrder row, then child rows per order item, plus one
        /// CreditPayment row per payment. Empty child collections just leave their tables empty.
        /// The item, sub-product and add-on loops read item.OrderItemProducts and
        /// item.OrderItemAddons, and the payment loop reads salesOrder.CreditPayments, without null
        /// checks, so those lists must be set before the call.
        /// </summary>
        public DataSet ConvertSalesOrderToDataSet(Store store, SalesOrder salesOrder)
        {
            // The customer stays null when CustomerId is zero or negative. The Customer* address
            // and contact columns are then not assigned and keep the table's defaults.
            Customer customer = null;
            if (salesOrder.CustomerId > 0)
            {
                customer = GetCustomerById(salesOrder.CustomerId);
            }

            SalesOrderDS dataset = new SalesOrderDS();

            SalesOrderDS.StoreRow storeRow = dataset.Store.NewStoreRow();
            storeRow.Id = store.Id;
            storeRow.Name = store.Name;
            storeRow.ReceiptHeader = store.ReceiptHeader;
            storeRow.ReceiptFooter = store.ReceiptFooter;
            storeRow.TaxName = store.TaxName;
            storeRow.TaxRate = store.TaxRate;
            storeRow.HideOrderNo = store.HideOrderNo;
            storeRow.RestoMode = store.RestoMode;
            storeRow.ReceiptPrintItemNotes = store.ReceiptPrintItemNotes;
            storeRow.PriceTaxIncluded = store.PriceTaxIncluded;
            storeRow.ReceiptPrintNumberItems = store.ReceiptPrintNumberItems;
            storeRow.WithLpoint = store.WithLpoint;
            storeRow.TrackServer = store.TrackServer;
            // Only the part before the first '\n' goes on the row. For example, an address "12
            // Main St\nCityville" becomes "12 Main St", and an address with no newline is copied
            // whole.
            storeRow.Address = store.Address.Contains("\n") ? store.Address.Split('\n')[0] : store.Address;
            storeRow.Phone1 = store.StorePhone1;
            storeRow.Phone2 = store.StorePhone2;
            storeRow.Phone3 = store.StorePhone3;
            dataset.Store.AddStoreRow(storeRow);

            SalesOrderDS.SalesOrderRow soRow = dataset.SalesOrder.NewSalesOrderRow();
            soRow.Id = salesOrder.Id;
            soRow.StoreId = salesOrder.StoreId;
            soRow.OrderNo = salesOrder.OrderNo;
            soRow.Station = salesOrder.Station;
            soRow.OrderNo = salesOrder.OrderNo;
            soRow.OrderDate = salesOrder.OrderDate;
            soRow.OrderTime = salesOrder.OrderTime;
            soRow.ServedByName = salesOrder.ServeByName;
            soRow.CashierName = salesOrder.CashierName;
            soRow.CustomerType = salesOrder.CustomerTypeName;
            soRow.CustomerName = salesOrder.CustomerName;
            soRow.CustomerCode = salesOrder.CustomerCode;

            if (customer != null)
            {
                soRow.CustomerAddress = customer.Address;
                soRow.CustomerPhone = customer.Phone;
                soRow.CustomerEmail = customer.Email;
                soRow.CustomerCountry = customer.CountryName;
                soRow.CustomerState = customer.StateName;
                soRow.CustomerCity = customer.CityName;
                soRow.CustomerSubdistrict = customer.SubdistrictName;
                soRow.CustomerPostalCode = customer.PostalCode;
            }

            soRow.TableNo = salesOrder.TableNo;
            soRow.TotalGuest = salesOrder.TotalGuest;

            soRow.ShippingTo = salesOrder.ShippingTo;
            soRow.ShippingAddress = salesOrder.ShippingAddress;
            soRow.ShippingPostalCode = salesOrder.ShippingPostalCode;
            soRow.ShippingPhone = salesOrder.ShippingPhone;
            soRow.ShippingCountry = salesOrder.ShippingCountryName;
            soRow.ShippingState = salesOrder.ShippingStateName;
            soRow.ShippingCity = salesOrder.ShippingCityName;
            soRow.ShippingSubdisrict = salesOrder.ShippingSubdistrictName;

            soRow.DropshipStoreName = salesOrder.DropshipStoreName;
            soRow.DropshipSenderName = salesOrder.DropshipSenderName;
            soRow.DropshipContactPhone = salesOrder.DropshipContactPhone;
            soRow.ShippingCourierId = salesOrder.ShippingCourierId;
            soRow.ShippingServiceType = salesOrder.ShippingServiceType;

            soRow.CurrencyId = salesOrder.CurrencyId;
            soRow.CurrencySymbol = salesOrder.CurrencySymbol;

            soRow.DiscountName = salesOrder.DiscountName;
            soRow.DiscountVoucherCode = salesOrder.DiscountVoucherCode;
            soRow.OrderAmount = salesOrder.OrderAmount;
            soRow.DiscountRate = salesOrder.DiscountRate;
            soRow.DiscountAmount = salesOrder.DiscountAmount;

            soRow.ServiceChargeRate = salesOrder.ServiceChargeRate;
            soRow.ServiceChargeAmount = salesOrder.ServiceChargeAmount;

            soRow.ShippingCost = salesOrder.ShippingCost;

            soRow.TaxRate = salesOrder.TaxRate;
            // With tax-inclusive pricing and no stored tax amount, the tax is derived from the
            // order through GetInclusiveTaxAmount. Otherwise the stored TaxAmount is used as is,
            // so a non-zero stored value is never recomputed.
            if (store.PriceTaxIncluded && salesOrder.TaxAmount == 0)
            {
                soRow.TaxAmount = salesOrder.GetInclusiveTaxAmount(store, false);
            }
            else
            {
                soRow.TaxAmount = salesOrder.TaxAmount;
            }
            soRow.RedeemedAmount = salesOrder.RedeemedAmount;
            soRow.RoundedAmount = salesOrder.RoundedAmount;

            soRow.PaymentChargeAmount = salesOrder.PaymentChargeAmount;
            soRow.PaymentChargeRate = salesOrder.PaymentChargeRate;
            soRow.TotalAmount = salesOrder.TotalAmount;
            soRow.TipsAmount = salesOrder.TipsAmount;
            soRow.CreditPaymentAmount = salesOrder.CreditPaymentAmount;
            soRow.PaymentCurrencyId = salesOrder.PaymentCurrencyId;
            soRow.PaymentCurrencySymbol = salesOrder.PaymentCurrencySymbol;
            soRow.PaymentExchangeRate = salesOrder.PaymentExchangeRate;
            soRow.TenderedAmount = salesOrder.TenderedAmount;
            soRow.PaymentAmount = salesOrder.PaymentAmount;
            soRow.PaymentAmount2 = salesOrder.PaymentAmount2;
            soRow.ChangeAmount = salesOrder.ChangeAmount;
            soRow.PaymentTerms = salesOrder.PaymentTerms;
            soRow.PaymentDueDate = salesOrder.PaymentDueDate;
            soRow.PaymentDate = salesOrder.PaymentDate;
            soRow.PaymentModeName = salesOrder.PaymentModeName;
            soRow.PaymentRef = salesOrder.PaymentRef;
            soRow.PaymentModeName2 = salesOrder.PaymentModeName2;
            soRow.PaymentRef2 = salesOrder.PaymentRef2;
            soRow.BeginningPoints = salesOrder.BeginningPoints;
            soRow.EarnedPoints = salesOrder.EarnedPoints;
            soRow.RedeemedPoints = salesOrder.RedeemedPoints;
            soRow.BalancePoints = salesOrder.BalancePoints;
            soRow.TotalWeight = salesOrder.TotalWeight;
            soRow.Remark = salesOrder.Remark;
            soRow.Notes = salesOrder.Notes;
            // A non-empty FCollectionInfo is added to the notes, with a blank line between them.
            // For example, Notes "Less sugar" and info "Ready Friday" give "Less sugar\n\nReady
            // Friday". If Notes is empty, the info alone is used.
            var cinfo = salesOrder.FCollectionInfo;
            if (cinfo != null && cinfo.Length > 0)
            {
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    soRow.Notes = string.Format("{0}\n\n{1}", salesOrder.Notes, cinfo);
                }
                else
                {
                    soRow.Notes = cinfo;
                }
            }

            // Extra is read as a SalesOrderExtra JSON object, and an empty or null Extra gives a
            // fresh default object. A missing CollectionInfo is replaced with an empty one, so
            // every Col* column below gets "" instead of null when a value is absent.
            var extra = (salesOrder.Extra != null && salesOrder.Extra.Length > 0) ? JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra) : new SalesOrderExtra();
            if (extra.CollectionInfo == null)
            {
                extra.CollectionInfo = new CollectionInfo();
            }
            soRow.ColReceivedDate = extra.CollectionInfo.ReceivedDate ?? "";
            soRow.ColReceivedFrom = extra.CollectionInfo.ReceivedFrom ?? "";
            soRow.ColCompletedDate = extra.CollectionInfo.CompletedDate ?? "";
            soRow.ColCollectedDate = extra.CollectionInfo.CollectedDate ?? "";
            soRow.ColCollectedBy = extra.CollectionInfo.CollectedBy ?? "";
            soRow.ColNotes = extra.CollectionInfo.Notes ?? "";
            soRow.ColStatusId = extra.CollectionInfo.CollectionStatusId ?? "";
            soRow.ColStatusName = extra.CollectionInfo.CollectionStatusName ?? "";

            soRow.IsPaid = salesOrder.IsPaid;
            soRow.Status = salesOrder.Status;
            soRow.CreatedAt = salesOrder.CreatedAt;
            soRow.UpdatedAt = salesOrder.UpdatedAt;

            dataset.SalesOrder.AddSalesOrderRow(soRow);

            // Items marked Deleted get no SalesOrderItem row. The sub-product and add-on loops
            // that follow sit outside that check and filter only on each child's own Deleted flag.
            foreach (SalesOrderItem item in salesOrder.OrderItems)
            {
                if (!item.Deleted)
                {
                    Product product = null;
                    string sku = "";
                    string uom = "";
                    string brandId = "";
                    string extraVoucherCode = "";
                    string extraVoucherName = "";
                    SalesOrderItemExtra itemExtra = null;

                    // SKU, unit, brand and the item's voucher fields are looked up only when
                    // ProductId is above 1. For any other id they stay "" and itemExtra stays
                    // null.
                    if (item.ProductId > 1)
                    {
                        product = Instance.GetProductById(item.ProductId);
                        // When the variant id is above 1, the SKU comes only from the variant. If
                        // that variant is not found or has no SKU, sku stays "" and the product's
                        // SKU is not used in its place.
                        if (item.ProductVariantId > 1)
                        {
                            ProductVariant variant = Instance.GetProductVariantById(item.ProductVariantId);
                            if (variant != null && variant.SKU != null)
                            {
                                sku = variant.SKU;
                            }
                        }
                        else if (product != null && product.SKU != null)
                        {
                            sku = product.SKU;
                        }
                        if (product != null)
                        {
                            // Product.Extra is deserialized as is, so every product reached here
                            // must carry a JSON object in Extra; a null or empty value leaves
                            // productExtra null and the next line throws.
                            var productExtra = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                            uom = productExtra.Uom;
                            // Concatenating with "" turns the brand id into a string for the
                            // string-typed BrandId column.
                            brandId = "" + productExtra.BrandId;
                        }

                        // The item's own Extra JSON is parsed only inside this ProductId check. It
                        // supplies the voucher code and name here and the unit override further
                        // down.
                        if (item.Extra != null && item.Extra.Length > 0)
                        {
                            itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra);
                            extraVoucherCode = itemExtra.DiscountVoucherCode;
                            extraVoucherName = itemExtra.DiscountVoucherName;
                        }
                    }

                    SalesOrderDS.SalesOrderItemRow row = dataset.SalesOrderItem.NewSalesOrderItemRow();
                    row.Id = item.Id;
                    row.StoreId = item.StoreId;
                    row.SalesOrderId = item.SalesOrderId;
                    row.ItemName = item.ItemName;
                    row.ItemVariantName = item.ItemVariantName;
                    row.ItemSKU = sku;
                    row.SerialNo = item.SerialNo;
                    row.OriginalPrice = item.OriginalPrice;
                    row.Price = item.Price;
                    row.AddOnPrice = item.AddonPrice;
                    row.Weight = item.Weight;
                    row.Qty = item.Qty;
                    row.DiscountRate = item.DiscountRate;
                    row.DiscountAmount = item.DiscountAmount;
                    row.Amount = item.Amount;
                    row.TotalWeight = item.TotalWeight;
                    row.LoyaltyPoints = item.LoyaltyPoints;
                    row.TotalLoyaltyPoints = item.TotalLoyaltyPoints;
                    row.Note = item.Note;
                    row.BrandId = brandId;
                    // Group columns are filled only for a positive ProductGroupId. The id is
                    // stored as text, and the name comes from a lookup on that id.
                    if (item.ProductGroupId > 0)
                    {
                        ProductGroup prodGroup = Instance.GetProductGroupById(item.ProductGroupId);
                        row.GroupId = "" + item.ProductGroupId;
                        row.GroupName = prodGroup.Name;
                    }

                    // The unit name stored in the item's Extra takes priority over the product's
                    // default Uom. For example, a product whose default unit is "pcs", sold with
                    // an item Uom of "box", prints "box". The product unit, or "", is used only
                    // when the item has no non-empty unit name.
                    if (itemExtra != null && itemExtra.Uom != null && itemExtra.Uom.ProductUomName != null && itemExtra.Uom.ProductUomName.Length > 0)
                    {
                        row.Uom = itemExtra.Uom.ProductUomName;
                    }
                    else
                    {
                        row.Uom = uom;
                    }
                    row.ExtraVoucherCode = extraVoucherCode;
                    row.ExtraVoucherName = extraVoucherName;
                    row.Deleted = item.Deleted;
                    row.CreatedAt = item.CreatedAt;
                    row.UpdatedAt = item.UpdatedAt;

                    // Non-deleted sub-products are also packed into a single text column, one line
                    // each. Each line is two spaces, the quantity formatted by
                    // NumberFormat.ToString, "x ", the name, then " - variant" when a variant name
                    // exists, and a newline. For example, a sub-product Fries with variant Large
                    // gives "  <qty>x Fries - Large\n".
                    StringBuilder sbProducts = new StringBuilder();
                    foreach (SalesOrderItemProduct subItem in item.OrderItemProducts)
                    {
                        if (!subItem.Deleted)
                        {
                            if (subItem.ItemVariantName != null && subItem.ItemVariantName.Length > 0)
                            {
                                sbProducts.Append($"  {NumberFormat.ToString(subItem.Qty)}x {subItem.ItemName} - {subItem.ItemVariantName}\n");
                            }
                            else
                            {
                                sbProducts.Append($"  {NumberFormat.ToString(subItem.Qty)}x {subItem.ItemName}\n");
                            }
                        }
                    }
                    row.OrderItemProducts = sbProducts.ToString();

                    dataset.SalesOrderItem.AddSalesOrderItemRow(row);
                }

                // Each non-deleted sub-product also gets its own row, linked to its parent through
                // SalesOrderItemId. Its timestamps are copied from the parent item, not from the
                // sub-product.
                foreach (SalesOrderItemProduct subItem in item.OrderItemProducts)
                {
                    if (!subItem.Deleted)
                    {
                        SalesOrderDS.SalesOrderItemProductRow row = dataset.SalesOrderItemProduct.NewSalesOrderItemProductRow();
                        row.Id = subItem.Id;
                        row.StoreId = subItem.StoreId;
                        row.SalesOrderItemId = subItem.SalesOrderItemId;
                        row.ItemName = subItem.ItemName;
                        row.ItemVariantName = subItem.ItemVariantName;
                        row.SerialNo = subItem.SerialNo;
                        row.Qty = subItem.Qty;
                        row.Deleted = subItem.Deleted;
                        row.CreatedAt = item.CreatedAt;
                        row.UpdatedAt = item.UpdatedAt;

                        dataset.SalesOrderItemProduct.AddSalesOrderItemProductRow(row);
                    }
                }

                // Non-deleted add-ons get rows in the same way, linked by SalesOrderItemId. Like
                // the sub-products, they take CreatedAt and UpdatedAt from the parent item.
                foreach (SalesOrderItemAddOn addon in item.OrderItemAddons)
                {
                    if (!addon.Deleted)
                    {
                        SalesOrderDS.SalesOrderItemAddOnRow row = dataset.SalesOrderItemAddOn.NewSalesOrderItemAddOnRow();
                        row.Id = addon.Id;
                        row.StoreId = addon.StoreId;
                        row.SalesOrderItemId = addon.SalesOrderItemId;
                        row.Name = addon.Name;
                        row.Price = addon.Price;
                        row.Deleted = addon.Deleted;
                        row.CreatedAt = item.CreatedAt;
                        row.UpdatedAt = item.UpdatedAt;

                        dataset.SalesOrderItemAddOn.AddSalesOrderItemAddOnRow(row);
                    }
                }
            }

            // Every payment in CreditPayments is copied without a status filter, so the order must
            // already hold only the payments meant to be printed.
            foreach (CreditPayment payment in salesOrder.CreditPayments)
            {
                SalesOrderDS.CreditPaymentRow row = dataset.CreditPayment.NewCreditPaymentRow();
                row.Id = payment.Id;
                row.StoreId = payment.StoreId;
                row.SalesOrderId = payment.OrderId;
                row.CashierName = payment.CashierName;
                row.PaymentDate = payment.PaymentDate;
                row.PaymentMode = payment.PaymentModeName;
                row.PaymentRef = payment.PaymentRef;
                row.PaymentAmount = payment.PaymentAmount;
                row.Notes = payment.Notes;
                row.Status = payment.Status;
                row.CreatedAt = payment.CreatedAt;
                row.UpdatedAt = payment.UpdatedAt;

                dataset.CreditPayment.AddCreditPaymentRow(row);
            }

            return dataset;
        }

        /// <summary>
        /// Loads the return header by id and always sets ReturnItems to a list, which is empty
        /// unless withReturnItems is true. With the flag set, it loads the non-deleted items in
        /// creation order. For each item it runs two more queries for the add-ons and products, so
        /// N items cost 2N+1 extra queries.
        /// </summary>
        public SalesReturn GetSalesReturnById(string id, bool withReturnItems)
        {
            var salesReturn = _dbConn.Query<SalesReturn>("SELECT * FROM SalesReturn WHERE Id = @Id", new { Id = id }).FirstOrDefault();
            salesReturn.ReturnItems = new List<SalesReturnItem>();
            if (withReturnItems)
            {
                var returnItems = _dbConn.Query<SalesReturnItem>("SELECT * FROM SalesReturnItem WHERE SalesReturnId = @Id AND Deleted = 0 Order By CreatedAt", new { Id = id }).AsList<SalesReturnItem>();
                if (returnItems != null && returnItems.Count > 0)
                {
                    foreach (var item in returnItems)
                    {
                        // Both child lists are set to empty before the queries, so callers get
                        // non-null lists even if a query returns nothing.
                        item.ReturnItemAddons = new List<SalesReturnItemAddOn>();
                        item.ReturnItemProducts = new List<SalesReturnItemProduct>();

                        var addons = _dbConn.Query<SalesReturnItemAddOn>("SELECT * FROM SalesReturnItemAddOn WHERE SalesReturnItemId = @Id AND Deleted = 0 Order By CreatedAt", new { Id = item.Id }).AsList<SalesReturnItemAddOn>();
                        if (addons != null)
                        {
                            item.ReturnItemAddons = addons;
                        }

                        var products = _dbConn.Query<SalesReturnItemProduct>("SELECT * FROM SalesReturnItemProduct WHERE SalesReturnItemId = @Id AND Deleted = 0 Order By CreatedAt", new { Id = item.Id }).AsList<SalesReturnItemProduct>();
                        if (products != null)
                        {
                            item.ReturnItemProducts = products;
                        }
                    }
                    salesReturn.ReturnItems = returnItems;
                }
            }
            return salesReturn;
        }

        /// <summary>
        /// Returns only returns with status 'A'. BETWEEN includes both StartDate and EndDate, so a
        /// return dated exactly at EndDate is kept.
        /// </summary>
        public List<SalesReturn> GetSalesReturnsByDates(long storeId, DateTime startDate, DateTime endDate)
        {
            var items = _dbConn.Query<SalesReturn>("SELECT * FROM SalesReturn WHERE StoreId = @StoreId AND (ReturnDate BETWEEN @StartDate AND @EndDate) AND Status = 'A' Order By ReturnNo", new { StoreId = storeId, StartDate = startDate, EndDate = endDate }).AsList<SalesReturn>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Only Id, ItemName and Qty are selected here. The other SalesReturnItem
                    // properties keep their default values, so these lists are suited to summaries
                    // and not to full item details.
                    var returnItems = _dbConn.Query<SalesReturnItem>("SELECT Id, ItemName, Qty FROM SalesReturnItem WHERE SalesReturnId = @Id AND Deleted = 0 Order By CreatedAt", new { Id = item.Id }).AsList<SalesReturnItem>();
                    item.ReturnItems = returnItems;
                }
            }
            return items;
        }

        public List<SalesReturn> GetSalesReturnsByCustomer(long customerId)
        {
            // Lists a customer's returns with status 'A', ordered by ReturnNo, with a light item
            // list attached to each one.
            var items = _dbConn.Query<SalesReturn>("SELECT * FROM SalesReturn WHERE CustomerId = @CustomerId AND Status = 'A' Order By ReturnNo", new { CustomerId = customerId }).AsList<SalesReturn>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    // This item list also selects Price, unlike the date query, but still leaves
                    // the other item properties at their defaults.
                    var returnItems = _dbConn.Query<SalesReturnItem>("SELECT Id, ItemName, Qty, Price FROM SalesReturnItem WHERE SalesReturnId = @Id AND Deleted = 0 Order By CreatedAt", new { Id = item.Id }).AsList<SalesReturnItem>();
                    item.ReturnItems = returnItems;
                }
            }
            return items;
        }


        /// <summary>
        /// Returns the order's payments with status 'A' in creation order. An order with none gives
        /// an empty list.
        /// </summary>
        private List<CreditPayment> GetOrderCreditPayments(string salesOrderId)
        {
            var cp = _dbConn.Query<CreditPayment>("SELECT * FROM CreditPayment WHERE OrderId = @Id AND Status = 'A' Order By CreatedAt", new { Id = salesOrderId }).AsList<CreditPayment>();
            return cp;
        }

        public List<ProductCombo> GetActiveProductCombos(long storeId, int limit, int offset)
        {
            return _dbConn.Query<ProductCombo>("SELECT * FROM ProductCombo WHERE StoreId = @StoreId AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Active = true, Limit = limit, Offset = offset }).AsList<ProductCombo>();
        }

        public List<ProductCombo> GetActiveProductCombosBySearch(long storeId, string search, int limit, int offset)
        {
            // Both the name and the SKU are lowercased and matched as substrings of the lowercased
            // search text. A '%' or '_' typed by the user acts as a LIKE wildcard. The same search
            // value is bound twice, once as @Search and once as @Sku.
            return _dbConn.Query<ProductCombo>("SELECT * FROM ProductCombo WHERE StoreId = @StoreId AND (lower(Name) LIKE @Search OR lower(Sku) like @Sku) AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Search = "%" + search.ToLower() + "%", Sku = "%" + search.ToLower() + "%", Active = true, Limit = limit, Offset = offset }).AsList<ProductCombo>();
        }

        public List<Product> GetActiveProductsBySearch(long storeId, string search, int limit, int offset)
        {
            // Uses the same substring match on name or SKU as the combo search, applied to active
            // products of one store and paged in the same way.
            return _dbConn.Query<Product>("SELECT * FROM Product WHERE StoreId = @StoreId AND (lower(Name) LIKE @Search OR lower(Sku) like @Sku) AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Search = "%" + search.ToLower() + "%", Sku = "%" + search.ToLower() + "%", Active = true, Limit = limit, Offset = offset }).AsList<Product>();
        }

        public List<Product> GetActiveProductsByGroup(long storeId, long productGroupId, int limit, int offset)
        {
            // A group id of zero or less drops the group filter, so the query pages through all
            // active products of the store.
            if (productGroupId > 0)
            {
                return _dbConn.Query<Product>("SELECT * FROM Product WHERE StoreId = @StoreId AND ProductGroupId = @ProductGroupId AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, ProductGroupId = productGroupId, Active = true, Limit = limit, Offset = offset }).AsList<Product>();
            }
            else
            {
                return _dbConn.Query<Product>("SELECT * FROM Product WHERE StoreId = @StoreId AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Active = true, Limit = limit, Offset = offset }).AsList<Product>();
            }
        }

        public List<Product> GetActiveProductsPopular(long storeId, int limit, int offset)
        {
            // Returns only products flagged popular and active, ordered by name and paged like the
            // other listings.
            return _dbConn.Query<Product>("SELECT * FROM Product WHERE StoreId = @StoreId AND IsPopular = @IsPopular AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, IsPopular = true, Active = true, Limit = limit, Offset = offset }).AsList<Product>();
        }

        public List<ProductVariant> GetActiveProductVariantsBySearch(long storeId, string search, int limit, int offset)
        {
            // Matches variants by name or SKU substring, case-insensitively, within one store.
            return _dbConn.Query<ProductVariant>("SELECT * FROM ProductVariant WHERE StoreId = @StoreId AND (lower(Name) LIKE @Search OR lower(Sku) like @Sku) AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Search = "%" + search.ToLower() + "%", Sku = "%" + search.ToLower() + "%", Active = true, Limit = limit, Offset = offset }).AsList<ProductVariant>();
        }

        public List<Product> GetActiveProductsByVariantSearch(long storeId, string search, int limit, int offset)
        {
            // Returns products that own at least one active variant in the same store whose SKU
            // contains the search text. A product with several matching variants still appears
            // once, because the match uses IN.
            return _dbConn.Query<Product>("SELECT * FROM Product WHERE StoreId = @StoreId AND Id in ( SELECT ProductId FROM ProductVariant WHERE StoreId = @StoreId AND (lower(Sku) LIKE @Sku) AND Active = @Active ) Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Sku = "%" + search.ToLower() + "%", Active = true, Limit = limit, Offset = offset }).AsList<Product>();
        }

        public List<ProductVariant> GetActiveProductVariants(long productId)
        {
            // Variants are fetched by product alone, with no store filter, and ordered by
            // ViewOrder for display.
            return _dbConn.Query<ProductVariant>("SELECT * FROM ProductVariant WHERE ProductId = @ProductId AND Active = @Active Order By ViewOrder", new { ProductId = productId, Active = true }).AsList<ProductVariant>();
        }

        public List<CustomerType> GetActiveCustomerTypes(long storeId, long parentStoreId)
        {
            // A positive parentStoreId replaces storeId, so branch stores see the parent's
            // customer types. Types stored with StoreId 0 are included for every store.
            if (parentStoreId > 0)
            {
                storeId = parentStoreId;
            }

            return _dbConn.Query<CustomerType>("SELECT * FROM CustomerType WHERE (StoreId = 0 OR StoreId = @StoreId) AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList<CustomerType>();
        }

        public List<Customer> GetActiveCustomersBySearch(long storeId, long parentStoreId, string search, int limit, int offset)
        {
            // Customer lists are read from the parent store whenever parentStoreId is positive, in
            // the same way as customer types.
            if (parentStoreId > 0)
            {
                storeId = parentStoreId;
            }

            // A non-empty search matches Name or Phone as substrings and Code only exactly. For
            // example, "0812" finds phone "+62 0812 555" but matches a code only if the code is
            // exactly "0812". A null or empty search pages through all active customers.
            if (search != null && search.Length > 0)
            {
                return _dbConn.Query<Customer>("SELECT * FROM Customer WHERE StoreId = @StoreId AND (Name LIKE @Search OR Code = @Code OR Phone LIKE @Phone) AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Search = "%" + search + "%", Code = search, Phone = "%" + search + "%", Active = true, Limit = limit, Offset = offset }).AsList<Customer>();
            }
            else
            {
                return _dbConn.Query<Customer>("SELECT * FROM Customer WHERE StoreId = @StoreId AND Active = @Active Order By Name LIMIT @Offset, @Limit", new { StoreId = storeId, Active = true, Limit = limit, Offset = offset }).AsList<Customer>();
            }
        }

        public List<RestoLayout> GetActiveRestoLayouts(long storeId)
        {
            // Returns every active layout of the store, without paging or an ORDER BY, so the row
            // order is whatever SQLite returns.
            return _dbConn.Query<RestoLayout>("SELECT * FROM RestoLayout WHERE StoreId = @StoreId AND Active = @Active", new { StoreId = storeId, Active = true }).AsList<RestoLayout>();
        }

    }
}
