/*
 * Hosts a sign-in page in a WebView2 control inside a WPF window and watches its navigations to
 * decide when the login flow ends. The constructor starts WebView2 creation with a per-window
 * cache folder. Once the core is ready, the request filter, the navigation handlers and the first
 * navigation are set up. NavigationStarting looks for CRM callback URLs, redirects that carry a
 * code, and status paths, then closes the window or sends a SalesforceLoginException through the
 * MVVM Light messenger. On close the window broadcasts a reason in a
 * LoginFormAlreadyClosedMessage, disposes the browser and deletes the cache folder.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using System.IO;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        /// <summary>
        /// Generated once per window so that, when no folder is configured, each login window gets
        /// its own WebView2 data folder under the temp directory.
        /// </summary>
        private readonly System.Guid _cacheFolderGuid;
        public LoginViewModel ViewModel;
        /// <summary>
        /// Set by CloseForm before the window closes. Null means something else closed the window,
        /// and LoginViewClosed reports that as a cancelled login.
        /// </summary>
        private CloseLoginFormReason? _closeReason;
        /// <summary>
        /// When not null or empty, this is opened as the first page instead of the view model's
        /// authorization link.
        /// </summary>
        private readonly string _salesForceUri;
        /// <summary>
        /// Prefixes of the callback URLs for CRM login. A navigation that starts with either one
        /// ends the flow in CoreWebView2_NavigationStarting.
        /// </summary>
        private string CRMCallback;
        private string NewCRMCallback;

        /// <summary>
        /// Read several times: at environment creation, for logging and for cache deletion. The
        /// configured setting wins; otherwise the path includes _cacheFolderGuid, so every read
        /// within one window returns the same folder.
        /// </summary>
        private string LoginCacheFolderPath
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Default.LoginCacheFolderPath))
                {
                    return Path.Combine(Path.GetTempPath(), "LannoliaOutlookAddIn/Login", _cacheFolderGuid.ToString());
                }

                return Settings.Default.LoginCacheFolderPath;
            }
        }

        public LoginView(string organization, string salesForceUri, LoginViewModel loginViewModel)
        {
            // Must be assigned before InitializeWebView, which reads LoginCacheFolderPath and
            // therefore the GUID.
            _cacheFolderGuid = System.Guid.NewGuid();

            InitializeComponent();

            ViewModelLocator.LoggerService.Log($"Calling InitWebView", LogLevel.Info);
            InitializeWebView();

            // Invoke runs synchronously, so ViewModel is set before the constructor returns; the
            // WebView2 ready handler, which runs later, depends on it.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                DataContext = loginViewModel;
                ViewModel = loginViewModel;
            });
            _salesForceUri = salesForceUri;
            Loaded += LoginViewLoaded;
            Closed += LoginViewClosed;
            // For organization "acme", the two callbacks resolve to the api/crm/v1/callback and
            // webapp2/crm-auth/success paths on the acme subdomain.
            CRMCallback = $"https://{organization}.lannolia.biz/api/crm/v1/callback";
            NewCRMCallback = $"https://{organization}.lannolia.biz/webapp2/crm-auth/success";
            // Sets an empty cookie value for both organization hosts through the WPF cookie API.
            System.Windows.Application.SetCookie(new Uri($"https://{organization}.lannolia.biz"), string.Empty);
            System.Windows.Application.SetCookie(new Uri($"https://{organization}.lannolia.com"), string.Empty);
        }

        private void InitializeWebView()
        {
            ViewModelLocator.LoggerService.Log($"webview directory: {LoginCacheFolderPath}", LogLevel.Info);

            // Creation is asynchronous. The continuation is scheduled on the synchronization
            // context captured at this point, so webBrowser is touched on the UI thread when the
            // window is constructed there.
            var task = CoreWebView2Environment.CreateAsync(null, LoginCacheFolderPath, new CoreWebView2EnvironmentOptions(null, null, null)
            {
                AllowSingleSignOnUsingOSPrimaryAccount = true //supposedly required for AAD login
            });

            task.ContinueWith(t =>
                {
                    try
                    {
                        ViewModelLocator.LoggerService.Log($"webview - task continuation", LogLevel.Info);

                        // task.Result rethrows a creation failure wrapped in an
                        // AggregateException. The catch only logs it, so the window then shows no
                        // page.
                        var coreWebview2Environment = task.Result;

                        // Attached before EnsureCoreWebView2Async, so the handler is already in
                        // place when the completion event fires.
                        webBrowser.CoreWebView2InitializationCompleted += CoreWebView2_CoreWebView2Ready;
                        
                        ViewModelLocator.LoggerService.Log($"in webview TaskInitWebView", LogLevel.Info);
                        // Not awaited; completion is observed only through
                        // CoreWebView2InitializationCompleted.
                        webBrowser.EnsureCoreWebView2Async(coreWebview2Environment);
                    }
                    catch (System.Exception ex)
                    {
                        ViewModelLocator.LoggerService.Log($"exc: {JsonConvert.SerializeObject(ex)}", LogLevel.Info);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Runs once the WebView2 core exists. The filter and handlers are attached before
        /// Navigate, so the very first navigation is already watched and filtered.
        /// </summary>
        private void CoreWebView2_CoreWebView2Ready(object sender, EventArgs e)
        {
            ViewModelLocator.LoggerService.Log($"INIT Webview Finished", LogLevel.Info);
            ViewModel.StartLoadingPageEvent();
            webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;

            string authorizationUri = _salesForceUri.IsNotNullOrEmpty() ? _salesForceUri : ViewModel.GetAuthorizationLink();

            // Only requests that match these login patterns raise WebResourceRequested, in any
            // resource context.
            webBrowser.CoreWebView2.AddWebResourceRequestedFilter("*.lannolia.com/api/crm/v1/auth/login*", CoreWebView2WebResourceContext.All);
            webBrowser.CoreWebView2.AddWebResourceRequestedFilter("*.lannolia.biz/api/crm/v1/auth/login*", CoreWebView2WebResourceContext.All);
            
            webBrowser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            webBrowser.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webBrowser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            
            ViewModel.LoggerService.Log($"Start login flow. Navigate to {new Uri(authorizationUri).MaskSensitiveInfo()}", LogLevel.Info);
            webBrowser.CoreWebView2.Navigate(authorizationUri);
            ViewModel.HandleLoadedLoginPageEvent();
        }
        
        /// <summary>
        /// Adds the current session's bearer token to filtered requests whose host ends in one of
        /// the two organization domains. If there is no session or the token is empty, the request
        /// goes out unchanged.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var host = new Uri(e.Request.Uri).Host;
            if ((host.EndsWith(".lannolia.com") || host.EndsWith(".lannolia.biz")) && !string.IsNullOrEmpty(SessionRepository.CurrentSession?.AccessToken))
            {
                e.Request.Headers.SetHeader("Authorization", $"Bearer {SessionRepository.CurrentSession?.AccessToken}");
            }
        }

        /// <summary>
        /// Logs the loaded URL, refocuses the browser and closes the loading-page event opened by
        /// StartLoadingPageEvent.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var uri = new Uri(webBrowser.CoreWebView2.Source);

            // Only this masked log call is guarded; if it fails, the error goes to telemetry and
            // the error log and the handler carries on.
            try
            {
                ViewModel.LoggerService.Log($"Web browser redirected to {uri.MaskSensitiveInfo()}", LogLevel.Info);
            }
            catch (Exception exception)
            {
                ViewModel.TelemetryService.Notify(exception);
                ViewModel.LoggerService.Log(exception, LogLevel.Error);
            }

            ViewModel.LoggerService.Log($"Login flow. Loading of page {uri.MaskSensitiveInfo()} is completed", LogLevel.Info);

            SetFocusOnBrowser();
            await webBrowser.CoreWebView2.ExecuteScriptAsync("element.addEventListener('contextmenu', function(evt) { evt.preventDefault();}, false);");
            ViewModel.StopAndLogLoadingPageEvent();
        }
        
        /// <summary>
        /// Checks run in this order: the CRM callback (in CRM login mode only), then redirect
        /// handling, then the status path, then connectivity.
        /// </summary>
        private async void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                var eventUri = new Uri(e.Uri);

                ViewModel.LoggerService.Log($"Login flow. Navigating to {eventUri.MaskSensitiveInfo()}", LogLevel.Info);

                if (ViewModel.IsCrmLogin)
                {
                    // A "code" query value of "401" closes the form as cancelled and throws, and
                    // the catch below cancels the navigation and forwards the exception. Any other
                    // value, or no value, closes the form as approved.
                    if (e.Uri.StartsWith(CRMCallback) || e.Uri.StartsWith(NewCRMCallback))
                    {
                        var errorCode = e.Uri.GetQueryParam("code");
                        if (errorCode == "401")
                        {
                            CloseForm(CloseLoginFormReason.CancelLogin);
                            throw new SalesforceLoginException(SalesforceLoginStatus.LoginFailed, "Authentication failed");
                        }

                        CloseForm(CloseLoginFormReason.AccessApproved);

                        return;
                    }
                }

                // If any of the three view model checks passes, the URI goes to
                // CheckUriForCodeAndLogin. The path still goes through ProcessLoginStatus
                // afterwards.
                if (ViewModel.RedirectUriIsEmptyAndUriHasCode(e.Uri) || ViewModel.UriStartsWithRedirectUri(e.Uri) || ViewModel.RedirectUriSalesforce(e.Uri))
                {
                    await CheckUriForCodeAndLogin(eventUri);
                }

                ProcessLoginStatus(eventUri.AbsolutePath);

                // When there is no connection, the navigation is cancelled and the window closes
                // with NoInternetConnection.
                if (!PingHelper.IsInternetAvailable)
                {
                    e.Cancel = true;
                    CloseForm(CloseLoginFormReason.NoInternetConnection);
                }
            }
            catch (SalesforceLoginException ex)
            {
                // Login status errors are published to messenger subscribers. Any other exception
                // is only logged.
                e.Cancel = true;
                Messenger.Default.Send<SalesforceLoginException>(ex);
            }
            catch (System.Exception ex)
            {
                ViewModel.LoggerService.Log($"Navigation error. Uri: {e.Uri} {ex}", LogLevel.Info);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            SetFocusOnBrowser();
            base.OnActivated(e);
        }

        /// <summary>
        /// Takes the first enum value, in declaration order, whose description appears as a
        /// substring of the path. For example, a path containing LoginNoUser's description throws
        /// with that localized message. A match outside the four error cases clears the current
        /// main view model's error message, and no match does nothing.
        /// </summary>
        private static void ProcessLoginStatus(string absolutePath)
        {
            var loginResult = Enum.GetValues(typeof(SalesforceLoginStatus))
                                  .Cast<SalesforceLoginStatus>()
                                  .Select(n => new
                                  {
                                      Name = n.GetDescription(),
                                      EnumType = n
                                  })
                                  .ToList()
                                  .FirstOrDefault(i => absolutePath.Contains(i.Name));

            if (loginResult != null)
            {
                switch (loginResult.EnumType)
                {
                    case SalesforceLoginStatus.LoginNoUser:
                        throw new SalesforceLoginException(SalesforceLoginStatus.LoginNoUser, Properties.Resources.LoginSfNoUserError);
                    case SalesforceLoginStatus.LoginFailed:
                        throw new SalesforceLoginException(SalesforceLoginStatus.LoginFailed, Properties.Resources.LoginSfFailedError);
                    case SalesforceLoginStatus.LoginNoSfAccess:
                        throw new SalesforceLoginException(SalesforceLoginStatus.LoginNoSfAccess, Properties.Resources.LoginSfNoAccessError);
                    case SalesforceLoginStatus.LoginDifferentSfOrg:
                        throw new SalesforceLoginException(SalesforceLoginStatus.LoginDifferentSfOrg, Properties.Resources.LoginSfDifferentOrgError);
                    default:
                        ViewModelLocator.GetCurrentWindowMainViewModel().ErrorMessage = null;
                        break;
                }
            }
        }

        /// <summary>
        /// The reason is stored before Close is queued on the dispatcher, so LoginViewClosed can
        /// read it when the queued close runs.
        /// </summary>
        private void CloseForm(CloseLoginFormReason closeReason)
        {
            _closeReason = closeReason;
            DispatcherHelper.UIDispatcher.InvokeAsync(Close);
            ViewModel.IsSpinnerVisible = false;
            ViewModel.LoggerService.Log($"Login - CloseForm", LogLevel.Info);
        }

        private void LoginViewClosed(object sender, EventArgs eventArgs)
        {
            ViewModel.IsSpinnerVisible = false;
            // Defaults to CancelLogin, so any close that did not go through CloseForm is reported
            // as a cancellation.
            var loginFormCloseReason = CloseLoginFormReason.CancelLogin;
            if (_closeReason.HasValue)
            {
                loginFormCloseReason = _closeReason.Value;
            }

            Messenger.Default.Send(new LoginFormAlreadyClosedMessage
            {
                CloseReason = loginFormCloseReason
            });
            ViewModel.LoggerService.Log($"Login flow finished. Reason = {loginFormCloseReason}", LogLevel.Info);

            // The browser is disposed before the folder it was created with is deleted.
            // Subscribers have already been told the reason by this point.
            ViewModel.Cleanup();
            webBrowser.Dispose();
            PathHelper.DeleteCacheFolder(LoginCacheFolderPath);
        }

        private void LoginViewLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void SetFocusOnBrowser()
        {
            webBrowser.Focus();
        }

        /// <summary>
        /// Invoke&lt;Task&gt; returns the async lambda's task and that task is awaited, so
        /// exceptions from ViewModel.Login reach the catch. On success it clears the main view
        /// model's error for the current wrapper, selects the Channels tab and closes the form as
        /// approved.
        /// </summary>
        private async Task CheckUriForCodeAndLogin(Uri uri)
        {
            try
            {
                await DispatcherHelper.UIDispatcher.Invoke<Task>(async () =>
                {
                    ViewModel.IsSpinnerVisible = true;
                    await ViewModel.Login(uri);
                    var viewModel = ViewModelLocator.Resolve<MainViewModel>(Globals.ThisAddIn.GetOrCreateCurrentWrapper().Id);
                    viewModel.ErrorMessage = null;
                    viewModel.TabsControlViewModel.SelectedTabIndex = (int)LannoliaTab.Channels;
                    CloseForm(CloseLoginFormReason.AccessApproved);
                });
            }
            catch (Exception e)
            {
                ViewModel.LoggerService.Log($"CheckUriForCodeAndLogin error. Uri: {uri?.MaskSensitiveInfo()} {e}", LogLevel.Error);
                CloseForm(CloseLoginFormReason.AccessApproved);
            }
        }
    }
}
