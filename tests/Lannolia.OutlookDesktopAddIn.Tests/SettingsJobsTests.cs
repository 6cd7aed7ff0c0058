using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CommonServiceLocator;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// The Settings menu and the jobs around the pane: feedback, debug logging, updates, links, network settings,
    /// display language, the error banner and the performance log.
    /// </summary>
    [Collection("AddIn")]
    public class SettingsJobsTests
    {
        private readonly AddInFixture _fixture;

        public SettingsJobsTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Feedback opens a mail to support with the logs of the last five days and the version lines.</summary>
        [Fact]
        public void FeedbackMailCarriesTheRecentLogsAndVersionLines()
        {
            var logger = _fixture.Resolve<ILoggerService>();
            logger.Log("before feedback");
            var folder = Path.GetDirectoryName(logger.LogFilePath);
            foreach (var daysAgo in new[] { 4, 5 })
            {
                File.WriteAllText(Path.Combine(folder, "Lannolia.Outlook.Plugin." + DateTime.Today.AddDays(-daysAgo).ToString("dd-MM-yy") + ".txt"), "old");
            }

            _fixture.Resolve<ILannoliaApiLogicService>().Organization = AddInFixture.Organization;
            _fixture.Resolve<SettingsViewModel>().SendFeedbackCommand.Execute(null);

            var mail = _fixture.Host.ActiveMail;
            try
            {
                Assert.Equal("support@lannolia.com", mail.To);
                Assert.Equal("Feedback - Lannolia Outlook Plugin", mail.Subject);
                Assert.Contains($"Lannolia for Outlook version: '{_fixture.Resolve<IAssemblyVersionService>().GetCurrentVersion()}'", mail.Body);
                Assert.Contains("Outlook version: '", mail.Body);
                Assert.Contains("Organization name: 'acme'", mail.Body);
                Assert.Contains("List of additional plugins installed: 'Lannolia.OutlookDesktopAddIn'", mail.Body);
                var attached = mail.Attachments.Cast<Attachment>().Select(a => a.FileName).ToList();
                Assert.Equal(new[] { Path.GetFileName(logger.LogFilePath), "Lannolia.Outlook.Plugin." + DateTime.Today.AddDays(-4).ToString("dd-MM-yy") + ".txt" }, attached);
            }
            finally
            {
                _fixture.Host.ActiveWindow.CloseWindow(false);
            }
        }

        /// <summary>Debug mode makes MethodLogger log the calls of the intercepted services; switched off, the log goes back to Info.</summary>
        [Fact]
        public void DebugModeLogsServiceCallsUntilSwitchedOff()
        {
            var settings = _fixture.Resolve<SettingsViewModel>();
            var logger = _fixture.Resolve<ILoggerService>();
            var dateTime = _fixture.Resolve<IDateTimeService>();

            settings.SwitchDebugModeCommand.Execute(null);
            Assert.Equal(LogLevel.Debug, logger.LogLevel);
            var unused = dateTime.Now;
            Assert.Contains("DEBUG", File.ReadLines(logger.LogFilePath).Last(l => l.Contains("Calling " + typeof(IDateTimeService).FullName + ".get_Now")));

            settings.SwitchDebugModeCommand.Execute(null);
            Assert.Equal(LogLevel.Info, logger.LogLevel);
            var lines = File.ReadAllLines(logger.LogFilePath).Length;
            unused = dateTime.Now;
            logger.Log("after debug mode");
            var written = File.ReadAllLines(logger.LogFilePath).Skip(lines).ToList();
            Assert.DoesNotContain(written, l => l.Contains("Calling "));
            Assert.Contains(written, l => l.EndsWith(" - after debug mode"));
        }

        /// <summary>Check for updates reads the versions feed and offers the newer version's download in the browser.</summary>
        [Fact]
        public async Task CheckForUpdatesOffersTheNewerVersion()
        {
            var browser = new BrowserRecorder();
            using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance<IBrowserService>(browser)))
            {
                var check = (CheckForUpdatesViewModel)scope.Resolve<ICheckForUpdatesViewModel>();
                await check.CheckForUpdates();

                Assert.Equal(Resources.NewAddInVersionAvailable, check.PopupTitle);
                Assert.Equal(string.Format(Resources.Version, "1.4.0.0"), check.NewVersion);
                Assert.True(check.IsDownloadNowButtonVisible);
                Assert.False(check.IsDoneButtonVisible);
                check.DownloadTheNewVersion();
            }

            Assert.Equal(new[] { "https://releases.example/outlook-desktop-plugin/1.4.0.0/setup.exe" }, browser.Urls);

            // A feed whose current version is not among its versions gives no version: the spinner still stops.
            var versions = _fixture.Server.Store.Versions;
            versions["current"] = "1.5.0.0";
            try
            {
                using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope())
                {
                    var check = (CheckForUpdatesViewModel)scope.Resolve<ICheckForUpdatesViewModel>();
                    await Record.ExceptionAsync(check.CheckForUpdates);
                    Assert.False(check.IsSpinnerVisible);
                }
            }
            finally
            {
                versions["current"] = "1.4.0.0";
            }
        }

        /// <summary>The Settings menu's web app and help links open in the browser.</summary>
        [Fact]
        public void WebAppAndHelpLinksOpenInTheBrowser()
        {
            var browser = new BrowserRecorder();
            _fixture.Resolve<ILannoliaApiLogicService>().Organization = AddInFixture.Organization;
            using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance<IBrowserService>(browser)))
            {
                var settings = scope.Resolve<SettingsViewModel>();
                settings.LaunchWebAppCommand.Execute(null);
                settings.GetHelpCommand.Execute(null);
            }

            Assert.Equal(new[] { "https://acme.lannolia.biz/content", "https://help.lannolia.com" }, browser.Urls);
        }

        /// <summary>Proxy settings are saved encrypted, and every client HttpClientBuilder makes goes through them; a manual proxy needs its address; no proxy goes direct.</summary>
        [Fact]
        public void SavedProxySettingsAreTheOnesEveryClientUses()
        {
            // Under Mono, once System.Web has run (the sign-in does), the configuration system of the application
            // domain is System.Web's and no longer holds the tests' configuration: the job runs in a domain of its own.
            var configPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var original = File.ReadAllText(configPath);
            var domain = AppDomain.CreateDomain("Network settings", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var job = (NetworkSettingsJob)domain.CreateInstanceAndUnwrap(typeof(NetworkSettingsJob).Assembly.FullName, typeof(NetworkSettingsJob).FullName);
                Assert.Equal(
                    new[] { "manual without address saved: False, marked: True", "saved: True, in plain text: False", $"proxy: {_fixture.Server.Url} proxy-user proxy-secret", "answer: BadRequest", "no proxy, answered: False" },
                    job.Run(_fixture.Server.Url));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.WriteAllText(configPath, original);
            }
        }

        public sealed class NetworkSettingsJob : MarshalByRefObject
        {
            public string[] Run(string proxyUrl)
            {
                ViewModelLocator.Initialize(new FileLoggerService("Logs", typeof(NetworkSettingsJob)), new AssemblyVersionService());
                var network = ServiceLocator.Current.GetInstance<NetworkSettingsViewModel>();
                network.ProxyUseManual = true;
                var results = new List<string> { $"manual without address saved: {network.SaveSettings()}, marked: {network.ProxyUrlIsEmpty}" };

                network.ProxyUrl = proxyUrl;
                network.ProxyUserName = "proxy-user";
                network.ProxyPassword = "proxy-secret".ToSecureString();
                results.Add($"saved: {network.SaveSettings()}, in plain text: {File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Contains("proxy-user")}");

                var proxy = (WebProxy)HttpClientBuilder.CreateProxy();
                var credential = proxy.Credentials.GetCredential(proxy.Address, "Basic");
                results.Add($"proxy: {proxy.Address} {credential.UserName} {credential.Password}");

                // The host does not exist: an answer can only come from the proxy, the server replacement,
                // which refuses a host it does not serve.
                using (var client = HttpClientBuilder.CreateClient())
                using (var response = client.GetAsync("http://proxy-check.invalid/").Result)
                {
                    results.Add($"answer: {response.StatusCode}");
                }

                // With no proxy chosen the client goes direct, even where the system names a proxy (under Mono, http_proxy).
                network.NoProxy = true;
                network.SaveSettings();
                Environment.SetEnvironmentVariable("http_proxy", proxyUrl);
                using (var client = HttpClientBuilder.CreateClient())
                {
                    results.Add($"no proxy, answered: {client.GetAsync("http://proxy-check.invalid/").ContinueWith(t => t.Status == TaskStatus.RanToCompletion).Result}");
                }

                Environment.SetEnvironmentVariable("http_proxy", null);

                return results.ToArray();
            }
        }

        /// <summary>The language chosen in the organisation view's language settings is the UI culture from the next start on.</summary>
        [Fact]
        public void ChosenLanguageIsTheCultureAtTheNextStart()
        {
            var original = Thread.CurrentThread.CurrentUICulture;
            try
            {
                var languages = _fixture.Resolve<OrganizationViewModel>().LanguageSettingsViewModel;
                languages.GetLanguages();
                languages.SelectLanguage(languages.Languages.Single(l => l.Code == "de"));
                Assert.True(languages.SaveSettings());

                _fixture.Restart();

                Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("de", CultureInfo.DefaultThreadCurrentUICulture.Name);
                Assert.Equal("de", Resources.Culture.Name);
            }
            finally
            {
                Settings.Default.SelectedLanguage = string.Empty;
                Settings.Default.Save();
                Thread.CurrentThread.CurrentUICulture = original;
                CultureInfo.DefaultThreadCurrentUICulture = null;
                Resources.Culture = null;
            }
        }

        /// <summary>A performance event is written once to the performance log, under the machine's header lines.</summary>
        [Fact]
        public void PerformanceEventIsWrittenOnceToItsLogFile()
        {
            var counter = _fixture.Resolve<IPerformanceCounterService>();
            counter.StartEvent("Settings test event");
            counter.StopAndLogEvent("Settings test event");
            counter.LogEvent("Settings test event");

            // An event never started (or reset) can be removed.
            counter.RemoveEvent("Settings event never started");

            // One file per day and machine figures; a restart of the add-in may add one with other figures.
            var files = Directory.GetFiles(Path.Combine(PathHelper.GetAppDataLannoliaFolder(), "PerformanceCounter"), "Lannolia_*.txt");
            Assert.All(files, f => Assert.StartsWith("Outlook version: '", File.ReadLines(f).First()));
            Assert.Single(files.SelectMany(File.ReadLines), l => l.StartsWith("Event 'Settings test event' took ") && l.EndsWith(" ms"));
        }

        private sealed class BrowserRecorder : IBrowserService
        {
            public List<string> Urls { get; } = new List<string>();

            public void OpenBrowser(string url) => Urls.Add(url);
        }
    }
}
