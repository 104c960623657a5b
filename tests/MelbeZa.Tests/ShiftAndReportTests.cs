using System;
using System.Collections.Generic;
using System.Linq;
using MelbeZa.Model.db;
using Xunit;

namespace MelbeZa.Tests
{
    public class ShiftAndReportTests
    {
        [Fact]
        public void ShiftIsOpenedAndClosedWithItsExpectedCash()
        {
            using (var till = new Till(s => s.WithShift = true))
            {
                var db = till.Db;
                var cashIn = new InExTransType { Id = 1, StoreId = 1, Name = "Float", Type = "I", Active = true };
                var cashOut = new InExTransType { Id = 2, StoreId = 1, Name = "Ice", Type = "E", Active = true };
                db.AddOpenShiftBalance(till.Store, till.User, Till.DeviceId, 100000);
                var shift = db.GetOpenShift(1, till.User.Id, true);
                Assert.Equal("D", shift.Status);

                till.PayCash(till.Order(till.Coffee));
                db.AddInExTrans(till.Store, till.User, Till.DeviceId, shift, cashIn, 50000, "change");
                var ice = db.AddInExTrans(till.Store, till.User, Till.DeviceId, shift, cashOut, 10000, "ice");
                shift = db.RecalculateShiftBalanceExpected(till.Store, till.User, shift, new List<PaymentMode>());
                Assert.Equal(160000, shift.CashExpectedAmount);

                shift = db.RemoveInExTrans(till.Store, till.User, Till.DeviceId, shift, shift.InexTransactionsList.Single(t => t.Id == ice.Id));
                Assert.Equal(170000, shift.CashExpectedAmount);
                shift = db.GetOpenShift(1, till.User.Id, true);
                Assert.Single(shift.InexTransactionsList);

                shift = db.CloseOpenShiftBalance(till.Store, till.User, Till.DeviceId, shift, 165000);
                Assert.Equal(-5000, shift.CashDifferenceAmount);
                Assert.Null(db.GetOpenShift(1, till.User.Id, false));
            }
        }

        [Fact]
        public void DayAggregatesForTheReportsPage()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                var today = DateTime.Today;
                new ProductGroup { Id = 1, StoreId = 1, Name = "Drinks", Active = true }.Save(till.Conn);
                till.PayCash(till.Order(till.Coffee, till.Coffee, till.Coffee, till.Tea));
                var refunded = till.PayCash(till.Order(till.Tea));
                db.SaveSalesReturn(till.Store, till.User, Till.DeviceId, refunded, db.GenerateFullReturn(till.Store, till.User, Till.DeviceId, refunded, "", 1, "CASH"));
                till.Order(till.Coffee);

                Assert.Equal(90000, db.GetTotalSalesByDate(1, today));
                Assert.Equal(90000, db.GetTotalPaymentSalesByDate(1, 1, today, today.AddDays(1)));
                Assert.Equal(15000, db.GetTotalRefundByDate(1, today));
                Assert.Equal(2, db.CountSalesByDates(1, today, today.AddDays(1)));
                var group = db.GetTopProductGroupsByDate(1, today).Single();
                Assert.Equal("Drinks", group.Label);
                Assert.Equal(5, group.Value);
                Assert.Equal(new[] { "Coffee", "Tea" }, db.GetTopProductsByDateAndGroup(1, today, 1).Select(c => c.Label));
                Assert.Equal(2, db.GetProductSalesSummaryByPaymentDates(1, today, today.AddDays(1)).Single(p => p.ItemName == "Tea").Qty);
            }
        }
    }
}
