// Stand-in for POS for .NET's bitmap printing (PosPrinter.PrintBitmap and its width and alignment
// constants). It records the bitmap's file to "<logicalName>.log" like PrintNormal.
namespace Microsoft.PointOfService {
    public partial class PosPrinter {
        public const int PrinterBitmapAsIs = -11;
        public const int PrinterBitmapCenter = -2;

        public void PrintBitmap(PrinterStation station, string fileName, int width, int alignment) {
            Record("PrintBitmap " + station + "\n" + fileName);
        }
    }
}
