/*
 * Records payments on sales orders and moves sales orders, returns, shift balances and income or
 * expense transactions through their posting states. Each public method opens a transaction on the
 * shared _dbConn, changes the object it was given, writes through extension methods that take
 * transaction.Connection, and then commits. The payment methods first give an unnumbered order a
 * new order number and raise the store's stored counter in the same transaction. They then point
 * existing TransLog rows at that number, reload the order and update stock before committing.
 * Payment methods roll back and rethrow on failure, while the posting-state methods roll back and
 * return the object as changed in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using Newtonsoft.Json;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {

        #region SalesOrder

        /// <summary>
        /// Settles an order with a single payment mode, applying an optional percentage charge, and
        /// returns the order as reloaded after saving. Numbering, order update, log re-pointing and
        /// stock change share one transaction, so either all of them are kept or none are.
        /// </summary>
        public SalesOrder UpdatePayment(Store store, User user, string deviceId, SalesOrder salesOrder, long paymentModeId
            , string paymentModeName, decimal paymentChargeRate, decimal paymentChargeAmount, decimal paymentAmount, string paymentRef, string notes)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // An empty or null OrderNo marks an order that has never been paid. An order
                    // that already has a number keeps it, so paying again does not use up a new
                    // counter value.
                    if (salesOrder.OrderNo == null || salesOrder.OrderNo.Length == 0) //new order
                    {
                        StoreInfo storeInfo = GetStoreInfo(store.Id);
                        string station = Utility.GetStation(deviceId);
                        // The counter starts from the stored StoreInfo value and may be replaced
                        // by a larger value, as worked out below.
                        long lastOrderNo = storeInfo.LastOrderNo;
                        // With a daily reset, the value from GetLastSalesOrderNo is used in place
                        // of the stored counter. store.LastOrderNo only overrides it when
                        // FlastOrderNo begins with today's station and date and holds a larger
                        // count. Because the date adds six characters to the station, that prefix
                        // can only match a station four characters long.
                        if (store.OrderNoResetDaily)
                        {
                            lastOrderNo = GetLastSalesOrderNo(store.Id, station, lastOrderNo);
                            if (store.FlastOrderNo != null && store.FlastOrderNo.Length > 10)
                            {
                                string stationDate = $"{station}{DateTime.Today.ToString("yyMMdd")}";
                                string fStationDate = store.FlastOrderNo.Substring(0, 10);
                                if (stationDate == fStationDate)
                                {
                                    if (store.LastOrderNo > lastOrderNo)
                                    {
                                        lastOrderNo = store.LastOrderNo;
                                    }
                                }
                            }
                        }
                        else if (store.LastOrderNo > lastOrderNo)
                        {
                            lastOrderNo = store.LastOrderNo;
                        }

                        // Example: a last number of 41 gives 42, which becomes station + yyMMdd +
                        // "00000042". The counter is zero-padded to eight digits and prints more
                        // digits once it passes 99999999.
                        long newOrderNo = lastOrderNo + 1;
                        string orderNo = $"{station}{DateTime.Today.ToString("yyMMdd")}{newOrderNo.ToString("00000000")}";

                        salesOrder.OrderNo = orderNo;
                        salesOrder.OrderDate = DateTime.Today;
                        // An order time from an earlier day is replaced with the current time. A
                        // time already on today's date is kept.
                        if (!salesOrder.OrderTime.ToString("yyMMdd").Equals(DateTime.Today.ToString("yyMMdd")))
                        {
                            salesOrder.OrderTime = DateTime.Now;
                        }
                        salesOrder.Station = station;

                        // The new counter is written on the transaction's connection, so a
                        // rollback also undoes it and the number can be issued again.
                        storeInfo.LastOrderNo = newOrderNo;
                        storeInfo.UpdateLastOrderNo(transaction.Connection);
                    }

                    // The cashier is taken from the class's User member, not from the user
                    // parameter.
                    salesOrder.CashierId = User.Id;
                    salesOrder.CashierName = User.Name;

                    salesOrder.PaymentChargeRate = paymentChargeRate;
                    // A zero rate with a charge already on the order leaves both the charge and
                    // the total as they are. Any other case recomputes the charge, and a zero rate
                    // with no earlier charge adds nothing.
                    if (!(paymentChargeRate == 0 && salesOrder.PaymentChargeAmount > 0))
                    {
                        if (paymentChargeRate > 0)
                        {
                            // Example: rate 0.03 on a total of 200 gives a charge of 6 and a new
                            // total of 206. A charge from an earlier payment is taken off first, so
                            // a repeated call applies the rate to the same 200 again.
                            salesOrder.TotalAmount -= salesOrder.PaymentChargeAmount;
                            salesOrder.PaymentChargeAmount = paymentChargeRate * salesOrder.TotalAmount;
                        }
                        else
                        {
                            salesOrder.PaymentChargeAmount = 0;
                        }
                        salesOrder.TotalAmount += salesOrder.PaymentChargeAmount;
                    }
                    // The online transaction fee is added to the charge amount only. TotalAmount
                    // is not increased by it here.
                    decimal onlineTransFeeAmount = salesOrder.OnlineTransFeeAmount;
                    if (onlineTransFeeAmount > 0)
                    {
                        salesOrder.PaymentChargeAmount += onlineTransFeeAmount;
                    }

                    // The payment is always recorded in the order's own currency at an exchange
                    // rate of 1, and any second payment mode is cleared.
                    salesOrder.PaymentCurrencyId = salesOrder.CurrencyId;
                    salesOrder.PaymentCurrencySymbol = salesOrder.CurrencySymbol;
                    salesOrder.ExchangeRate = 1;
                    salesOrder.PaymentDate = DateTime.Now;
                    salesOrder.PaymentModeId = paymentModeId;
                    salesOrder.PaymentModeName = paymentModeName;
                    salesOrder.PaymentRef = paymentRef;
                    salesOrder.PaymentModeId2 = 0;
                    salesOrder.PaymentModeName2 = "";
                    salesOrder.PaymentRef2 = "";
                    salesOrder.TenderedAmount = paymentAmount;
                    // PaymentAmount is the whole total, and change is tendered minus total.
                    // Example: 250 tendered on a total of 206 gives 44, and a tender below the
                    // total gives a negative change.
                    salesOrder.PaymentAmount = salesOrder.TotalAmount;
                    salesOrder.ChangeAmount = paymentAmount - salesOrder.TotalAmount;
                    salesOrder.Notes = notes;
                    salesOrder.Posted = false;
                    salesOrder.IsPaid = true;
                    salesOrder.Status = "A";
                    salesOrder.UpdatedAt = DateTime.Now;
                    // For payment modes 29 and 62 the serving staff is also set to the current
                    // user, along with the payment date and cashier.
                    if (paymentModeId == 29 || paymentModeId == 62)
                    {
                        salesOrder.PaymentDate = DateTime.Now;
                        salesOrder.CashierId = User.Id;
                        salesOrder.CashierName = User.Name;

                        salesOrder.ServeById = User.Id;
                        salesOrder.ServeByName = User.Name;
                    }
                    // The extra data is read from the order, may get a tax summary and an origin
                    // marker, and is serialized back into Extra before the update.
                    SalesOrderExtra extra = salesOrder.ExtraDeserialize;
                    // Tax settings come from the class's Store member, not the store parameter.
                    // The IsTax11_12 case fixes the summary rate at 0.12, and the other case uses
                    // the store's TaxRate.
                    if (Store.PriceTaxIncluded)
                    {
                        decimal TaxIncludedAmount = salesOrder.GetInclusiveTaxAmount(Store, Store.IsTax11_12);
                        if (Store.IsTax11_12)
                        {
                            SummaryTax summaryTax = new SummaryTax
                            {
                                IsTax11_12 = true,
                                PriceTaxIncluded = true,
                                TaxRate = 0.12m,
                                TaxIncludedAmount = TaxIncludedAmount,
                            };
                            extra.SummaryTax = summaryTax;
                        }
                        else
                        {
                            SummaryTax summaryTax = new SummaryTax
                            {
                                IsTax11_12 = false,
                                PriceTaxIncluded = true,
                                TaxRate = Store.TaxRate,
                                TaxIncludedAmount = TaxIncludedAmount,
                            };
                            extra.SummaryTax = summaryTax;
                        }
                    }
                    // Online orders get OrderFrom set to "0" in the extra data.
                    if (salesOrder.OrderFromOnline)
                    {
                        extra.OrderFrom = "0";
                    }
                    salesOrder.Extra = JsonConvert.SerializeObject(extra);
                    salesOrder.Update(transaction.Connection);

                    // Log rows written for this order before it had a number are updated so that
                    // their ObjectRef matches the new order number.
                    List<TransLog> transLogs = GetTransLogsByObjectId(store.Id, salesOrder.Id);
                    if (transLogs != null && transLogs.Count > 0)
                    {
                        foreach (var transLog in transLogs)
                        {
                            transLog.ObjectRef = salesOrder.OrderNo;
                            transLog.UpdateObjectRef(transaction.Connection);
                        }
                    }

                    // The order is reloaded so the caller gets the stored state rather than the
                    // in-memory copy. The stock update runs inside the transaction, so a failure
                    // there rolls the payment back with it.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    UpdateStockBySalesOrder(_dbConn, salesOrder, false);
                    transaction.Commit();

                    return salesOrder;
                }
                catch
                {
                    // The rollback does not undo the changes made to the passed object, so it may
                    // still hold the new OrderNo and payment fields. Reusing that object skips
                    // number allocation.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Settles an order with two payment modes and no percentage charge. Numbering, log
        /// re-pointing, reload and stock update follow the same steps as UpdatePayment, but
        /// OrderTime is always reset and Extra is left alone.
        /// </summary>
        public SalesOrder UpdateDualPayment(Store store, User user, string deviceId, SalesOrder salesOrder
            , long paymentModeId, string paymentModeName, decimal paymentAmount, string paymentRef
            , long paymentModeId2, string paymentModeName2, decimal paymentAmount2, string paymentRef2
            , string notes)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder.OrderNo == null || salesOrder.OrderNo.Length == 0) //new order
                    {
                        StoreInfo storeInfo = GetStoreInfo(store.Id);
                        string station = Utility.GetStation(deviceId);
                        long lastOrderNo = storeInfo.LastOrderNo;
                        if (store.OrderNoResetDaily)
                        {
                            lastOrderNo = GetLastSalesOrderNo(store.Id, station, lastOrderNo);
                            if (store.FlastOrderNo != null && store.FlastOrderNo.Length > 10)
                            {
                                string stationDate = $"{station}{DateTime.Today.ToString("yyMMdd")}";
                                string fStationDate = store.FlastOrderNo.Substring(0, 10);
                                if (stationDate == fStationDate)
                                {
                                    if (store.LastOrderNo > lastOrderNo)
                                    {
                                        lastOrderNo = store.LastOrderNo;
                                    }
                                }
                            }
                        }
                        else if (store.LastOrderNo > lastOrderNo)
                        {
                            lastOrderNo = store.LastOrderNo;
                        }

                        long newOrderNo = lastOrderNo + 1;
                        string orderNo = $"{station}{DateTime.Today.ToString("yyMMdd")}{newOrderNo.ToString("00000000")}";

                        salesOrder.OrderNo = orderNo;
                        salesOrder.OrderDate = DateTime.Today;
                        salesOrder.OrderTime = DateTime.Now;
                        salesOrder.Station = station;

                        storeInfo.LastOrderNo = newOrderNo;
                        storeInfo.UpdateLastOrderNo(transaction.Connection);
                    }

                    salesOrder.CashierId = User.Id;
                    salesOrder.CashierName = User.Name;

                    salesOrder.PaymentCurrencyId = salesOrder.CurrencyId;
                    salesOrder.PaymentCurrencySymbol = salesOrder.CurrencySymbol;
                    salesOrder.ExchangeRate = 1;
                    salesOrder.PaymentDate = DateTime.Now;
                    salesOrder.PaymentModeId = paymentModeId;
                    salesOrder.PaymentModeName = paymentModeName;
                    salesOrder.PaymentRef = paymentRef;
                    salesOrder.PaymentModeId2 = paymentModeId2;
                    salesOrder.PaymentModeName2 = paymentModeName2;
                    salesOrder.PaymentRef2 = paymentRef2;
                    // The tender is the sum of both amounts, and one of the two recorded amounts
                    // is worked out so that the two together equal the total.
                    salesOrder.TenderedAmount = paymentAmount + paymentAmount2;
                    // With mode 1 first, the first amount is whatever remains after the second.
                    // Example: total 100 with 60 and 50 tendered gives 50 and 50. With any other
                    // mode, the second amount is the remainder, giving 60 and 40.
                    if (paymentModeId == 1)
                    {
                        salesOrder.PaymentAmount = salesOrder.TotalAmount - paymentAmount2;
                        salesOrder.PaymentAmount2 = paymentAmount2;
                    }
                    else
                    {
                        salesOrder.PaymentAmount = paymentAmount;
                        salesOrder.PaymentAmount2 = salesOrder.TotalAmount - paymentAmount;
                    }
                    decimal onlineTransFeeAmount = salesOrder.OnlineTransFeeAmount;
                    if(onlineTransFeeAmount > 0)
                    {
                        // Here the online fee replaces the charge amount, where UpdatePayment adds
                        // the fee to it. With no fee, the existing charge is kept.
                        salesOrder.PaymentChargeAmount = onlineTransFeeAmount;
                    }
                    // Change is computed on the combined tender: 110 tendered on a total of 100
                    // gives 10.
                    salesOrder.ChangeAmount = (paymentAmount + paymentAmount2) - salesOrder.TotalAmount;
                    salesOrder.Notes = notes;
                    salesOrder.Posted = false;
                    salesOrder.IsPaid = true;
                    salesOrder.Status = "A";
                    salesOrder.UpdatedAt = DateTime.Now;
                    salesOrder.Update(transaction.Connection);

                    List<TransLog> transLogs = GetTransLogsByObjectId(store.Id, salesOrder.Id);
                    if (transLogs != null && transLogs.Count > 0)
                    {
                        foreach (var transLog in transLogs)
                        {
                            transLog.ObjectRef = salesOrder.OrderNo;
                            transLog.UpdateObjectRef(transaction.Connection);
                        }
                    }

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    UpdateStockBySalesOrder(_dbConn, salesOrder, false);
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
        /// Writes only the tendered amount and update time, then reloads the order. The reload
        /// happens after the commit and outside the transaction.
        /// </summary>
        public SalesOrder UpdateTenderedPayment(Store store, User user, string deviceId, SalesOrder salesOrder
            , decimal tenderedAmount)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // No change, payment amount or status is recalculated from the new tender.
                    salesOrder.TenderedAmount = tenderedAmount;
                    salesOrder.UpdatedAt = DateTime.Now;
                    salesOrder.UpdateTenderedAmount(transaction.Connection);
                    
                    transaction.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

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
        /// Sets the PostedToBackoffice flag in the order's extra data and saves only Extra. Posted
        /// and DbId are left unchanged.
        /// </summary>
        public SalesOrder UpdateOrderSuccessPostedPending(SalesOrder salesOrder, long dbId)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // An empty or null Extra starts from a new SalesOrderExtra. Any other value is
                    // deserialized, so other extra fields are kept.
                    SalesOrderExtra extra = string.IsNullOrEmpty(salesOrder.Extra) || salesOrder.Extra.Length == 0
                            ? new SalesOrderExtra() : JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);
                    extra.PostedToBackoffice = true;
                    salesOrder.Extra = JsonConvert.SerializeObject(extra);

                    salesOrder.UpdateExtra(transaction.Connection);

                    transaction.Commit();
                    return salesOrder;
                }
                catch
                {
                    // Failures are swallowed. The caller gets the order back with its new Extra
                    // string in memory even though nothing was saved.
                    transaction.Rollback();
                    return salesOrder;
                }
            }
        }

        /// <summary>
        /// Records a successful post by storing the remote DbId, the Posted flag and the time,
        /// using one of two writers chosen by the order's credit state.
        /// </summary>
        public SalesOrder UpdateOrderSuccessPosted(SalesOrder salesOrder, long dbId)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.DbId = dbId;
                    salesOrder.Posted = true;
                    salesOrder.PostedAt = DateTime.Now;
                    salesOrder.UpdatedAt = DateTime.Now;

                    // An order that is marked paid but has a due date on or after its order date
                    // and credit payments below its total goes through PostedUnpaid. Example:
                    // total 500 with 200 paid on credit and a later due date takes this branch.
                    // Any other order goes through Posted.
                    if (salesOrder.PaymentDueDate >= salesOrder.OrderDate && salesOrder.IsPaid && salesOrder.CreditPaymentAmount < salesOrder.TotalAmount)
                    {
                        salesOrder.PostedUnpaid(transaction.Connection);
                    }
                    else
                    {
                        SalesOrderExtensions.Posted(salesOrder, transaction.Connection);
                    }

                    transaction.Commit();
                    return salesOrder;
                }
                catch
                {
                    // On failure the in-memory order still shows Posted true and the new DbId,
                    // although the row was rolled back.
                    transaction.Rollback();
                    return salesOrder;
                }
            }
        }

        /// <summary>
        /// Marks a failed post: Posted is cleared, PostedFailed is set and the attempt time is
        /// stored.
        /// </summary>
        public SalesOrder UpdateOrderFailedPosted(SalesOrder salesOrder)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.Posted = false;
                    salesOrder.PostedFailed = true;
                    salesOrder.PostedAt = DateTime.Now;
                    salesOrder.UpdatedAt = DateTime.Now;

                    SalesOrderExtensions.PostedFailed(salesOrder, transaction.Connection);

                    transaction.Commit();
                    return salesOrder;
                }
                catch
                {
                    transaction.Rollback();
                    return salesOrder;
                }
            }
        }

        /// <summary>
        /// Clears the failed-post state in the database only. The passed object's own fields are
        /// not changed here.
        /// </summary>
        public SalesOrder ResetOrderFailedPosted(SalesOrder salesOrder)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.ResetPostedFailed(transaction.Connection);

                    transaction.Commit();
                    return salesOrder;
                }
                catch
                {
                    transaction.Rollback();
                    return salesOrder;
                }
            }
        }

        /// <summary>
        /// Stores only a new posting time, leaving the posted flags as they are.
        /// </summary>
        public SalesOrder UpdateOrderPostedAt(SalesOrder salesOrder)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.PostedAt = DateTime.Now;

                    SalesOrderExtensions.PostedAt(salesOrder, transaction.Connection);

                    transaction.Commit();
                    return salesOrder;
                }
                catch
                {
                    transaction.Rollback();
                    return salesOrder;
                }
            }
        }

        /// <summary>
        /// Return counterpart of UpdateOrderSuccessPosted, without the credit branch. Failures roll
        /// back and return the object as changed in memory.
        /// </summary>
        public SalesReturn UpdateReturnSuccessPosted(SalesReturn salesReturn, long dbId)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesReturn.DbId = dbId;
                    salesReturn.Posted = true;
                    salesReturn.PostedAt = DateTime.Now;
                    salesReturn.UpdatedAt = DateTime.Now;

                    SalesReturnExtensions.Posted(salesReturn, transaction.Connection);

                    transaction.Commit();
                    return salesReturn;
                }
                catch
                {
                    transaction.Rollback();
                    return salesReturn;
                }
            }
        }
        
        /// <summary>
        /// Return counterpart of UpdateOrderFailedPosted.
        /// </summary>
        public SalesReturn UpdateReturnFailedPosted(SalesReturn salesReturn)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesReturn.Posted = false;
                    salesReturn.PostedFailed = true;
                    salesReturn.PostedAt = DateTime.Now;
                    salesReturn.UpdatedAt = DateTime.Now;

                    SalesReturnExtensions.PostedFailed(salesReturn, transaction.Connection);

                    transaction.Commit();
                    return salesReturn;
                }
                catch
                {
                    transaction.Rollback();
                    return salesReturn;
                }
            }
        }

        /// <summary>
        /// Return counterpart of ResetOrderFailedPosted. It changes only the stored row.
        /// </summary>
        public SalesReturn ResetReturnFailedPosted(SalesReturn salesReturn)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    salesReturn.ResetPostedFailed(transaction.Connection);

                    transaction.Commit();
                    return salesReturn;
                }
                catch
                {
                    transaction.Rollback();
                    return salesReturn;
                }
            }
        }

        /// <summary>
        /// Stores the remote DbId and posted state for a shift balance. Failures roll back
        /// silently.
        /// </summary>
        public ShiftBalance UpdateShiftBalanceSuccessPosted(ShiftBalance shiftBalance, long dbId)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    shiftBalance.DbId = dbId;
                    shiftBalance.Posted = true;
                    shiftBalance.PostedAt = DateTime.Now;
                    shiftBalance.UpdatedAt = DateTime.Now;

                    ShiftBalanceExtensions.Posted(shiftBalance, transaction.Connection);

                    transaction.Commit();
                    return shiftBalance;
                }
                catch
                {
                    transaction.Rollback();
                    return shiftBalance;
                }
            }
        }

        /// <summary>
        /// A failed shift-balance post is written through the same Posted writer used for success,
        /// with Posted false and DbId left as it was. No failed flag is set.
        /// </summary>
        public ShiftBalance UpdateShiftBalanceFailedPosted(ShiftBalance shiftBalance)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    shiftBalance.Posted = false;
                    shiftBalance.PostedAt = DateTime.Now;
                    shiftBalance.UpdatedAt = DateTime.Now;
                    ShiftBalanceExtensions.Posted(shiftBalance, transaction.Connection);

                    transaction.Commit();
                    return shiftBalance;
                }
                catch
                {
                    transaction.Rollback();
                    return shiftBalance;
                }
            }
        }

        /// <summary>
        /// Stores the remote DbId and posted state for an income or expense transaction. Failures
        /// roll back silently.
        /// </summary>
        public InExTrans UpdateInExTransSuccessPosted(InExTrans inExTrans, long dbId)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    inExTrans.DbId = dbId;
                    inExTrans.Posted = true;
                    inExTrans.PostedAt = DateTime.Now;
                    inExTrans.UpdatedAt = DateTime.Now;

                    InExTransExtensions.Posted(inExTrans, transaction.Connection);

                    transaction.Commit();
                    return inExTrans;
                }
                catch
                {
                    transaction.Rollback();
                    return inExTrans;
                }
            }
        }

        /// <summary>
        /// As with shift balances, a failed post is written through the Posted writer with Posted
        /// false, and DbId and any failed flag are not touched.
        /// </summary>
        public InExTrans UpdateInExTransFailedPosted(InExTrans InExTrans)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    InExTrans.Posted = false;
                    InExTrans.PostedAt = DateTime.Now;
                    InExTrans.UpdatedAt = DateTime.Now;

                    InExTransExtensions.Posted(InExTrans, transaction.Connection);

                    transaction.Commit();
                    return InExTrans;
                }
                catch
                {
                    transaction.Rollback();
                    return InExTrans;
                }
            }
        }

        #endregion

        #region Tab Bill
        /// <summary>
        /// Books an order on credit terms, with an optional prepayment recorded as the first
        /// CreditPayment. The order stays unpaid, and its stock is updated in the same transaction.
        /// </summary>
        public SalesOrder UpdateCreditPayment(Store store, User user, string deviceId, SalesOrder salesOrder,
            long prePaymentModeId, string prePaymentModeName, decimal prePaymentAmount, string prePaymentRef,
            long paymentCreditModeId, string paymentCreditModeName, decimal paymentCreditAmount,
            int paymentCreditTerms, DateTime paymentCreditDueDate, string notes)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // The station is computed before the numbering block because the prepayment
                    // record needs it even for an order that is already numbered.
                    string station = Utility.GetStation(deviceId);
                    if (salesOrder.OrderNo == null || salesOrder.OrderNo.Length == 0) //new order
                    {
                        StoreInfo storeInfo = GetStoreInfo(store.Id);

                        long lastOrderNo = storeInfo.LastOrderNo;
                        if (store.OrderNoResetDaily)
                        {
                            lastOrderNo = GetLastSalesOrderNo(store.Id, station, lastOrderNo);
                            if (store.FlastOrderNo != null && store.FlastOrderNo.Length > 10)
                            {
                                string stationDate = $"{station}{DateTime.Today.ToString("yyMMdd")}";
                                string fStationDate = store.FlastOrderNo.Substring(0, 10);
                                if (stationDate == fStationDate)
                                {
                                    if (store.LastOrderNo > lastOrderNo)
                                    {
                                        lastOrderNo = store.LastOrderNo;
                                    }
                                }
                            }
                        }
                        else if (store.LastOrderNo > lastOrderNo)
                        {
                            lastOrderNo = store.LastOrderNo;
                        }

                        long newOrderNo = lastOrderNo + 1;
                        string orderNo = $"{station}{DateTime.Today.ToString("yyMMdd")}{newOrderNo.ToString("00000000")}";

                        salesOrder.OrderNo = orderNo;
                        salesOrder.OrderDate = DateTime.Today;
                        salesOrder.OrderTime = DateTime.Now;
                        salesOrder.Station = station;

                        storeInfo.LastOrderNo = newOrderNo;
                        storeInfo.UpdateLastOrderNo(transaction.Connection);
                    }

                    // The order's cashier comes from the User member, while the CreditPayment
                    // below uses the user parameter.
                    salesOrder.CashierId = User.Id;
                    salesOrder.CashierName = User.Name;

                    salesOrder.PaymentCurrencyId = salesOrder.CurrencyId;
                    salesOrder.PaymentCurrencySymbol = salesOrder.CurrencySymbol;
                    salesOrder.ExchangeRate = 1;
                    salesOrder.PaymentTerms = paymentCreditTerms;
                    salesOrder.PaymentDate = DateTime.Now;
                    // The credit mode becomes the order's payment mode. The prepayment mode is
                    // stored only on the CreditPayment record.
                    salesOrder.PaymentModeId = paymentCreditModeId;
                    salesOrder.PaymentModeName = paymentCreditModeName;
                    salesOrder.PaymentRef = "";
                    salesOrder.PaymentModeId2 = 0;
                    salesOrder.PaymentModeName2 = "";
                    salesOrder.PaymentRef2 = "";
                    // The prepayment is recorded only when it is positive. It runs after
                    // numbering, so its OrderNo is the number just assigned.
                    if (prePaymentAmount > 0)
                    {
                        CreditPayment creditPayment = new CreditPayment
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = salesOrder.StoreId,
                            OrderId = salesOrder.Id,
                            OrderNo = salesOrder.OrderNo,
                            Station = station,
                            CashierId = user.Id,
                            CashierName = user.Name,
                            PaymentModeId = prePaymentModeId,
                            PaymentModeName = prePaymentModeName,
                            PaymentRef = prePaymentRef,
                            PaymentAmount = prePaymentAmount,
                            PaymentDate = DateTime.Now,
                            Notes = notes,
                            Posted = false,
                            Status = "A"
                        };

                        creditPayment.Save(transaction.Connection);
                    }
                    // The credit paid so far is set to the prepayment, replacing any earlier
                    // value. Tender and payment amount are the full total, and change is zero.
                    salesOrder.CreditPaymentAmount = prePaymentAmount;
                    salesOrder.TenderedAmount = salesOrder.TotalAmount;
                    salesOrder.PaymentAmount = salesOrder.TotalAmount;
                    salesOrder.PaymentDueDate = paymentCreditDueDate;
                    // The charge amount is set to the online fee, or to zero when there is none.
                    salesOrder.PaymentChargeAmount = salesOrder.OnlineTransFeeAmount;
                    salesOrder.ChangeAmount = 0;
                    salesOrder.Notes = notes;
                    salesOrder.Posted = false;
                    // IsPaid stays false whatever the prepayment, even one that covers the total.
                    // Only AddCreditPayment sets it from the running sum.
                    salesOrder.IsPaid = false;
                    salesOrder.Status = "A";
                    salesOrder.UpdatedAt = DateTime.Now;
                    salesOrder.Update(transaction.Connection);

                    List<TransLog> transLogs = GetTransLogsByObjectId(store.Id, salesOrder.Id);
                    if (transLogs != null && transLogs.Count > 0)
                    {
                        foreach (var transLog in transLogs)
                        {
                            transLog.ObjectRef = salesOrder.OrderNo;
                            transLog.UpdateObjectRef(transaction.Connection);
                        }
                    }

                    // The order is reloaded with the third flag set, as AddCreditPayment does,
                    // before the stock update on the shared connection.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, true);
                    UpdateStockBySalesOrder(_dbConn, salesOrder, false);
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
        /// Adds one payment against a credit order and sets IsPaid from the running total. It uses
        /// the order's existing OrderNo and never assigns one.
        /// </summary>
        public SalesOrder AddCreditPayment(Store store, User user, string deviceId, SalesOrder salesOrder,
            long paymentModeId, string paymentModeName, decimal paymentAmount, string paymentRef)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    string station = Utility.GetStation(deviceId);
                    CreditPayment creditPayment = new CreditPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = salesOrder.StoreId,
                        OrderId = salesOrder.Id,
                        OrderNo = salesOrder.OrderNo,
                        Station = station,
                        CashierId = user.Id,
                        CashierName = user.Name,
                        PaymentModeId = paymentModeId,
                        PaymentModeName = paymentModeName,
                        PaymentRef = paymentRef,
                        PaymentAmount = paymentAmount,
                        PaymentDate = DateTime.Now,
                        Posted = false,
                        Status = "A"
                    };

                    creditPayment.Save(transaction.Connection);

                    // Example: on a total of 300 with 100 already paid, a payment of 150 brings
                    // the sum to 250 and the order stays unpaid. A further 50 reaches 300 and
                    // marks it paid.
                    salesOrder.CreditPaymentAmount += paymentAmount;
                    // Posted is cleared so that the changed order is no longer shown as posted.
                    salesOrder.Posted = false;
                    if (salesOrder.CreditPaymentAmount >= salesOrder.TotalAmount)
                    {
                        salesOrder.IsPaid = true;
                    } else
                    {
                        salesOrder.IsPaid = false;
                    }
                    salesOrder.UpdatedAt = DateTime.Now;
                    salesOrder.Update(transaction.Connection);

                    // The commit happens before the reload, so a failure while reloading does not
                    // undo the payment.
                    transaction.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, true);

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
        /// Voids an order by setting its status to X, cancels its credit payments and writes a
        /// VOID_ORDER log entry in the same transaction. No stock change is made here.
        /// </summary>
        public SalesOrder RemoveSalesOrder(Store store, User user, string deviceId, SalesOrder salesOrder,
            string reason)
        {
            using (SQLiteTransaction transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // The reason is added on a new line after any existing notes. With empty or
                    // null notes, the reason becomes the notes.
                    if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                    {
                        salesOrder.Notes = $"{salesOrder.Notes}\n{reason}";
                    }
                    else
                    {
                        salesOrder.Notes = reason;
                    }
                    salesOrder.Posted = false;
                    salesOrder.Status = "X";
                    salesOrder.UpdatedAt = DateTime.Now;
                    salesOrder.Update(transaction.Connection);

                    List<CreditPayment> creditPayments = GetOrderCreditPayments(salesOrder.Id);
                    // A null list skips the loop. Each credit payment is set to status X and
                    // unposted before its cancel write.
                    if (creditPayments != null)
                    {
                        foreach (var creditPayment in creditPayments)
                        {
                            creditPayment.Posted = false;
                            creditPayment.Status = "X";
                            creditPayment.UpdatedAt = DateTime.Now;
                            creditPayment.Cancel(transaction.Connection);
                        }
                    }

                    // The log entry keeps the order total and the summed quantity of active items
                    // at the moment of voiding, with the reason given.
                    TransLog transLog = new TransLog
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = 1, //SalesOrder
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = TransLogActionType.VOID_ORDER.ToString(),
                        Action = $"{NumberFormat.ToString(salesOrder.TotalAmount)} -> {NumberFormat.ToString(salesOrder.ActiveOrderItems.Sum(x => x.Qty))} items",
                        ActionTime = DateTime.Now,
                        Reason = reason
                    };
                    transLog.Save(transaction.Connection);

                    transaction.Commit();

                    return salesOrder;
                }
                catch
                {
                    // The rollback also removes the log entry and the cancellations, while the
                    // in-memory order keeps status X and the extended notes.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

    }
}
