/*
 * Reads store data from a SQLite connection through Dapper. The methods cover low-stock and
 * out-of-stock inventory, custom items, transaction logs, single records by id or SKU, a
 * customer's last paid price, printer queue numbers, and cashier shift balances. Each method
 * builds a parameterized SQL string, runs it on the shared _dbConn, and returns either a list
 * (empty when nothing matches) or the first row (null when nothing matches). Some methods also
 * read JSON from a record's Extra column with Newtonsoft, or load child rows onto the record they
 * return. The methods keep no state between calls, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelbeZa.Model;
using MelbeZa.Model.db;
using Dapper;
using System.Data.SQLite;
using static Dapper.SqlMapper;
using RestSharp;
using Newtonsoft.Json;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        #region "Inventory And Stocks"
        /// <summary>
        /// Returns one row per product, or per active variant of a variant product, whose stock has
        /// fallen to or below the product's LowStockAlert, paged with limit and offset. The LEFT
        /// OUTER JOIN keeps products that have no variants, and their Variant* columns come back
        /// null. Variant stock is checked against the parent product's LowStockAlert, because
        /// variants have no threshold of their own in this query. Only products with TrackInventory
        /// set and not deleted are included.
        /// </summary>
        public List<InventoryDTO> GetInventoriesWarning(long storeId, int limit, int offset)
        {
            // SQLite reads "LIMIT a, b" as offset a and then count b, so @Offset has to come
            // first. For example, offset 20 and limit 10 return rows 21 to 30 in name order, then
            // in variant ViewOrder.
            var sqlQuery = "SELECT p.Id as ProductId, p.Name as ProductName, p.Sku as ProductSku, p.SellPrice as ProductSellPrice, p.PhotoUrl as ProductPhotoUrl, p.StockQty as ProductStockQty, p.HoldQty as ProductHoldQty, p.HasVariant, p.TrackInventory, p.LowStockAlert, v.Id as VariantId, v.Name as VariantName, v.Sku as VariantSku, v.SellPrice as VariantSellPrice, v.PhotoUrl as VariantPhotoUrl, v.StockQty as VariantStockQty, v.HoldQty as VariantHoldQty FROM Product p LEFT OUTER JOIN ProductVariant v ON p.Id = v.ProductId WHERE p.StoreId = @StoreId AND p.TrackInventory = 1 AND p.Deleted = 0 AND ((p.HasVariant = 0 AND p.StockQty <= p.LowStockAlert) OR (v.Active = 1 AND p.HasVariant = 1 AND v.StockQty <= p.LowStockAlert)) Order By p.Name, v.ViewOrder LIMIT @Offset, @Limit";
            var inventories = _dbConn.Query<InventoryDTO>(sqlQuery, new { StoreId = storeId, Limit = limit, Offset = offset }).AsList();
            return inventories;
        }

        /// <summary>
        /// Uses the same shape and paging as GetInventoriesWarning, but the threshold is a fixed 0
        /// and not LowStockAlert. Negative stock counts as out of stock too, because the test is
        /// &lt;= 0.
        /// </summary>
        public List<InventoryDTO> GetInventoriesOutOfStock(long storeId, int limit, int offset)
        {
            var sqlQuery = "SELECT p.Id as ProductId, p.Name as ProductName, p.Sku as ProductSku, p.SellPrice as ProductSellPrice, p.PhotoUrl as ProductPhotoUrl, p.StockQty as ProductStockQty, p.HoldQty as ProductHoldQty, p.HasVariant, p.TrackInventory, p.LowStockAlert, v.Id as VariantId, v.Name as VariantName, v.Sku as VariantSku, v.SellPrice as VariantSellPrice, v.PhotoUrl as VariantPhotoUrl, v.StockQty as VariantStockQty, v.HoldQty as VariantHoldQty FROM Product p LEFT OUTER JOIN ProductVariant v ON p.Id = v.ProductId WHERE p.StoreId = @StoreId AND p.TrackInventory = 1 AND p.Deleted = 0 AND ((p.HasVariant = 0 AND p.StockQty <= 0) OR (v.Active = 1 AND p.HasVariant = 1 AND v.StockQty <= 0)) Order By p.Name, v.ViewOrder LIMIT @Offset, @Limit";
            var inventories = _dbConn.Query<InventoryDTO>(sqlQuery, new { StoreId = storeId, Limit = limit, Offset = offset }).AsList();
            return inventories;
        }

        #endregion

        #region "Custom Item"
        /// <summary>
        /// Returns every custom item of the store sorted by Name. There is no paging and no active
        /// or deleted filter here.
        /// </summary>
        public List<CustomItem> GetCustomItems(long storeId)
        {
            var sqlQuery = "SELECT * FROM CustomItem WHERE StoreId = @StoreId Order By Name";
            var customItems = _dbConn.Query<CustomItem>(sqlQuery, new { StoreId = storeId }).AsList();
            return customItems;
        }
        #endregion

        #region "TransLog"
        /// <summary>
        /// Returns all log entries of one action type for the store, oldest first.
        /// </summary>
        public List<TransLog> GetAllTransLogs(long storeId, string actionType)
        {
            var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND ActionType = @ActionType Order By ActionTime";
            var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, ActionType = actionType }).AsList();
            return transLogs;
        }

        /// <summary>
        /// Matches on ObjectId alone, so entries for different object types that share the same id
        /// string all come back together.
        /// </summary>
        public List<TransLog> GetTransLogsByObjectId(long storeId, string objectId)
        {
            var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND ObjectId = @ObjectId Order By ActionTime";
            var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, ObjectId = objectId }).AsList();
            return transLogs;
        }

        /// <summary>
        /// This overload narrows the first one by ObjectType and ActionType, so it returns only the
        /// log of one kind of action on one kind of object.
        /// </summary>
        public List<TransLog> GetTransLogsByObjectId(long storeId, string objectId, TransLogObjectType objectType, string actionType)
        {
            var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND ObjectId = @ObjectId AND ObjectType = @ObjectType AND ActionType = @ActionType Order By ActionTime";
            var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, ObjectId = objectId, ObjectType = objectType, ActionType = actionType }).AsList();
            return transLogs;
        }

        /// <summary>
        /// A null or empty logTypes means no type filter, so the else branch returns every action
        /// type within the time range.
        /// </summary>
        public List<TransLog> GetTransLogsByDates(long storeId, List<string> logTypes, DateTime startTime, DateTime endTime)
        {
            if (logTypes != null && logTypes.Count > 0)
            {
                // Dapper expands the list bound to "IN @LogTypes" into one parameter per element.
                // This is why an empty list must take the other branch: it would make an empty IN
                // clause. BETWEEN includes both ends, so entries stamped exactly at startTime or
                // endTime are returned.
                var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND (ActionTime BETWEEN @StartTime AND @EndTime) AND ActionType IN @LogTypes Order By ActionTime";
                var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, StartTime = startTime, EndTime = endTime, LogTypes = logTypes }).AsList();
                return transLogs;

            }
            else
            {
                var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND (ActionTime BETWEEN @StartTime AND @EndTime) Order By ActionTime";
                var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, StartTime = startTime, EndTime = endTime }).AsList();
                return transLogs;
            }
        }

        /// <summary>
        /// Works like GetTransLogsByDates, but only for entries whose ActionById is userId. Null or
        /// empty logTypes again means all types.
        /// </summary>
        public List<TransLog> GetTransLogsByUserDates(long storeId, long userId, List<string> logTypes, DateTime startTime, DateTime endTime)
        {
            if (logTypes != null && logTypes.Count > 0)
            {
                var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND ActionById = @UserId AND (ActionTime BETWEEN @StartTime AND @EndTime) AND ActionType IN @LogTypes Order By ActionTime";
                var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, UserId = userId, StartTime = startTime, EndTime = endTime, LogTypes = logTypes }).AsList();
                return transLogs;
            } else
            {
                var sqlQuery = "SELECT * FROM TransLog WHERE StoreId = @StoreId AND ActionById = @UserId AND (ActionTime BETWEEN @StartTime AND @EndTime) Order By ActionTime";
                var transLogs = _dbConn.Query<TransLog>(sqlQuery, new { StoreId = storeId, UserId = userId, StartTime = startTime, EndTime = endTime}).AsList();
                return transLogs;
            }
        }

        #endregion

        #region "Sales"
        /// <summary>
        /// Like the other by-id lookups below, this returns the first matching row, or null when
        /// the id is absent.
        /// </summary>
        public ProductGroup GetProductGroupById(long id)
        {
            var sqlQuery = "SELECT * FROM ProductGroup WHERE Id = @Id";
            var productGroup = _dbConn.Query<ProductGroup>(sqlQuery, new { Id = id }).FirstOrDefault();
            return productGroup;
        }

        public Product GetProductById(long id)
        {
            var sqlQuery = "SELECT * FROM Product WHERE Id = @Id";
            var product = _dbConn.Query<Product>(sqlQuery, new { Id = id }).FirstOrDefault();
            return product;
        }

        public PaymentMode GetPaymentModeById(long id)
        {
            var sqlQuery = "SELECT * FROM PaymentMode WHERE Id = @Id";
            var paymentMode = _dbConn.Query<PaymentMode>(sqlQuery, new { Id = id }).FirstOrDefault();
            return paymentMode;
        }

        /// <summary>
        /// Returns the extra-charge label stored in the payment mode's Extra JSON. The result is
        /// null when the mode is missing, Extra is null or empty, or the name inside the JSON is
        /// null or empty. An empty string is never returned.
        /// </summary>
        public string GetPaymentModeExtraChargeName(long id)
        {
            var paymentMode = this.GetPaymentModeById(id);
            if (paymentMode != null && paymentMode.Extra != null && paymentMode.Extra.Length > 0)
            {
                var extra = JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
                if (extra.ExtraChargeName != null && extra.ExtraChargeName.Length > 0)
                {
                    return extra.ExtraChargeName;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the price this customer paid for the same item on their most recent other order.
        /// The result is 0 when there is no such sale or when no id qualifies. Only ids greater
        /// than 1 count as set. A variant id wins over its product id, and the combo id is used
        /// only when productId is 1 or less. For example, productId 5 with productVariantId 12
        /// queries by variant 12, and productId 0 with productComboId 3 queries by combo 3.
        /// </summary>
        public decimal GetLastSalesOrderItemPriceByCustomer(string salesOrderId, long customerId, long productId, long productVariantId, long productComboId)
        {

            if (productId > 1)
            {
                if (productVariantId > 1)
                {
                    // The current order is excluded through SalesOrderId. Orders with a null or
                    // empty OrderNo are skipped, and so are deleted items. The newest order comes
                    // first, and inside one order the newest item comes first. The filter on
                    // o.CustomerId removes rows with no joined order, so the LEFT JOIN acts like
                    // an inner join here.
                    var sqlQuery = "SELECT Price FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE p.ProductVariantId = @ProductVariantId AND p.SalesOrderId <> @SalesOrderId AND o.CustomerId = @CustomerId AND p.Deleted = 0 AND o.OrderNo IS NOT NULL AND o.OrderNo <> '' Order By o.CreatedAt DESC, p.CreatedAt DESC";
                    // Reading the column as decimal? lets FirstOrDefault return null when there
                    // are no rows, instead of a 0 that looks like a real price.
                    var lastPrice = _dbConn.Query<decimal?>(sqlQuery, new { ProductVariantId = productVariantId, SalesOrderId = salesOrderId, CustomerId = customerId }).FirstOrDefault();
                    if (lastPrice != null && lastPrice.HasValue)
                    {
                        return (decimal)lastPrice;
                    } else
                    {
                        return 0;
                    }
                } else
                {
                    // Used when no variant id is set. It has the same filters and ordering as the
                    // variant query, but matches on ProductId.
                    var sqlQuery = "SELECT Price FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE p.ProductId = @ProductId AND p.SalesOrderId <> @SalesOrderId AND o.CustomerId = @CustomerId AND p.Deleted = 0 AND o.OrderNo IS NOT NULL AND o.OrderNo <> '' Order By o.CreatedAt DESC, p.CreatedAt DESC";
                    var lastPrice = _dbConn.Query<decimal?>(sqlQuery, new { ProductId = productId, SalesOrderId = salesOrderId, CustomerId = customerId }).FirstOrDefault();
                    if (lastPrice != null && lastPrice.HasValue)
                    {
                        return (decimal)lastPrice;
                    }
                    else
                    {
                        return 0;
                    }
                }

            } else if (productComboId > 1)
            {
                // Reached only when productId is 1 or less. It matches combo sales with the same
                // exclusions and ordering.
                var sqlQuery = "SELECT Price FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE p.ProductComboId = @ProductComboId AND p.SalesOrderId <> @SalesOrderId AND o.CustomerId = @CustomerId AND p.Deleted = 0 AND o.OrderNo IS NOT NULL AND o.OrderNo <> '' Order By o.CreatedAt DESC, p.CreatedAt DESC";
                var lastPrice = _dbConn.Query<decimal?>(sqlQuery, new { ProductComboId = productComboId, SalesOrderId = salesOrderId, CustomerId = customerId }).FirstOrDefault();
                if (lastPrice != null && lastPrice.HasValue)
                {
                    return (decimal)lastPrice;
                }
                else
                {
                    return 0;
                }
            } else
            {
                return 0;
            }
        }
        #endregion

        #region "Printer"
        /// <summary>
        /// Loads the printer by id and hands it to the overload below. An unknown id therefore
        /// gives 0.
        /// </summary>
        public int GetPrinterSettingExtraQueuSeq(long id)
        {
            var printer = this.GetPrinterSettingById(id);
            return GetPrinterSettingExtraQueuSeq(printer);
        }

        /// <summary>
        /// Returns the queue number stored in the printer's Extra JSON, but only if its QueueDate,
        /// a yyyyMMdd string, equals today's local date. A value saved on an earlier day, a missing
        /// QueueDate, or empty Extra all give 0, so the sequence starts again each day.
        /// </summary>
        public int GetPrinterSettingExtraQueuSeq(PrinterSetting printerSetting)
        {
            if (printerSetting != null && printerSetting.Extra != null && printerSetting.Extra.Length > 0)
            {
                var ext = JsonConvert.DeserializeObject<PrinterSettingExtra>(printerSetting.Extra);
                if (ext.QueueDate != null)
                {
                    if (ext.QueueDate.Equals(DateTime.Today.ToString("yyyyMMdd")))
                    {
                        return ext.QueueSeq;
                    }
                }
            }
            return 0;
        }

        #endregion

        #region "Customer"
        public Customer GetCustomerById(long id)
        {
            var sqlQuery = "SELECT * FROM Customer WHERE Id = @Id";
            var customer = _dbConn.Query<Customer>(sqlQuery, new { Id = id }).FirstOrDefault();
            return customer;
        }

        /// <summary>
        /// Customers are shared at the parent store level, so a parentStoreId greater than 0
        /// replaces storeId before the query runs. The one input is compared to both Code and
        /// Phone, and the first active customer that matches either column is returned.
        /// </summary>
        public Customer GetCustomerByCodeMobile(long storeId, long parentStoreId, string codeMobile)
        {
            if (parentStoreId > 0)
            {
                storeId = parentStoreId;
            }
            var sqlQuery = "SELECT * FROM Customer WHERE StoreId = @StoreId AND (Code = @Code OR Phone = @Phone) AND Active = @Active";
            var customer = _dbConn.Query<Customer>(sqlQuery, new { StoreId = storeId, Code = codeMobile, Phone = codeMobile, Active = true }).FirstOrDefault();
            return customer;
        }
        #endregion

        #region "DiscountVoucher"
        public DiscountVoucher GetDiscountVoucherById(long id)
        {
            var sqlQuery = "SELECT * FROM DiscountVoucher WHERE Id = @Id";
            var discountVoucher = _dbConn.Query<DiscountVoucher>(sqlQuery, new { Id = id }).FirstOrDefault();
            return discountVoucher;
        }
        #endregion

        #region "Product"
        /// <summary>
        /// Compares SKUs with upper() on both sides, so "ab1" and "AB1" match. Only active products
        /// with HasVariant = 0 are searched, because variant products carry SKUs on their variants.
        /// When several products match, the first by Name wins.
        /// </summary>
        public Product GetActiveProductBySKU(long storeId, string sku)
        {
            var sqlQuery = "SELECT * FROM Product WHERE StoreId = @StoreId AND upper(SKU) = upper(@SKU) AND HasVariant = 0 AND Active = @Active Order By Name";
            var product = _dbConn.Query<Product>(sqlQuery, new { StoreId = storeId, SKU = sku, Active = true }).FirstOrDefault();
            return product;
        }

        /// <summary>
        /// Attaches the product's active variants from GetActiveProductVariants, so Variants is
        /// never null on a returned product. The result is null only when the product id does not
        /// exist.
        /// </summary>
        public Product GetProductWithVariantsById(long id)
        {
            var prod = this.GetProductById(id);
            if (prod != null)
            {
                var vars = this.GetActiveProductVariants(prod.Id);
                if (vars == null)
                {
                    // Replaces a null result with an empty list, so callers can loop over Variants
                    // without a null check.
                    vars = new List<ProductVariant>();
                }
                prod.Variants = vars;
            }

            return prod;
        }

        public ProductVariant GetProductVariantById(long id)
        {
            var sqlQuery = "SELECT * FROM ProductVariant WHERE Id = @Id";
            var prodVariant = _dbConn.Query<ProductVariant>(sqlQuery, new { Id = id }).FirstOrDefault();
            return prodVariant;
        }

        /// <summary>
        /// Matches the SKU without regard to case among the store's active variants. If several
        /// match, the one with the lowest ViewOrder is returned.
        /// </summary>
        public ProductVariant GetActiveProductVariantBySKU(long storeId, string sku)
        {
            var sqlQuery = "SELECT * FROM ProductVariant WHERE StoreId = @StoreId AND upper(SKU) = upper(@SKU) AND Active = @Active Order By ViewOrder";
            var prodVariant = _dbConn.Query<ProductVariant>(sqlQuery, new { StoreId = storeId, SKU = sku, Active = true }).FirstOrDefault();
            return prodVariant;
        }

        public ProductCombo GetProductComboById(long id)
        {
            var sqlQuery = "SELECT * FROM ProductCombo WHERE Id = @Id";
            var prodCombo = _dbConn.Query<ProductCombo>(sqlQuery, new { Id = id }).FirstOrDefault();
            return prodCombo;
        }

        /// <summary>
        /// Matches the SKU without regard to case among active combos of the store, picking the
        /// first by Name.
        /// </summary>
        public ProductCombo GetActiveProductComboBySKU(long storeId, string sku)
        {
            var sqlQuery = "SELECT * FROM ProductCombo WHERE StoreId = @StoreId AND upper(SKU) = upper(@SKU) AND Active = @Active Order By Name";
            var prodCombo = _dbConn.Query<ProductCombo>(sqlQuery, new { StoreId = storeId, SKU = sku, Active = true }).FirstOrDefault();
            return prodCombo;
        }
        #endregion

        #region "Country-State-City-Subdistrict"
        /// <summary>
        /// Country ids are strings here, while the other place lookups below take int ids.
        /// </summary>
        public Country GetCountryById(string id)
        {
            var sqlQuery = "SELECT * FROM Country WHERE Id = @Id";
            var country = _dbConn.Query<Country>(sqlQuery, new { Id = id }).FirstOrDefault();
            return country;
        }

        public State GetStateById(int id)
        {
            var sqlQuery = "SELECT * FROM State WHERE Id = @Id";
            var state = _dbConn.Query<State>(sqlQuery, new { Id = id }).FirstOrDefault();
            return state;
        }

        public City GetCityById(int id)
        {
            var sqlQuery = "SELECT * FROM City WHERE Id = @Id";
            var city = _dbConn.Query<City>(sqlQuery, new { Id = id }).FirstOrDefault();
            return city;
        }

        public Subdistrict GetSubdistrictById(int id)
        {
            var sqlQuery = "SELECT * FROM Subdistrict WHERE Id = @Id";
            var subdis = _dbConn.Query<Subdistrict>(sqlQuery, new { Id = id }).FirstOrDefault();
            return subdis;
        }
        #endregion

        #region "Printer"
        public PrinterSetting GetPrinterSettingById(long id)
        {
            var sqlQuery = "SELECT * FROM PrinterSetting WHERE Id = @Id";
            var printer = _dbConn.Query<PrinterSetting>(sqlQuery, new { Id = id }).FirstOrDefault();
            return printer;
        }
        #endregion

        #region "Shift Balance"
        /// <summary>
        /// Returns the cashier's shift row with Status 'D' in this store, or null if there is none.
        /// If more than one such row exists, which one Dapper returns first is not fixed, because
        /// the query has no ORDER BY. When withDetails is false, the two detail lists are left as
        /// the row mapping set them.
        /// </summary>
        public ShiftBalance GetOpenShift(long storeId, long userId, bool withDetails)
        {
            var sqlQuery = "SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND Cashierid = @CashierId AND Status = 'D'";
            var shiftBalance = _dbConn.Query<ShiftBalance>(sqlQuery, new { StoreId = storeId, CashierId = userId }).FirstOrDefault();
            if (withDetails && shiftBalance != null)
            {
                // The lists are set to empty before the queries, so a shift with no detail rows
                // still ends with usable empty lists and not nulls.
                shiftBalance.ShiftBalanceAdditionals = new List<ShiftBalanceAdditional>();
                shiftBalance.InexTransactionsList = new List<InExTrans>();

                // Only child rows not marked deleted are loaded, in creation order. The InExTrans
                // query below uses the same filter and order.
                var sQuery = "SELECT * FROM ShiftBalanceAdditional WHERE ShiftBalanceId = @ShiftBalanceId AND Deleted = 0 Order By CreatedAt";
                var additionals = _dbConn.Query<ShiftBalanceAdditional>(sQuery, new { ShiftBalanceId = shiftBalance.Id }).AsList();
                if (additionals != null)
                {
                    shiftBalance.ShiftBalanceAdditionals = additionals;
                }

                var iQuery = "SELECT * FROM InExTrans WHERE ShiftBalanceId = @ShiftBalanceId AND Deleted = 0 Order By CreatedAt";
                var inextTrans = _dbConn.Query<InExTrans>(iQuery, new { ShiftBalanceId = shiftBalance.Id }).AsList();
                if (inextTrans != null)
                {
                    shiftBalance.InexTransactionsList = inextTrans;
                }
            }
            return shiftBalance;
        }

        /// <summary>
        /// Unlike GetOpenShift, this always sets both detail lists to empty, even when withDetails
        /// is false. A returned shift therefore never has null lists. Null is returned only when
        /// the id does not exist.
        /// </summary>
        public ShiftBalance GetShiftBalanceById(string Id, bool withDetails)
        {
            var sqlQuery = "SELECT * FROM ShiftBalance WHERE Id = @Id";
            var shiftBalance = _dbConn.Query<ShiftBalance>(sqlQuery, new { Id = Id }).FirstOrDefault();
            if (shiftBalance == null)
            {
                return null;
            }

            shiftBalance.ShiftBalanceAdditionals = new List<ShiftBalanceAdditional>();
            shiftBalance.InexTransactionsList = new List<InExTrans>();
            if (withDetails)
            {
                var sQuery = "SELECT * FROM ShiftBalanceAdditional WHERE ShiftBalanceId = @ShiftBalanceId AND Deleted = 0 Order By CreatedAt";
                var additionals = _dbConn.Query<ShiftBalanceAdditional>(sQuery, new { ShiftBalanceId = shiftBalance.Id }).AsList();
                if (additionals != null)
                {
                    shiftBalance.ShiftBalanceAdditionals = additionals;
                }

                var iQuery = "SELECT * FROM InExTrans WHERE ShiftBalanceId = @ShiftBalanceId AND Deleted = 0 Order By CreatedAt";
                var inextTrans = _dbConn.Query<InExTrans>(iQuery, new { ShiftBalanceId = shiftBalance.Id }).AsList();
                if (inextTrans != null)
                {
                    shiftBalance.InexTransactionsList = inextTrans;
                }
            }
            return shiftBalance;
        }

        /// <summary>
        /// Returns only shifts with Status 'A' on one ShiftDate, ordered by StartTime. A userId of
        /// 0 or less removes the cashier filter and returns the shifts of every cashier.
        /// </summary>
        public List<ShiftBalance> GetShiftBalancesByDate(long storeId, DateTime shiftDate, long userId)
        {
            if (userId > 0)
            {
                // ShiftDate is compared for equality with the bound DateTime, so the row's stored
                // value must equal it exactly, including any time part.
                var sqlQuery = "SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND ShiftDate = @ShiftDate AND CashierId = @CashierId AND Status = 'A' ORDER BY StartTime";
                var shiftBalances = _dbConn.Query<ShiftBalance>(sqlQuery, new { StoreId = storeId, ShiftDate = shiftDate, CashierId = userId }).AsList();
                return shiftBalances;
            }
            else
            {
                var sqlQuery = "SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND ShiftDate = @ShiftDate AND Status = 'A' ORDER BY StartTime";
                var shiftBalances = _dbConn.Query<ShiftBalance>(sqlQuery, new { StoreId = storeId, ShiftDate = shiftDate }).AsList();
                return shiftBalances;
            }
        }

        /// <summary>
        /// Same as GetShiftBalancesByDate, but over a date range. BETWEEN includes both ends, and
        /// results are sorted by ShiftDate and then StartTime. A userId of 0 or less again means
        /// all cashiers.
        /// </summary>
        public List<ShiftBalance> GetShiftBalancesByDates(long storeId, DateTime startShiftDate, DateTime endShiftDate, long userId)
        {
            if (userId > 0)
            {
                var sqlQuery = "SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND (ShiftDate BETWEEN @StartDate AND @EndDate) AND CashierId = @CashierId AND Status = 'A' ORDER BY ShiftDate, StartTime";
                var shiftBalances = _dbConn.Query<ShiftBalance>(sqlQuery, new { StoreId = storeId, StartDate = startShiftDate, EndDate = endShiftDate, CashierId = userId }).AsList();
                return shiftBalances;
            }
            else
            {
                var sqlQuery = "SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND (ShiftDate BETWEEN @StartDate AND @EndDate) AND Status = 'A' ORDER BY ShiftDate, StartTime";
                var shiftBalances = _dbConn.Query<ShiftBalance>(sqlQuery, new { StoreId = storeId, StartDate = startShiftDate, EndDate = endShiftDate }).AsList();
                return shiftBalances;
            }
        }
        #endregion
    }
}
