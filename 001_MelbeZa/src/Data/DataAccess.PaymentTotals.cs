/*
 * Reads store data through Dapper on the shared _dbConn connection: lists of active layout items,
 * income and expense types, location lists and printer settings, plus money totals, guest sums and
 * order or refund counts over a day, a date range or a cashier shift. Payment totals combine
 * several separate SUM queries over SalesOrder and CreditPayment, treating a NULL sum (no matching
 * rows) as zero. They add PaymentAmount, PaymentAmount2 and received credit payments, then
 * subtract CreditPaymentAmount. When the online flag is set, that result is replaced by a sum over
 * orders flagged OrderFromOnline, computed in memory. Every method runs its own queries, so
 * callers need no particular call order.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Data;
using System.Device.Location;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using CrystalDecisions.Shared;
using Dapper;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using MelbeZa.Model;
using MelbeZa.Model.db;
using PrinterLibrary;
using MessagingToolkit.QRCode.Codec;
using Gma.QrCodeNet.Encoding;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Returns only the items of one layout whose Active flag is true; an id with no items
        /// gives an empty list rather than null.
        /// </summary>
        public List<RestoLayoutItem> GetActiveRestoLayoutItems(long restoLayoutId)
        {
            var res = _dbConn.Query<RestoLayoutItem>("SELECT * FROM RestoLayoutItem WHERE RestoLayoutId = @RestoLayoutId AND Active = @Active", new { RestoLayoutId = restoLayoutId, Active = true }).AsList();
            return res;
        }

        /// <summary>
        /// Filters by store, by the exact Type string and by Active, so a Type value with no rows
        /// simply yields an empty list.
        /// </summary>
        public List<InExTransType> GetActiveInExTransTypes(long storeId, string type)
        {
            var res = _dbConn.Query<InExTransType>("SELECT * FROM InExTransType WHERE StoreId = @StoreId AND Type = @Type AND Active = @Active", new { StoreId = storeId, Type = type, Active = true }).AsList();
            return res;
        }

        public List<Country> GetActiveCountries()
        {
            // Ordered by ViewOrder so pick lists show countries in their configured order; the
            // State, City and Subdistrict queries below follow the same pattern one level down.
            var res = _dbConn.Query<Country>("SELECT * FROM Country WHERE Active = @Active Order By ViewOrder", new { Active = true }).AsList();
            return res;
        }

        public List<State> GetActiveStates(string countryId)
        {
            // The parent key is a string here, while the lower levels take an int id.
            var res = _dbConn.Query<State>("SELECT * FROM State WHERE CountryId = @CountryId AND Active = @Active Order By ViewOrder", new { CountryId = countryId, Active = true }).AsList();
            return res;
        }

        public List<City> GetActiveCities(int stateId)
        {
            var res = _dbConn.Query<City>("SELECT * FROM City WHERE StateId = @StateId AND Active = @Active Order By ViewOrder", new { StateId = stateId, Active = true }).AsList();
            return res;
        }

        public List<Subdistrict> GetActiveSubdistricts(int cityId)
        {
            var res = _dbConn.Query<Subdistrict>("SELECT * FROM Subdistrict WHERE CityId = @CityId AND Active = @Active Order By ViewOrder", new { CityId = cityId, Active = true }).AsList();
            return res;
        }

        public List<PrinterSetting> GetPrinterSettings(long storeId)
        {
            // Returns every printer setting of the store whether activated or not;
            // GetActivePrinterSettings below is the filtered variant.
            var res = _dbConn.Query<PrinterSetting>("SELECT * FROM PrinterSetting WHERE StoreId = @StoreId", new { StoreId = storeId }).AsList();
            return res;
        }

        public List<PrinterSetting> GetActivePrinterSettings(long storeId)
        {
            // Activated is compared with the literal 1 in SQL rather than with a bound parameter.
            var res = _dbConn.Query<PrinterSetting>("SELECT * FROM PrinterSetting WHERE StoreId = @StoreId AND Activated = 1", new { StoreId = storeId }).AsList();
            return res;
        }

        public List<RestoLayoutItem> GetActiveRestoLayoutItemsByStoreId(long storeId)
        {
            // Items are matched to their layout, and both the item and its layout must be active.
            // Because the WHERE clause tests o.StoreId and o.Active, an item with no layout row
            // has NULLs there and is dropped, so the join keeps only items that have a layout.
            var res = _dbConn.Query<RestoLayoutItem>("SELECT p.* FROM RestoLayoutItem p LEFT JOIN RestoLayout o ON p.RestoLayoutId = o.Id WHERE o.StoreId = @StoreId AND p.Active = @Active AND o.Active = @Active", new { StoreId = storeId, Active = true }).AsList();
            return res;
        }

        /// <summary>
        /// Total taken in one payment mode for a store, either for one calendar day or for an
        /// explicit range. It adds the first and second payment columns and received credit
        /// payments, then subtracts credit granted on sales. isOnlineOrder narrows the total to
        /// online orders only.
        /// </summary>
        public decimal GetTotalPaymentSalesByDate(long storeId, long paymentModeId, DateTime sDate, DateTime? eDate = null, bool isOnlineOrder = false)
        {
            // Default window is the whole day of sDate: a call at 14:30 gives 00:00:00 through
            // 23:59:59 of that day, and BETWEEN includes both ends.
            var startDate = sDate.Date;
            var endDate = sDate.Date.AddDays(1).AddSeconds(-1);
            // With eDate given, sDate is used with its time of day intact, not cut back to
            // midnight.
            if (eDate is not null)
            {
                startDate = sDate;
                endDate = (DateTime)eDate;
            }
            // SUM over no rows returns NULL, which is why each query reads decimal? and the null
            // checks below treat it as zero.
            var totalPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            // Orders split across two modes put their second part in PaymentAmount2 under
            // PaymentModeId2, so this picks up the share paid in the requested mode as a second
            // mode.
            var totalCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount2) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId2 = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            // Credit left open on orders paid in this mode; it is subtracted at the end.
            var totalSalesCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            // Payments recorded in CreditPayment in this mode inside the same window, added to the
            // total.
            var totalInPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();

            // Only calculate total from online order
            if (isOnlineOrder)
            {
                // Full rows are loaded because the OrderFromOnline filter is applied in memory,
                // not in SQL.
                var so = _dbConn.Query<SalesOrder>("SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
                {
                    StoreId = storeId,
                    PaymentModeId = paymentModeId,
                    StartDate = startDate,
                    EndDate = endDate
                }).ToList();
                // If no order is online, DefaultIfEmpty yields a single null. Sum over decimal?
                // skips nulls, so totalPayment becomes 0 rather than null.
                var talSo = so.Where(x => x.OrderFromOnline == true).Select(n => (decimal?)n.PaymentAmount).DefaultIfEmpty();
                totalPayment = talSo.Sum();
                // Nulling the other three sums leaves the result as online PaymentAmount only;
                // their queries have already run and are simply ignored.
                totalCreditPayment = null;
                totalSalesCreditPayment = null;
                totalInPayment = null;
            }


            // Worked example: PaymentAmount 500, PaymentAmount2 120, CreditPayment 80 and
            // CreditPaymentAmount 50 give 500 + 120 + 80 − 50 = 650.
            var total = 0m;

            if (totalPayment is not null)
                total += Convert.ToDecimal(totalPayment);

            if (totalCreditPayment is not null)
                total += Convert.ToDecimal(totalCreditPayment);

            if (totalInPayment is not null)
                total += Convert.ToDecimal(totalInPayment);

            if (totalSalesCreditPayment is not null)
                total -= Convert.ToDecimal(totalSalesCreditPayment);

            return total;
        }

        /// <summary>
        /// Net credit movement in one mode for a day: credit payments received minus credit granted
        /// on sales. The result is negative when more credit was granted than repaid.
        /// </summary>
        public decimal GetTotalCreditPaymentByDate(long storeId, long paymentModeId, DateTime date)
        {
            var startDate = date.Date;
            // The end is built from date itself, not date.Date. A midnight input gives 23:59:59
            // the same day, while an input at 14:30 gives 14:29:59 on the next day.
            var endDate = date.AddDays(1).AddSeconds(-1);
            var totalCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            var totalCashInPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND PaymentModeId = @PaymentModeId AND(PaymentDate BETWEEN @StartDate AND @EndDate) AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                PaymentModeId = paymentModeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            // Example: 200 received through CreditPayment and 150 of CreditPaymentAmount gives 50.
            var total = 0m;

            if (totalCashInPayment is not null)
                total += Convert.ToDecimal(totalCashInPayment);

            if (totalCreditPayment is not null)
                total -= Convert.ToDecimal(totalCreditPayment);

            return total;
        }

        /// <summary>
        /// Shift variant with no end bound: every payment from shiftStartTime onward by this
        /// cashier counts, using the same four sums and arithmetic as the date-based total.
        /// </summary>
        public decimal GetTotalPaymentSalesByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime, bool isOnlineOrder = false)
        {
            var totalPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();
            var totalCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount2) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId2 = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();
            var totalSalesCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();
            var totalInPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A' OR Status = 'X')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();

            // Only calculate total from online order
            if (isOnlineOrder)
            {
                // Same in-memory online filter as the date-based method, now also limited to this
                // cashier.
                var so = _dbConn.Query<SalesOrder>("SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A' OR Status = 'X')", new
                {
                    StoreId = storeId,
                    CashierId = userId,
                    PaymentModeId = paymentModeId,
                    ShiftStartTime = shiftStartTime
                }).ToList();
                var talSo = so.Where(x => x.OrderFromOnline == true).Select(n => (decimal?)n.PaymentAmount).DefaultIfEmpty();
                totalPayment = talSo.Sum();
                totalCreditPayment = null;
                totalSalesCreditPayment = null;
                totalInPayment = null;
            }

            // Combines as before: the three positive sums minus CreditPaymentAmount.
            var total = 0m;

            if (totalPayment is not null)
                total += Convert.ToDecimal(totalPayment);

            if (totalCreditPayment is not null)
                total += Convert.ToDecimal(totalCreditPayment);

            if (totalInPayment is not null)
                total += Convert.ToDecimal(totalInPayment);

            if (totalSalesCreditPayment is not null)
                total -= Convert.ToDecimal(totalSalesCreditPayment);


            return total;
        }

        /// <summary>
        /// Overload with an end time; overload resolution picks it when two DateTimes are passed.
        /// It counts only Status 'A', sums only PaymentAmount (no second payment or credit terms),
        /// and isOnlineOrder defaults to true, unlike the other overload.
        /// </summary>
        public decimal GetTotalPaymentSalesByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime, DateTime shiftEndTime, bool isOnlineOrder = true)
        {
            var so = _dbConn.Query<SalesOrder>("SELECT * FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND PaymentDate <= @ShiftEndTime AND Status = 'A'", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime,
                ShiftEndTime = shiftEndTime
            }).ToList();
            // With isOnlineOrder false every fetched order counts; otherwise only those with
            // OrderFromOnline true.
            var talSo = from n in (isOnlineOrder is false ? so : so.Where(x => x.OrderFromOnline == true)) select (decimal?)n.PaymentAmount;
            // DefaultIfEmpty guarantees one element, and Sum skips nulls, so an empty shift sums
            // to 0.
            var amountQuery = from n in talSo.DefaultIfEmpty() select n;
            var amount = amountQuery.Sum();

            var total = 0m;

            if (amount is not null)
                total += Convert.ToDecimal(amount);

            return total;
        }

        /// <summary>
        /// Shift counterpart of GetTotalCreditPaymentByDate: credit payments received minus credit
        /// granted on sales from shiftStartTime on, restricted to Status 'A' in both tables.
        /// </summary>
        private decimal GetTotalCreditPaymentByCashierShift(long storeId, long userId, long paymentModeId, DateTime shiftStartTime)
        {
            var totalCreditPayment = _dbConn.Query<decimal?>("SELECT SUM(CreditPaymentAmount) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();
            var totalCashInPayment = _dbConn.Query<decimal?>("SELECT SUM(PaymentAmount) FROM CreditPayment WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentModeId = @PaymentModeId AND PaymentDate >= @ShiftStartTime AND (Status = 'A')", new
            {
                StoreId = storeId,
                CashierId = userId,
                PaymentModeId = paymentModeId,
                ShiftStartTime = shiftStartTime
            }).FirstOrDefault();
            var total = 0m;

            if (totalCashInPayment is not null)
                total += Convert.ToDecimal(totalCashInPayment);

            if (totalCreditPayment is not null)
                total -= Convert.ToDecimal(totalCreditPayment);

            return total;
        }

        public int GetTotalGuestByCashierShift(long storeId, long userId, DateTime shiftStartTime, DateTime shiftEndTime)
        {
            // Guests are summed over the shift with both ends inclusive; with no orders SUM is
            // NULL and the method returns 0.
            var res = _dbConn.Query<int?>("SELECT SUM(TotalGuest) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentDate >= @ShiftStartTime AND PaymentDate <= @ShiftEndTime AND Status = 'A'", new
            {
                StoreId = storeId,
                CashierId = userId,
                ShiftStartTime = shiftStartTime,
                ShiftEndTime = shiftEndTime
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }


        public decimal GetGrabShippingCostByDates(long storeId, DateTime startDate, DateTime endDate)
        {
            // Only orders whose PaymentModeId is 16 or 17 contribute shipping cost; the date
            // bounds are inclusive and used exactly as passed.
            var totalShippingCost = _dbConn.Query<decimal?>("SELECT SUM(ShippingCost) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentDate >= @StartDate AND PaymentDate <= @EndDate AND (PaymentModeId = 16 OR PaymentModeId = 17) AND Status = 'A'", new
            {
                StoreId = storeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            var total = 0m;

            if (totalShippingCost is not null)
                total = totalShippingCost.Value;

            return total;
        }

        public int CountSalesByDates(long storeId, DateTime startDate, DateTime endDate)
        {
            // COUNT is read as int? like the SUM queries, and the same null check folds it to 0.
            var res = _dbConn.Query<int?>("SELECT COUNT(id) FROM SalesOrder WHERE StoreId = @StoreId AND PaymentDate >= @StartDate AND PaymentDate <= @EndDate AND Status = 'A'", new
            {
                StoreId = storeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }

        public int CountSalesByCashierShift(long storeId, long userId, DateTime shiftStartTime, DateTime shiftEndTime)
        {
            // Counts orders with Status 'A' that this cashier took within the inclusive shift
            // window.
            var res = _dbConn.Query<int?>("SELECT COUNT(id) FROM SalesOrder WHERE StoreId = @StoreId AND CashierId = @CashierId AND PaymentDate >= @ShiftStartTime AND PaymentDate <= @ShiftEndTime AND Status = 'A'", new
            {
                StoreId = storeId,
                CashierId = userId,
                ShiftStartTime = shiftStartTime,
                ShiftEndTime = shiftEndTime
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }

        public int CountRefundByDates(long storeId, DateTime startDate, DateTime endDate)
        {
            // Refunds come from SalesReturn and are windowed by ReturnTime rather than
            // PaymentDate.
            var res = _dbConn.Query<int?>("SELECT COUNT(id) FROM SalesReturn WHERE StoreId = @StoreId AND ReturnTime >= @StartDate AND ReturnTime <= @EndDate AND Status = 'A'", new
            {
                StoreId = storeId,
                StartDate = startDate,
                EndDate = endDate
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }

        public int CountRefundByCashierShift(long storeId, long userId, DateTime shiftStartTime, DateTime shiftEndTime)
        {
            // Same refund count, limited to one cashier's shift.
            var res = _dbConn.Query<int?>("SELECT COUNT(id) FROM SalesReturn WHERE StoreId = @StoreId AND CashierId = @CashierId AND ReturnTime >= @ShiftStartTime AND ReturnTime <= @ShiftEndTime AND Status = 'A'", new
            {
                StoreId = storeId,
                CashierId = userId,
                ShiftStartTime = shiftStartTime,
                ShiftEndTime = shiftEndTime
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }

        public int GetTotalGuestByDate(long storeId, DateTime date)
        {
            var sDate = date.Date;
            // The end is taken from date, not date.Date, the same way as in
            // GetTotalCreditPaymentByDate, so a midnight input covers exactly that day.
            var eDate = date.AddDays(1).AddSeconds(-1);

            var res = _dbConn.Query<int?>("SELECT SUM(TotalGuest) FROM SalesOrder WHERE StoreId = @StoreId AND (PaymentDate BETWEEN @StartDate AND @EndDate) AND Status = 'A'", new
            {
                StoreId = storeId,
                StartDate = sDate,
                EndDate = eDate
            }).FirstOrDefault();
            var result = 0;
            if (res is not null)
                result = res.Value;

            return result;
        }
    }

}
