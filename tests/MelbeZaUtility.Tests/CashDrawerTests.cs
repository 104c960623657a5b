using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace MelbeZaUtility.Tests {
    public class CashDrawerTests : IDisposable {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "posdevices-" + Guid.NewGuid().ToString("N"));

        public CashDrawerTests() {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "CashDrawer Drawer1\n");
            Environment.SetEnvironmentVariable("POS_DEVICES", folder);
        }

        public void Dispose() {
            Environment.SetEnvironmentVariable("POS_DEVICES", null);
            Directory.Delete(folder, true);
        }

        private static void RunMain(params string[] args) {
            Type program = Assembly.Load("MelbeZaUtility").GetType("MelbeZa.Utility.Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void OpensTheDrawerOfTheGivenLogicalName() {
            RunMain("Drawer1");

            string[] record = File.ReadAllLines(Path.Combine(folder, "Drawer1.log"));
            Assert.Equal(new[] { "Open", "Claim 1000", "DeviceEnabled True", "OpenDrawer", "DeviceEnabled False", "Release", "Close" }, record);
        }

        [Fact]
        public void OpensNothingForAnUnknownName() {
            RunMain("NoSuchDrawer");

            Assert.Empty(Directory.GetFiles(folder, "*.log"));
        }
    }
}
