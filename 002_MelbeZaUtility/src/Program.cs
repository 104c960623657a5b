/*
 * Pops open a cash drawer named by the first command-line argument, using POS for .NET to look it
 * up and create its control, then open, claim, enable, trigger, disable, release and close it in
 * turn.
 */
using Microsoft.PointOfService;
using System;

namespace MelbeZa.Utility {
    internal class Program {
        private static void Main(string[] args) {
            Console.Write("CashDrawer Try Open");
            // With no argument, only the prompt text is written and the program ends.
            if (args != null && args.Length > 0) {
                string logicalName = args[0];

                PosExplorer posExplorer = new PosExplorer();
                // GetDevice gives null when no cash drawer has this logical name, so nothing more
                // happens.
                DeviceInfo deviceInfo = posExplorer.GetDevice(DeviceType.CashDrawer, logicalName);

                if (deviceInfo != null) {
                    CashDrawer cashDrawer = (CashDrawer)posExplorer.CreateInstance(deviceInfo);
                    // OpenDrawer needs the control opened, claimed (waiting up to 1000 ms) and
                    // enabled first; the last steps undo these in reverse order.
                    try {

                        // 1. Open
                        cashDrawer.Open();

                        // 2.Claim
                        cashDrawer.Claim(1000);

                        // 3.DevicdEnabled
                        cashDrawer.DeviceEnabled = true;

                        // 4.Invoke Cash Drawer
                        cashDrawer.OpenDrawer();

                        // 5.Disable the Device.
                        cashDrawer.DeviceEnabled = false;

                        // 6.Release the Device.
                        cashDrawer.Release();

                        // 7.Close the Device.
                        cashDrawer.Close();

                    } catch (PosControlException ex) {
                        if (cashDrawer != null) {
                            // Close is skipped when the failure left the control already closed.
                            if (cashDrawer.State != ControlState.Closed) {
                                cashDrawer.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}
