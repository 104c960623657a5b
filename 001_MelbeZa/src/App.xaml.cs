using MelbeZa.Data;
using MelbeZa.Model;
using MelbeZa.Properties;
using Newtonsoft.Json;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace MelbeZa
{
    /// <summary>
    /// The program's start: opens the local database, restores the session that sign-in saved,
    /// applies the saved culture, then shows SigninWindow, which goes on to MainWindow itself
    /// when a session was restored.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The culture is only read here, so a change in Settings takes effect on restart.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(Settings.Default.CultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            MelbeZa.Properties.Resources.Culture = culture;

            DataAccess.Instance.InitDB();

            if (!string.IsNullOrEmpty(Settings.Default.User) && !string.IsNullOrEmpty(Settings.Default.Store))
            {
                DataAccess.Instance.User = JsonConvert.DeserializeObject<User>(Settings.Default.User);
                DataAccess.Instance.Store = JsonConvert.DeserializeObject<Store>(Settings.Default.Store);
                DataAccess.Instance.Token = JsonConvert.DeserializeObject<UserToken>(Settings.Default.Token);
            }
            if (!string.IsNullOrEmpty(Settings.Default.Kiosk))
            {
                DataAccess.Instance.Kiosk = JsonConvert.DeserializeObject<Kiosk>(Settings.Default.Kiosk);
            }

            base.OnStartup(e);
        }
    }
}
