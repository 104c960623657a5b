/*
 * Totals voided payments, refunds, cash movements and sales for one store, and lists records still
 * waiting to be posted, by running Dapper queries on the shared _dbConn connection. Most totals
 * come from one or more SUM queries filtered by store, by cashier in some methods, and by a date
 * or time window; a NULL sum, which means no rows matched, becomes 0. Void totals read status 'X'
 * orders and credit payments: they add both SalesOrder payment slots and the CreditPayment
 * amounts, then subtract the credit amount on those orders. The unposted lists select rows with
 * Posted = 0, and the failed variants hold back rows whose last posting attempt is under ten
 * minutes old.
 */
using Dapper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Result is first-slot PaymentAmount plus second-slot PaymentAmount2 plus voided
        /// CreditPayment amounts, minus CreditPaymentAmount, all for status 'X' rows in the window.
        /// For example, a voided order paying 100 in this mode with CreditPaymentAmount 30, plus
        /// one voided credit payment of 20, gives 100 + 20 - 30 = 90.
        /// </summary>
        public decimal GetTotalPaymentVoidByDate(long storeId, long paymentModeId, DateTime sDate, DateTime? eDate = null, bool isOnlineOrder = false)
        {
            DateTime sDateTmp = sDate.Date;
            // The end bound is built from sDate.Date, so any sDate covers that whole calendar
            // day, ending at 23:59:59.
            DateTime eDateTmp = sDateTmp.AddDays(1).AddSeconds(-1);
            // With an explicit end, the start keeps the time of day in sDate and is not moved back
            // to midnight; both bounds are inclusive because the query uses BETWEEN.
            if (eDate != null)
            {
                sDateTmp = sDate;
                eDateTmp = (DateTime)eDate;
            }
            // SUM over zero rows gives a NULL row, so the query reads decimal? and FirstOrDefault
            // takes that single row.
            decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'X'", new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = sDateTmp, EndDate = eDateTmp }).FirstOrDefault();
            // The second slot matches on PaymentModeId2, so on a split-tender order the second
            // amount counts toward whatever mode was used in that slot.
            decimal? cashPayment2 = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount2) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId2 = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'X'", new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = sDateTmp, EndDate = eDateTmp }).FirstOrDefault();
            // The credit amount is filtered on the first-slot mode only, and it is subtracted at
            // the end.
            decimal? creditPaymentCashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'X'", new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = sDateTmp, EndDate = eDateTmp }).FirstOrDefault();

            //credit payment
            decimal? cashCreditPayment = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'X'", new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = sDateTmp, EndDate = eDateTmp }).FirstOrDefault();
            // Online-only mode loads the full order rows and keeps those flagged OrderFromOnline
            // in memory. It counts only the first-slot PaymentAmount. The other three parts are
            // cleared so they neither add to nor subtract from the total.
            if (isOnlineOrder == true)
            {
                // DefaultIfEmpty gives one null element when nothing matches, and Sum over
                // decimal? skips nulls, so the result is 0 rather than null.
                cashPayment = _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'X'", new { StoreId = storeId, PaymentModeId = paymentModeId, StartDate = sDateTmp, EndDate = eDateTmp }).ToList().Where(x => x.OrderFromOnline == true).Select(n => (decimal?)n.PaymentAmount).DefaultIfEmpty().Sum();
                cashPayment2 = null;
                creditPaymentCashPayment = null;
                cashCreditPayment = null;
            }

            // Null parts are skipped. Because the credit amount is subtracted, the total goes
            // negative when it exceeds the other parts.
            decimal allAmount = 0;
            if (cashPayment != null)
            {
                allAmount += (decimal)cashPayment;
            }
            if (cashPayment2 != null)
            {
                allAmount += (decimal)cashPayment2;
            }
            if (cashCreditPayment != null)
            {
                allAmount += (decimal)cashCreditPayment;
            }
            if (creditPaymentCashPayment != null)
            {
                allAmount -= (decimal)creditPaymentCashPayment;
            }
            return allAmount;
        }

        /// <summary>
        /// Same composition as the by-date total, but filtered to one cashier and bounded only
        /// below by the shift start. It has no upper bound, so every later matching payment is
        /// included.
        /// </summary>
        public decimal GetTotalPaymentVoidByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime, bool isOnlineOrder = false)
        {
            decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime }).FirstOrDefault();
            decimal? cashPayment2 = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount2) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId2 = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime }).FirstOrDefault();
            decimal? creditPaymentCashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime }).FirstOrDefault();

            //credit payment
            decimal? cashCreditPayment = _dbConn.Query<decimal?>(@"SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime }).FirstOrDefault();
            if (isOnlineOrder == true)
            {
                cashPayment = _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime }).ToList().Where(x => x.OrderFromOnline == true).Select(n => (decimal?)n.PaymentAmount).DefaultIfEmpty().Sum();
                cashPayment2 = null;
                creditPaymentCashPayment = null;
                cashCreditPayment = null;
            }

            decimal allAmount = 0;
            if (cashPayment != null)
            {
                allAmount += (decimal)cashPayment;
            }
            if (cashPayment2 != null)
            {
                allAmount += (decimal)cashPayment2;
            }
            if (cashCreditPayment != null)
            {
                allAmount += (decimal)cashCreditPayment;
            }
            if (creditPaymentCashPayment != null)
            {
                allAmount -= (decimal)creditPaymentCashPayment;
            }

            return allAmount;
        }

        /// <summary>
        /// This overload counts only the first-slot PaymentAmount of voided orders between shift
        /// start and end, both inclusive. It adds no second slot or credit amounts, and unlike the
        /// other void totals it defaults to online orders only.
        /// </summary>
        public decimal GetTotalPaymentVoidByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime, DateTime shiftEndTime, bool isOnlineOrder = true)
        {
            var data = _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND PaymentDate <= @ShiftEndTime AND Status = 'X'", new { StoreId = storeId, CashierId = userId, PaymentModeId = paymentModeId, ShiftStartTime = shiftStartTime, ShiftEndTime = shiftEndTime }).ToList();

            // When isOnlineOrder is false, every voided order in the window is counted. Otherwise
            // only orders flagged OrderFromOnline are counted.
            var salesOrders = isOnlineOrder == false ? data : data.Where(x => x.OrderFromOnline == true);
            var cashPayment = salesOrders.Select(n => (decimal?)n.PaymentAmount).DefaultIfEmpty().Sum();

            decimal allAmount = 0;
            if (cashPayment != null)
            {
                allAmount += (decimal)cashPayment;
            }

            return allAmount;
        }

        public List<InExTrans> GetInExTransactionsByDate(long storeId, long userId, DateTime date)
        {
            // TransDate is compared with equality, so the date argument must match the stored
            // value exactly, including any time part. Deleted rows are excluded and results come
            // in creation order.
            List<InExTrans> inExTrans = _dbConn.Query<InExTrans>(@"SELECT * FROM InExTrans WHERE StoreId = @StoreId AND CashierId = @CashierId AND TransDate = @TransDate AND Deleted = 0 ORDER BY CreatedAt", new { StoreId = storeId, CashierId = userId, TransDate = date }).AsList<InExTrans>();
            return inExTrans;
        }

        /// <summary>
        /// The payment mode of a return is read by a LIKE match on the text in its Extra column.
        /// For example, paymentModeId 3 builds the pattern %payment_mode_id" : 3,%, and the
        /// trailing comma keeps it from matching 30. Mode 1 also counts returns whose Extra is NULL
        /// or empty, so returns with no recorded mode are totalled as mode 1.
        /// </summary>
        public decimal GetTotalPaymentRefundByDate(long storeId, long paymentModeId, DateTime date)
        {
            if (paymentModeId == 1)
            {
                // Inside the verbatim string the doubled quote is one double quote, so this
                // pattern matches the same text the built pattern uses for other modes. The time
                // part of the date is dropped before ReturnDate is compared.
                decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND ReturnDate = @ReturnDate AND Status = 'A' AND (Extra IS NULL OR Extra = '' OR Extra like '%payment_mode_id"" : 1,%')", new { StoreId = storeId, ReturnDate = date.Date }).FirstOrDefault();
                if (cashPayment != null)
                {
                    return (decimal)cashPayment;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND ReturnDate = @ReturnDate AND Status = 'A' AND Extra like @Extra", new { StoreId = storeId, ReturnDate = date.Date, Extra = "%payment_mode_id\" : " + paymentModeId + ",%" }).FirstOrDefault();
                if (cashPayment != null)
                {
                    return (decimal)cashPayment;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Same mode matching as the by-date refund total, but filtered to one cashier and counting
        /// returns whose ReturnTime is at or after the shift start, with no upper bound.
        /// </summary>
        private decimal GetTotalPaymentRefundByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime)
        {
            if (paymentModeId == 1)
            {
                decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND CashierId = @CashierId AND ReturnTime >= @ShiftStartTime AND Status = 'A' AND (Extra IS NULL OR Extra = '' OR Extra like '%payment_mode_id"" : 1,%')", new { StoreId = storeId, CashierId = userId, ShiftStartTime = shiftStartTime }).FirstOrDefault();
                if (cashPayment != null)
                {
                    return (decimal)cashPayment;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                decimal? cashPayment = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND CashierId = @CashierId AND ReturnTime >= @ShiftStartTime AND Status = 'A' AND Extra like @Extra", new { StoreId = storeId, CashierId = userId, ShiftStartTime = shiftStartTime, Extra = "%payment_mode_id\" : " + paymentModeId + ",%" }).FirstOrDefault();
                if (cashPayment != null)
                {
                    return (decimal)cashPayment;
                }
                else
                {
                    return 0;
                }
            }
        }

        public decimal GetTotalSalesByDate(long storeId, DateTime date)
        {
            // OrderDate is compared with the date exactly as passed, without removing its time
            // part as the refund-by-mode total does. Only status 'A' orders count.
            decimal? sales = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesOrder WHERE StoreId = @StoreId AND OrderDate = @OrderDate AND Status = 'A'", new { StoreId = storeId, OrderDate = date }).FirstOrDefault();
            if (sales != null)
            {
                return (decimal)sales;
            }
            else
            {
                return 0;
            }
        }

        public decimal GetTotalRefundByDate(long storeId, DateTime date)
        {
            // Only status 'A' returns whose ReturnDate equals the passed value exactly are summed.
            decimal? refund = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND ReturnDate = @ReturnDate AND Status = 'A'", new { StoreId = storeId, ReturnDate = date }).FirstOrDefault();
            if (refund != null)
            {
                return (decimal)refund;
            }
            else
            {
                return 0;
            }
        }

        public decimal GetTotalRefundByTimes(long storeId, DateTime startTime, DateTime endTime)
        {
            // BETWEEN includes both StartTime and EndTime, so a return stamped exactly at either
            // bound is counted.
            decimal? refund = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND (ReturnTime BETWEEN @StartTime AND @EndTime) AND Status = 'A'", new { StoreId = storeId, StartTime = startTime, EndTime = endTime }).FirstOrDefault();
            if (refund != null)
            {
                return (decimal)refund;
            }
            else
            {
                return 0;
            }
        }

        public decimal GetTotalRefundByUserTimes(long storeId, long userId, DateTime startTime, DateTime endTime)
        {
            // Same inclusive time window as GetTotalRefundByTimes, narrowed to returns by one
            // cashier.
            decimal? refund = _dbConn.Query<decimal?>(@"SELECT SUM(TotalAmount) FROM SalesReturn WHERE StoreId = @StoreId AND CashierId = @CashierId AND (ReturnTime BETWEEN @StartTime AND @EndTime) AND Status = 'A'", new { StoreId = storeId, CashierId = userId, StartTime = startTime, EndTime = endTime }).FirstOrDefault();
            if (refund != null)
            {
                return (decimal)refund;
            }
            else
            {
                return 0;
            }
        }

        public decimal GetTotalCashInDate(long storeId, DateTime date)
        {
            // Sums non-deleted rows of type 'I' whose TransDate equals the date exactly, returning
            // 0 when none match.
            decimal? inAmount = _dbConn.Query<decimal?>(@"SELECT SUM(Amount) FROM InExTrans WHERE StoreId = @StoreId AND TransDate = @TransDate AND TransTypeType = 'I' AND Deleted = 0", new { StoreId = storeId, TransDate = date }).FirstOrDefault();
            if (inAmount != null)
            {
                return (decimal)inAmount;
            }
            else
            {
                return 0;
            }
        }

        public decimal GetTotalCashOutDate(long storeId, DateTime date)
        {
            // Same as the cash-in total but for rows of type 'E'.
            decimal? inAmount = _dbConn.Query<decimal?>(@"SELECT SUM(Amount) FROM InExTrans WHERE StoreId = @StoreId AND TransDate = @TransDate AND TransTypeType = 'E' AND Deleted = 0", new { StoreId = storeId, TransDate = date }).FirstOrDefault();
            if (inAmount != null)
            {
                return (decimal)inAmount;
            }
            else
            {
                return 0;
            }
        }

        public List<SalesOrder> GetUnpostedConfirmedOrders(long storeId, bool includeFailed)
        {
            // With includeFailed the PostedFailed filter is dropped, so failed orders come back at
            // once with no ten-minute wait. Both status 'A' and 'X' orders with PaymentModeId of 0
            // or more are returned in OrderNo order.
            if (includeFailed)
            {
                return _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Posted = 0 AND PaymentModeId >= 0 AND (Status = 'A' OR Status = 'X') ORDER BY OrderNo", new { StoreId = storeId }).AsList<SalesOrder>();
            }
            else
            {
                return _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Posted = 0 AND PostedFailed = 0 AND PaymentModeId >= 0 AND (Status = 'A' OR Status = 'X') ORDER BY OrderNo", new { StoreId = storeId }).AsList<SalesOrder>();
            }
        }

        public List<SalesOrder> GetFailedUnpostedConfirmedOrders(long storeId)
        {
            // The cutoff uses local DateTime.Now, so a failed order is retried only after ten
            // minutes. For example, at 12:00 only rows with PostedAt before 11:50 are returned.
            return _dbConn.Query<SalesOrder>(@"SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND Posted = 0 AND PostedFailed = 1 AND PaymentModeId >= 0 AND PostedAt < @PostedAt AND (Status = 'A' OR Status = 'X') ORDER BY OrderNo", new { StoreId = storeId, PostedAt = DateTime.Now.AddMinutes(-10) }).AsList<SalesOrder>();
        }

        public List<SalesReturn> GetUnpostedConfirmedReturns(long storeId, bool includeFailed)
        {
            // Only status 'A' returns are listed, in ReturnNo order. includeFailed removes the
            // PostedFailed filter in the same way as for orders.
            if (includeFailed)
            {
                return _dbConn.Query<SalesReturn>(@"SELECT * FROM SalesReturn WHERE StoreId = @StoreId AND Posted = 0 AND Status = 'A' ORDER BY ReturnNo", new { StoreId = storeId }).AsList<SalesReturn>();
            }
            else
            {
                return _dbConn.Query<SalesReturn>(@"SELECT * FROM SalesReturn WHERE StoreId = @StoreId AND Posted = 0 AND PostedFailed = 0 AND Status = 'A' ORDER BY ReturnNo", new { StoreId = storeId }).AsList<SalesReturn>();
            }
        }

        public List<SalesReturn> GetFailedUnpostedConfirmedReturns(long storeId)
        {
            // Same ten-minute hold on failed returns, measured against local time.
            return _dbConn.Query<SalesReturn>(@"SELECT * FROM SalesReturn WHERE StoreId = @StoreId AND Posted = 0 AND PostedFailed = 1 AND PostedAt < @PostedAt AND Status = 'A' ORDER BY ReturnNo", new { StoreId = storeId, PostedAt = DateTime.Now.AddMinutes(-10) }).AsList<SalesReturn>();
        }

        public List<ShiftBalance> GetUnpostedShiftBalances(long storeId)
        {
            // Lists active unposted shift balances in whatever order the database returns them.
            List<ShiftBalance> unpostedSBs = _dbConn.Query<ShiftBalance>(@"SELECT * FROM ShiftBalance WHERE StoreId = @StoreId AND Posted = 0 AND Status = 'A'", new { StoreId = storeId }).AsList<ShiftBalance>();
            return unpostedSBs;
        }

        public List<InExTrans> GetUnpostedInExTransactions(long storeId)
        {
            // No Status or Deleted filter applies here, so every unposted transaction is listed in
            // TransDate and then TransTime order.
            List<InExTrans> unpostedInExToPost = _dbConn.Query<InExTrans>(@"SELECT * FROM InExTrans WHERE StoreId = @StoreId AND Posted = 0 ORDER BY TransDate, TransTime", new { StoreId = storeId }).AsList<InExTrans>();
            return unpostedInExToPost;
        }


        public SalesOrderSumDTO GetSalesOrderSummaryByPaymentDates(long storeId, DateTime startDate, DateTime endDate)
        {
            // An aggregate query with no GROUP BY returns one row even when nothing matches, so a
            // single summary row always comes back, with NULL sums when no orders match. Only
            // status 'A' orders are included, and the PaymentDate window includes both ends.
            SalesOrderSumDTO soSum = _dbConn.Query<SalesOrderSumDTO>(@"SELECT SUM(OrderAmount) As OrderAmount, SUM(DiscountAmount) As DiscountAmount, SUM(ServiceChargeAmount) As ServiceChargeAmount, SUM(ShippingCost) As ShippingCost, SUM(TaxAmount) As TaxAmount, SUM(RedeemedAmount) As RedeemedAmount, SUM(RoundedAmount) As RoundedAmount, SUM(PaymentChargeAmount) As PaymentChargeAmount, SUM(TotalAmount) As TotalAmount FROM SalesOrder WHERE StoreId = @StoreId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'A'", new { StoreId = storeId, StartDate = startDate, EndDate = endDate }).FirstOrDefault();
            return soSum;
        }

        public SalesOrderSumDTO GetSalesOrderSummaryByUserPaymentDates(long storeId, long userId, DateTime startDate, DateTime endDate)
        {
            // Same column sums as GetSalesOrderSummaryByPaymentDates, narrowed to orders taken by
            // one cashier.
            SalesOrderSumDTO soSum = _dbConn.Query<SalesOrderSumDTO>(@"SELECT SUM(OrderAmount) As OrderAmount, SUM(DiscountAmount) As DiscountAmount, SUM(ServiceChargeAmount) As ServiceChargeAmount, SUM(ShippingCost) As ShippingCost, SUM(TaxAmount) As TaxAmount, SUM(RedeemedAmount) As RedeemedAmount, SUM(RoundedAmount) As RoundedAmount, SUM(PaymentChargeAmount) As PaymentChargeAmount, SUM(TotalAmount) As TotalAmount FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'A'", new { StoreId = storeId, CashierId = userId, StartDate = startDate, EndDate = endDate }).FirstOrDefault();
            return soSum;
        }
    }
}
