// Stand-in for POS for .NET's customer line display (Microsoft.PointOfService.LineDisplay): each text it is
// asked to show is appended, with its row and column, to "<logicalName>.log" in the devices folder.
namespace Microsoft.PointOfService {
    public class LineDisplay : PosDevice {
        public LineDisplay(DeviceInfo device) : base(device) { }

        public void ClearText() { Record("ClearText"); }

        public void DisplayTextAt(int row, int column, string data) { Record("DisplayTextAt " + row + " " + column + " " + data); }
    }
}
