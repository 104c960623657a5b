// Stand-in for the old Bugsnag 1.x WPF client (Bugsnag.Clients.WPFClient), which no registry serves: a plain
// stand-in that takes the reports and the user and sends nothing, since the project never starts a client with
// an API key. Severity comes from the served Bugsnag package.
using System;

namespace Bugsnag.Clients {
    public static class WPFClient {
        public static WPFClientConfig Config { get; } = new WPFClientConfig();

        public static void Notify(Exception error, Severity severity) {
        }
    }

    public sealed class WPFClientConfig {
        public void SetUser(string id, string email, string name) {
        }
    }
}

namespace Bugsnag.Models {
    // The code imports this namespace and uses nothing from it.
    internal static class NamespaceMarker {
    }
}
