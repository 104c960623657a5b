using System;
using System.Collections.Generic;
using System.Linq;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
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

        [Fact]
        public void ClosingSalesOfAClosedShiftShowTheCountedCash()
        {
            using (var till = new Till(s => s.WithShift = true))
            {
                var db = till.Db;
                var shift = db.AddOpenShiftBalance(till.Store, till.User, Till.DeviceId, 100000);
                shift = db.GetOpenShift(1, till.User.Id, true);
                till.PayCash(till.Order(till.Coffee));
                db.AddInExTrans(till.Store, till.User, Till.DeviceId, shift, new InExTransType { Id = 1, Name = "Float", Type = "I" }, 50000, "change");
                shift = db.RecalculateShiftBalanceExpected(till.Store, till.User, shift, new List<PaymentMode>());
                shift = db.CloseOpenShiftBalance(till.Store, till.User, Till.DeviceId, shift, 165000);

                var rows = ClosingSales.FromShift(till.Store, db.GetShiftBalanceById(shift.Id, true));
                string Value(string title) => rows.Single(r => r.Title == title).Value;
                Assert.Equal("170,000", Value(Resources.cash_expected));
                Assert.Equal("165,000", Value(Resources.cash_actual));
                Assert.Equal("-5,000", Value(Resources.cash_difference));
                Assert.Equal("1", Value(Resources.number_of_receipt));
                Assert.True(rows.Single(r => r.Title == Resources.cash_in).Clickable);
                Assert.Equal("20,000", Value("1 x Coffee"));

                till.Store.HideClosingExpectedAmount = true;
                rows = ClosingSales.FromShift(till.Store, db.GetShiftBalanceById(shift.Id, true));
                Assert.DoesNotContain(rows, r => r.Title == Resources.cash_expected || r.Title == Resources.cash_difference);
            }
        }

        [Fact]
        public void ClosingSalesOfADayListEachPaymentModesTakings()
        {
            using (var till = new Till())
            {
                new PaymentMode { Id = 1, StoreId = 1, PaymentTypeId = "CS", Name = "Cash", Active = true }.Save(till.Conn);
                new PaymentMode { Id = 2, StoreId = 1, PaymentTypeId = "CC", Name = "Card", Active = true }.Save(till.Conn);
                till.PayCash(till.Order(till.Coffee, till.Tea));
                till.Db.AddInExTrans(till.Store, till.User, Till.DeviceId, null, new InExTransType { Id = 2, Name = "Ice", Type = "E" }, 4000, "ice");

                var rows = ClosingSales.FromDates(till.Store, DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1));
                Assert.Equal("35,000", rows.Single(r => r.Title == "Cash").Value);
                Assert.DoesNotContain(rows, r => r.Title == "Card");
                Assert.Equal("35,000", rows.Single(r => r.Title == Resources.total_sales).Value);
                Assert.Equal("4,000", rows.Single(r => r.Title == Resources.cash_out).Value);
            }
        }
    }
}
