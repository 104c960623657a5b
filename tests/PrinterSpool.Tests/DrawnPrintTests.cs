using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrinterSpool.Tests {
    /// <summary>
    /// [CHN] jobs, drawn with System.Drawing.Printing, through the CUPS queue PDF that .ci/run adds (cups-pdf writes
    /// each job to ~/PDF); read back with pdftotext.
    /// </summary>
    public class DrawnPrintTests : IClassFixture<SpoolServer> {
        private static readonly string PdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        private readonly SpoolServer server;

        public DrawnPrintTests(SpoolServer server) {
            this.server = server;
        }

        private static string[] Pdfs() {
            return Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf") : new string[0];
        }

        private string PrintToPdf(JObject order, bool isOpos) {
            order["printer_name"] = "PDF [CHN]";
            order["is_opos"] = isOpos;
            string[] before = Pdfs();

            Assert.Equal("", server.Post(order));

            for (int i = 0; i < 150; i++) {
                Thread.Sleep(200);
                string pdf = Pdfs().Except(before).FirstOrDefault();
                if (pdf == null) continue;
                var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
                string text = pdftotext.StandardOutput.ReadToEnd();
                pdftotext.WaitForExit();
                // A PDF still being written fails to read; try again.
                if (pdftotext.ExitCode != 0) continue;
                File.Delete(pdf);
                return text;
            }
            throw new TimeoutException("The CUPS queue PDF wrote no PDF to " + PdfFolder);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DrawnReceiptHasItemsTotalsAndPayment(bool isOpos) {
            var order = SpoolServer.Order("PDF");
            order["is_receipt"] = true;

            string text = PrintToPdf(order, isOpos);

            Assert.Matches(@"Soup\s+10 x2\s+20\s+Tea\s+5 x1\s+5\s", text);
            Assert.DoesNotContain("Rice", text);
            Assert.Matches(@"Grand total\s+\$ 25\s+CASH\s+\$ 30\s+Change due\s+\$ ?5", text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DrawnKitchenTicketHoldsOnlyTheItemsOfValidProductGroups(bool isOpos) {
            var order = SpoolServer.Order("PDF");
            order["valid_product_group_ids"] = "1";

            string text = PrintToPdf(order, isOpos);

            Assert.Contains("NEW ORDER", text);
            Assert.Contains("2x Soup", text);
            Assert.DoesNotContain("Tea", text);
            Assert.DoesNotContain("Rice", text);
        }

        [Theory]
        [InlineData(true, true, "cashier_name")]
        [InlineData(true, false, "cashier_name")]
        [InlineData(false, true, "serve_by_name")]
        [InlineData(false, false, "serve_by_name")]
        public void DrawingThatFailsIsAnsweredWithTheError(bool isReceipt, bool isOpos, string nullField) {
            var order = SpoolServer.Order("PDF");
            order["printer_name"] = "PDF [CHN]";
            order["is_opos"] = isOpos;
            order["is_receipt"] = isReceipt;
            order[nullField] = null;

            Assert.NotEqual("", server.Post(order));
        }
    }
}
