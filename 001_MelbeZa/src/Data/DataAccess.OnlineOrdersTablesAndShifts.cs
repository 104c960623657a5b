/*
 * Writes sales orders that arrive from online and self-order channels, keeps restaurant table
 * flags in step with open orders, and handles shift balances, cash in/out entries and sales
 * returns. Each method that writes opens a transaction on _dbConn and passes
 * transaction.Connection to every Save, Update and Cancel call, so a failing step undoes the
 * earlier ones. On any exception the transaction is rolled back and the exception is rethrown
 * unchanged. The order-saving methods commit first and then reread the order with
 * GetSalesOrderById, so callers get the stored state rather than the payload. The two sales-return
 * methods only build and adjust objects in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Handles an online order that may replace one already stored under the same store and
        /// OrderNo. The earlier order is kept but marked, its credit payments are cancelled and a
        /// TransLog row is written. The incoming order is then inserted as a new row, with fresh
        /// ids for itself, its items, addons, products and payments. All of this commits together
        /// or not at all.
        /// </summary>
        public SalesOrder SaveSalesOrderFromOnline(Store store, User user, string deviceId, SalesOrder salesOrder)
        {
            // One transaction covers the old-order update, the cancellations, the log and every
            // new insert. A failure halfway through leaves neither order half-changed.
            using (var transaction = _dbConn.BeginTransaction()) {
                try {
                    // A null result means this OrderNo is new for the store, and the method goes
                    // straight to the insert below.
                    var oldSalesOrder = GetSalesOrderByOrderNo(store.Id, salesOrder.OrderNo, true, true);
                    if (oldSalesOrder != null) {
                        var reason = "Updated from Online Order";
                        oldSalesOrder.Status = "Y";
                        oldSalesOrder.Posted = true;
                        oldSalesOrder.Notes = reason;
                        oldSalesOrder.UpdatedAt = DateTime.Now;
                        
                        oldSalesOrder.Update(transaction.Connection);

                        // Each existing credit payment is flagged "Y" and passed to Cancel on the
                        // same connection. A later failure rolls these cancellations back together
                        // with everything else.
                        if (oldSalesOrder.CreditPayments != null && oldSalesOrder.CreditPayments.Count > 0) {
                            foreach (var creditPayment in oldSalesOrder.CreditPayments) {
                                creditPayment.Status = "Y";
                                creditPayment.Cancel(transaction.Connection);
                            }
                        }

                        // add Trans Log
                        var transLog = new TransLog() {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = Store.Id,
                            ObjectType = (int)TransLogObjectType.SALES_ORDER,
                            ObjectId = oldSalesOrder.Id,
                            ObjectRef = oldSalesOrder.OrderNo,
                            ActionById = user.Id,
                            ActionByName = user.Name,
                            ActionType = TransLogActionType.UPDATE_PAYMENT.ToString(),
                            Action = $"{NumberFormat.ToString(salesOrder.TotalAmount)} -> {NumberFormat.ToString(oldSalesOrder.ActiveOrderItems.Sum(x => x.Qty))} items",
                            ActionTime = DateTime.Now,
                            Reason = reason
                        };
                        // The log row shares the transaction, so it survives only if the
                        // replacement order is also saved.
                        transLog.Save(transaction.Connection);
                    }

                    var station = Utility.GetStation(deviceId);
                    salesOrder.Id = Guid.NewGuid().ToString();
                    salesOrder.Posted = true;
                    // Only an order with no payments is stamped with this station and today's date
                    // and time. When payments are present, the Station, OrderDate and OrderTime
                    // sent in the payload are kept.
                    if (salesOrder.CreditPayments == null || salesOrder.CreditPayments.Count == 0) {
                        salesOrder.Station = station;
                        salesOrder.OrderDate = DateTime.Today;
                        salesOrder.OrderTime = DateTime.Now;
                    }
                    // Every status except "X" is set to "A", including a null one. For example,
                    // "D" becomes "A", null becomes "A", and "X" stays "X".
                    if (salesOrder.Status == null || !salesOrder.Status.Equals("X")) {
                        salesOrder.Status = "A";
                    }

                    salesOrder.Save(transaction.Connection);

                    if (salesOrder.OrderItems != null && salesOrder.OrderItems.Count > 0) {
                        foreach (var orderItem in salesOrder.OrderItems) {
                            orderItem.Id = Guid.NewGuid().ToString();
                            orderItem.SalesOrderId = salesOrder.Id;

                            // The item is saved before its addons and products, which take
                            // orderItem.Id as their SalesOrderItemId.
                            orderItem.Save(transaction.Connection);
                            
                            //additional
                            if (orderItem.OrderItemAddons != null) {
                                foreach (var addon in orderItem.OrderItemAddons) {
                                    addon.Id = Guid.NewGuid().ToString();
                                    addon.SalesOrderItemId = orderItem.Id;
                                    
                                    addon.Save(transaction.Connection);
                                }
                            }
                            
                            //shopping
                            if (orderItem.OrderItemProducts != null) {
                                foreach (var product in orderItem.OrderItemProducts) {
                                    product.Id = Guid.NewGuid().ToString();
                                    product.SalesOrderItemId = orderItem.Id;
                                    
                                    product.Save(transaction.Connection);
                                }
                            }
                        }
                    }

                    // Each payment is re-keyed and tied to the new order and this station before
                    // its payment mode is normalised.
                    if (salesOrder.CreditPayments != null && salesOrder.CreditPayments.Count > 0) {
                        foreach (var cp in salesOrder.CreditPayments) {
                            cp.Id = Guid.NewGuid().ToString();
                            cp.Station = station;
                            cp.OrderId = salesOrder.Id;

                            // A null name is filled in from PaymentModeId. Id 1 gives "CASH", and
                            // any other id gives an empty string, which matches no case below.
                            if (cp.PaymentModeName == null)
                                cp.PaymentModeName = cp.PaymentModeId == 1 ? "CASH" : "";

                            if (string.IsNullOrEmpty(cp.PaymentModeName))
                                cp.PaymentModeName = "";

                            // The comparison uses lower case, so any casing of a known name
                            // matches. A matching name overrides the PaymentModeId sent with the
                            // payment, for example the second name always yields 62. Names that
                            // match no case keep the id they arrived with.
                            switch (cp.PaymentModeName.ToLower())
                            {
                                case "qris by netzme":
                                    cp.PaymentModeId = 29;
                                    break;
                                case "qris tap by netzme":
                                    cp.PaymentModeId = 62;
                                    break;
                                case "deposit":
                                    cp.PaymentModeId = 22;
                                    break;
                                case "jakpreneur-qris":
                                    cp.PaymentModeId = 27;
                                    break;
                            }
                            // A null CashierName is stored as an empty string.
                            if (string.IsNullOrEmpty(cp.CashierName)) 
                                cp.CashierName = string.Empty;

                            cp.Save(transaction.Connection);
                        }
                    }

                    // The commit must come before the reread so that GetSalesOrderById sees the
                    // rows written above.
                    transaction.Commit();

                    // The caller receives the stored order with its generated ids, not the payload
                    // object passed in.
                    salesOrder = this.GetSalesOrderById(salesOrder.Id, true, true);
                    
                    return salesOrder;
                } catch (Exception) {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts an already-paid online order as a new row without looking for an earlier order
        /// under the same OrderNo. Payments are saved with the PaymentModeName and PaymentModeId
        /// they arrived with.
        /// </summary>
        public SalesOrder SavePaidSalesOrderFromOnline(Store store, User user, string deviceId, SalesOrder salesOrder)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try {

                    var station = Utility.GetStation(deviceId);
                
                    // Every inserted record gets a new Guid here as well, so a resent payload
                    // creates a second order rather than updating the first.
                    salesOrder.Id = Guid.NewGuid().ToString();
                    salesOrder.Posted = true;
                    if (salesOrder.CreditPayments == null || salesOrder.CreditPayments.Count == 0) {
                        salesOrder.Station = station;
                        // The order's date and time come from PaymentDate, not from the clock. A
                        // PaymentDate at 14:30 gives an OrderDate at 00:00 of that day and an
                        // OrderTime of 14:30. As in the method above, this happens only when no
                        // payments are attached.
                        salesOrder.OrderDate = salesOrder.PaymentDate.Date;
                        salesOrder.OrderTime = salesOrder.PaymentDate;
                    }
                    // Any status other than "X" becomes "A".
                    if (!salesOrder.Status.Equals("X")) {
                        salesOrder.Status = "A";
                    }

                    salesOrder.Save(transaction.Connection);

                    // The children are saved parent-first, so each item, addon and product can
                    // point to an Id that was just assigned.
                    foreach (var orderItem in salesOrder.OrderItems) {
                        orderItem.Id = Guid.NewGuid().ToString();
                        orderItem.SalesOrderId = salesOrder.Id;

                        orderItem.Save(transaction.Connection);
                            
                        //additional
                        if (orderItem.OrderItemAddons != null) {
                            foreach (var addon in orderItem.OrderItemAddons) {
                                addon.Id = Guid.NewGuid().ToString();
                                addon.SalesOrderItemId = orderItem.Id;
                                    
                                addon.Save(transaction.Connection);
                            }
                        }
                            
                        //shopping
                        if (orderItem.OrderItemProducts != null) {
                            foreach (var product in orderItem.OrderItemProducts) {
                                product.Id = Guid.NewGuid().ToString();
                                product.SalesOrderItemId = orderItem.Id;
                                    
                                product.Save(transaction.Connection);
                            }
                        }
                    }

                    // Payments are re-keyed and linked to the new order and station, with no
                    // mapping from name to mode id.
                    if (salesOrder.CreditPayments != null && salesOrder.CreditPayments.Count > 0) {
                        foreach (var cp in salesOrder.CreditPayments) {
                            cp.Id = Guid.NewGuid().ToString();
                            cp.Station = station;
                            cp.OrderId = salesOrder.Id;

                            cp.Save(transaction.Connection);
                        }
                    }

                    transaction.Commit();

                    salesOrder = this.GetSalesOrderById(salesOrder.Id, true, true);
                    
                    return salesOrder;
                } catch {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores a self-service order as an unpaid draft, status "D". If the order already exists,
        /// nothing is written and the stored order is just reread, so sending the same order twice
        /// is harmless. The incoming OrderNo is moved into Notes and into Extra.SelfOrderNo, then
        /// cleared. Items are saved, and the order is recalculated and stamped as posted.
        /// </summary>
        public SalesOrder SaveSalesOrderFromSelfOrder(Store store, User user, string deviceId, SalesOrder salesOrder)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try {
                    // The commit happens only inside this branch. For an existing order the
                    // transaction is disposed unused.
                    if (!salesOrder.ExistsInDb(transaction.Connection)) {
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            // The self-order number is put in front of the notes on its own line.
                            // OrderNo "S12" with Notes "no ice" gives "S12\nno ice", and empty or
                            // null notes give just "S12".
                            salesOrder.Notes = $"{salesOrder.OrderNo}\n{salesOrder.Notes}";
                        } else {
                            salesOrder.Notes = salesOrder.OrderNo;
                        }

                        // The fee is copied into Extra only when it is positive. Zero or a
                        // negative value leaves whatever TransFeeAmount the deserialized Extra
                        // already held.
                        var extra = salesOrder.ExtraDeserialize;
                        var transFeeAmount = salesOrder.OnlineTransFeeAmount;

                        if (transFeeAmount > 0) {
                            extra.TransFeeAmount = transFeeAmount;
                        }
                        // The self-order number is written back into the serialized Extra before
                        // OrderNo is blanked on the next lines. After that, Extra is the only
                        // field that still holds it outside Notes.
                        extra.SelfOrderNo = salesOrder.OrderNo;
                        salesOrder.Extra = JsonConvert.SerializeObject(extra, Formatting.None); ;
                        salesOrder.OrderNo = "";

                        salesOrder.IsPaid = false;
                        salesOrder.Status = "D";

                        salesOrder.Save(transaction.Connection);

                        // Unlike the online paths, items are saved with the Id and SalesOrderId
                        // they arrived with. Only addons and products are re-linked, to item.Id.
                        foreach (var item in salesOrder.OrderItems) {
                            item.Save(transaction.Connection);

                            // addons
                            if (item.OrderItemAddons != null)
                            {
                                foreach (var addon in item.OrderItemAddons)
                                {
                                    addon.SalesOrderItemId = item.Id;
                                    addon.Save(transaction.Connection);
                                }
                            }

                            // products
                            if (item.OrderItemProducts != null)
                            {
                                foreach (var product in item.OrderItemProducts)
                                {
                                    product.SalesOrderItemId = item.Id;
                                    product.Save(transaction.Connection);
                                }
                            }
                        }

                        // The recalculation runs after the items are stored and on the same
                        // connection. Its returned object replaces salesOrder, so PostedAt is set
                        // on the recalculated order.
                        salesOrder = this.RecalculateSalesOrder(transaction.Connection, store, salesOrder);

                        salesOrder.PostedAt = DateTime.Now;
                        // The new PostedAt value is handed to SalesOrderExtensions.PostedAt inside
                        // the open transaction, before the commit.
                        SalesOrderExtensions.PostedAt(salesOrder, transaction.Connection);

                        transaction.Commit();
                    }

                    // This runs on both branches, so an order that already existed is returned
                    // exactly as stored.
                    salesOrder = this.GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;
                } catch {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores an order fetched from the online channel as paid, active and posted. Like the
        /// self-order path, it skips everything when the order already exists. The current user is
        /// recorded as both cashier and server, and no recalculation is done.
        /// </summary>
        public SalesOrder SaveSalesOrderFromOnlineOrder(Store store, User user, string deviceId, SalesOrder salesOrder)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try {
                    if (!salesOrder.ExistsInDb(transaction.Connection)) {
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            salesOrder.Notes = $"{salesOrder.OrderNo}\n{salesOrder.Notes}";
                        } else {
                            salesOrder.Notes = salesOrder.OrderNo;
                        }

                        var extra = salesOrder.ExtraDeserialize;
                        // The order number is swapped only when Extra carries a SalesOrderNo.
                        // OrderNo "W7" with SalesOrderNo "SO-100" ends as OrderNo "SO-100" with
                        // SelfOrderNo "W7". Without one, OrderNo and Extra are left as sent, and
                        // in both cases the original number is already in Notes.
                        if (!string.IsNullOrEmpty(extra.SalesOrderNo)) {
                            extra.SelfOrderNo = salesOrder.OrderNo;

                            salesOrder.OrderNo = extra.SalesOrderNo;
                            salesOrder.Extra = JsonConvert.SerializeObject(extra, Formatting.None); ;
                        }

                        salesOrder.IsPaid = true;
                        salesOrder.Status = "A";
                        salesOrder.Posted = true;
                        // The payment time is the moment of import, not a time taken from the
                        // payload.
                        salesOrder.PaymentDate = DateTime.Now;
                        salesOrder.CashierId = user.Id;
                        salesOrder.CashierName = user.Name;
                        salesOrder.ServeById = user.Id;
                        salesOrder.ServeByName = user.Name;
                        
                        salesOrder.Save(transaction.Connection);

                        foreach (var item in salesOrder.OrderItems) {
                            // Here each item is re-linked to salesOrder.Id before saving, while
                            // the item Ids stay as received.
                            item.SalesOrderId = salesOrder.Id;
                            item.Save(transaction.Connection);

                            // addons
                            if (item.OrderItemAddons != null)
                            {
                                foreach (var addon in item.OrderItemAddons)
                                {
                                    addon.SalesOrderItemId = item.Id;
                                    addon.Save(transaction.Connection);
                                }
                            }

                            // products
                            if (item.OrderItemProducts != null)
                            {
                                foreach (var product in item.OrderItemProducts)
                                {
                                    product.SalesOrderItemId = item.Id;
                                    product.Save(transaction.Connection);
                                }
                            }
                        }

                        salesOrder.PostedAt = DateTime.Now;
                        SalesOrderExtensions.PostedAt(salesOrder, transaction.Connection);

                        transaction.Commit();
                    }

                    salesOrder = this.GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;
                } catch {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the table number and guest count on an order. When no order is given, one is first
        /// created on the transaction's connection and reread, so a table can be opened before
        /// anything is ordered. The in-memory order is returned after the commit, not a fresh
        /// reread.
        /// </summary>
        public SalesOrder SetTableNo(Store store, User user, string deviceId, SalesOrder salesOrder, string tableNo, int totalGuest)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(transaction.Connection, store, user, deviceId);
                        salesOrder = this.GetSalesOrderById(salesOrder.Id, true, false);
                    }

                    salesOrder.TableNo = tableNo;
                    salesOrder.TotalGuest = totalGuest;
                    salesOrder.UpdatedAt = DateTime.Now;

                    salesOrder.Update(transaction.Connection);
                    
                    transaction.Commit();

                    return salesOrder;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets IsBlocked to true and saves it in its own transaction. The same instance comes
        /// back, so callers can keep using their reference.
        /// </summary>
        public RestoLayoutItem BlockTable(RestoLayoutItem restoLayoutItem)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    restoLayoutItem.IsBlocked = true;
                    restoLayoutItem.Update(transaction.Connection);
                    
                    transaction.Commit();

                    return restoLayoutItem;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// The mirror of BlockTable. It clears IsBlocked and saves the change the same way.
        /// </summary>
        public RestoLayoutItem UnblockTable(RestoLayoutItem restoLayoutItem)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    restoLayoutItem.IsBlocked = false;
                    restoLayoutItem.Update(transaction.Connection);
                    
                    transaction.Commit();

                    return restoLayoutItem;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rebuilds the blocked flag for every active layout item of the store. An item ends up
        /// blocked only if its Id is in blockedRestoLayoutItems or its Name is in loadedTableNos.
        /// For items id1 "T1", id2 "T2" and id3 "T3", with blocked [id1] and loaded ["T3"], the
        /// result is T1 blocked, T2 free and T3 blocked. Every item is written, whether or not its
        /// flag changed.
        /// </summary>
        public void ResetBlockedTables(Store store, List<RestoLayoutItem> blockedRestoLayoutItems, List<string> loadedTableNos)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    var restoLayoutItems = this.GetActiveRestoLayoutItemsByStoreId(store.Id);
                    foreach (var rlItem in restoLayoutItems)
                    {
                        // Starting from false means a table missing from both lists ends up
                        // unblocked. Both lists can only set the flag, never clear it.
                        rlItem.IsBlocked = false;
                        if (blockedRestoLayoutItems != null && blockedRestoLayoutItems.Count > 0)
                        {
                            foreach (var blockedRLItem in blockedRestoLayoutItems)
                            {
                                // The blocked list matches on Id, while the loaded table numbers
                                // below match on the item's Name.
                                if (rlItem.Id == blockedRLItem.Id)
                                {
                                    rlItem.IsBlocked = true;
                                    break;
                                }
                            }
                        }

                        if (loadedTableNos != null && loadedTableNos.Count > 0)
                        {
                            foreach (var tableNo in loadedTableNos)
                            {
                                if (rlItem.Name == tableNo)
                                {
                                    rlItem.IsBlocked = true;
                                    break;
                                }
                            }
                        }

                        rlItem.Update(transaction.Connection);
                    }
                    
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Recomputes HasOrder, TotalGuest and the elapsed-time Duration in Extra for each table,
        /// using the current draft order and the held orders. All flags are first cleared and
        /// saved, and then only the tables that have an order are set again.
        /// </summary>
        public RestoLayout LinkHeldOrdersIntoTable(RestoLayout restoLayout, SalesOrder salesOrder, HeldOrderDTO[] heldOrders)
        {
            // A null layout or a null item list is returned as it is, without opening a
            // transaction.
            if (restoLayout == null || restoLayout.Items == null)
            {
                return restoLayout;
            }

            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    // Clearing and saving every item first makes a table whose order has gone show
                    // no order. The Duration already stored in Extra is not cleared here.
                    foreach (var item in restoLayout.Items)
                    {
                        item.HasOrder = false;
                        item.TotalGuest = 0;

                        item.Update(transaction.Connection);
                    }

                    // The current order marks a table only when it has a table number and status
                    // "D". Only the first item whose Name equals that number is updated.
                    if (salesOrder != null && salesOrder.TableNo != null && salesOrder.TableNo.Length > 0 && salesOrder.Status.Equals("D")) {
                        foreach (var item in restoLayout.Items) {
                            if (salesOrder.TableNo.Equals(item.Name)) {
                                item.HasOrder = true;
                                item.TotalGuest = salesOrder.TotalGuest;

                                RestoLayoutItemExtra ext = null;
                                // The existing Extra JSON is read back and only Duration is
                                // replaced, so any other fields in it survive the rewrite.
                                if (item.Extra != null) {
                                    ext = JsonConvert.DeserializeObject<RestoLayoutItemExtra>(item.Extra);
                                }
                                else {
                                    ext = new RestoLayoutItemExtra();
                                }
                                // The time since the order was created is shown as hours and
                                // minutes, each with two digits through the "0#" format. 1 hour 5
                                // minutes becomes "01:05".
                                TimeSpan duration = DateTime.Now - salesOrder.CreatedAt;
                                ext.Duration = string.Format($"{duration.Hours.ToString("0#")}:{duration.Minutes.ToString("0#")}");
                                item.Extra = JsonConvert.SerializeObject(ext, Formatting.None);

                                item.Update(transaction.Connection);
                                break;
                            }
                        }
                    }

                    // For each table, the first held order whose table number matches sets its
                    // values. Held orders are not filtered by status. Because they are applied
                    // after the current order, a held order on the same table overwrites its guest
                    // count and Duration.
                    if (heldOrders != null && heldOrders.Length > 0) {
                        foreach (var rlItem in restoLayout.Items) {
                            foreach (var heldOrder in heldOrders) {
                                if (heldOrder.SalesOrder != null && heldOrder.SalesOrder.TableNo != null &&
                                    heldOrder.SalesOrder.TableNo.Equals(rlItem.Name))
                                {
                                    rlItem.HasOrder = true;
                                    rlItem.TotalGuest = heldOrder.SalesOrder.TotalGuest;

                                    RestoLayoutItemExtra ext = null;
                                    if (rlItem.Extra != null) {
                                        ext = JsonConvert.DeserializeObject<RestoLayoutItemExtra>(rlItem.Extra);
                                    } else {
                                        ext = new RestoLayoutItemExtra();
                                    }
                                    TimeSpan duration = DateTime.Now - heldOrder.SalesOrder.CreatedAt;
                                    ext.Duration = string.Format(
                                        $"{duration.Hours.ToString("0#")}:{duration.Minutes.ToString("0#")}");
                                    rlItem.Extra = JsonConvert.SerializeObject(ext, Formatting.None);

                                    rlItem.Update(transaction.Connection);
                                    break;
                                }
                            }
                        }
                    }

                    // The layout object passed in is returned, with its items changed in place.
                    transaction.Commit();

                    return restoLayout;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #region Shift Balance

        /// <summary>
        /// Opens a cashier shift for the store and user. If GetOpenShift already finds one, that
        /// shift is returned and nothing is written. Otherwise a draft shift, status "D", is saved
        /// with the opening cash as its begin, expected-cash and total-expected amounts. An amount
        /// of 100 sets all three to 100.
        /// </summary>
        public ShiftBalance AddOpenShiftBalance(Store store, User user, string deviceId, decimal amount)
        {
            // This lookup runs before and outside the transaction, and only the insert below is
            // transactional.
            var result = GetOpenShift(store.Id, user.Id, false);
            if (result != null)
            {
                return result;
            }

            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    var shiftBalance = new ShiftBalance()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        Station = Utility.GetStation(deviceId),
                        CashierId = user.Id,
                        CashierName = user.Name,
                        ShiftDate = DateTime.Today,
                        StartTime = DateTime.Now,
                        CurrencyId = store.CurrencyId,
                        CurrencySymbol = store.CurrencySymbol,
                        CashBeginAmount = amount,
                        CashExpectedAmount = amount,
                        TotalExpectedAmount = amount,
                        Status = "D",
                    };

                    shiftBalance.Save(transaction.Connection);
                    
                    transaction.Commit();

                    return shiftBalance;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Closes a shift using the cash counted at the end. With an expected cash of 1000 and a
        /// counted 950, CashDifferenceAmount is -50, and TotalActualAmount is 950 plus
        /// AdditionalExpectedAmount. CalculateTotalAmount runs after these fields are set, and then
        /// the status becomes "A".
        /// </summary>
        public ShiftBalance CloseOpenShiftBalance(Store store, User user, string deviceId, ShiftBalance shiftBalance, decimal amount)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    shiftBalance.EndTime = DateTime.Now;
                    shiftBalance.CashActualAmount = amount;
                    // A negative difference means less cash was counted than expected, and a
                    // positive one means more.
                    shiftBalance.CashDifferenceAmount = shiftBalance.CashActualAmount - shiftBalance.CashExpectedAmount;
                    shiftBalance.TotalActualAmount = shiftBalance.CashActualAmount + shiftBalance.AdditionalExpectedAmount;
                    shiftBalance.CalculateTotalAmount();
                    shiftBalance.Status = "A";

                    shiftBalance.UpdatedAt = DateTime.Now;
                    shiftBalance.Update(transaction.Connection);

                    transaction.Commit();

                    return shiftBalance;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Records a cash-in or cash-out entry, with the attachment stored in Extra. When a shift
        /// is given, the entry is linked to it and added to its in-memory list. The pay-in or
        /// pay-out total is then recalculated and the shift is updated before the entry itself is
        /// saved, both inside the same transaction.
        /// </summary>
        public InExTrans AddInExTrans(Store store, User user, string deviceId, ShiftBalance shiftBalance, InExTransType transType, decimal amount, string notes, string attachment)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                    var trans = new InExTrans()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        Station = Utility.GetStation(deviceId),
                        CashierId = user.Id,
                        CashierName = user.Name,
                        TransDate = DateTime.Today,
                        TransTime = DateTime.Now,
                        TransTypeId = transType.Id,
                        TransTypeType = transType.Type,
                        TransTypeName = transType.Name,
                        CurrencyId = store.CurrencyId,
                        CurrencySymbol = store.CurrencySymbol,
                        Amount = amount,
                        Extra = attachment,
                        Notes = notes
                    };

                    if (shiftBalance != null)
                    {
                        trans.ShiftBalanceId = shiftBalance.Id;
                        trans.HasShiftBalance = true;

                        // The entry is added before the recalculation call, so that call works on
                        // a list that already holds it.
                        shiftBalance.InexTransactionsList.Add(trans);
                        // A type of exactly "I" counts as pay-in, and every other type is handled
                        // as pay-out.
                        if (trans.TransTypeType.Equals("I"))
                        {
                            shiftBalance.CalculatCashPayInAmount();
                        }
                        else
                        {
                            shiftBalance.CalculatCashPayOutAmount();
                        }
                        shiftBalance.UpdatedAt = DateTime.Now;

                        shiftBalance.Update(transaction.Connection);
                    }

                    trans.Save(transaction.Connection);
                    
                    transaction.Commit();

                    return trans;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reverses AddInExTrans. The entry is taken out of the shift's list, the matching pay-in
        /// or pay-out total is recalculated and the shift is saved. The entry row is kept but
        /// flagged Deleted rather than removed. The returned shift is null when none was passed.
        /// </summary>
        public ShiftBalance RemoveInExTrans(Store store, User user, string deviceId, ShiftBalance shiftBalance, InExTrans inExTrans)
        {
            using (var transaction = _dbConn.BeginTransaction()) {
                try
                {
                 
                    if (shiftBalance != null)
                    {
                        shiftBalance.InexTransactionsList.Remove(inExTrans);
                        // The same "I" test as when adding picks which total to recalculate, so
                        // the entry's TransTypeType must not have changed since it was added.
                        if (inExTrans.TransTypeType.Equals("I"))
                        {
                            shiftBalance.CalculatCashPayInAmount();
                        }
                        else
                        {
                            shiftBalance.CalculatCashPayOutAmount();
                        }
                        shiftBalance.UpdatedAt = DateTime.Now;

                        shiftBalance.Update(transaction.Connection);
                    }

                    // remove from database
                    inExTrans.Deleted = true;
                    inExTrans.Posted = false;
                    inExTrans.UpdatedAt = DateTime.Now;

                    inExTrans.Update(transaction.Connection);

                    transaction.Commit();

                    return shiftBalance;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region Sales Return
        /// <summary>
        /// Builds an unsaved draft return, status "D", for an order. It copies the order number,
        /// customer and currency from the order and takes the cashier from the user. Nothing is
        /// written to the database here.
        /// </summary>
        public SalesReturn InstantiateSalesReturn(Store store, User user, string deviceId, SalesOrder salesOrder)
        {
            var salesReturn = new SalesReturn()
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = store.Id,

                OrderNo = salesOrder.OrderNo,

                CashierId = user.Id,
                CashierName = user.Name,

                CustomerTypeId = salesOrder.CustomerTypeId,
                CustomerTypeName = salesOrder.CustomerTypeName,
                CustomerId = salesOrder.CustomerId,
                CustomerName = salesOrder.CustomerName,
                CustomerCode = salesOrder.CustomerCode,

                CurrencyId = salesOrder.CurrencyId,
                CurrencySymbol = salesOrder.CurrencySymbol,
                ExchangeRate = salesOrder.ExchangeRate,
                
                Status = "D",
                
                ReturnTime = DateTime.Now
            };

            // The order's earned points are carried over only when no active item has been partly
            // refunded yet. With every RefundedQty at 0, RefundedPoints becomes EarnedPoints, and
            // a single item with RefundedQty 1 leaves it at its default.
            var refundedPointsForSalesReturn = true;
            foreach (var orderItem in salesOrder.ActiveOrderItems)
            {
                if (orderItem.RefundedQty > 0)
                {
                    refundedPointsForSalesReturn = false;
                    break;
                }
            }
            if (refundedPointsForSalesReturn)
            {
                salesReturn.RefundedPoints = salesOrder.EarnedPoints;
            }

            return salesReturn;
        }

        /// <summary>
        /// Totals a return from its items: Subtotal is the sum of item Amounts, and Total adds
        /// AdditionalAmount. Points come from the items' loyalty points when their sum is positive.
        /// Otherwise the current RefundedPoints are scaled down by the share of the order being
        /// returned and floored.
        /// </summary>
        public SalesReturn RecalculateSalesReturn(SalesReturn salesReturn, SalesOrder salesOrder)
        {
            decimal totalAmount = 0;
            decimal returnedPoints = 0;

            // A null item list leaves both sums at zero, so Subtotal is 0 and Total equals
            // AdditionalAmount.
            if (salesReturn.ReturnItems != null)
            {
                foreach (var returnItem in salesReturn.ReturnItems)
                {
                    totalAmount += returnItem.Amount;
                    returnedPoints += returnItem.TotalLoyaltyPoints;
                }
            }

            salesReturn.SubtotalAmount = totalAmount;
            salesReturn.TotalAmount = salesReturn.SubtotalAmount + salesReturn.AdditionalAmount;

            if (returnedPoints > 0)
            {
                salesReturn.RefundedPoints = returnedPoints;
            }
            else if (salesReturn.RefundedPoints > 0 && salesOrder != null)
            {
                // With 120 points, a return total of 250 and an order total of 1000, this gives
                // Floor(30) = 30. With 45 points, the same totals give Floor(11.25) = 11.
                salesReturn.RefundedPoints = Math.Floor(salesReturn.RefundedPoints * salesReturn.TotalAmount / salesOrder.TotalAmount);
            }
            
            return salesReturn;
        }
        #endregion
    }
}
