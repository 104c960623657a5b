/*
 * Static helpers that send a message to Bugsnag's WPF client at error, warning or info severity,
 * wrapping the text in an ArgumentException so the notifier is given an exception object.
 */
using System;
using Bugsnag;
using Bugsnag.Clients;

namespace MelbeZa.Helper
{
    public class BugsnagWPF
    {
        public static void NotifyError(string error)
        {
            Bugsnag.Clients.WPFClient.Notify(new ArgumentException(error), Severity.Error);
        }

        public static void NotifyWarning(string warning)
        {
            Bugsnag.Clients.WPFClient.Notify(new ArgumentException(warning), Severity.Warning);
        }

        public static void NotifyInfo(string info)
        {
            Bugsnag.Clients.WPFClient.Notify(new ArgumentException(info), Severity.Info);
        }
    }
}
