/*
 * Window that shows an experience (template) channel in WebView2. ChannelTabViewModel sets its
 * DataContext to the IExperienceChannelViewerViewModel with the page address and the bearer token,
 * shows it modally and retries when BrowserWasOpenedSuccessfully stays false. The page scripts
 * (WebBrowserHelper.LannoliaNativePath and LannoliaJSPath) are registered before navigating; each
 * message the page posts through window.chrome.webview.postMessage is a LannoliaEvent
 * ({ "type": ..., "data": ... }, as an object or a JSON string) handed to HandleLannoliaJSEvent.
 * The view model's Close event closes the window.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.Experiences
{
    public partial class ExperienceChannelViewer : Window
    {
        /// <summary>
        /// OnLoaded reads the DataContext once, so the view model must be set before the window is
        /// shown.
        /// </summary>
        public ExperienceChannelViewer()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closed += OnClosed;
        }

        private IExperienceChannelViewerViewModel ViewModel => DataContext as IExperienceChannelViewerViewModel;

        /// <summary>
        /// Uses the configured folder when the setting is non-empty. Otherwise it uses
        /// LannoliaOutlookAddIn\Experiences under the user's temp path.
        /// </summary>
        private static string CacheFolderPath =>
            string.IsNullOrEmpty(Properties.Settings.Default.ExperienceCacheFolderPath)
                ? Path.Combine(Path.GetTempPath(), "LannoliaOutlookAddIn", "Experiences")
                : Properties.Settings.Default.ExperienceCacheFolderPath;

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Reset first, so any failure below leaves the flag false for the caller's retry
            // check.
            viewModel.BrowserWasOpenedSuccessfully = false;
            viewModel.IsSpinnerVisible = true;
            viewModel.Initialize();
            // Subscribed before the browser starts, so a close request during setup still closes
            // the window. OnClosed removes it.
            viewModel.Close += OnViewModelClose;

            try
            {
                // Passing null as the browser folder selects the installed WebView2 runtime. The
                // second argument is the user data folder, where the cache goes.
                var environment = await CoreWebView2Environment.CreateAsync(null, CacheFolderPath);
                await WebBrowser.EnsureCoreWebView2Async(environment);

                var core = WebBrowser.CoreWebView2;
                core.Settings.AreDevToolsEnabled = false;
                await WebBrowserHelper.InjectScript(WebBrowser, WebBrowserHelper.LannoliaNativePath);
                await WebBrowserHelper.InjectScript(WebBrowser, WebBrowserHelper.LannoliaJSPath);

                if (!string.IsNullOrEmpty(viewModel.OrganizationUrl))
                {
                    // Keeps only the scheme, host and port of the organization address and drops
                    // the path and query. The header hook then applies to every request on that
                    // origin.
                    var origin = new Uri(viewModel.OrganizationUrl).GetLeftPart(UriPartial.Authority);
                    core.AddWebResourceRequestedFilter(origin + "/*", CoreWebView2WebResourceContext.All);
                    core.WebResourceRequested += OnWebResourceRequested;
                }

                core.WebMessageReceived += OnWebMessageReceived;
                core.NavigationCompleted += OnNavigationCompleted;

                WebBrowser.Source = viewModel.BrowserSource;
                // True only means Source was assigned. A later navigation failure does not reset
                // it.
                viewModel.BrowserWasOpenedSuccessfully = true;
            }
            catch (Exception exception)
            {
                // Any failure in setup, such as no usable runtime, is logged and the window closes
                // with the flag still false.
                ViewModelLocator.LoggerService.Log(exception, LogLevel.Error);
                viewModel.IsSpinnerVisible = false;
                Close();
            }
        }

        private void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ViewModel?.Token))
            {
                // The Token is read on each request, so a changed token applies to later requests.
                // It is sent as the Authorization value exactly as held.
                e.Request.Headers.SetHeader("Authorization", ViewModel.Token);
            }
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Hides the spinner whether the navigation succeeded or failed, since IsSuccess is
                // not checked.
                ViewModel.IsSpinnerVisible = false;
            }
        }

        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string message;
            try
            {
                // This throws ArgumentException when the page posted a non-string value. The
                // object's JSON form is used instead, so both forms reach the same deserializer.
                message = e.TryGetWebMessageAsString();
            }
            catch (ArgumentException)
            {
                message = e.WebMessageAsJson;
            }

            try
            {
                var lannoliaEvent = JsonConvert.DeserializeObject<LannoliaEvent>(message);
                // Messages without a type are ignored. Malformed JSON is logged and dropped rather
                // than thrown.
                if (lannoliaEvent?.Type != null)
                {
                    ViewModel?.HandleLannoliaJSEvent(lannoliaEvent);
                }
            }
            catch (JsonException exception)
            {
                ViewModelLocator.LoggerService.Log(exception, LogLevel.Error);
            }
        }

        private void OnViewModelClose(object sender, EventArgs e)
        {
            // The view model may raise Close off the UI thread, so the call is marshalled to the
            // dispatcher. The IsLoaded check skips windows that are already unloaded.
            Dispatcher.Invoke(() =>
            {
                if (IsLoaded)
                {
                    Close();
                }
            });
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Unsubscribing means a later Close from the view model no longer reaches this
                // window.
                ViewModel.Close -= OnViewModelClose;
            }

            // Runs after a failed setup as well, since that path also ends in Close.
            WebBrowser.Dispose();
        }
    }
}
