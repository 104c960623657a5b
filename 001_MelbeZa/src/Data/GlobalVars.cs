/*
 * Builds the app's URLs from format templates. A fixed production flag picks production or staging
 * hosts, and whether a local server IP is given picks cloud or local-network paths. The base-URL
 * methods and the path methods make separate pieces, and both use the same null-or-empty IP test
 * so the two agree. Locale comes from settings, and anything other than "id" becomes "en".
 * Platform, version and OS strings are also exposed here.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MelbeZa.Data
{
    public class GlobalVars
    {
        static bool _isProduction = true;
        static string _apiUrl = "https://{0}.pos-vendor.example";
        static string _apiUrlPath = "pos/api/v2/{0}/{1}";
        /// <summary>
        /// Static initializers run in textual order, so _isProduction must stay declared above this
        /// field; otherwise IsProduction would still read false here and pick the staging host.
        /// </summary>
        static string _apiUrlV4 = IsProduction ? "https://api.pos-vendor.example/api/pos/v4/{0}" : "https://api-staging.pos-vendor.example/api/pos/v4/{0}";
        static string _apiUrlPathV4 = "{0}/{1}";
        static string _apiUrlLocalNetwork = "http://{0}";
        static string _apiUrlPathLocalCloud = "local/api/v2/{0}"; //let the temp local server services handle it
        static string _apiUrlPathLocalNetwork = "eldeza_local/public/api/{0}"; //laravel
        static string _webUrlPathLocalCloud = "local/{0}";
        static string _webUrlPathLocalNetwork = "eldeza_local/public/{0}";
        static string _attendanceUrl = IsProduction ? "https://dashboard.pos-vendor.example/attendance-mobile?sid={0}&uid={1}&token={2}&locale={3}&dev_id={4}" : "https://attendance-staging.pos-vendor.example/attendance-mobile?sid={0}&uid={1}&token={2}&locale={3}&dev_id={4}";



        /// <summary>
        /// Properties.Settings.Default.LangCode must be non-null, or Equals throws. "fr" gives
        /// "en"; "id" is returned unchanged.
        /// </summary>
        public static string GetLocale()
        {
            if (!Properties.Settings.Default.LangCode.Equals("id"))
            {
                return "en";
            }
            return Properties.Settings.Default.LangCode;
        }

        public static string GetApiUrl(string subdomain)
        {
            return string.Format(_apiUrl, subdomain);
        }

        public static string GetApiUrlV4(string subdomain)
        {
            return string.Format(_apiUrlV4, subdomain);
        }

        public static string GetApiUrlLocal(string subdomain, string ipLocalServer)
        {
            if ((ipLocalServer == null) || (ipLocalServer.Length == 0))
            {
                return string.Format(_apiUrl, subdomain);
            } else
            {
                return string.Format(_apiUrlLocalNetwork, ipLocalServer);
            }
        }

        /// <summary>
        /// With locale "en" and path "orders", this gives "pos/api/v2/en/orders".
        /// </summary>
        public static string GetApiUrlPath(string path)
        {
            return string.Format(_apiUrlPath, GetLocale(), path);
        }

        /// <summary>
        /// The locale becomes the first path segment, e.g. "en/orders", which follows the subdomain
        /// segment of the V4 base.
        /// </summary>
        public static string GetApiUrlPathV4(string path)
        {
            return string.Format(_apiUrlPathV4, GetLocale(), path);
        }

        /// <summary>
        /// Only storeid, userid and key are placed into the sid, uid and token query values, on the
        /// production or staging attendance host.
        /// </summary>
        public static string GetAttendanceUrl(Int64 storeid, Int64 userid, String key, String locale, String deviceid)
        {
            return string.Format((IsProduction ? "https://attendance.pos-vendor.example/" : "https://attendance-staging.pos-vendor.example/") + "attendance-mobile?sid={0}&uid={1}&token={2}", storeid, userid, key);
        }

        /// <summary>
        /// With no IP, this gives "local/api/v2/x". With an IP, it gives
        /// "eldeza_local/public/api/x", matching the host chosen by GetApiUrlLocal.
        /// </summary>
        public static string GetApiUrlPathLocal(string ipLocalServer, string path)
        {
            if ((ipLocalServer == null) || (ipLocalServer.Length == 0))
            {
                return string.Format(_apiUrlPathLocalCloud, path);
            }
            else
            {
                return string.Format(_apiUrlPathLocalNetwork, path);
            }
        }

        /// <summary>
        /// Uses the same null-or-empty test as GetApiUrlPathLocal, giving "local/x" versus
        /// "eldeza_local/public/x".
        /// </summary>
        public static string GetWebUrlPathLocal(string ipLocalServer, string path)
        {
            if ((ipLocalServer == null) || (ipLocalServer.Length == 0))
            {
                return string.Format(_webUrlPathLocalCloud, path);
            }
            else
            {
                return string.Format(_webUrlPathLocalNetwork, path);
            }
        }

        /// <summary>
        /// Inserts the current locale as the first path segment, e.g. "/en/sign-up".
        /// </summary>
        public static string GetSignUpUrl()
        {
            return string.Format("http://www.pos-vendor.example/{0}/sign-up",
                    GetLocale());
        }

        public static string GetContactUs()
        {
            return string.Format("http://www.pos-vendor.example/{0}/contact-us",
                    GetLocale());
        }

        /// <summary>
        /// Returns an empty string in production, so appending it changes nothing there.
        /// </summary>
        public static string ServerStatus()
        {
            if (IsProduction)
            {
                return "";
            }
            else
            {
                return " - Staging";
            }
        }

        /// <summary>
        /// Judges by the assembly's install path, not the process bitness: any path containing
        /// "x86", such as "Program Files (x86)", yields "32bit".
        /// </summary>
        public static string AppPlatform()
        {
            if (!Application.ResourceAssembly.Location.Contains("x86"))
            {
                return "64bit";
            }
            else
            {
                return "32bit";
            }
        }

        public static string AppVersion()
        {
            return string.Format("{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        public static string OSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// Phone and message go into the query as given, e.g. "123" and "hi" give
        /// "...send/?phone=123&amp;text=hi".
        /// </summary>
        public static string WAUrl(string phone, string message)
        {
            return string.Format("https://api.whatsapp.com/send/?phone={0}&text={1}", phone, message);
        }

        /// <summary>
        /// _isProduction is private and is written only at its declaration in this class, so every
        /// environment choice is fixed when the class loads.
        /// </summary>
        public static bool IsProduction
        {
            get
            {
                return _isProduction;
            }
        }
    }
}
