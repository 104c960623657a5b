using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MelbeZa.Tests
{
    public class VoidAndRefundTests
    {
        [Fact]
        public void VoidingAnItemAndAWholeOrder()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                var order = till.Order(till.Coffee, till.Tea);
                order = db.VoidOrderItem(till.Store, till.User, Till.DeviceId, order, order.ActiveOrderItems.Single(i => i.ProductId == 11), "wrong item");
                Assert.Equal(20000, order.TotalAmount);
                Assert.Single(db.GetSalesOrderById(order.Id).ActiveOrderItems);
                Assert.Contains(db.GetTransLogsByObjectId(1, order.Id), log => log.ActionType == "VOID_ITEM" && log.Reason == "wrong item");

                var paid = till.PayCash(order);
                db.RemoveSalesOrder(till.Store, till.User, Till.DeviceId, paid, "customer left");
                Assert.Equal("X", db.GetSalesOrderById(paid.Id).Status);
                Assert.Contains(db.GetTransLogsByObjectId(1, paid.Id), log => log.ActionType == "VOID_ORDER" && log.ObjectRef == paid.OrderNo);
            }
        }

        [Fact]
        public void FullAndPartialRefunds()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                var paid = till.PayCash(till.Order(till.Coffee, till.Tea));
                Assert.Equal(9, till.Stock(10));

                var full = db.GenerateFullReturn(till.Store, till.User, Till.DeviceId, paid, "spilled", 1, "CASH");
                full = db.SaveSalesReturn(till.Store, till.User, Till.DeviceId, paid, full);
                db.UpdateStockBySalesReturn(paid);
                Assert.Equal("55-4" + DateTime.Today.ToString("yyMMdd") + "00000001", full.ReturnNo);
                Assert.Equal(35000, full.TotalAmount);
                Assert.Equal(10, till.Stock(10));
                Assert.Equal(10, till.Stock(11));
                Assert.Contains(db.GetTransLogsByObjectId(1, paid.Id), log => log.ActionType == "FULL_REFUND");
                Assert.Null(db.GenerateFullReturn(till.Store, till.User, Till.DeviceId, db.GetSalesOrderById(paid.Id), "again", 1, "CASH").ReturnItems.FirstOrDefault());

                var other = till.PayCash(till.Order(till.Coffee, till.Tea));
                var tea = other.ActiveOrderItems.Single(i => i.ProductId == 11);
                var part = db.GeneratePartialReturn(till.Store, till.User, Till.DeviceId, other, new List<Model.db.SalesOrderItem> { tea }, "cold", 1, "CASH", null);
                part = db.SaveSalesReturn(till.Store, till.User, Till.DeviceId, other, part);
                Assert.EndsWith("00000002", part.ReturnNo);
                Assert.Equal(15000, part.TotalAmount);
                Assert.Equal(1, db.GetSalesOrderById(other.Id).ActiveOrderItems.Single(i => i.ProductId == 11).RefundedQty);
                Assert.Contains(db.GetTransLogsByObjectId(1, other.Id), log => log.ActionType == "PARTIAL_REFUND");

                // A refund with a 2,000 charge prints its items as the subtotal and adds the charge to the grand total.
                var coffee = other.ActiveOrderItems.Single(i => i.ProductId == 10);
                var charged = db.GeneratePartialReturn(till.Store, till.User, Till.DeviceId, other, new List<Model.db.SalesOrderItem> { coffee }, "cold", 1, "CASH", 2000);
                var text = new ReceiptPrintTests.Printer().ReturnText(new Model.db.PrinterSetting { Name = "Counter", NumberCols = 32 }, charged);
                Assert.Matches(@"Subtotal\s+20,000\n", text);
                Assert.Matches(@"Grand total\s+Rp 22,000", text);
            }
        }
    }
}
