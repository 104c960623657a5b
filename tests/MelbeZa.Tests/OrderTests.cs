using System.Collections.Generic;
using System.Linq;
using MelbeZa.Model.db;
using Newtonsoft.Json;
using Xunit;

namespace MelbeZa.Tests
{
    public class OrderTests
    {
        [Fact]
        public void BuildingAnOrderKeepsItsTotals()
        {
            using (var till = new Till(s => { s.TaxRate = 0.1m; s.ServiceChargeRate = 0.05m; }))
            {
                var db = till.Db;
                SalesOrder order = null;
                var coffee = db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref order, till.Coffee, null, 1, null);
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref order, till.Coffee, null, 1, null);
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref order, till.Tea, till.LargeTea, 1, null);

                var combo = new ProductCombo { Id = 30, StoreId = 1, Name = "Breakfast", CurrencyId = "IDR", SellPrice = 30000, Active = true,
                    Items = JsonConvert.SerializeObject(new[] { new ProductComboItem { ProductId = 10, Qty = 1, AdditionalPrice = 2000 } }) };
                combo.Save(till.Conn);
                var comboItem = db.AddOrderItemByProductCombo(till.Store, till.User, Till.DeviceId, ref order, combo, 1);
                db.AddOrderItemAddOns(till.Store, till.User, Till.DeviceId, ref order, comboItem, new List<ProductAddOn> { new ProductAddOn { Id = 5, ProductId = 10, Name = "Egg", Price = 3000 } });
                db.AddOrderItemByCustom(till.Store, till.User, Till.DeviceId, ref order, "Cake", 12000);

                order = db.GetSalesOrderById(order.Id);
                coffee = order.ActiveOrderItems.Single(i => i.ProductId == 10 && i.ProductComboId == 0);
                Assert.Equal(2, coffee.Qty);
                order = db.UpdateOrderItem(till.Store, till.User, Till.DeviceId, order, coffee, 20000, 3, 0, 6000, "", "", false, null, true);
                Assert.Equal(54000, order.ActiveOrderItems.Single(i => i.Id == coffee.Id).Amount);
                order = db.UpdateDiscount(till.Store, till.User, Till.DeviceId, order, 0, 5000);
                order = db.ApplyServiceCharge(till.Store, till.User, Till.DeviceId, order, 0.05m);
                order = db.ApplyTax(till.Store, till.User, Till.DeviceId, order, 0.1m);

                order = db.GetSalesOrderById(order.Id);
                var items = order.ActiveOrderItems;
                Assert.Equal(4, items.Count);
                Assert.Equal(54000, items.Single(i => i.ProductId == 10 && i.ProductComboId == 0).Amount);
                Assert.Equal(18000, items.Single(i => i.ProductVariantId == 12).Amount);
                var breakfast = items.Single(i => i.ProductComboId == 30);
                Assert.Equal("Coffee", breakfast.OrderItemProducts.Single().ItemName);
                Assert.Equal(2000, breakfast.OrderItemProducts.Single().AdditionalPrice);
                Assert.Equal(3000, breakfast.AddonPrice);
                Assert.Equal(12000, items.Single(i => i.ItemName == "Cake").Amount);
                Assert.Equal(items.Sum(i => i.Amount), order.OrderAmount);
                Assert.Equal(5000, order.DiscountAmount);
                Assert.Equal(order.OrderAmount - 5000 + order.ServiceChargeAmount + order.TaxAmount, order.TotalAmount);
                Assert.True(order.ServiceChargeAmount > 0 && order.TaxAmount > 0);
            }
        }

        [Fact]
        public void HeldOrdersAreRecalledSplitAndCombinedByTable()
        {
            using (var till = new Till(s => s.RestoMode = true))
            {
                var db = till.Db;
                var first = till.Order(till.Coffee, till.Coffee, till.Tea);
                var second = till.Order(till.Tea);
                Assert.Equal(new[] { first.Id, second.Id }, db.GetHeldOrders(till.Store.Id, null).Select(o => o.Id));

                var recalled = db.GetSalesOrderById(db.GetHeldOrders(till.Store.Id, second.Id).Single().Id);
                Assert.Equal(3, recalled.ActiveOrderItems.Sum(i => i.Qty));

                var coffee = recalled.ActiveOrderItems.Single(i => i.ProductId == 10);
                first = db.SplitOrderItems(till.Store, till.User, Till.DeviceId, recalled,
                    new List<Model.SplitOrderItemDTO> { new Model.SplitOrderItemDTO { SalesOrderItem = coffee, Qty = 1 } });
                Assert.Equal(35000, first.TotalAmount);
                var split = db.GetHeldOrders(till.Store.Id, null).Single(o => o.Id != first.Id && o.Id != second.Id);
                Assert.Equal(20000, split.TotalAmount);

                db.SetTableNo(till.Store, till.User, Till.DeviceId, first, "T1", 2);
                db.SetTableNo(till.Store, till.User, Till.DeviceId, second, "T1", 1);
                var atTable = db.GetHeldOrdersByTable(till.Store.Id, "T1").Select(o => db.GetSalesOrderById(o.Id)).ToList();
                Assert.Equal(2, atTable.Count);
                var combined = db.CombineOrders(till.Store, till.User, Till.DeviceId, atTable, "one bill");
                Assert.Equal(50000, combined.TotalAmount);
                Assert.Equal(new[] { split.Id, combined.Id }, db.GetHeldOrders(till.Store.Id, null).Select(o => o.Id).OrderBy(id => id == split.Id ? 0 : 1));
            }
        }

        [Fact]
        public void TheOpenOrderKeepsItsNewTableThroughTheNextEdit()
        {
            using (var till = new Till(s => s.RestoMode = true))
            {
                var db = till.Db;
                var open = db.SetTableNo(till.Store, till.User, Till.DeviceId, till.Order(till.Coffee), "T1", 2);
                // The table view's change offline: the table goes on a copy read by id, then the open order is read again.
                db.SetTableNo(db.GetSalesOrderById(open.Id, false, false), "T2");
                open = db.GetSalesOrderById(open.Id);
                db.SetRemark(till.Store, till.User, Till.DeviceId, open, "Ani");
                Assert.Equal(open.Id, db.GetHeldOrdersByTable(till.Store.Id, "T2").Single().Id);
                Assert.Empty(db.GetHeldOrdersByTable(till.Store.Id, "T1"));
            }
        }
    }
}
