using System.Windows;

namespace MelbeZa.Helper
{
    // The helper of Utility that shows a view, kept apart while the views are not in the build.
    public partial class Utility
    {
        /// <summary>
        /// Creates a maximized overlay at 50% black, owned by the main window but not shown. It
        /// must run on the UI thread. On failure it returns null instead of a Task, so callers must
        /// check before awaiting.
        /// </summary>
        public static System.Threading.Tasks.Task<Window> GetLoadingWindow()
        {

            try {
                return System.Threading.Tasks.Task<Window>.FromResult( new Window()
                {
                    AllowsTransparency = true,
                    Background = BrushString("#7F000000"),
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowState = WindowState.Maximized,
                    WindowStyle = WindowStyle.None,
                    Content = new LoadingDialogView()
                });
            }
            catch
            {
                return null;
            }
        }
    }
}
