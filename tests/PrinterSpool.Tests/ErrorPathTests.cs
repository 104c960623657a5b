using Newtonsoft.Json.Linq;
using Xunit;

namespace PrinterSpool.Tests {
    /// <summary>Requests that PrinterSpool refuses: it answers with the resource's message and prints nothing.</summary>
    public class ErrorPathTests : IClassFixture<SpoolServer> {
        private readonly SpoolServer server;

        public ErrorPathTests(SpoolServer server) {
            this.server = server;
        }

        [Theory]
        [InlineData("token", "not-a-token", "Not authorized to access")]
        [InlineData("token", null, "Auth token undefined")]
        [InlineData("printer_destination", null, "Printer destination undefined")]
        public void RefusedRequestPrintsNothing(string field, string value, string message) {
            JObject order = SpoolServer.Order("Refused");
            order[field] = value;

            Assert.Equal(message, server.Post(order));
            Assert.Null(server.Printed("Refused"));
        }

        [Fact]
        public void UnknownOposPrinterIsNamedAndNothingIsPrinted() {
            JObject order = SpoolServer.Order("NoSuchPrinter");
            order["is_opos"] = true;
            order["is_receipt"] = true;

            Assert.Equal("Cannot connect to printer NoSuchPrinter", server.Post(order));
            Assert.Null(server.Recorded("NoSuchPrinter"));
        }
    }
}
