// Stand-in for the old Bugsnag 1.x WPF client (Bugsnag.Clients.WPFClient), which no registry serves.
// It hands each report on to the served Bugsnag package's Client, with the user that Config.SetUser names.
// Nothing is sent until Start is given the project's API key.
using System;
using User = Bugsnag.Payload.User;

namespace Bugsnag.Clients {
    public static class WPFClient {
        private static Client client;

        public static WPFClientConfig Config { get; } = new WPFClientConfig();

        public static void Start(string apiKey) {
            client = new Client(new Configuration(apiKey));
            client.BeforeNotify(report => {
                if (Config.User != null) report.Event.User = Config.User;
            });
        }

        public static void Notify(Exception error, Severity severity) {
            client?.Notify(error, severity);
        }
    }

    public sealed class WPFClientConfig {
        internal User User { get; private set; }

        public void SetUser(string id, string email, string name) {
            User = new User { Id = id, Email = email, Name = name };
        }
    }
}

namespace Bugsnag.Models {
    // The code imports this namespace and uses nothing from it.
    internal static class NamespaceMarker {
    }
}
