using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using Microsoft.PointOfService;
using PrinterLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// The printer drivers of every page: the receipt, kitchen and table-change text and drawing
    /// that the other pieces build go to an OPOS printer through POS for .NET, to a "[CHN]" Windows
    /// queue as a drawn page, or to any other Windows queue as raw text through winspool.
    /// </summary>
    public abstract partial class ViewModelBase
    {
        /// <summary>
        /// The customer's receipt, or the bill check, with the store logo on a raw queue when the
        /// setting asks for it.
        /// </summary>
        public void PrintReceipt(PosExplorer posExplorer, PrinterSetting printerSetting, SalesOrder salesOrder, bool isCheckOrder, bool isReprint, bool isOpenDrawer)
        {
            PrintJob(posExplorer, printerSetting, "Eldeza - Receipt", isOpenDrawer,
                isOPOS => (!isOPOS && printerSetting.WithLogo ? Utility.GetLogo(AppDomain.CurrentDomain.BaseDirectory + "receipt_logo.bmp", printerSetting.NumberCols) : null)
                    + PrintReceiptData(printerSetting, salesOrder, isCheckOrder, isOPOS, isReprint),
                e => PrintDrawingReceipt(printerSetting, salesOrder, isCheckOrder, Math.Max(printerSetting.PrintCopies, 1), isReprint, e));
        }

        public void WinPrintReceipt(PrinterSetting printerSetting, SalesOrder salesOrder, bool isCheckOrder, bool isReprint, bool isOpenDrawer)
        {
            PrintReceipt(null, printerSetting, salesOrder, isCheckOrder, isReprint, isOpenDrawer);
        }

        /// <summary>
        /// Sends the order to the kitchen, for the Point of Sale and Transactions pages alike: logs
        /// the send, then prints, on a worker thread, the kitchen job on each printer that gets
        /// items of the order (with isChanges only its added and cancelled lines); printed lists
        /// each printer's status and failed the printers to retry, and setPrinting is told while it
        /// prints. Once every printer took it, the order counts as sent (a reprint changes nothing):
        /// later lines print as ADDITIONALS, voided ones as CANCELLED, as an order from the local
        /// server does.
        /// </summary>
        protected void PrintToKitchen(PosExplorer posExplorer, SalesOrder salesOrder, List<PrinterSetting> printers, bool isChanges, bool isReprint,
            ObservableCollection<PrintingStatusDTO> printed, ObservableCollection<PrinterSetting> failed, Action<bool> setPrinting)
        {
            setPrinting(true);
            DataAccess.Instance.AddSendToKitchenLog(User, salesOrder);
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                var statuses = printers.Where(p => isChanges ? CanPrintAdditionalReceiptGroup(p, salesOrder) || CanPrintCancelledReceiptGroup(p, salesOrder) : CanPrintReceiptGroup(p, salesOrder))
                    .Select(p => new PrintingStatusDTO { PrinterSetting = p, IsSuccess = PrintReceiptGroup(posExplorer, p, salesOrder, isReprint, isChanges) }).ToList();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    printed.Clear();
                    failed.Clear();
                    foreach (var status in statuses)
                    {
                        printed.Add(status);
                        if (!status.IsSuccess)
                            failed.Add(status.PrinterSetting);
                    }
                    if (statuses.Count == 0)
                        showError(string.Format(Resources.field_required, Resources.printer));
                    else if (failed.Count == 0)
                    {
                        if (!isReprint)
                            DataAccess.Instance.UpdateOrderPostedAt(salesOrder);
                        showInfo(Resources.order_has_been_sent_to_kitchen);
                    }
                });
                setPrinting(false);
            }).Start();
        }

        /// <summary>
        /// Whether the order's next kitchen send prints only its changes: it was sent before and
        /// has lines added or cancelled since; else the whole ticket goes.
        /// </summary>
        protected static bool SendsKitchenChanges(SalesOrder salesOrder)
        {
            return salesOrder.CreatedAt.CompareTo(salesOrder.PostedAt) < 0 && (salesOrder.AdditionalOrderItems.Count > 0 || salesOrder.CancelledOrderItems.Count > 0);
        }

        /// <summary>
        /// The order's kitchen job on one printer, as PrinterSpool prints it: the ticket of the
        /// items of its product groups, or one label a unit on a label printer; with isChanges
        /// instead the ADDITIONALS and CANCELLED tickets of the lines added or cancelled since the
        /// order was sent, each where the printer gets any of them. False when a print failed.
        /// </summary>
        protected bool PrintReceiptGroup(PosExplorer posExplorer, PrinterSetting printerSetting, SalesOrder salesOrder, bool isReprint, bool isChanges = false)
        {
            if (isChanges)
                return (!CanPrintAdditionalReceiptGroup(printerSetting, salesOrder) || PrintKitchenTicket(posExplorer, printerSetting, salesOrder, true, false, false))
                    & (!CanPrintCancelledReceiptGroup(printerSetting, salesOrder) || PrintKitchenTicket(posExplorer, printerSetting, salesOrder, false, true, false));
            return printerSetting.IsLabelPrinter ? PrintLabels(posExplorer, printerSetting, salesOrder) : PrintKitchenTicket(posExplorer, printerSetting, salesOrder, false, false, isReprint);
        }

        private bool PrintKitchenTicket(PosExplorer posExplorer, PrinterSetting printerSetting, SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint)
        {
            return PrintJob(posExplorer, printerSetting, "Eldeza - Kitchen/Bar Receipt", false,
                isOPOS => string.Join("\n", PrintKitchenDataArr(printerSetting, salesOrder, isAdditional, isCancelled, isReprint).Select(l => l.Data)) + "\n\n\n" + (isOPOS ? "\x1B|fP" : ""),
                e => PrintDrawingReceiptGroup(printerSetting, salesOrder, isAdditional, isCancelled, isReprint, e));
        }

        /// <summary>
        /// One label a unit of every combo and every item of the printer's product groups,
        /// numbered n/total over the order and each cut on its own, as PrinterSpool's label job.
        /// </summary>
        private bool PrintLabels(PosExplorer posExplorer, PrinterSetting printerSetting, SalesOrder salesOrder)
        {
            var units = salesOrder.ActiveOrderItems.Where(i => i.ProductComboId > 0 || TakesProductGroup(printerSetting, i.ProductGroupId))
                .SelectMany(i => Enumerable.Repeat(i, (int)Math.Ceiling(i.Qty))).ToList();
            return PrintJob(posExplorer, printerSetting, "Eldeza - Kitchen/Bar Receipt", false,
                isOPOS => string.Concat(units.Select((item, n) => string.Join("\n", PrintLabelDataArr(printerSetting, salesOrder.CustomerName, new SalesOrderItemModified(item), n + 1, units.Count).Select(l => l.Data))
                    + (isOPOS ? "\x1B|fP" : "\n\n\n\n\x1Bi\r\n"))), null);
        }

        /// <summary>
        /// Whether the printer gets items of the product group: it lists the group in its
        /// ValidProductGroupIds, or lists none.
        /// </summary>
        private static bool TakesProductGroup(PrinterSetting printerSetting, long productGroupId)
        {
            return string.IsNullOrEmpty(printerSetting.ValidProductGroupIds) || printerSetting.ValidProductGroupIds.Split(',').Any(id => Convert.ToInt64(id) == productGroupId);
        }

        protected bool PrintSwitchTableSlip(PosExplorer posExplorer, PrinterSetting printerSetting, SalesOrder salesOrder, string tableNo)
        {
            return PrintJob(posExplorer, printerSetting, "Eldeza - Change Table", false,
                isOPOS => PrintSwitchTableData(printerSetting, salesOrder, isOPOS, tableNo),
                e => PrintDrawingSwitchTable(printerSetting, salesOrder, tableNo, e));
        }

        /// <summary>
        /// A QR code under its caption: a bar code of the OPOS printer, or ESC/POS's QR code
        /// (model 2, 6-dot modules) on a raw queue.
        /// </summary>
        protected void PrintQRCode(PosExplorer posExplorer, PrinterSetting printerSetting, string qrString, string caption)
        {
            int length = qrString.Length + 3;
            PrintJob(posExplorer, printerSetting, "Eldeza - QR Code", false,
                isOPOS => isOPOS ? "\x1B|cA" + caption + "\n"
                    : "\x1B" + "a1" + caption + "\n" + "\x1D(k\x04\0\x31\x41\x32\0" + "\x1D(k\x03\0\x31\x43\x06" + "\x1D(k\x03\0\x31\x45\x30"
                        + "\x1D(k" + (char)(length % 256) + (char)(length / 256) + "\x31\x50\x30" + qrString + "\x1D(k\x03\0\x31\x51\x30" + "\n\n\n",
                null, printer => printer.PrintBarCode(PrinterStation.Receipt, qrString, BarCodeSymbology.QRCode, 200, 200, PosPrinter.PrinterBarCodeCenter, BarCodeTextPosition.None));
        }

        /// <summary>
        /// A QR code that comes only as an image file, under its caption: a bitmap of the OPOS
        /// printer, or the ESC/POS raster that the receipt's logo is on a raw queue.
        /// </summary>
        protected void PrintQRCodeImage(PosExplorer posExplorer, PrinterSetting printerSetting, string imagePath, string caption)
        {
            PrintJob(posExplorer, printerSetting, "Eldeza - QR Code", false,
                isOPOS => isOPOS ? "\x1B|cA" + caption + "\n" : "\x1B" + "a1" + caption + "\n" + Utility.GetLogo(imagePath, printerSetting.NumberCols) + "\n\n\n",
                null, printer => printer.PrintBitmap(PrinterStation.Receipt, imagePath, PosPrinter.PrinterBitmapAsIs, PosPrinter.PrinterBitmapCenter));
        }

        /// <summary>
        /// Sends one job, PrintCopies times, to the printer of the setting and kicks its cash drawer
        /// after the first copy when asked. The text is built for OPOS or for a raw queue; a drawn
        /// page makes its own copies. Returns false, after showing why, when printing failed.
        /// </summary>
        protected bool PrintJob(PosExplorer posExplorer, PrinterSetting printerSetting, string docName, bool isOpenDrawer,
            Func<bool, string> data, Func<PrintPageEventArgs, int> draw, Action<PosPrinter> barCode = null)
        {
            PosPrinter printer = null;
            WinPrinter winPrinter = null;
            int copies = Math.Max(printerSetting.PrintCopies, 1);
            try
            {
                if ("OPOS".Equals(printerSetting.PrinterDriverType))
                {
                    DeviceInfo deviceInfo = posExplorer?.GetDevice(DeviceType.PosPrinter, printerSetting.PrinterDestination);
                    if (deviceInfo == null)
                        throw new Exception(string.Format(Resources.error_connect_to_printer_name, printerSetting.PrinterDestination));
                    printer = (PosPrinter)posExplorer.CreateInstance(deviceInfo);
                    printer.Open();
                    printer.Claim(1000);
                    printer.DeviceEnabled = true;
                    printer.PrintNormal(PrinterStation.Receipt, string.Concat(Enumerable.Range(0, copies).Select(i => data(true))));
                    barCode?.Invoke(printer);
                    printer.Release();
                    printer.Close();

                    DeviceInfo drawerInfo = isOpenDrawer ? posExplorer.GetDevice(DeviceType.CashDrawer, printerSetting.CashDrawerDestination) : null;
                    if (drawerInfo != null)
                        KickCashDrawer(posExplorer, drawerInfo);
                }
                else if (draw != null && printerSetting.Name.Contains("[CHN]"))
                {
                    var pd = new PrintDocument();
                    pd.PrinterSettings.PrinterName = printerSetting.PrinterDestination;
                    pd.PrintPage += (sender, e) =>
                    {
                        pd.DefaultPageSettings.PaperSize = new PaperSize("CHN", 80, draw(e));
                    };
                    pd.Print();
                }
                else
                {
                    winPrinter = new WinPrinter(printerSetting.PrinterDestination);
                    for (int copy = 1; copy <= copies; copy++)
                    {
                        StartWinJob(winPrinter, printerSetting, docName);
                        winPrinter.Print(data(false));
                        if (isOpenDrawer && copy == 1)
                            winPrinter.EndPrintOpenDrawer();
                        else
                            winPrinter.EndPrint(false);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                winPrinter?.ClosePrint();
                showError(string.Format("{0} : {1}", printerSetting.Name, ex.Message));
                return false;
            }
            finally
            {
                if (printer != null && printer.State != ControlState.Closed)
                    printer.Close();
            }
        }

        /// <summary>
        /// Starts a raw job on the printer's Windows queue, or throws why it can't.
        /// </summary>
        protected static void StartWinJob(WinPrinter winPrinter, PrinterSetting printerSetting, string docName)
        {
            if (!winPrinter.Open(docName + " -> " + printerSetting.PrinterDestination))
                throw new Exception(string.Format(Resources.failed_communicate_with_printer, printerSetting.PrinterDestination));
            winPrinter.StartPrint();
        }

        /// <summary>
        /// Opens the OPOS cash drawer, and closes it again even when a step fails.
        /// </summary>
        protected static void KickCashDrawer(PosExplorer posExplorer, DeviceInfo drawerInfo)
        {
            var drawer = (CashDrawer)posExplorer.CreateInstance(drawerInfo);
            try
            {
                drawer.Open();
                drawer.Claim(1000);
                drawer.DeviceEnabled = true;
                drawer.OpenDrawer();
                drawer.DeviceEnabled = false;
                drawer.Release();
            }
            finally
            {
                if (drawer.State != ControlState.Closed) drawer.Close();
            }
        }
    }
}
