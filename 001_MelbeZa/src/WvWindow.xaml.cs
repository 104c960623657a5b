/*
 * Hosts a WebView2 browser in its own window and opens the URL passed to the constructor. Browser
 * setup starts in the constructor and navigates once the WebView2 core is ready. Separately,
 * Window_Loaded keeps the control hidden for two seconds, then shows it and maximizes the window.
 * Failures in either async step appear as a message box, and custom title-bar handlers close,
 * minimize or toggle maximize.
 */
using Microsoft.Web.WebView2.Core;
using MelbeZa.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for WvWindow.xaml
    /// </summary>
    public partial class WvWindow : Window
    {
        public WvWindow(string url)
        {
            InitializeComponent();

            InitBrowser();

            ViewModel.WebViewModel viewmodel = new ViewModel.WebViewModel();
            // The URL is handed to the view model, which InitBrowser navigates to once the
            // browser is ready.
            viewmodel.TargetUrl = url;
            this.DataContext = viewmodel;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hide the web view first; it needs to wait a little bit in order to load the view
                webView.Visibility = Visibility.Hidden;
                // This is a fixed 2000 ms delay that is not tied to when browser setup or
                // navigation finishes.
                await Task.Delay(2000);

                webView.Visibility = Visibility.Visible;
                WindowState = System.Windows.WindowState.Maximized;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
        }

        private async void InitBrowser()
        {
            try
            {
                // Browser profile data is kept in a subfolder of the user's roaming
                // application-data folder, and the null browser folder lets WebView2 use the
                // installed runtime.
                var environment = await CoreWebView2Environment.CreateAsync(
                    null,
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MelbeZa_2",
                    null
                );

                await webView.EnsureCoreWebView2Async(environment);
                // This relies on DataContext already holding a WebViewModel, which the constructor
                // assigns only after InitBrowser returns at its first await; moving this read
                // above the awaits would find no view model.
                webView.CoreWebView2.Navigate(((ViewModel.WebViewModel)DataContext).TargetUrl);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
        }

        private void OnCloseWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void OnMinimizeWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeWindow(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles the window between maximized and normal.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }
    }
}
