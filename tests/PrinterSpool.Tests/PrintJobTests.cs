using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrinterSpool.Tests {
    /// <summary>Each job posted to the running PrinterSpool, read back from what the stand-ins printed.</summary>
    public class PrintJobTests : IClassFixture<SpoolServer> {
        private const string DrawerKick = "\x1Bp\0\x19\xFA";
        private readonly SpoolServer server;

        public PrintJobTests(SpoolServer server) {
            this.server = server;
        }

        private static JObject With(JObject order, object fields) {
            order.Merge(JObject.FromObject(fields));
            return order;
        }

        [Fact]
        public void ReceiptOnAQueueHasItemsTotalsAndPaymentAndACardPaymentLeavesTheDrawerShut() {
            var order = With(SpoolServer.Order("Receipt1"), new { is_receipt = true, is_receipt_open_drawer = true, payment_mode_id = 2, payment_mode_name = "CARD" });

            Assert.Equal("", server.Post(order));

            string printed = server.Printed("Receipt1");
            Assert.Matches(@"Soup\n +10 x2 +20\nTea\n +5 x1 +5\n", printed);
            Assert.DoesNotContain("Rice", printed);
            Assert.Matches(@"Subtotal +25\n", printed);
            Assert.Matches(@"Grand total +\$ 25", printed);
            Assert.Matches(@"CARD +\$ 30\nChange due +\$ 5\n", printed);
            Assert.DoesNotContain(DrawerKick, printed);
        }

        [Fact]
        public void ReceiptOnAQueueThatFailsIsAnsweredWithTheError() {
            var order = With(SpoolServer.Order("Receipt3"), new { is_receipt = true });
            order["cashier_name"] = null;

            Assert.NotEqual("", server.Post(order));
        }

        [Fact]
        public void ReceiptOnAnOposPrinterHasItemsTotalsAndPayment() {
            var order = With(SpoolServer.Order("OposRcpt"), new { is_receipt = true, is_opos = true });

            Assert.Equal("", server.Post(order));

            string recorded = server.Recorded("OposRcpt");
            Assert.StartsWith("Open\nClaim 1000\nDeviceEnabled True\nAsyncMode False\nPrintNormal Receipt\n", recorded);
            Assert.Matches(@"Soup\n +10 x2 +20\nTea\n", recorded);
            Assert.Matches(@"Grand total +\$ 25\x1B\|N\nCASH +\$ 30\nChange due +\$ 5\n", recorded);
            Assert.EndsWith("\x1B|fP\nClearOutput\nRelease\nClose\n", recorded);
        }

        [Fact]
        public void CashReceiptOnAQueueKicksTheDrawerOnce() {
            var order = With(SpoolServer.Order("Receipt2"), new { is_receipt = true, is_receipt_open_drawer = true, print_copies = 2 });

            server.Post(order);

            string printed = server.Printed("Receipt2");
            Assert.Equal(2, Regex.Matches(printed, "Grand total").Count);
            Assert.Equal(1, Regex.Matches(printed, Regex.Escape(DrawerKick)).Count);
            Assert.Contains("Change due                   $ 5\n\n\n\x1Bi\r\n" + DrawerKick, printed);
        }

        [Fact]
        public void FireOrderSlipNamesTheCourseAndNotes() {
            var order = With(SpoolServer.Order("Fire"), new { is_fire_order = true, fire_course_line_name = "Main course", fire_notes = "Table waits" });

            server.Post(order);

            string printed = server.Printed("Fire");
            Assert.StartsWith("\x1B!\0\r\x1B" + "c6\x01\x1BR3\r\n\x1B" + "a1\x1B!$Fire Order", printed);
            Assert.Contains("#A-17", printed);
            Assert.Contains("T5\n\x1B" + "a0\nMain course\nTable waits\n", printed);
        }

        [Fact]
        public void ClosingSalesSummaryListsTheShiftBalance() {
            var order = With(SpoolServer.Order("Closing"), new {
                is_closing_sales = true,
                shift_balance_list_items = new object[] {
                    new { title = "Shift", is_header = true, value = "Morning" },
                    new { title = "Cash", with_space = true, value = "100.00" },
                    new { title = "Total", is_summary = true, value = "100.00" },
                }
            });

            server.Post(order);

            string printed = server.Printed("Closing");
            Assert.Contains("CLOSING SALES", printed);
            Assert.Contains("Shift                    Morning\n Cash                     100.00\n" + new string('-', 32) + "\nTotal                     100.00\n", printed);
        }

        [Fact]
        public void TestPageWithoutOrderItemsIsPrintedAfterTheLogoAndCut() {
            using (var logo = new Bitmap(570, 24)) {
                using (var graphics = Graphics.FromImage(logo)) graphics.Clear(Color.Black);
                logo.Save(Path.Combine(server.Folder, "receipt_logo.bmp"), ImageFormat.Bmp);
            }
            var order = With(SpoolServer.Order("Test"), new { with_logo = true });
            order.Remove("order_items");

            server.Post(order);

            string printed = server.Printed("Test");
            // One band of 570 black columns, 3 bytes of 0xFF each, reaches the printer unchanged.
            Assert.StartsWith("\x1B" + "a1\x1B@\x1B" + "3\x18\x1B*!\x3A\x02" + new string('\xFF', 570 * 3) + "\n\x1B" + "3\x1E\x1B" + "a0", printed);
            Assert.Contains("TEST PRINT", printed);
            Assert.Contains("Item                      Amount", printed);
            Assert.EndsWith("\x1DVA\0", printed);
        }

        [Fact]
        public void AddedAndCancelledItemsTicketsShowOnlyTheItemsChangedSincePosting() {
            var order = With(SpoolServer.Order("Changes"), new { print_additional = true, print_cancellation = true, posted_at = "2026-12-13T10:15:00" });

            server.Post(order);

            string printed = server.Printed("Changes");
            var tickets = printed.Split(new[] { "CANCELLED" }, System.StringSplitOptions.None);
            Assert.Equal(2, tickets.Length);
            Assert.Contains("ADDITIONALS", tickets[0]);
            Assert.Contains("1x Tea", tickets[0]);
            Assert.DoesNotContain("Soup", tickets[0]);
            Assert.Contains("1x Rice", tickets[1]);
            Assert.DoesNotContain("Tea", tickets[1]);
        }

        [Fact]
        public void KitchenTicketHoldsOnlyTheItemsOfValidProductGroups() {
            var order = With(SpoolServer.Order("Kitchen"), new { valid_product_group_ids = "1,3" });

            server.Post(order);

            string printed = server.Printed("Kitchen");
            Assert.Contains("NEW ORDER", printed);
            Assert.Contains("2x Soup", printed);
            Assert.DoesNotContain("Tea", printed);
            Assert.DoesNotContain("Rice", printed);

            var noRemark = SpoolServer.Order("TableKitchen");
            noRemark["remark"] = null;
            server.Post(noRemark);
            Assert.Contains("2x Soup", server.Printed("TableKitchen"));
        }

        [Fact]
        public void LabelsAreOneAUnitNumberedOverTheOrder() {
            var order = With(SpoolServer.Order("Labels"), new { printer_name = "Labels [LBL]", queue_no = "7" });

            server.Post(order);

            string printed = server.Printed("Labels");
            Assert.Equal(new[] { "1/3 Soup", "2/3 Soup", "3/3 Tea" },
                Regex.Matches(printed, @"No: 7 +(\d/\d)\n(\w+)\n").Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray());
            Assert.Equal(3, Regex.Matches(printed, "\x1Bi").Count);
        }
    }
}
