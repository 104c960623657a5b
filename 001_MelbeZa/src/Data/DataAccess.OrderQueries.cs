/*
 * Reads sales orders and their child rows from the SQLite connection _dbConn through Dapper, as
 * one part of the DataAccess class. Each order query first fetches SalesOrder rows. It then runs
 * one more query per order for its items and, in the fuller loaders, two more per item for add-ons
 * and sub-products, attaching every list to the objects in place. Held orders are those with
 * Status "D". The date-range list takes Status A, X or Y, while the customer list and the
 * order-number lookup take only A. Item, add-on and product queries skip rows with Deleted set,
 * except the item query of GetSalesOrderById. A last method turns today's highest order number
 * into its running counter.
 */
#pragma warning disable 1591

namespace MelbeZa.Data
{
	using System;	
	using System.Data.SQLite;
	using System.Collections.Generic;
	using System.Linq;
    using Dapper;
    using MelbeZa.Model;
    using MelbeZa.Model.db;
    using MelbeZa.Helper;

    public partial class DataAccess
    {

		#region Get By Query
        /// <summary>
        /// Returns a store's held orders (Status "D") whose OrderTime is more than 24 hours before
        /// the current local time, oldest first. Orders whose Extra text contains the
        /// posted_to_backoffice marker are left out. Each order comes with its live items, and each
        /// item with its add-ons and sub-products.
        /// </summary>
        public List<SalesOrder> GetHeldOrders24(long storeId)
        {
            List<SalesOrder> dataObject = null;
            // When Extra is NULL, both the LIKE test and its NOT yield NULL rather than true, so
            // such orders are not returned by this query.
            string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Status = @Status AND OrderTime < @OrderTime AND NOT Extra Like @Posted Order By OrderTime";
            // The cutoff is DateTime.Now minus 24 hours. The Posted pattern wraps the quoted JSON
            // fragment in % on both sides, so it matches wherever "posted_to_backoffice":true
            // appears in Extra, but only written exactly like that, with no space after the colon.
            dataObject = _dbConn.Query<SalesOrder>(sql, 
                new 
                { 
                    StoreId = storeId, Status = "D", OrderTime = System.DateTime.Now.Add(TimeSpan.FromHours(-24)), 
                    Posted = $"%{"\"posted_to_backoffice\":true"}%" 
                }).AsList();

