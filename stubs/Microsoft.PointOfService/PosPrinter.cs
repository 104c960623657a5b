// Stand-in for POS for .NET's receipt printer (Microsoft.PointOfService.PosPrinter and PrinterStation).
// It prints synchronously: each PrintNormal appends its station and the data it is sent, UnifiedPOS escape
// sequences included, to "<logicalName>.log" in the devices folder. 001's members can join in another file.
namespace Microsoft.PointOfService {
    public enum PrinterStation { None = 0, Journal = 1, Receipt = 2, Slip = 4 }

    public partial class PosPrinter : PosDevice {
        private bool asyncMode;

        public PosPrinter(DeviceInfo device) : base(device) { }

        public bool AsyncMode {
            get { return asyncMode; }
            set { asyncMode = value; Record("AsyncMode " + value); }
        }

        public void PrintNormal(PrinterStation station, string data) { Record("PrintNormal " + station + "\n" + data); }

        public void ClearOutput() { Record("ClearOutput"); }
    }
}
