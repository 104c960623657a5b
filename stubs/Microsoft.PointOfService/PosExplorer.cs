// Stand-in for POS for .NET (Microsoft.PointOfService.PosExplorer), which is Windows-only and not served.
// The devices are listed in the plain text file "devices.txt" of the devices folder: one "<DeviceType> <logicalName>"
// a line. The folder is the environment variable POS_DEVICES, else "PosDevices" beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.PointOfService {
    public sealed class PosExplorer {
        public static string DevicesFolder {
            get {
                string folder = Environment.GetEnvironmentVariable("POS_DEVICES");
                return string.IsNullOrEmpty(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PosDevices") : folder;
            }
        }

        private readonly List<DeviceInfo> devices = new List<DeviceInfo>();

        public PosExplorer() {
            string file = Path.Combine(DevicesFolder, "devices.txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file)) {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2) devices.Add(new DeviceInfo(parts[0], parts[1].Trim()));
            }
        }

        public DeviceInfo GetDevice(string type, string logicalName) {
            return devices.FirstOrDefault(d => d.Type == type && d.LogicalNames.Contains(logicalName));
        }

        public DeviceCollection GetDevices(string type) {
            return new DeviceCollection(devices.Where(d => d.Type == type));
        }

        public PosDevice CreateInstance(DeviceInfo device) {
            switch (device.Type) {
                case DeviceType.CashDrawer: return new CashDrawer(device);
                case DeviceType.PosPrinter: return new PosPrinter(device);
                case DeviceType.LineDisplay: return new LineDisplay(device);
                default: throw new PosManagementException("No service object for " + device.Type);
            }
        }
    }

    public static class DeviceType {
        public const string CashDrawer = "CashDrawer";
        public const string PosPrinter = "PosPrinter";
        public const string LineDisplay = "LineDisplay";
    }

    public class DeviceInfo {
        public DeviceInfo(string type, string logicalName) {
            Type = type;
            LogicalNames = new[] { logicalName };
        }

        public string Type { get; }
        public string[] LogicalNames { get; }
    }

    public class DeviceCollection : List<DeviceInfo> {
        public DeviceCollection(IEnumerable<DeviceInfo> devices) : base(devices) { }
    }
}
