/*
 * Runs an HTTP print spooler that takes one JSON sales order per request and prints it on a
 * receipt printer, either through OPOS or through the Windows print system. Main binds an
 * HttpListener, then handles requests one at a time. For each request it parses and checks the
 * order, verifies a day-based token and fills in defaults on the SalesOrder (copies, PrinterName,
 * HideOrderNo). It then dispatches by flags to one Print* (OPOS) or WinPrint* (Windows) method,
 * and writes the result or the error text back as the response body. Every OPOS method follows the
 * same look up, open, claim, enable, print, release and close sequence on the PosExplorer that
 * Main creates once. Every Windows method opens, starts, prints and ends one spooler job per copy,
 * and printer names containing [CHN] are drawn through PrintDocument instead.
 */
using log4net;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace PrinterSpool
{
    partial class Program
    {
        // Customer Display Types
        const int cmdCDOff = 1;
        const int cmdCDOn = 2;
        const int cmdCDClear = 3;
        const int cmdCDAll = 4;

        /// <summary>
        /// Native entry points bound by name from the device library; the runtime loads the library
        /// on the first call, so a missing library or entry point only shows up as an exception at
        /// that call, not at startup.
        /// </summary>
        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_Initialize")]
        public static extern void AclasDevice_Initialize();

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_Finalize")]
        public static extern void AclasDevice_Finalize();

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_ReadDevice")]
        public static extern void AclasDevice_ReadDevice(int nDeviceCMD, ASDSOnDataEvent OnDataEvent);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_CustomerDisplayCMD")]
        public static extern void AclasDevice_CustomerDisplayCMD(int nCMD);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_CustomerDisplayImage")]
        public static extern void AclasDevice_CustomerDisplayImage(int nDevice, int nWidth, int nHeight, IntPtr lpData);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_DevParaUpLoadNET")]
        public static extern bool AclasDevice_DevParaUpLoadNET(ref StringBuilder sID);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_UpLoadAuthCodeNET")]
        public static extern bool AclasDevice_UpLoadAuthCodeNET(ref StringBuilder sID);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_CustomerDisplayASCII")]
        public static extern void AclasDevice_CustomerDisplayASCII(int nDevice, String lpData, int Length);

        [DllImport("AclasDevices.dll", EntryPoint = "AclasDevice_OpenDrawer")]
        public static extern void AclasDevice_OpenDrawer(int nDevicenOpenDrawer);

        static void Main(string[] args)
        {
            var assemblyName = string.Empty;
            // Takes every address the host name resolves to; the loop keeps the first IPv4 entry,
            // skips IPv6 ones, and leaves ipv4Address null when there is no IPv4 address.
            var iPv4Address = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

            IPAddress ipv4Address = null;
            foreach (var ipAddress in iPv4Address)
            {
                if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipv4Address = ipAddress;
                    break;
                }
            }

            // A non-empty BindAddress setting wins over the discovered address; otherwise the
            // first IPv4 address is used, and if there is neither, the resource text takes its
            // place in the URL.
            string bindAddress = System.Configuration.ConfigurationManager.AppSettings["BindAddress"];
            String strIpAddress = !string.IsNullOrEmpty(bindAddress) ? bindAddress : ipv4Address != null ? ipv4Address.ToString() : Properties.Resources.ipv4_address_not_found;
            string port = System.Configuration.ConfigurationManager.AppSettings["Port"];
            string cultureCode = System.Configuration.ConfigurationManager.AppSettings["CultureCode"];

            // HttpListener prefixes must end in a slash, which the fixed path supplies; the
            // listener then answers requests to that path and below on the chosen host and port.
            string url = string.Format("http://{0}:{1}/{2}", strIpAddress, port, "melbeza/printerspool/");
            // Holds the raw body of the current request so the error handler can log what was
            // sent; it is reset to null before each request is read.
            String strException = null;

            string version = new Assembly().GetAssemblyVersion();

            // CultureInfo Setting
            if (Properties.Resources.Culture == null)
            {
                // Set only when no culture was set before, so resource texts such as the startup
                // and error messages follow the CultureCode setting; CreateSpecificCulture throws
                // if the setting is missing or names no known culture, and nothing in Main catches
                // that.
                Properties.Resources.Culture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureCode);
            }

            HttpListener listener = new HttpListener
            {
                Prefixes = { url }
            };

            try
            {
                // A start failure, such as a prefix that is already taken or not permitted, is
                // only written to the console, and Main still goes on to the request loop.
                listener.Start();
            }
            catch (Exception exH)
            {
                Console.WriteLine(exH.Message);
            }

            // Stays null if PosExplorer cannot be built; it is created once and shared by every
            // OPOS print call, and only those calls use it.
            PosExplorer posExplorer = null;
            try
            {
                posExplorer = new PosExplorer();
            }
            catch (Exception)
            {
                Console.WriteLine("");
            }

            Console.WriteLine(String.Format(Properties.Resources.spooler_started, version, strIpAddress, port, DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss")));
            Console.WriteLine("");

            while (true)
            {
                // GetContext blocks until a request arrives, and each request is finished before
                // the next one is accepted, so print jobs run one at a time in arrival order.
                HttpListenerContext cnt = listener.GetContext();
                string reqIP = cnt.Request.RemoteEndPoint.ToString();
                strException = null;
                try
                {
                    string message;
                    using (Stream inStream = cnt.Request.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(inStream, System.Text.Encoding.UTF8))
                        {
                            // The whole body is read as UTF-8 text and must be a single JSON
                            // SalesOrder.
                            message = streamReader.ReadToEnd();
                        }
                    }
                    // Stored before parsing so that a malformed body is still logged when parsing
                    // fails.
                    strException = message;
                    var startTime = DateTime.Now;

                    // An empty body or a literal null deserializes to null, which fails on the
                    // first property access below and is reported through the catch like any other
                    // error.
                    var salesOrder = JsonConvert.DeserializeObject<SalesOrder>(message);
                    // Checked in the order destination, store name, token; the first missing one
                    // ends the request, and its resource message becomes the response body.
                    if (salesOrder.PrinterDestination == null || salesOrder.PrinterDestination.Length == 0)
                    {
                        throw new Exception(Properties.Resources.printer_destination_undefined);
                    }
                    if (salesOrder.StoreName == null || salesOrder.StoreName.Length == 0)
                    {
                        throw new Exception(Properties.Resources.receipt_content_undefined);
                    }
                    if (salesOrder.Token == null || salesOrder.Token.Length == 0)
                    {
                        throw new Exception(Properties.Resources.auth_token_undefined);
                    }

                    // The expected token is the local AES encryption of StoreId followed by the
                    // date as yyyyMMdd. Today's date is tried first, then tomorrow's, then
                    // yesterday's, so a token built on a neighbouring day still passes. Example:
                    // StoreId 7 is encrypted as "7" followed by that day's eight digits.
                    String strAuth = AesTool.EncryptLocal(salesOrder.StoreId + DateTime.Today.ToString("yyyyMMdd"));
                    if (!salesOrder.Token.Equals(strAuth))
                    {
                        strAuth = AesTool.EncryptLocal(salesOrder.StoreId + DateTime.Today.AddDays(1).ToString("yyyyMMdd"));
                        if (!salesOrder.Token.Equals(strAuth))
                        {
                            strAuth = AesTool.EncryptLocal(salesOrder.StoreId + DateTime.Today.AddDays(-1).ToString("yyyyMMdd"));
                            if (!salesOrder.Token.Equals(strAuth))
                            {
                                throw new Exception(Properties.Resources.not_authorized_to_access);
                            }
                        }
                    }

                    // A count of zero becomes one copy; a negative count is left as it is, and the
                    // copy loops then run zero times.
                    if (salesOrder.PrintCopies == 0)
                    {
                        salesOrder.PrintCopies = 1;
                    }

                    bool isOpos = salesOrder.IsOpos;
                    // Lower-casing makes the noformat test case-insensitive on the destination,
                    // while the HON test below is case-sensitive and reads PrinterName.
                    bool isNoFormat = salesOrder.PrinterDestination.ToLower().Contains("noformat");

                    bool isReprint = false;
                    // An empty PrinterName falls back to the destination, which the checks above
                    // proved non-empty, so the later [CHN], [LBL and HON tests can read
                    // PrinterName.
                    if (salesOrder.PrinterName == null || salesOrder.PrinterName == "")
                    {
                        salesOrder.PrinterName = salesOrder.PrinterDestination;
                    }
                    // HideOrderNo is always overwritten here, so any value the request sent for it
                    // is replaced.
                    if (salesOrder.PrinterName.Contains("HON"))
                    {
                        salesOrder.HideOrderNo = true;
                    }
                    else
                    {
                        salesOrder.HideOrderNo = false;
                    }

                    // Debug untuk melakukan pengecekan apakah masih reprint atau tidak
                    DateTime dtMinCompare = new DateTime(2000, 1, 1, 0, 0, 0);
                    DateTime postedAt = salesOrder.PostedAt;
                    // Any PostedAt after the cutoff marks the order as a reprint; a missing
                    // PostedAt keeps DateTime's default minimum and stays a first print. isReprint
                    // only reaches the group receipt paths.
                    if (DateTime.Compare(salesOrder.PostedAt, dtMinCompare) > 0)
                    {
                        isReprint = true;
                    }

                    // Both branches test the flags in the same fixed order, so when several are
                    // set the first match wins: receipt, fire order, closing sales, test,
                    // additional or cancellation, then group receipt. IsOpos alone picks between
                    // the OPOS and Windows methods.
                    if (isOpos)
                    {
                        if (salesOrder.IsReceipt)
                        {
                            PrintReceipt(posExplorer, salesOrder, message, isNoFormat);
                        }
                        else if (salesOrder.IsFireOrder)
                        {
                            PrintFireOrderReceipt(posExplorer, salesOrder, salesOrder.FireCourseLineName, isNoFormat);
                        }
                        else if (salesOrder.IsClosingSales)
                        {
                            PrintClosingSales(posExplorer, salesOrder, isNoFormat);
                        }
                        else if (salesOrder.OrderItems == null)
                        {
                            // Only a null OrderItems selects the test print; an empty list goes on
                            // to the later group receipt checks.
                            PrintTest(posExplorer, salesOrder, isNoFormat);
                        }
                        else if (salesOrder.PrintAdditional || salesOrder.PrintCancellation)
                        {
                            PrintAdditionalCancelledGroupReceipt(posExplorer, salesOrder, salesOrder.PrintAdditional, salesOrder.PrintCancellation, isNoFormat);
                        }
                        else
                        {
                            PrintGroupReceipt(posExplorer, salesOrder, isReprint, isNoFormat);
                        }
                    }
                    else
                    {
                        if (salesOrder.IsReceipt)
                        {
                            WinPrintReceipt(salesOrder, message);
                        }
                        else if (salesOrder.IsFireOrder)
                        {
                            WinPrintFireOrderReceipt(salesOrder, salesOrder.FireCourseLineName);
                        }
                        else if (salesOrder.IsClosingSales)
                        {
                            WinPrintClosingSales(salesOrder);
                        }
                        else if (salesOrder.OrderItems == null)
                        {
                            WinPrintTest(salesOrder);
                        }
                        else if (salesOrder.PrintAdditional || salesOrder.PrintCancellation)
                        {
                            WinPrintAdditionalCancelledGroupReceipt(salesOrder, salesOrder.PrintAdditional, salesOrder.PrintCancellation);
                        }
                        else
                        {
                            WinPrintGroupReceipt(salesOrder, isReprint);
                        }
                    }

                    var endTime = DateTime.Now;
                    // Covers only the dispatch above, not parsing or checks; Math.Abs keeps the
                    // logged figure from going negative if the clock moves back during the job.
                    var executedTime = Math.Abs((endTime - startTime).TotalSeconds);

                    var response = cnt.Response;
                    String strTimeStamp = "";
                    // Only iOS callers get a body: their own Timestamp echoed back, or [OK] when
                    // they sent none. Other callers get an empty body with length zero.
                    if (salesOrder.IsIos)
                    {
                        if (salesOrder.Timestamp != null && salesOrder.Timestamp.Length > 0)
                        {
                            strTimeStamp = salesOrder.Timestamp;
                        }
                        else
                        {
                            strTimeStamp = "[OK]";
                        }
                    }
                    Console.WriteLine(String.Format("OK -> {0} - Printing to {1} on {2} ({3} secs) {4}", reqIP, salesOrder.PrinterDestination, endTime.ToString("dd-MMM-yyyy HH:mm:ss"), executedTime, strTimeStamp));
                    Console.WriteLine("");
                    // The status code is left at its default of 200, so success and failure differ
                    // only in the body text.
                    byte[] responseBack = System.Text.Encoding.UTF8.GetBytes(strTimeStamp);
                    response.ContentLength64 = responseBack.Length;
                    Stream stream = response.OutputStream;
                    stream.Write(responseBack, 0, responseBack.Length);
                    // Closing the output stream finishes the response for this context.
                    stream.Close();
                }
                catch (Exception ex)
                {
                    // Every failure in this request lands here, from reading and parsing through
                    // to printing. The message is shown on the console, logged together with the
                    // raw body, and sent back to the caller.
                    String strErrorMessage = String.Format(Properties.Resources.failed_on, reqIP, ex.Message, DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
                    Console.WriteLine(strErrorMessage);
                    // This inner try swallows any failure while logging or writing, such as a
                    // client that has already gone, so the loop keeps serving.
                    try
                    {
                        log.Error(strErrorMessage);
                        // strException is still null if reading the body failed, and then only the
                        // prefix text is logged.
                        log.Error("DATA : " + strException);

                        String errorMessage = ex.Message;
                        var response = cnt.Response;
                        byte[] responseBack = System.Text.Encoding.UTF8.GetBytes(errorMessage);
                        response.ContentLength64 = responseBack.Length;
                        Stream stream = response.OutputStream;
                        stream.Write(responseBack, 0, responseBack.Length);
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Instance method that returns the version of the assembly that defines this object's
        /// runtime type, so it needs a Program instance to call.
        /// </summary>
        public string GetAssemblyVersion()
        {
            return GetType().Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Prints one fire-order ticket for courseLineName through OPOS, using the printer whose
        /// logical name is PrinterDestination; errors go up to Main unchanged apart from the
        /// rethrow.
        /// </summary>
        public static bool PrintFireOrderReceipt(PosExplorer posExplorer, SalesOrder salesOrder, String courseLineName, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                if (deviceInfo == null)
                {
                    throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                }

                // Open, Claim and then DeviceEnabled must happen in this order, because OPOS will
                // not enable an exclusive device that has not been claimed; Claim fails if another
                // holder keeps the printer past 1000 ms.
                printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                printer.Open();
                printer.Claim(1000);
                printer.DeviceEnabled = true;
                // With AsyncMode off, PrintNormal returns only after the data has been handled, so
                // the Release and Close that follow cannot cut off a job in progress.
                printer.AsyncMode = false;

                // The third argument is true here and false in WinPrintFireOrderReceipt, matching
                // the OPOS and Windows paths.
                String strData = PrintFireOrderData(salesOrder, courseLineName, true, isNoFormat, salesOrder.NormalFont);
                printer.PrintNormal(PrinterStation.Receipt, strData);
                printer.ClearOutput();
                printer.Release();
                printer.Close();
                return true;
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Also runs after success, when Close has already run, so the state check skips a
                // second close; after a failure it closes a device left open so the next request
                // can claim it.
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        /// <summary>
        /// Same OPOS sequence as the fire-order print, sending the closing-sales text built from
        /// ShiftBalanceListItems as one job.
        /// </summary>
        public static bool PrintClosingSales(PosExplorer posExplorer, SalesOrder salesOrder, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                if (deviceInfo == null)
                {
                    throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                }

                printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                printer.Open();
                printer.Claim(1000);
                printer.DeviceEnabled = true;
                printer.AsyncMode = false;

                String strData = PrintClosingSalesData(salesOrder, salesOrder.ShiftBalanceListItems, true, isNoFormat);
                printer.PrintNormal(PrinterStation.Receipt, strData);
                printer.ClearOutput();
                printer.Release();
                printer.Close();
                return true;
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        public static bool PrintTest(PosExplorer posExplorer, SalesOrder salesOrder, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                // A destination containing [CHN] skips OPOS and draws through the Windows print
                // system; this method tests PrinterDestination, while the receipt and group
                // methods test PrinterName.
                if (salesOrder.PrinterDestination.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument();

                    pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;
                    // The paper size is set inside the PrintPage handler after drawing, from the
                    // height PrintDrawingReceipt returns; PaperSize units are hundredths of an
                    // inch, so a width of 80 is 0.8 inch. HasMorePages is never set, so exactly
                    // one page prints.
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs args)
                    {
                        int intPageHeight = PrintDrawingReceipt(salesOrder, salesOrder.IsReceiptCheckOrder, salesOrder.PrintCopies, salesOrder.IsReceiptReprint, args);

                        pd.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                        pd.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                    };
                    pd.Print();

                    return true;
                }
                else
                {
                    DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                    if (deviceInfo == null)
                    {
                        throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                    }

                    printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                    printer.Open();
                    printer.Claim(1000);
                    printer.DeviceEnabled = true;
                    printer.AsyncMode = false;

                    // Without [CHN], the test text goes out through the same OPOS open, claim,
                    // print and release sequence used by the other OPOS methods.
                    String strData = PrintTestData(salesOrder, true, isNoFormat);
                    printer.PrintNormal(PrinterStation.Receipt, strData);
                    printer.ClearOutput();
                    printer.Release();
                    printer.Close();
                    return true;
                }
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        /// <summary>
        /// Prints the customer receipt; on OPOS, every copy is joined into one string and sent in a
        /// single PrintNormal call, so the printer gets one job for all copies.
        /// </summary>
        public static bool PrintReceipt(PosExplorer posExplorer, SalesOrder salesOrder, String strJsonSalesOrder, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                if (salesOrder.PrinterName.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument();

                    pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs args)
                    {
                        // The copy count is handed to the drawing routine instead of being looped
                        // here.
                        int intPageHeight = PrintDrawingReceipt(salesOrder, salesOrder.IsReceiptCheckOrder, salesOrder.PrintCopies, salesOrder.IsReceiptReprint, args);

                        pd.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                        pd.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                    };
                    pd.Print();

                    return true;
                }
                else
                {
                    DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                    if (deviceInfo == null)
                    {
                        throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                    }

                    printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                    printer.Open();
                    printer.Claim(1000);
                    printer.DeviceEnabled = true;
                    printer.AsyncMode = false;

                    String strData = "";
                    // The bound is read again from the current salesOrder on each pass; after the
                    // swap below it comes from the reparsed JSON, which holds the same count
                    // whenever a second pass happens, because Main only changes a count of zero.
                    // Example: PrintCopies 3 prints the original object once and then two freshly
                    // parsed ones.
                    for (int i = 1; i <= salesOrder.PrintCopies; i++)
                    {
                        if (i > 1)
                        {
                            // A fresh copy of the order, keeping the printer name and hidden order number set above.
                            var firstCopy = salesOrder;
                            // Reparsing starts each later copy from the request's own values; only
                            // the local reference changes, and the two fields are carried over
                            // because Main set them after parsing, so reparsing alone would lose
                            // them.
                            salesOrder = JsonConvert.DeserializeObject<SalesOrder>(strJsonSalesOrder);
                            salesOrder.PrinterName = firstCopy.PrinterName;
                            salesOrder.HideOrderNo = firstCopy.HideOrderNo;
                        }
                        strData += PrintReceiptData(salesOrder, true, isNoFormat);
                    }
                    printer.PrintNormal(PrinterStation.Receipt, strData);
                    printer.ClearOutput();
                    printer.Release();
                    printer.Close();
                    return true;
                }
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        public static bool PrintGroupReceipt(PosExplorer posExplorer, SalesOrder salesOrder, Boolean isReprint, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                // The [CHN] branch draws with all three flags false, so isReprint has no effect
                // there.
                if (salesOrder.PrinterName.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument();

                    pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs args)
                    {
                        int intPageHeight = PrintDrawingReceiptGroup(salesOrder, false, false, false, args);

                        pd.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                        pd.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                    };
                    pd.Print();

                    return true;
                }
                else
                {
                    DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                    if (deviceInfo == null)
                    {
                        throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                    }

                    printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                    printer.Open();
                    printer.Claim(1000);
                    printer.DeviceEnabled = true;
                    printer.AsyncMode = false;

                    String strData = "";
                    for (int i = 1; i <= salesOrder.PrintCopies; i++)
                    {
                        // TAMBAHAN UNTUK LABELING
                        if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[LBL"))
                        {
                            // A PrinterName containing [LBL makes each copy label data instead of
                            // group receipt text.
                            strData += PrintLabelData(salesOrder, true);
                        }
                        else
                        {
                            // The first two flags false mark a normal group ticket, while
                            // PrintAdditionalCancelledGroupReceipt sets one of them for its
                            // sections.
                            strData += PrintReceiptGroupData(salesOrder, false, false, isReprint, true, isNoFormat, salesOrder.NormalFont);
                        }
                    }
                    printer.PrintNormal(PrinterStation.Receipt, strData);
                    printer.ClearOutput();
                    printer.Release();
                    printer.Close();
                    return true;
                }
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        public static bool PrintAdditionalCancelledGroupReceipt(PosExplorer posExplorer, SalesOrder salesOrder, Boolean isAdditional, Boolean isCancelled, Boolean isNoFormat)
        {
            PosPrinter printer = null;

            try
            {
                DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.PosPrinter, salesOrder.PrinterDestination);

                if (deviceInfo == null)
                {
                    throw new Exception(string.Format(Properties.Resources.error_connect_to_printer_name, salesOrder.PrinterDestination));
                }

                printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                printer.Open();
                printer.Claim(1000);
                printer.DeviceEnabled = true;
                printer.AsyncMode = false;

                int intPrintCopies = salesOrder.PrintCopies;
                String strData = "";
                // Within each copy the additional section comes before the cancellation section.
                // Example: 2 copies with both flags set give additional, cancelled, additional,
                // cancelled, all in one job.
                for (int copy = 1; copy <= intPrintCopies; copy++)
                {
                    if (isAdditional)
                    {
                        strData += PrintReceiptGroupData(salesOrder, true, false, false, true, isNoFormat, salesOrder.NormalFont);
                    }
                    if (isCancelled)
                    {
                        strData += PrintReceiptGroupData(salesOrder, false, true, false, true, isNoFormat, salesOrder.NormalFont);
                    }
                }
                printer.PrintNormal(PrinterStation.Receipt, strData);
                printer.ClearOutput();
                printer.Release();
                printer.Close();
                return true;
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (PosManagementException ex)
            {
                throw ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                {
                    printer.Close();
                }
            }
        }

        public static bool WinPrintFireOrderReceipt(SalesOrder salesOrder, String courseLineName)
        {
            PrinterLibrary.WinPrinter winPrinter = null;

            try
            {
                winPrinter = new PrinterLibrary.WinPrinter(salesOrder.PrinterDestination);

                int intPrintCopies = salesOrder.PrintCopies;

                // Each copy is its own spooler job: Open with a title made of a fixed prefix plus
                // the destination, then StartPrint, Print and EndPrint. A false from Open ends the
                // method with a communication error, even if earlier copies have already printed.
                for (int copy = 1; copy <= intPrintCopies; copy++)
                {
                    if (winPrinter.Open("Eldeza - Fire Order -> " + salesOrder.PrinterDestination))
                    {
                        winPrinter.StartPrint();

                        String strData = PrintFireOrderData(salesOrder, courseLineName, false, false, salesOrder.NormalFont);
                        winPrinter.Print(strData);

                        winPrinter.EndPrint(false);
                    }
                    else
                    {
                        throw new Exception(string.Format(Properties.Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // ClosePrint is called on whatever the failing copy left open before the error is
                // rethrown to Main.
                if (winPrinter != null)
                {
                    winPrinter.ClosePrint();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Windows counterpart of PrintClosingSales; each copy runs through the same open, start,
        /// print and end sequence as WinPrintFireOrderReceipt.
        /// </summary>
        public static bool WinPrintClosingSales(SalesOrder salesOrder)
        {
            PrinterLibrary.WinPrinter winPrinter = null;

            try
            {
                winPrinter = new PrinterLibrary.WinPrinter(salesOrder.PrinterDestination);

                int intPrintCopies = salesOrder.PrintCopies;

                for (int copy = 1; copy <= intPrintCopies; copy++)
                {
                    if (winPrinter.Open("Eldeza - Closing Sales -> " + salesOrder.PrinterDestination))
                    {
                        winPrinter.StartPrint();

                        String strData = PrintClosingSalesData(salesOrder, salesOrder.ShiftBalanceListItems, false, false);
                        winPrinter.Print(strData);

                        winPrinter.EndPrint(false);
                    }
                    else
                    {
                        throw new Exception(string.Format(Properties.Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (winPrinter != null)
                {
                    winPrinter.ClosePrint();
                }
                throw ex;
            }
        }

        public static bool WinPrintTest(SalesOrder salesOrder)
        {
            PrinterLibrary.WinPrinter winPrinter = null;

            try
            {
                if (salesOrder.PrinterDestination.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument();

                    pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs args)
                    {
                        int intPageHeight = PrintDrawingReceipt(salesOrder, salesOrder.IsReceiptCheckOrder, salesOrder.PrintCopies, salesOrder.IsReceiptReprint, args);

                        pd.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                        pd.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, intPageHeight);
                    };
                    pd.Print();

                    return true;
                }
                else
                {
                    // Outside [CHN], the test prints as one spooler job, with no copy loop.
                    winPrinter = new PrinterLibrary.WinPrinter(salesOrder.PrinterDestination);

                    int intPrintCopies = salesOrder.PrintCopies;

                    if (winPrinter.Open("Eldeza - Receipt -> " + salesOrder.PrinterDestination))
                    {
                        winPrinter.StartPrint();

                        // The logo is printed centred before the text only when WithLogo is set
                        // and GetLogo returns a path; a null path skips the logo without an error.
                        if (salesOrder.WithLogo)
                        {
                            String imgPath = GetLogo("receipt_logo.bmp");
                            if (imgPath != null)
                            {
                                winPrinter.PrintCenter(imgPath);
                            }
                        }

                        String strData = PrintTestData(salesOrder, false, false);
                        winPrinter.Print(strData);

                        // This path passes true to EndPrint, where the other Windows paths in this
                        // class pass false.
                        winPrinter.EndPrint(true);
                    }
                    else
                    {
                        throw new Exception(string.Format(Properties.Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (winPrinter != null)
                {
                    winPrinter.ClosePrint();
                }
                throw ex;
            }
        }

        public static bool WinPrintReceipt(SalesOrder salesOrder, String strJsonSalesOrder)
        {
            PrinterLibrary.WinPrinter winPrinter = null;

            try
            {
                if (salesOrder.PrinterName.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument
                    {
                        PrinterSettings = { PrinterName = salesOrder.PrinterDestination }
                    };
                    int currentLine = 0;
                    // The lines are built once before printing starts; currentLine lives outside
                    // the handler, so each PrintPage call picks up where the previous page
                    // stopped.
                    var lines = PrintReceiptDataArr(salesOrder, salesOrder.IsReceiptCheckOrder, salesOrder.IsReceiptReprint);
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs e)
                    {
                        float linesPerPage = 0;
                        float yPos = 0;
                        float leftMargin = 0;

                        // yPos starts at 0 on each page and grows by each line's font height; a
                        // line that would pass MarginBounds.Bottom is held back for a new page.
                        // Example: with 20-unit lines and a bottom of 1000, lines at 0 to 980 fit
                        // and the 51st line starts the next page.
                        while (currentLine < lines.Length)
                        {
                            var type = lines[currentLine].FontType;
                            linesPerPage = type.GetHeight(e.Graphics);
                            if ((yPos + linesPerPage > e.MarginBounds.Bottom))
                            {
                                e.HasMorePages = true;
                                return;
                            }
                            if (lines[currentLine].Alignment == HorizontalAlignment.Center)
                            {
                                // A centred line starts at leftCentre's result for that text and
                                // NumberCols, multiplied by 5; every other line starts at x 0.
                                e.Graphics.DrawString(lines[currentLine].Data, type,
                                    Brushes.Black, leftCentre(lines[currentLine].Data, salesOrder.NumberCols)*5, yPos);
                            }
                            else
                            {
                                e.Graphics.DrawString(lines[currentLine].Data, type,
                                    Brushes.Black, leftMargin, yPos);
                            }
                            yPos = yPos + linesPerPage;
                            currentLine++;
                        }
                        e.HasMorePages = false;
                        return;
                    };
                    pd.Print();

                    return true;
                }
                else
                {
                    winPrinter = new PrinterLibrary.WinPrinter(salesOrder.PrinterDestination);

                    int intPrintCopies = salesOrder.PrintCopies;

                    // The bound is fixed before the loop in intPrintCopies, so reparsing the order
                    // during the loop cannot change the number of copies.
                    for (int copy = 1; copy <= intPrintCopies; copy++)
                    {
                        if (winPrinter.Open("Eldeza - Receipt -> " + salesOrder.PrinterDestination))
                        {
                            winPrinter.StartPrint();

                            // The logo check runs inside the loop, so each copy gets its own logo.
                            if (salesOrder.WithLogo)
                            {
                                String imgPath = GetLogo("receipt_logo.bmp");
                                if (imgPath != null)
                                {
                                    winPrinter.PrintCenter(imgPath);
                                }
                            }

                            if (copy > 1)
                            {
                                // A fresh copy of the order, keeping the printer name and hidden order number set above.
                                var firstCopy = salesOrder;
                                // Reparsing restores the request's values for each later copy;
                                // PrinterName and HideOrderNo are carried over because Main set
                                // them after parsing the request.
                                salesOrder = JsonConvert.DeserializeObject<SalesOrder>(strJsonSalesOrder);
                                salesOrder.PrinterName = firstCopy.PrinterName;
                                salesOrder.HideOrderNo = firstCopy.HideOrderNo;
                            }

                            String strData = PrintReceiptData(salesOrder, false, false);
                            winPrinter.Print(strData);

                            // The drawer opens only with the first copy, and only when
                            // IsReceiptOpenDrawer is set, PaymentAmount is above zero and either
                            // payment mode id equals 1; every other copy ends with a normal
                            // EndPrint. Example: 2 copies paid under mode 1 with an amount of 50
                            // open the drawer once.
                            if (
                                ((salesOrder.PaymentModeId == 1 && salesOrder.PaymentAmount > 0)
                                ||
                                (salesOrder.PaymentModeId2 == 1 && salesOrder.PaymentAmount > 0))
                                && salesOrder.IsReceiptOpenDrawer && copy == 1)
                            {
                                winPrinter.EndPrintOpenDrawer();
                            }
                            else
                            {
                                winPrinter.EndPrint(false);
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format(Properties.Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                if (winPrinter != null)
                {
                    winPrinter.ClosePrint();
                }
                throw ex;
            }
        }
    }
}
