using System;
using System.Linq;
using MelbeZa.Model.db;
using Xunit;

namespace MelbeZa.Tests
{
    public class PaymentTests
    {
        [Fact]
        public void CashDualAndCreditPayments()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                new StoreInfo { Id = 1, LastOrderNo = 41 }.UpdateLastOrderNo(till.Conn);
                var order = till.Order(till.Coffee, till.Tea);
                var tea = order.ActiveOrderItems.Single(i => i.ProductId == 11);
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, tea, 15000, 2, 0, 0, "", "", false);

                var paid = db.UpdatePayment(till.Store, till.User, Till.DeviceId, order, 1, "CASH", 0, 0, 60000, "", "");
                Assert.Equal("55-4" + DateTime.Today.ToString("yyMMdd") + "00000042", paid.OrderNo);
                Assert.Equal(42, db.GetStoreInfo(1).LastOrderNo);
                Assert.Equal("A", paid.Status);
                Assert.True(paid.IsPaid);
                Assert.Equal(10000, paid.ChangeAmount);
                Assert.Equal(9, till.Stock(10));
                Assert.Equal(8, till.Stock(11));
                Assert.All(db.GetTransLogsByObjectId(1, paid.Id), log => Assert.Equal(paid.OrderNo, log.ObjectRef));
                Assert.Contains(db.GetTransLogsByObjectId(1, paid.Id), log => log.ActionType == "ADD_QTY");

                var dual = db.UpdateDualPayment(till.Store, till.User, Till.DeviceId, till.Order(till.Coffee), 1, "CASH", 5000, "", 2, "CARD", 15000, "EDC-1", "");
                Assert.True(dual.IsPaid);
                Assert.Equal(15000, dual.PaymentAmount2);
                Assert.EndsWith("00000043", dual.OrderNo);
                Assert.Equal(8, till.Stock(10));

                var credit = db.UpdateCreditPayment(till.Store, till.User, Till.DeviceId, till.Order(till.Tea), 1, "CASH", 5000, "", 9, "CREDIT", 10000, 30, DateTime.Today.AddDays(30), "");
                Assert.Equal("A", credit.Status);
                Assert.False(credit.IsPaid);
                Assert.Equal(7, till.Stock(11));
                credit = db.AddCreditPayment(till.Store, till.User, Till.DeviceId, credit, 1, "CASH", 10000, "");
                Assert.True(credit.IsPaid);
                Assert.Equal(15000, credit.CreditPaymentAmount);
                Assert.Equal(2, credit.CreditPayments.Count);

                // Paying a numbered order again takes the 3% card charge once, on the order's own total.
                var card = db.UpdatePayment(till.Store, till.User, Till.DeviceId, till.Order(till.Coffee), 2, "CARD", 0.03m, 0, 20600, "EDC-2", "");
                card = db.UpdatePayment(till.Store, till.User, Till.DeviceId, card, 2, "CARD", 0.03m, 0, 20600, "EDC-2", "");
                Assert.Equal(600, card.PaymentChargeAmount);
                Assert.Equal(20600, card.TotalAmount);
            }
        }
    }
}
