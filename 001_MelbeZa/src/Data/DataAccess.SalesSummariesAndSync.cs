/*
 * Builds report summaries from the local SQLite sales and return tables, and writes synced
 * master-data lists into the same database. The summary methods run Dapper queries against the
 * shared _dbConn. Each one filters by store, an inclusive date range, optionally a cashier, and
 * rows whose status is 'A', then maps the rows into DTOs for products, add-ons, charts or discount
 * totals. Each Save method opens one transaction, inserts or updates every incoming record, and
 * then stamps that entity's sync time on the store info row. It commits only if all of this
 * succeeds, and otherwise rolls back and rethrows.
 */
using Dapper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        #region SalesOrderItem

        /// <summary>
        /// Returns one row per item name and variant name for orders paid within the range, with
        /// Amount summed in SQL and Qty recomputed in memory in unit-of-measure terms. It uses two
        /// queries: a grouped query for the totals and an ungrouped query for the per-line values
        /// that the grouped result cannot hold.
        /// </summary>
        public List<ProductSalesDTO> GetProductSalesSummaryByPaymentDates(long storeId, DateTime startDate,
            DateTime endDate)
        {
            // Groups by ItemName and ItemVariantName only, so in SQLite the other selected ids
            // come from one row of each group. Amount and Qty are cast to double before SUM.
            // BETWEEN includes both startDate and endDate.
            string query =
                "SELECT ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName, SUM(cast(Amount as Double)) As Amount, SUM(cast(Qty as Double)) As Qty FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND p.Deleted = 0 AND o.Status = 'A' GROUP BY p.ItemName, p.ItemVariantName ORDER BY p.ProductComboId, q.ViewOrder, p.ItemName, p.ItemVariantName";

            // Keeps the grouped rows, whose Qty is overwritten in the loop below.
            var item = _dbConn
                .Query<ProductSalesDTO>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .AsList();

            // Same joins and filters without GROUP BY, also selecting the line's Extra as
            // ItemExtra, so each sold line arrives as its own DTO.
            query =
                "SELECT ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName,p.Extra AS ItemExtra, Amount, Qty FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND p.Deleted = 0 AND o.Status = 'A' ORDER BY p.ProductComboId, q.ViewOrder, p.ItemName, p.ItemVariantName";

            var items = _dbConn
                .Query<ProductSalesDTO>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .AsList();

            // For each grouped row, Qty is replaced by the sum of Qty times QtyUOM over the raw
            // lines with the same item and variant name. For example, lines of Qty 2 with QtyUOM 1
            // and Qty 3 with QtyUOM 6 give 2*1 + 3*6 = 20, while the grouped Amount is left as SQL
            // computed it. The match is a linear scan per group, so the cost grows with groups
            // times lines.
            foreach (var sum in item)
            {
                sum.Qty = items.Where(x => x.ItemName == sum.ItemName && x.ItemVariantName == sum.ItemVariantName)
                    .Sum(x => x.Qty * x.QtyUOM);
            }

            return item;
        }

        /// <summary>
        /// Per-cashier version of the product summary, adding the product group name. Unlike the
        /// method above, it returns the SQL-summed Qty as is, without the QtyUOM scaling.
        /// </summary>
        public List<ProductSalesDTO> GetProductSalesSummaryByUserPaymentDates(long storeId, long userId,
            DateTime startDate, DateTime endDate)
        {
            // Adds o.CashierId = @CashierId to the store and date filters and groups by item and
            // variant name. The ordering puts combo id, group view order and names first.
            string query =
                "SELECT ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName,  q.Name As ProductGroupName, SUM(cast(Amount as Double)) As Amount, SUM(cast(Qty as Double)) As Qty FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND o.CashierId = @CashierId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND p.Deleted = 0 AND o.Status = 'A' GROUP BY p.ItemName, p.ItemVariantName ORDER BY p.ProductComboId, q.ViewOrder, p.ItemName, p.ItemVariantName, q.Name ";

            var res = _dbConn
                .Query<ProductSalesDTO>(query,
                    new {StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate}).AsList();

            return res;
        }

        /// <summary>
        /// Summarizes add-ons sold within the payment date range, one row per add-on name.
        /// </summary>
        public List<ProductSalesDTO> GetAddOnSalesSummaryByPaymentDates(long storeId, DateTime startDate,
            DateTime endDate)
        {
            // Qty is the parent line's quantity summed, and Amount is that quantity times the
            // add-on's own price. For example, an add-on priced 5 on a line of Qty 3 contributes
            // Qty 3 and Amount 15. Both the add-on and its parent line must be undeleted.
            string query =
                "SELECT q.ProductAddonId, q.Name AS ItemName, SUM(cast(p.Qty as Double)) As Qty, SUM(p.Qty * q.Price) As Amount FROM SalesOrderItemAddOn q LEFT JOIN SalesOrderItem p ON q.SalesOrderItemId = p.Id LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE o.StoreId = @StoreId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' AND p.Deleted = 0 AND q.Deleted = 0 GROUP BY q.Name ORDER BY q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .AsList();

            return res;
        }

        /// <summary>
        /// Same add-on summary as the previous method, limited to orders whose CashierId equals
        /// userId.
        /// </summary>
        public List<ProductSalesDTO> GetAddOnSalesSummaryByUserPaymentDates(long storeId, long userId,
            DateTime startDate, DateTime endDate)
        {
            string query =
                "SELECT q.ProductAddonId, q.Name AS ItemName, SUM(cast(p.Qty as Double)) As Qty, SUM(p.Qty * q.Price) As Amount FROM SalesOrderItemAddOn q LEFT JOIN SalesOrderItem p ON q.SalesOrderItemId = p.Id LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE o.StoreId = @StoreId AND o.CashierId = @CashierId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' AND p.Deleted = 0 AND q.Deleted = 0 GROUP BY q.Name ORDER BY q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query,
                    new {StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate}).AsList();

            return res;
        }

        /// <summary>
        /// Summarizes returned products per item and variant name, using the return's ReturnTime,
        /// not a payment date, as the inclusive range.
        /// </summary>
        public List<ProductSalesDTO> GetProductReturnSummaryByReturnDates(long storeId, DateTime startDate,
            DateTime endDate)
        {
            // Reads SalesReturnItem and SalesReturn instead of the order tables. Only returns with
            // status 'A' count, and there is no Deleted filter on the return lines. Qty and Amount
            // are summed as doubles.
            string query =
                "SELECT ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName, q.Name As ProductGroupName, SUM(cast(Qty as Double)) As Qty, SUM(cast(Amount as Double)) As Amount FROM SalesReturnItem p LEFT JOIN SalesReturn o ON p.SalesReturnId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND (o.ReturnTime BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' GROUP BY p.ItemName, p.ItemVariantName ORDER BY p.ProductComboId, q.ViewOrder, p.ItemName, p.ItemVariantName, q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .AsList();

            return res;
        }

        /// <summary>
        /// Per-cashier version of the product return summary, keyed on the return's CashierId.
        /// </summary>
        public List<ProductSalesDTO> GetProductReturnSummaryByUserReturnDates(long storeId, long userId,
            DateTime startDate, DateTime endDate)
        {
            string query =
                "SELECT ProductGroupId, ProductId, ProductVariantId, ProductComboId, ItemName, ItemVariantName, q.Name As ProductGroupName, SUM(cast(Qty as Double)) As Qty, SUM(cast(Amount as Double)) As Amount FROM SalesReturnItem p LEFT JOIN SalesReturn o ON p.SalesReturnId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND o.CashierId = @CashierId AND (o.ReturnTime BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' GROUP BY p.ItemName, p.ItemVariantName ORDER BY p.ProductComboId, q.ViewOrder, p.ItemName, p.ItemVariantName, q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query,
                    new {StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate}).AsList();

            return res;
        }

        /// <summary>
        /// Summarizes returned add-ons by name. Qty and Amount are derived from the parent return
        /// line's quantity in the same way as the sales add-on summary.
        /// </summary>
        public List<ProductSalesDTO> GetAddOnReturnSummaryByReturnTimes(long storeId, DateTime startDate,
            DateTime endDate)
        {
            // Only the add-on row's Deleted flag is filtered. The return header must have status
            // 'A' and a ReturnTime inside the range.
            string query =
                "SELECT q.ProductAddonId, q.Name AS ItemName, SUM(cast(p.Qty as Double)) As Qty, SUM(p.Qty * q.Price) As Amount FROM SalesReturnItemAddOn q LEFT JOIN SalesReturnItem p ON q.SalesReturnItemId = p.Id LEFT JOIN SalesReturn o ON p.SalesReturnId = o.Id WHERE o.StoreId = @StoreId AND (o.ReturnTime BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' AND q.Deleted = 0 GROUP BY q.Name ORDER BY q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .AsList();

            return res;
        }


        /// <summary>
        /// Same returned add-on summary, restricted to returns recorded by the given cashier.
        /// </summary>
        public List<ProductSalesDTO> GetAddOnReturnSummaryByUserReturnTimes(long storeId, long userId,
            DateTime startDate, DateTime endDate)
        {
            string query =
                "SELECT q.ProductAddonId, q.Name AS ItemName, SUM(cast(p.Qty as Double)) As Qty, SUM(p.Qty * q.Price) As Amount FROM SalesReturnItemAddOn q LEFT JOIN SalesReturnItem p ON q.SalesReturnItemId = p.Id LEFT JOIN SalesReturn o ON p.SalesReturnId = o.Id WHERE o.StoreId = @StoreId AND o.CashierId = @CashierId AND (o.ReturnTime BETWEEN @StartDate AND @EndDate) AND o.Status = 'A' AND q.Deleted = 0 GROUP BY q.Name ORDER BY q.Name";

            var res = _dbConn
                .Query<ProductSalesDTO>(query,
                    new {StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate}).AsList();

            return res;
        }

        /// <summary>
        /// Returns at most ten product groups ranked by total quantity sold on one order date, for
        /// chart display. Id carries the group id so a caller can drill down with
        /// GetTopProductsByDateAndGroup.
        /// </summary>
        public List<ProductGroupChartData> GetTopProductGroupsByDate(long storeId, DateTime date)
        {
            // Matches OrderDate with equality, not a range, so the stored value must equal the
            // passed DateTime exactly. Ties in Value keep whatever order SQLite yields.
            string query =
                "SELECT p.ProductGroupId As Id, q.Name AS Label, SUM(cast(p.Qty as Double)) AS Value FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id LEFT JOIN ProductGroup q ON p.ProductGroupId = q.Id WHERE o.StoreId = @StoreId AND o.OrderDate = @OrderDate AND p.Deleted = 0 AND o.Status = 'A' GROUP BY p.ProductGroupId ORDER BY Value DESC LIMIT 10";

            return _dbConn.Query<ProductGroupChartData>(query, new {StoreId = storeId, OrderDate = date}).AsList();
        }

        /// <summary>
        /// Returns at most ten products within one group, ranked by quantity sold on the given
        /// order date. Rows are grouped by ProductId, and the label is the item name from a row of
        /// that group.
        /// </summary>
        public List<ChartData> GetTopProductsByDateAndGroup(long storeId, DateTime date, long productGroupId)
        {
            string query =
                "SELECT p.ItemName AS Label, SUM(cast(p.Qty as Double)) AS Value FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE o.StoreId = @StoreId AND o.OrderDate = @OrderDate AND p.ProductGroupId = @ProductGroupId AND p.Deleted = 0 AND o.Status = 'A' GROUP BY p.ProductId ORDER BY Value DESC LIMIT 10";

            return _dbConn
                .Query<ChartData>(query,
                    new {StoreId = storeId, OrderDate = date, ProductGroupId = productGroupId}).AsList();
        }

        #endregion

        /// <summary>
        /// Totals line-level discounts on orders paid within the range and returns zero when
        /// nothing matches.
        /// </summary>
        public decimal GetTotalDiscountItemByPaymentDates(long storeId, DateTime startDate, DateTime endDate)
        {
            // SUM over no rows yields NULL, so the query is read as decimal? below.
            string query =
                "SELECT SUM(p.DiscountAmount) FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE o.StoreId = @StoreId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND p.Deleted = 0 AND o.Status = 'A'";

            // FirstOrDefault takes the single aggregate row, and a NULL sum maps to a null
            // decimal?.
            var sum = _dbConn
                .Query<decimal?>(query, new {StoreId = storeId, StartDate = startDate, EndDate = endDate})
                .FirstOrDefault();

            // A missing sum is reported as zero, so callers can add the result to other totals
            // without a null check.
            if (sum.HasValue)
                return sum.Value;

            return decimal.Zero;
        }

        /// <summary>
        /// Per-cashier version of the discount total, with the same NULL-to-zero handling.
        /// </summary>
        public decimal GetTotalDiscountItemByUserPaymentDates(long storeId, long userId, DateTime startDate,
            DateTime endDate)
        {
            string query =
                "SELECT SUM(p.DiscountAmount) FROM SalesOrderItem p LEFT JOIN SalesOrder o ON p.SalesOrderId = o.Id WHERE o.StoreId = @StoreId AND o.CashierId = @CashierId AND (o.PaymentDate BETWEEN @StartDate AND @EndDate) AND p.Deleted = 0 AND o.Status = 'A'";

            var sum = _dbConn
                .Query<decimal?>(query,
                    new {StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate})
                .FirstOrDefault();

            if (sum.HasValue)
                return sum.Value;

            return decimal.Zero;
        }

        /// <summary>
        /// Inserts or updates each country, then records lastSync as the store's country sync time,
        /// all in one transaction. If any step throws, no country change and no new sync time
        /// persist.
        /// </summary>
        public void SaveCountries(long storeId, List<Country> countries, string lastSync)
        {
            // The transaction is disposed at the end of the using block. Passing trans.Connection
            // to each call lets those calls run on the connection that owns the transaction.
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // Each record is looked up by ExistsInDb and then either inserted or updated,
                    // so a duplicate in the list is written first as an insert and then as an
                    // update.
                    foreach (var data in countries)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    // The sync time is written only when store info exists for storeId. If none
                    // exists, the rows are still committed but no sync time is stored.
                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.CountrySyncTime = lastSync;
                        storeInfo.UpdateCountrySyncTime(trans.Connection);
                    }

                    // The commit happens only after every record and the sync time are written, so
                    // the saved sync time never runs ahead of the saved data.
                    trans.Commit();
                }
                catch
                {
                    // Rollback undoes every insert and update made in this batch, and the bare
                    // throw passes the original exception and stack to the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for states, storing lastSync in StateSyncTime on commit.
        /// </summary>
        public void SaveStates(long storeId, List<State> states, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // The existence check here is called with _dbConn, while Save and Update
                    // receive trans.Connection.
                    foreach (var data in states)
                    {
                        //check exists 
                        if (!data.ExistsInDb(_dbConn))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    // GetStoreInfo(storeId) must return non-null for StateSyncTime to be written.
                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.StateSyncTime = lastSync;
                        storeInfo.UpdateStateSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Upserts cities in one transaction and stamps CitySyncTime, skipping entries without a
        /// name.
        /// </summary>
        public void SaveCities(long storeId, List<City> cities, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in cities)
                    {
                        // A city with a null Name is neither inserted nor updated, and it does not
                        // stop the batch.
                        if (data.Name == null) continue;

                        //check exists 
                        if (!data.ExistsInDb(_dbConn))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    // The city sync time is stamped even when every city was skipped, as long as
                    // the store info exists.
                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.CitySyncTime = lastSync;
                        storeInfo.UpdateCitySyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for subdistricts, storing lastSync in
        /// SubdistrictSyncTime.
        /// </summary>
        public void SaveSubdistricts(long storeId, List<Subdistrict> subdistricts, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in subdistricts)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.SubdistrictSyncTime = lastSync;
                        storeInfo.UpdateSubdistrictSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for customer types, storing lastSync in
        /// CustomerTypeSyncTime.
        /// </summary>
        public void SaveCustomerTypes(long storeId, List<CustomerType> customerTypes, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in customerTypes)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.CustomerTypeSyncTime = lastSync;
                        storeInfo.UpdateCustomerTypeSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Upserts customers after normalizing their Extra JSON, optionally saves referalcustomer,
        /// and stamps CustomerSyncTime, all in one transaction.
        /// </summary>
        public void SaveCustomers(long storeId, List<Customer> customers, string lastSync, Customer referalcustomer = null)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in customers)
                    {
                        // Customers with a null CountryName are skipped entirely.
                        if (data.CountryName == null) continue;

                        // This empty instance is always replaced by one of the two branches below.
                        var extra = new CustomerExtra();

                        // Extra must be non-null here, because Contains is called on it directly.
                        // A literal null for is_new_customer_comission is rewritten to 0 before
                        // deserializing, so the deserializer receives a number in that slot.
                        if (data.Extra.Contains("\"is_new_customer_comission\":null"))
                        {
                            extra = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomerExtra>(
                                data.Extra.Replace("\"is_new_customer_comission\":null",
                                    "\"is_new_customer_comission\":0"));
                        }
                        else
                        {
                            // Extra without that literal null goes through the model's own
                            // ExtraDeserialize.
                            extra = data.ExtraDeserialize;
                        }

                        // The flag inside Extra is then overwritten from the customer's
                        // IsNewCustomerComission column. Any non-zero value becomes true, and 0
                        // becomes false.
                        extra.IsNewCustomerComission = data.IsNewCustomerComission != 0;

                        // Re-serializing makes the stored Extra carry the normalized flag, so it
                        // is written by the Save or Update below.
                        data.Extra = Newtonsoft.Json.JsonConvert.SerializeObject(extra);

                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            // When given, referalcustomer is saved on every iteration that updates
                            // an existing customer, not when a customer is inserted. With several
                            // existing customers in the list, it is saved that many times.
                            if (referalcustomer != null)
                            {
                                referalcustomer.Save(trans.Connection);
                            }
                            data.Update(trans.Connection);
                        }
                    }

                    // CustomerSyncTime is written only after all customers are processed, within
                    // the same transaction.
                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.CustomerSyncTime = lastSync;
                        storeInfo.UpdateCustomerSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for payment modes, storing lastSync in
        /// PaymentModeSyncTime.
        /// </summary>
        public void SavePaymentModes(long storeId, List<PaymentMode> paymentModes, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in paymentModes)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.PaymentModeSyncTime = lastSync;
                        storeInfo.UpdatePaymentModeSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for discount vouchers, storing lastSync in
        /// DiscountVoucherSyncTime.
        /// </summary>
        public void SaveDiscountVouchers(long storeId, List<DiscountVoucher> discountVouchers, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in discountVouchers)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.DiscountVoucherSyncTime = lastSync;
                        storeInfo.UpdateDiscountVoucherSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for income and expense transaction types. The sync time
        /// goes to InexTransTypeSyncTime through UpdateInExTransTypeSyncTime.
        /// </summary>
        public void SaveInExTransTypes(long storeId, List<InExTransType> inExTransTypes, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in inExTransTypes)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.InexTransTypeSyncTime = lastSync;
                        storeInfo.UpdateInExTransTypeSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same upsert-then-stamp pattern for product groups, storing lastSync in
        /// ProductGroupSyncTime.
        /// </summary>
        public void SaveProductGroups(long storeId, List<ProductGroup> productGroups, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var data in productGroups)
                    {
                        //check exists 
                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.ProductGroupSyncTime = lastSync;
                        storeInfo.UpdateProductGroupSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Upserts each product and then its variants in one transaction, and stamps
        /// ProductSyncTime only when products and variants all succeed.
        /// </summary>
        public void SaveProducts(long storeId, List<Product> products, string lastSync)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // The parent product is written before its variants, so data.Id holds its
                    // value after the Save or Update when it is copied to the variants below.
                    foreach (var data in products)
                    {
                        //check exists 

                        if (!data.ExistsInDb(trans.Connection))
                        {
                            data.Save(trans.Connection);
                        }
                        else
                        {
                            data.Update(trans.Connection);
                        }

                        // A product with null Variants is saved alone, without touching any
                        // variant rows.
                        if (data.Variants != null)
                        {
                            foreach (var variant in data.Variants)
                            {
                                // Only active variants are relinked to this product's Id and take
                                // its TrackInventory setting. Inactive variants are upserted with
                                // the values they arrived with.
                                if (variant.Active)
                                {
                                    variant.ProductId = data.Id;
                                    variant.TrackInventory = data.TrackInventory;
                                }

                                // Each variant gets its own existence check, so new variants are
                                // inserted and known ones updated, within the product's
                                // transaction.
                                if (!variant.ExistsInDb(trans.Connection))
                                {
                                    variant.Save(trans.Connection);
                                }
                                else
                                {
                                    variant.Update(trans.Connection);
                                }
                            }
                        }
                    }


                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.ProductSyncTime = lastSync;
                        storeInfo.UpdateProductSyncTime(trans.Connection);
                    }

                    trans.Commit();
                }
                catch (Exception)
                {
                    trans.Rollback();
                    throw;
                }
            }
        }
    }
}
