using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PrinterLibrary
{
    /// <summary>
    /// Raw printing to a Windows print queue through the spooler (winspool): the data, ESC/POS codes
    /// included, goes to the printer as it is, one byte for each char of the string.
    /// </summary>
    public class WinPrinter
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        // Latin-1 maps chars 0-255 to the same byte, so ESC/POS codes and raster data pass unchanged.
        private static readonly Encoding RawEncoding = Encoding.GetEncoding(28591);

        private readonly string printerName;
        private string docName;
        private IntPtr hPrinter = IntPtr.Zero;
        private bool docStarted;
        private bool pageStarted;

        public WinPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        /// <summary>Opens the queue for a new job titled docName; false when the queue can't be opened.</summary>
        public bool Open(string docName)
        {
            ClosePrint();
            this.docName = docName;
            return OpenPrinter(printerName, out hPrinter, IntPtr.Zero);
        }

        public void StartPrint()
        {
            docStarted = StartDocPrinter(hPrinter, 1, new DOCINFOA { pDocName = docName, pDataType = "RAW" });
            pageStarted = docStarted && StartPagePrinter(hPrinter);
        }

        public void Print(string data)
        {
            byte[] bytes = RawEncoding.GetBytes(data);
            WritePrinter(hPrinter, bytes, bytes.Length, out int written);
        }

        /// <summary>Prints data (such as a logo raster) centred.</summary>
        public void PrintCenter(string data)
        {
            Print("\x1B" + "a1" + data + "\x1B" + "a0");
        }

        /// <summary>Ends the job, after a feed and cut when isCutPaper.</summary>
        public void EndPrint(bool isCutPaper)
        {
            if (isCutPaper)
            {
                Print("\x1D" + "VA\0");
            }
            ClosePrint();
        }

        /// <summary>Kicks the cash drawer (pin 2 pulse), then ends the job.</summary>
        public void EndPrintOpenDrawer()
        {
            Print("\x1B" + "p\0\x19\xFA");
            EndPrint(false);
        }

        /// <summary>Ends whatever is open of the job and closes the queue; safe to call again.</summary>
        public void ClosePrint()
        {
            if (pageStarted)
            {
                EndPagePrinter(hPrinter);
                pageStarted = false;
            }
            if (docStarted)
            {
                EndDocPrinter(hPrinter);
                docStarted = false;
            }
            if (hPrinter != IntPtr.Zero)
            {
                ClosePrinter(hPrinter);
                hPrinter = IntPtr.Zero;
            }
        }
    }
}