            if (dataObject != null)
            {
                // Each order costs one item query plus two queries per item. For example, 3 orders
                // of 2 items each take 1 + 3 + 3×2×2 = 16 round trips in all, counting the order
                // query.
                foreach (SalesOrder item in dataObject)
                {
                    List<SalesOrderItem> dataObjectItems = null;
                    string sqlItems = @"SELECT * FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                    dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = item.Id }).AsList();
                    if (dataObjectItems != null && dataObjectItems.Count > 0)
                    {
                        foreach (SalesOrderItem itemOrderItem in dataObjectItems)
                        {
                            // Both lists start empty, so every loaded item carries non-null add-on
                            // and product lists even if the queries below give nothing back.
                            itemOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();
                            itemOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();

                            List<SalesOrderItemAddOn> dataObjectItemOrderItemAddons = null;
                            string sqlOrderItemAddons = @"SELECT * FROM SalesOrderItemAddOn WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                            dataObjectItemOrderItemAddons = _dbConn.Query<SalesOrderItemAddOn>(sqlOrderItemAddons, new { Id = itemOrderItem.Id }).AsList();
                            if (dataObjectItemOrderItemAddons != null)
                            {
                                itemOrderItem.OrderItemAddons = dataObjectItemOrderItemAddons;
                            }

                            List<SalesOrderItemProduct> dataObjectItemOrderItemProducts = null;
                            string sqlOrderItemProduct = @"SELECT * FROM SalesOrderItemProduct WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                            dataObjectItemOrderItemProducts = _dbConn.Query<SalesOrderItemProduct>(sqlOrderItemProduct, new { Id = itemOrderItem.Id }).AsList();
                            if (dataObjectItemOrderItemProducts != null)
                            {
                                itemOrderItem.OrderItemProducts = dataObjectItemOrderItemProducts;
                            }
                        }
                    }
                    // This runs outside the count check, so an order without live items still gets
                    // the (empty) list from the query.
                    item.OrderItems = dataObjectItems;
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Returns a store's held orders, oldest first, fully loaded like GetHeldOrders24 but with
        /// no age or posted filter. A null or empty excludeId returns all of them; otherwise the
        /// order with that Id is left out.
        /// </summary>
        public List<SalesOrder> GetHeldOrders(long storeId, string excludeId)
        {
            List<SalesOrder> dataObject = null;

            if (excludeId != null && excludeId.Length > 0)
            {
                string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Id <> @Id AND Status = @Status Order By OrderTime";
                dataObject = _dbConn.Query<SalesOrder>(sql, new { StoreId = storeId, Id = excludeId, Status = "D" }).AsList();
            }
            else
            {
                string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Status = @Status Order By OrderTime";
                dataObject = _dbConn.Query<SalesOrder>(sql, new { StoreId = storeId, Status = "D" }).AsList();
            }
            
            if (dataObject != null)
            {
                foreach (SalesOrder item in dataObject)
                {
                    List<SalesOrderItem> dataObjectItems = null;
                    string sqlItems = @"SELECT * FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                    dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = item.Id }).AsList();
                    if (dataObjectItems != null && dataObjectItems.Count > 0)
                    {
                        foreach (SalesOrderItem itemOrderItem in dataObjectItems)
                        {
                            itemOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();
                            itemOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();

                            List<SalesOrderItemAddOn> dataObjectItemOrderItemAddons = null;
                            string sqlOrderItemAddons = @"SELECT * FROM SalesOrderItemAddOn WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                            dataObjectItemOrderItemAddons = _dbConn.Query<SalesOrderItemAddOn>(sqlOrderItemAddons, new { Id = itemOrderItem.Id }).AsList();
                            if (dataObjectItemOrderItemAddons != null)
                            {
                                itemOrderItem.OrderItemAddons = dataObjectItemOrderItemAddons;
                            }

                            List<SalesOrderItemProduct> dataObjectItemOrderItemProducts = null;
                            string sqlOrderItemProduct = @"SELECT * FROM SalesOrderItemProduct WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                            dataObjectItemOrderItemProducts = _dbConn.Query<SalesOrderItemProduct>(sqlOrderItemProduct, new { Id = itemOrderItem.Id }).AsList();
                            if (dataObjectItemOrderItemProducts != null)
                            {
                                itemOrderItem.OrderItemProducts = dataObjectItemOrderItemProducts;
                            }
                        }
                    }
                    item.OrderItems = dataObjectItems;
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Returns a store's held orders for one table number, oldest first, with a light item
        /// list.
        /// </summary>
        public List<SalesOrder> GetHeldOrdersByTable(long storeId, string tableNo)
        {
            List<SalesOrder> dataObject = null;

            string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND TableNo = @TableNo AND Status = @Status Order By OrderTime";
            dataObject = _dbConn.Query<SalesOrder>(sql, new { StoreId = storeId, TableNo = tableNo, Status = "D" }).AsList();

            if (dataObject != null)
            {
                foreach (SalesOrder item in dataObject)
                {
                    List<SalesOrderItem> dataObjectItems = null;
                    // Only four columns are read, so every other SalesOrderItem property keeps its
                    // default. Add-on and product lists are not set on these items.
                    string sqlItems = @"SELECT Id, ItemName, ItemVariantName, Qty FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                    dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = item.Id }).AsList();
                    item.OrderItems = dataObjectItems;
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Returns one page of a store's orders with Status A, X or Y and an OrderDate in the given
        /// range, sorted by Status, then Posted, then OrderNo. Each order gets a light item list
        /// and its credit payments. One of four SQL texts is chosen by whether a payment mode and a
        /// search text are given.
        /// </summary>
        public List<SalesOrder> GetConfirmedOrdersByDates(long storeId, DateTime startDate, DateTime endDate, long paymentModeId, string search, int limit, int offset, bool ShowPosting)
        {
            List<SalesOrder> dataObject = null;

            // A paymentModeId of 0 means any payment mode, so the PaymentModeId condition is
            // dropped.
            if (paymentModeId == 0)
            {
                if (search != null && search.Length > 0)
                {
                    // The search text becomes %search%, matched against OrderNo, CustomerCode and
                    // CustomerName. Any % or _ the user types therefore acts as a wildcard too.
                    // BETWEEN includes both end dates. SQLite reads LIMIT @Offset, @Limit as
                    // offset first, then count: limit 20 with offset 40 gives rows 41 to 60 of the
                    // sorted set.
                    string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND (OrderDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X' OR Status = 'Y') AND (OrderNo LIKE @SearchOrderNo OR CustomerCode LIKE @SearchCustomerCode OR CustomerName LIKE @SearchCustomerName) Order By Status, Posted, OrderNo LIMIT @Offset, @Limit";
                    dataObject = _dbConn.Query<SalesOrder>(sql,
                        new { StoreId = storeId, StartDate = startDate, EndDate = endDate, SearchOrderNo = "%" + search + "%", SearchCustomerCode = "%" + search + "%", SearchCustomerName = "%" + search + "%", Limit = limit, Offset = offset }).AsList();
                }
                else
                {
                    string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND (OrderDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X' OR Status = 'Y') Order By Status, Posted, OrderNo LIMIT @Offset, @Limit";
                    dataObject = _dbConn.Query<SalesOrder>(sql,
                        new { StoreId = storeId, StartDate = startDate, EndDate = endDate, Limit = limit, Offset = offset }).AsList();
                }
            }
            else
            {
                if (search != null && search.Length > 0)
                {
                    string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (OrderDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X' OR Status = 'Y') AND (OrderNo LIKE @SearchOrderNo OR CustomerCode LIKE @SearchCustomerCode OR CustomerName LIKE @SearchCustomerName) Order By Status, Posted, OrderNo LIMIT @Offset, @Limit";
                    dataObject = _dbConn.Query<SalesOrder>(sql,
                        new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = startDate, EndDate = endDate, SearchOrderNo = "%" + search + "%", SearchCustomerCode = "%" + search + "%", SearchCustomerName = "%" + search + "%", Limit = limit, Offset = offset }).AsList();
                }
                else
                {
                    string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (OrderDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X' OR Status = 'Y') Order By Status, Posted, OrderNo LIMIT @Offset, @Limit";
                    dataObject = _dbConn.Query<SalesOrder>(sql,
                        new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = startDate, EndDate = endDate, Limit = limit, Offset = offset }).AsList();
                }
            }

            if (dataObject != null)
            {
                foreach (SalesOrder item in dataObject)
                {
                    List<SalesOrderItem> dataObjectItems = null;
                    // Only Id, ItemName and Qty are read for each item, and the items get no
                    // add-ons or products.
                    string sqlItems = @"SELECT Id, ItemName, Qty FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                    dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = item.Id }).AsList();
                    item.OrderItems = dataObjectItems;
                    // The caller's ShowPosting flag is copied onto every returned order. The query
                    // does not use it.
                    item.ShowPosting = ShowPosting;

                    List<CreditPayment> dataObjectCreditPayment = null;
                    // Only Id, PaymentDate and PaymentAmount are read from CreditPayment, with no
                    // Deleted filter, in CreatedAt order.
                    string sqlCreditPayment = @"SELECT Id, PaymentDate, PaymentAmount FROM CreditPayment WHERE OrderId = @Id Order By CreatedAt";
                    dataObjectCreditPayment = _dbConn.Query<CreditPayment>(sqlCreditPayment, new { Id = item.Id }).AsList();
                    item.CreditPayments = dataObjectCreditPayment;
                }
            }
            return dataObject;
        }

        /// <summary>
        /// Returns all orders of one customer with Status 'A' in any store, sorted by OrderNo. Each
        /// order gets a light item list of Id, ItemName, Qty and Price.
        /// </summary>
        public List<SalesOrder> GetConfirmedOrdersByCustomer(long customerId)
        {
            List<SalesOrder> dataObject = null;

            string sql = @"SELECT * FROM SalesOrder WHERE CustomerId = @CustomerId AND Status = 'A' Order By OrderNo";
            dataObject = _dbConn.Query<SalesOrder>(sql, new { CustomerId = customerId }).AsList();
            
            if (dataObject != null)
            {
                foreach (SalesOrder item in dataObject)
                {
                    List<SalesOrderItem> dataObjectItems = null;
                    string sqlItems = @"SELECT Id, ItemName, Qty, Price FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                    dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = item.Id }).AsList();
                    item.OrderItems = dataObjectItems;
                }
            }
            return dataObject;
        }        

        /// <summary>
        /// Looks up an order with Status "A" by store and order number and returns the first match,
        /// or null if none. The two flags decide whether items (with add-ons and products) and full
        /// credit payment rows are loaded.
        /// </summary>
        public SalesOrder GetSalesOrderByOrderNo(long storeId, string orderNo, bool withOrderItems, bool withCreditPayments)
        {
            SalesOrder dataObject = null;

            string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND OrderNo = @OrderNo AND Status = @Status";
            dataObject = _dbConn.Query<SalesOrder>(sql, new { StoreId = storeId, OrderNo = orderNo, Status = "A" }).FirstOrDefault();
            if (dataObject == null)
            {
                return null;
            }

            if (withOrderItems)
            {
                List<SalesOrderItem> dataObjectItems = null;
                string sqlItems = @"SELECT * FROM SalesOrderItem WHERE SalesOrderId = @Id AND Deleted = 0 Order By CreatedAt";
                dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = dataObject.Id }).AsList();
                // OrderItems is only assigned inside this check. When the order has no live items,
                // it keeps whatever value SalesOrder gives it on creation, unlike
                // GetSalesOrderById, which presets an empty list.
                if (dataObjectItems != null && dataObjectItems.Count > 0)
                {
                    foreach (SalesOrderItem itemOrderItem in dataObjectItems)
                    {
                        itemOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();
                        itemOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();

                        List<SalesOrderItemAddOn> dataObjectItemOrderItemAddons = null;
                        string sqlOrderItemAddons = @"SELECT * FROM SalesOrderItemAddOn WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                        dataObjectItemOrderItemAddons = _dbConn.Query<SalesOrderItemAddOn>(sqlOrderItemAddons, new { Id = itemOrderItem.Id }).AsList();
                        if (dataObjectItemOrderItemAddons != null)
                        {
                            itemOrderItem.OrderItemAddons = dataObjectItemOrderItemAddons;
                        }

                        List<SalesOrderItemProduct> dataObjectItemOrderItemProducts = null;
                        string sqlOrderItemProduct = @"SELECT * FROM SalesOrderItemProduct WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                        dataObjectItemOrderItemProducts = _dbConn.Query<SalesOrderItemProduct>(sqlOrderItemProduct, new { Id = itemOrderItem.Id }).AsList();
                        if (dataObjectItemOrderItemProducts != null)
                        {
                            itemOrderItem.OrderItemProducts = dataObjectItemOrderItemProducts;
                        }
                    }
                    dataObject.OrderItems = dataObjectItems;
                }
            }

            if (withCreditPayments)
            {
                List<CreditPayment> dataObjectCreditPayment = null;
                // All CreditPayment columns are read here, in CreatedAt order.
                string sqlCreditPayment = @"SELECT * FROM CreditPayment WHERE OrderId = @Id Order By CreatedAt";
                dataObjectCreditPayment = _dbConn.Query<CreditPayment>(sqlCreditPayment, new { Id = dataObject.Id }).AsList();                
                if (dataObjectCreditPayment != null)
                {
                    dataObject.CreditPayments = dataObjectCreditPayment;
                }
            }

            return dataObject;
        }
        
        /// <summary>
        /// Convenience overload. By default it loads items but not credit payments, and it always
        /// passes hideAmount as false.
        /// </summary>
        public SalesOrder GetSalesOrderById(string id, bool withOrderItems = true, bool withCreditPayments = false)
		{
            return GetSalesOrderById(id, withOrderItems, withCreditPayments, false);

        }

		/// <summary>
		/// Loads one order by Id whatever its Status and returns null if no row matches. Items are
		/// loaded with add-ons and products when withOrderItems is set, and credit payments when
		/// withCreditPayments is set.
		/// </summary>
		public SalesOrder GetSalesOrderById(string id, bool withOrderItems, bool withCreditPayments, bool hideAmount)
        {
            SalesOrder dataObject = null;

            string sql = @"SELECT * FROM SalesOrder WHERE Id = @Id";
            dataObject = _dbConn.Query<SalesOrder>(sql, new { Id = id }).FirstOrDefault();
            if (dataObject == null)
            {
                return null;
            }
            // Both lists are preset empty, so callers get non-null lists even when a flag is false
            // or the child query finds no rows.
            dataObject.OrderItems = new List<SalesOrderItem>();
            dataObject.CreditPayments = new List<CreditPayment>();
            // HideAmount is only stored on the returned object. This method reads and filters
            // nothing by it.
            dataObject.HideAmount = hideAmount;

            if (withOrderItems)
            {
                List<SalesOrderItem> dataObjectItems = null;
                // This item query has no Deleted = 0 condition, so items flagged deleted are
                // returned here, unlike every other item query in this class.
                string sqlItems = @"SELECT * FROM SalesOrderItem WHERE SalesOrderId = @Id Order By CreatedAt";
                dataObjectItems = _dbConn.Query<SalesOrderItem>(sqlItems, new { Id = id }).AsList();
                if (dataObjectItems != null && dataObjectItems.Count > 0)
                {
                    foreach (SalesOrderItem itemOrderItem in dataObjectItems)
                    {
                        itemOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();
                        itemOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();

                        List<SalesOrderItemAddOn> dataObjectItemOrderItemAddons = null;
                        string sqlOrderItemAddons = @"SELECT * FROM SalesOrderItemAddOn WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                        dataObjectItemOrderItemAddons = _dbConn.Query<SalesOrderItemAddOn>(sqlOrderItemAddons, new { Id = itemOrderItem.Id }).AsList();
                        if (dataObjectItemOrderItemAddons != null)
                        {
                            itemOrderItem.OrderItemAddons = dataObjectItemOrderItemAddons;
                        }

                        List<SalesOrderItemProduct> dataObjectItemOrderItemProducts = null;
                        string sqlOrderItemProduct = @"SELECT * FROM SalesOrderItemProduct WHERE SalesOrderItemId = @Id AND Deleted = 0 Order By CreatedAt";
                        dataObjectItemOrderItemProducts = _dbConn.Query<SalesOrderItemProduct>(sqlOrderItemProduct, new { Id = itemOrderItem.Id }).AsList();
                        if (dataObjectItemOrderItemProducts != null)
                        {
                            itemOrderItem.OrderItemProducts = dataObjectItemOrderItemProducts;
                        }
                    }
                    dataObject.OrderItems = dataObjectItems;
                }
            }

            if (withCreditPayments)
            {
                List<CreditPayment> dataObjectCreditPayment = null;
                string sqlCreditPayment = @"SELECT * FROM CreditPayment WHERE OrderId = @Id Order By CreatedAt";
                dataObjectCreditPayment = _dbConn.Query<CreditPayment>(sqlCreditPayment, new { Id = id }).AsList();
                if (dataObjectCreditPayment != null)
                {
                    dataObject.CreditPayments = dataObjectCreditPayment;
                }
            }

            return dataObject;
        }

        /// <summary>
        /// Returns every non-deleted SalesOrderItem of every order, oldest first, without add-ons,
        /// products or any order or store filter.
        /// </summary>
        public List<SalesOrderItem> GetSalesOrderItem()
        {
            return _dbConn.Query<SalesOrderItem>(
                $@"SELECT * FROM SalesOrderItem 
                  WHERE Deleted = 0 
                  ORDER BY CreatedAt").ToList();
        }

        #endregion

        #region Get Last Order No

        /// <summary>
        /// Finds the running counter of the highest order number for a store and station dated
        /// today. It returns 0 when no such order exists, and defaultOrderNo when the counter can't
        /// be parsed.
        /// </summary>
        public long GetLastSalesOrderNo(long storeId, string station, long defaultOrderNo)
        {
            // The prefix is the station text plus today's local date as six yyMMdd digits, with %
            // appended for LIKE. Any % or _ inside station would also act as a wildcard.
            string orderPrefix = station + System.DateTime.Today.ToString("yyMMdd") + "%";

            SalesOrder dataObject = null;

            // Sorting OrderNo descending and taking the first row selects the highest matching
            // order number.
            string sql = @"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND OrderNo like @OrderPrefix Order By OrderNo DESC";
            dataObject = _dbConn.Query<SalesOrder>(sql, 
                new 
                { 
                    StoreId = storeId, 
                    OrderPrefix = orderPrefix 
                }).FirstOrDefault();
            if (dataObject == null)
            {
                // No order today gives 0, not defaultOrderNo, so callers see two different
                // fallbacks.
                return 0;
            }

            try
            {
                // Substring(10) drops the first ten characters, which equal the prefix only when
                // station has four characters. With a four-character station, an OrderNo ending in
                // "0057" after the date yields 57.
                return Convert.ToInt64(dataObject.OrderNo.Substring(10));
            }
            catch
            {
                // This is reached when OrderNo is null, shorter than ten characters, exactly ten
                // characters (leaving an empty string), or has a non-numeric or too-large
                // remainder.
                return defaultOrderNo;
            }
        }
        #endregion 

    }
}
#pragma warning restore 1591
