// Stand-in for POS for .NET's device base (Microsoft.PointOfService.PosDevice / PosCommon) and its exceptions.
// Each call is appended as a line to "<logicalName>.log" in the devices folder, so a run can be read back.
using System;
using System.IO;

namespace Microsoft.PointOfService {
    public enum ControlState { Closed = 1, Idle = 2, Busy = 3, Error = 4 }

    public abstract class PosDevice {
        private bool deviceEnabled;

        protected PosDevice(DeviceInfo device) {
            Device = device;
        }

        protected DeviceInfo Device { get; }

        public ControlState State { get; private set; } = ControlState.Closed;

        public bool DeviceEnabled {
            get { return deviceEnabled; }
            set { deviceEnabled = value; Record("DeviceEnabled " + value); }
        }

        public void Open() { State = ControlState.Idle; Record("Open"); }

        public void Claim(int timeout) { Record("Claim " + timeout); }

        public void Release() { Record("Release"); }

        public void Close() { State = ControlState.Closed; Record("Close"); }

        protected void Record(string text) {
            Directory.CreateDirectory(PosExplorer.DevicesFolder);
            File.AppendAllText(Path.Combine(PosExplorer.DevicesFolder, Device.LogicalNames[0] + ".log"), text + Environment.NewLine);
        }
    }

    public class CashDrawer : PosDevice {
        public CashDrawer(DeviceInfo device) : base(device) { }

        public void OpenDrawer() { Record("OpenDrawer"); }
    }

    public class PosException : Exception {
        public PosException(string message) : base(message) { }
    }

    public class PosControlException : PosException {
        public PosControlException(string message) : base(message) { }
    }

    public class PosManagementException : PosException {
        public PosManagementException(string message) : base(message) { }
    }
}
