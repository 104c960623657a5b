using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using PrinterSpool;

namespace PrinterSpool.Tests {
    /// <summary>
    /// Runs the built PrinterSpool.exe under mono on 127.0.0.1 and a free port, from a temp folder with its own
    /// config; Windows queues print to Out/<queue>.prn, OPOS devices (OposRcpt is known) record to Pos/<name>.log.
    /// </summary>
    public sealed class SpoolServer : IDisposable {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "printerspool-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly string url;

        public SpoolServer() {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "Out"));
            Directory.CreateDirectory(Path.Combine(Folder, "Pos"));
            foreach (string file in Directory.GetFiles(bin)) {
                if (file.EndsWith(".dll") || file.EndsWith(".so") || file.EndsWith("PrinterSpool.exe"))
                    File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(Folder, "Pos", "devices.txt"), "PosPrinter OposRcpt\n");

            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            File.WriteAllText(Path.Combine(Folder, "PrinterSpool.exe.config"),
                "<configuration><appSettings><add key=\"BindAddress\" value=\"127.0.0.1\" /><add key=\"Port\" value=\"" + port +
                "\" /><add key=\"CultureCode\" value=\"en-US\" /><add key=\"AesLocalKey\" value=\"LOCALKEY_PLCHLDR\" /></appSettings></configuration>");
            url = "http://127.0.0.1:" + port + "/melbeza/printerspool/";

            var start = new ProcessStartInfo("mono", "PrinterSpool.exe") {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["WINSPOOL_FOLDER"] = Path.Combine(Folder, "Out");
            start.EnvironmentVariables["POS_DEVICES"] = Path.Combine(Folder, "Pos");
            var listening = new ManualResetEventSlim();
            var output = new StringBuilder();
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { output.AppendLine(e.Data); if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            process.ErrorDataReceived += (s, e) => output.AppendLine(e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new Exception("PrinterSpool did not start: " + output);
        }

        /// <summary>An order of two active items (Soup in group 1, Tea in group 2) and one deleted (Rice).</summary>
        public static JObject Order(string destination) {
            return JObject.FromObject(new {
                store_id = 42, token = AesTool.EncryptLocal("42" + DateTime.Today.ToString("yyyyMMdd")), store_name = "Demo Store",
                printer_destination = destination, number_cols = 32, order_no = "A-17", table_no = "T5", currency_symbol = "$",
                order_time = "2026-12-13T10:00:00", created_at = "2026-12-13T10:00:00",
                order_amount = 25, total_amount = 25, payment_mode_id = 1, payment_mode_name = "CASH", payment_amount = 30, tendered_amount = 30, change_amount = 5,
                order_items = new[] {
                    Item("i1", 1, "Soup", 2, 10, false, "2026-12-13T10:00:00"),
                    Item("i2", 2, "Tea", 1, 5, false, "2026-12-13T10:30:00"),
                    Item("i3", 1, "Rice", 1, 3, true, "2026-12-13T10:00:00"),
                }
            });
        }

        private static object Item(string id, long group, string name, decimal qty, decimal price, bool deleted, string createdAt) {
            return new {
                id, product_group_id = group, item_name = name, qty, price, amount = qty * price, deleted,
                created_at = createdAt, updated_at = "2026-12-13T10:30:00", order_item_products = new object[0]
            };
        }

        /// <summary>Posts the order and returns the answer's body.</summary>
        public string Post(JObject order) {
            using (var client = new WebClient { Encoding = Encoding.UTF8 }) {
                return client.UploadString(url, order.ToString());
            }
        }

        /// <summary>What the Windows queue printed, one char a byte; null when nothing was sent to it.</summary>
        public string Printed(string queue) {
            string file = Path.Combine(Folder, "Out", queue + ".prn");
            return File.Exists(file) ? File.ReadAllText(file, Encoding.GetEncoding(28591)) : null;
        }

        /// <summary>What the OPOS device recorded; null when it was never opened.</summary>
        public string Recorded(string logicalName) {
            string file = Path.Combine(Folder, "Pos", logicalName + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public void Dispose() {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
