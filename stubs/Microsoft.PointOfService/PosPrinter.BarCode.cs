// Stand-in for POS for .NET's bar-code printing (PosPrinter.PrintBarCode and its symbology and text
// position). It records the bar code's symbology and data to "<logicalName>.log" like PrintNormal.
namespace Microsoft.PointOfService {
    public enum BarCodeSymbology { QRCode = 504 }

    public enum BarCodeTextPosition { None = -11 }

    public partial class PosPrinter {
        public const int PrinterBarCodeCenter = -2;

        public void PrintBarCode(PrinterStation station, string data, BarCodeSymbology symbology, int height, int width, int alignment, BarCodeTextPosition textPosition) {
            Record("PrintBarCode " + station + " " + symbology + "\n" + data);
        }
    }
}
