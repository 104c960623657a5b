using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using MelbeZa.Model.db;
using MelbeZa.ViewModel;
using Microsoft.PointOfService;
using Xunit;

namespace MelbeZa.Tests
{
    public class ReceiptPrintTests
    {
        /// <summary>
        /// The printer drivers that every page inherits; they need no page of their own.
        /// </summary>
        internal class Printer : ViewModelBase
        {
            public static bool SendsChanges(SalesOrder order) => SendsKitchenChanges(order);
            public string ReturnText(PrinterSetting printerSetting, SalesReturn salesReturn) => PrintReturnData(printerSetting, salesReturn, false, false, false);
        }

        [Fact]
        public void PaidOrdersReceiptGoesToTheWindowsQueueAndTheOposPrinter()
        {
            var folder = Path.Combine(Path.GetTempPath(), "melbeza-print-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "PosPrinter Receipt\nCashDrawer Drawer\n");
            Environment.SetEnvironmentVariable("WINSPOOL_FOLDER", folder);
            Environment.SetEnvironmentVariable("POS_DEVICES", folder);
            using (var till = new Till())
            {
                var order = till.PayCash(till.Order(till.Coffee));
                var printer = new Printer();
                printer.WinPrintReceipt(new PrinterSetting { Name = "Counter", PrinterDriverType = "WIN", PrinterDestination = "Counter", NumberCols = 32, PrintCopies = 1 }, order, false, false, true);
                var job = File.ReadAllText(Path.Combine(folder, "Counter.prn"), Encoding.GetEncoding(28591));
                Assert.Contains("Coffee", job);
                Assert.Contains(order.OrderNo, job);
                Assert.EndsWith("\x1Bp\0\x19\xFA", job);

                printer.PrintReceipt(new PosExplorer(), new PrinterSetting { Name = "Opos", PrinterDriverType = "OPOS", PrinterDestination = "Receipt", CashDrawerDestination = "Drawer", NumberCols = 32, PrintCopies = 1 }, order, false, true, true);
                var log = File.ReadAllText(Path.Combine(folder, "Receipt.log"));
                Assert.Contains("PrintNormal Receipt", log);
                Assert.Contains("Coffee", log);
                Assert.Contains("(REPRINT)", log);
                Assert.Contains("OpenDrawer", File.ReadAllText(Path.Combine(folder, "Drawer.log")));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReceiptLogoReachesTheWindowsQueueByteForByte()
        {
            var folder = Path.Combine(Path.GetTempPath(), "melbeza-print-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("WINSPOOL_FOLDER", folder);
            var logo = AppDomain.CurrentDomain.BaseDirectory + "receipt_logo.bmp";
            using (var bitmap = new Bitmap(570, 24))
            {
                // A black top row: every column of the raster band is the bytes 80 00 00.
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.White);
                for (int x = 0; x < bitmap.Width; x++)
                    bitmap.SetPixel(x, 0, Color.Black);
                bitmap.Save(logo, ImageFormat.Bmp);
            }
            using (var till = new Till())
            {
                var order = till.PayCash(till.Order(till.Coffee));
                new Printer().WinPrintReceipt(new PrinterSetting { Name = "Counter", PrinterDriverType = "WIN", PrinterDestination = "Counter", NumberCols = 48, PrintCopies = 1, WithLogo = true }, order, false, false, false);
                var job = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Path.Combine(folder, "Counter.prn")));
                Assert.Contains("\x1B*\x21\x3A\x02" + string.Concat(Enumerable.Repeat("\x80\0\0", 570)), job);
            }
            File.Delete(logo);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void KitchenGetsTheWholeTicketUnlessASentOrderHasChanges()
        {
            using (var till = new Till(s => s.RestoMode = true))
            {
                var db = till.Db;
                var order = till.Order(till.Coffee, till.Tea);
                Assert.False(Printer.SendsChanges(order));

                // A split stamps its new order as sent before any of it went to the kitchen.
                db.SplitOrderItems(till.Store, till.User, Till.DeviceId, order,
                    new System.Collections.Generic.List<Model.SplitOrderItemDTO> { new Model.SplitOrderItemDTO { SalesOrderItem = order.ActiveOrderItems.Single(i => i.ProductId == 10), Qty = 1 } });
                var split = db.GetSalesOrderById(db.GetHeldOrders(till.Store.Id, null).Single(o => o.Id != order.Id).Id);
                Assert.True(split.CreatedAt < split.PostedAt);
                Assert.False(Printer.SendsChanges(split));

                System.Threading.Thread.Sleep(20);
                db.AddOrderItemByProduct(till.Store, till.User, Till.DeviceId, ref split, till.Tea, null, 1, null);
                Assert.True(Printer.SendsChanges(db.GetSalesOrderById(split.Id)));
            }
        }
    }
}
