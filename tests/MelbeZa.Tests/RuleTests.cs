using System;
using System.Linq;
using MelbeZa.Model.db;
using Dapper;
using Newtonsoft.Json;
using Xunit;

namespace MelbeZa.Tests
{
    public class RuleTests
    {
        static DiscountVoucher Promo(long id, decimal minOrder, decimal amount, decimal rate, bool multipliable, decimal max, string validDays = "")
        {
            var promo = new DiscountPromo { StartTime = "00:00:00", EndTime = "23:59:59", ValidDays = validDays, Multipliable = multipliable, MaxDiscountAmount = max };
            return new DiscountVoucher { Id = id, StoreId = 1, Code = "DA", Title = "Promo " + id, ActiveDate = DateTime.Today.AddDays(-1), NoExpiry = true, MinOrderAmount = minOrder,
                DiscountAmount = amount, DiscountRate = rate, ValidForAllCustomers = true, Active = true,
                Extra = JsonConvert.SerializeObject(new DiscountVoucherExtra { Promo = JsonConvert.SerializeObject(promo) }) };
        }

        [Fact]
        public void PromosGiveTheLargestDiscountAndVouchersReplaceIt()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                Promo(1, 50000, 5000, 0, true, 8000).Save(till.Conn);
                Promo(2, 100000, 0, 0.05m, false, 0).Save(till.Conn);
                Promo(3, 0, 50000, 0, false, 0, ((int)DateTime.Today.AddDays(1).DayOfWeek).ToString()).Save(till.Conn);

                SalesOrder order = null;
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref order, till.Coffee, null, 3, null);
                order = db.GetSalesOrderById(order.Id);
                Assert.Equal(1, order.DiscountVoucherId);
                Assert.Equal(5000, order.DiscountAmount);

                var coffee = order.ActiveOrderItems.Single();
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, coffee, 20000, 6, 0, 0, "", "", false);
                Assert.Equal(8000, order.DiscountAmount);
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, order.ActiveOrderItems.Single(), 20000, 10, 0, 0, "", "", false);
                Assert.Equal(2, order.DiscountVoucherId);
                Assert.Equal(10000, order.DiscountAmount);
                Assert.Equal(190000, order.TotalAmount);

                var voucher = new DiscountVoucher { Id = 9, StoreId = 1, Code = "HELLO", Title = "Hello", DiscountAmount = 25000 };
                order = db.UpdateDiscountVoucher(till.Store, till.User, Till.DeviceId, order, voucher, 25000);
                Assert.Equal("HELLO", order.DiscountVoucherCode);
                Assert.Equal(175000, order.TotalAmount);
            }
        }
    
        [Fact]
        public void LoyaltyPointsAreEarnedByMembersOnly()
        {
            using (var till = new Till(s => { s.WithLpoint = true; s.LpointEarnByOrderAmount = true; s.LpointEarnSpendAmount = 50000; s.LpointEarnPoints = 1; s.LpointEarnMultipliable = true; }))
            {
                var db = till.Db;
                SalesOrder order = null;
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref order, till.Coffee, null, 6, null);
                Assert.Equal(0, db.GetSalesOrderById(order.Id).EarnedPoints);

                order = db.SetCustomer(till.Store, till.User, Till.DeviceId, db.GetSalesOrderById(order.Id), new Customer { Id = 5, Name = "Budi", Code = "C5" });
                Assert.Equal(2, order.EarnedPoints);
                order = db.UpdateDiscount(till.Store, till.User, Till.DeviceId, order, 0, 30000);
                Assert.Equal(1, order.EarnedPoints);

                till.Store.LpointEarnByOrderAmount = false;
                till.Conn.Execute("UPDATE Product SET LoyaltyPoints = 3 WHERE Id = 10");
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, order.ActiveOrderItems.Single(), 20000, 2, 0, 0, "", "", false);
                Assert.Equal(6, order.EarnedPoints);
            }
        }
    }
}
