using System;
using System.Collections.Generic;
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
        public void LineItemPromoIsTakenOffWhenTheOrderFallsShortButAChosenVoucherStays()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                var rule = new DiscountPromo { ApplyLineItem = true, StartTime = "00:00:00", EndTime = "23:59:59", BuyQty = 2,
                    BuyProductGroups = new List<DiscountPromoBuyProductGroup> { new DiscountPromoBuyProductGroup { ProductGroupId = 1 } } };
                new DiscountVoucher { Id = 4, StoreId = 1, Code = "DQ", Title = "Two drinks", ActiveDate = DateTime.Today.AddDays(-1), NoExpiry = true, DiscountRate = 0.1m,
                    ValidForAllCustomers = true, Active = true, Extra = JsonConvert.SerializeObject(new DiscountVoucherExtra { Promo = JsonConvert.SerializeObject(rule) }) }.Save(till.Conn);

                var order = till.Order(till.Coffee, till.Tea);
                Assert.Equal(2000, order.ActiveOrderItems.Single(i => i.ProductId == 10).DiscountAmount);
                order = db.VoidOrderItem(till.Store, till.User, Till.DeviceId, order, order.ActiveOrderItems.Single(i => i.ProductId == 11), "wrong item");
                Assert.Equal(20000, order.ActiveOrderItems.Single().Amount);

                var voucher = new DiscountVoucher { Id = 9, StoreId = 1, Code = "HELLO", Title = "Hello", DiscountAmount = 3000 };
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, order.ActiveOrderItems.Single(), 20000, 1, 0, 3000, "", "", false, voucher);
                Assert.Equal(17000, order.ActiveOrderItems.Single().Amount);
            }
        }

        [Fact]
        public void OnlyTheWinningFreeItemPromoAddsItsItem()
        {
            using (var till = new Till())
            {
                foreach (var free in new[] { till.Tea, till.Coffee })
                {
                    var rule = new DiscountPromo { StartTime = "00:00:00", EndTime = "23:59:59",
                        FreeProducts = new List<DiscountPromoFreeProduct> { new DiscountPromoFreeProduct { ProductId = free.Id, Qty = 1 } } };
                    new DiscountVoucher { Id = free.Id, StoreId = 1, Code = "FI", Title = "Free " + free.Name, ActiveDate = DateTime.Today.AddDays(-1), NoExpiry = true, MinOrderAmount = 10000,
                        ValidForAllCustomers = true, Active = true, Extra = JsonConvert.SerializeObject(new DiscountVoucherExtra { Promo = JsonConvert.SerializeObject(rule) }) }.Save(till.Conn);
                }

                var order = till.Order(till.Coffee);
                Assert.Equal(till.Coffee.Id, order.ActiveOrderItems.Single(i => i.ProductComboId < 0).ProductId);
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
    
        [Fact]
        public void SupervisorRoles()
        {
            using (var till = new Till())
            {
                foreach (var role in new[] { "OW", "SP", "AS", "PS", "CS", "ow" })
                {
                    till.Store.RoleId = role;
                    Assert.Equal(role == "OW" || role == "SP" || role == "AS", till.Db.IsSupervisor());
                    Assert.Equal(role == "OW" || role == "SP" || role == "AS" || role == "PS", till.Db.IsSupervisorOrSeniorStaff());
                }
            }
        }

        [Fact]
        public void StockMovesInBaseUnitsAndPayLaterHoldsIt()
        {
            using (var till = new Till(s => s.UomEnabled = "1"))
            {
                var db = till.Db;
                new PaymentMode { Id = 3, StoreId = 1, PaymentTypeId = "CD", Name = "Pay later", Active = true }.Save(till.Conn);
                var water = till.AddProduct(20, "Water", 3000, 100);
                water.Extra = "{\"uoms\":[{\"id\":1,\"uom_id\":\"BOX\",\"converter\":\"12\"},{\"id\":2,\"uom_id\":\"PCS\",\"converter\":\"1\",\"default\":1}]}";
                water.Update(till.Conn);
                water = db.GetProductById(20);
                Assert.Equal("PCS", water.DefUom.UomID);

                var order = till.Order(water);
                var line = order.ActiveOrderItems.Single();
                line.ExtraUom = water.Uoms.Single(u => u.UomID == "BOX");
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, line, 36000, 2, 0, 0, "", "", false);
                Assert.Equal(12, order.ActiveOrderItems.Single().Converter);
                var paid = till.PayCash(order);
                Assert.Equal(76, till.Stock(20));

                SalesOrder teaOrder = null;
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref teaOrder, till.Tea, till.LargeTea, 1, null);
                till.PayCash(db.GetSalesOrderById(teaOrder.Id));
                Assert.Equal(4, db.GetProductVariantById(12).StockQty);
                Assert.Equal(10, till.Stock(11));

                db.UpdatePayment(till.Store, till.User, Till.DeviceId, till.Order(water), 3, "Pay later", 0, 0, 3000, "", "");
                water = db.GetProductById(20);
                Assert.Equal(76, water.StockQty);
                Assert.Equal(1, water.HoldQty);
                Assert.Equal(75, water.StockReady);

                db.UpdateStockBySalesReturn(paid);
                Assert.Equal(100, till.Stock(20));

                // The inventory page shows a sold-out product red, not low-stock orange, when it has an alert level.
                var milk = till.AddProduct(21, "Milk", 8000, 0);
                milk.LowStockAlert = 5;
                milk.Update(till.Conn);
                Assert.Equal("#D32F2F", db.GetInventories(1, "", 20, 0).Single(i => i.ProductName == "Milk").StockQtyColor);
            }
        }
    }
}
