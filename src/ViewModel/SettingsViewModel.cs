/*
 * Backs the settings panel. Each command either logs and opens a browser page, sends a message to
 * open a popup, toggles debug logging, signs out, or builds a feedback email. The feedback path
 * collects recent log files from the logger's folder. It also builds an environment report from
 * Outlook's COM add-in list, the version service, and registry reads for the .NET Framework and
 * VSTO runtime. Registry exceptions are sent to telemetry, rethrown, and caught in
 * GetEnvironmentInformation, so the report shows "Cannot detect" instead of failing the email.
 * Sign-out clears the stored language and resets the search filters on both the filter control and
 * the search tab.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using System.Collections.Generic;
using System.IO;
using Lannolia.OutlookDesktopAddIn.WpfControls;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class SettingsViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Key under HKLM whose subkeys starting with "v" are compared in
        /// GetNetFrameworkVersionInternal to find the newest framework.
        /// </summary>
        private const string InstalledVersionsRegKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
        /// <summary>
        /// The first path is tried first, and the Wow6432Node path is used only when the first key
        /// is absent.
        /// </summary>
        private const string VSTOx86RegistryKeyPath = "SOFTWARE\\Microsoft\\VSTO Runtime Setup\\v4R";
        private const string VSTOx64RegistryKeyPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VSTO Runtime Setup\\v4R";


        private readonly ILoggerService _loggerService;
        private readonly ITelemetryService _telemetryService;
        private readonly IBrowserService _browserService;
        private readonly IMailInteractionService _mailInteractionService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IAssemblyVersionService _assemblyVersionService;

        /// <summary>
        /// Starts false and is changed only by SwitchDebugModeCommand.
        /// </summary>
        public bool IsDebugModeEnabled { get; set; }
        public SettingsViewModel(ILoggerService loggerService, ITelemetryService telemetryService,
            ILannoliaApiLogicService lannoliaApiLogicService,
            IMailInteractionService mailInteractionService, IBrowserService browserService,
            IAssemblyVersionService assemblyVersionService)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _mailInteractionService = mailInteractionService;
            _browserService = browserService;
            _assemblyVersionService = assemblyVersionService;
                
            CheckForUpdatesCommand = new RelayCommand(CheckForUpdatesCommandExecuted);
            LaunchWebAppCommand = new RelayCommand(LaunchWebAppCommandExecuted);
            GetHelpCommand = new RelayCommand(GetHelpCommandExecuted);
            SendFeedbackCommand = new RelayCommand(SendFeedbackCommandExecuted);
            SignOutCommand = new RelayCommand(SignOutCommandExecuted);
            OpenNetworkSettingsCommand = new RelayCommand(ShowNetworkSettingsExecuted);
            ChangeLanguageCommand = new RelayCommand(ChangeLanguageCommandExecuted);
            SwitchDebugModeCommand = new RelayCommand(SwitchDebugModeExecuted);

            IsDebugModeEnabled = false;
        }

        /// <summary>
        /// Logs the transition at Info before switching. It then sets the logger to Debug when
        /// enabling or None when disabling, and writes a Debug-level line after the level change.
        /// </summary>
        private void SwitchDebugModeExecuted()
        {
            _loggerService.Log($"Debug mode: {IsDebugModeEnabled} -> {!IsDebugModeEnabled}", LogLevel.Info);
            IsDebugModeEnabled = !IsDebugModeEnabled;
            // Needed because IsDebugModeEnabled is a plain auto-property and raises no change
            // notification on its own.
            RaisePropertyChanged(nameof(IsDebugModeEnabled));
            _loggerService.ChangeLogLevel(IsDebugModeEnabled? LogLevel.Debug: LogLevel.None);
            _loggerService.Log("Debug mode switched", LogLevel.Debug);
        }

        public ICommand CheckForUpdatesCommand { get; }
        public ICommand LaunchWebAppCommand { get; }
        public ICommand GetHelpCommand { get; }
        public ICommand SendFeedbackCommand { get; }
        public ICommand ChangeLanguageCommand { get; }
        public ICommand OpenNetworkSettingsCommand { get; }
        public ICommand SwitchDebugModeCommand { get; }
        public ICommand SignOutCommand { get; }

        
        private void CheckForUpdatesCommandExecuted()
        {
            _loggerService.Log("Check for updates command executing", LogLevel.Info);
            Messenger.Default.Send(new OpenCheckForUpdatesPopup());
        }

        private void LaunchWebAppCommandExecuted()
        {
            _loggerService.Log("Launch web application command executing", LogLevel.Info);
            // Builds the web app address by inserting the organization stored at sign-in as the
            // subdomain of a fixed host.
            var url = "https://" + _lannoliaApiLogicService.Organization + ".lannolia.biz/content";
            _browserService.OpenBrowser(url);
        }

        private void GetHelpCommandExecuted()
        {
            _loggerService.Log("Get help command executing", LogLevel.Info);
            _browserService.OpenBrowser("https://help.lannolia.com");
        }

        private void SendFeedbackCommandExecuted()
        {
            _loggerService.Log("Send feedback command executing", LogLevel.Info);
            // The body is a prompt, then two blank lines for the user's text, then the environment
            // report.
            var bodyBuilder = new StringBuilder();
            bodyBuilder.AppendLine("Please leave your feedback below.");
            bodyBuilder.AppendLine();
            bodyBuilder.AppendLine();
            bodyBuilder.Append(GetEnvironmentInformation());
            // The new email gets a fixed subject and support address and attaches up to five
            // recent log files.
            _mailInteractionService.OpenNewEmailWindow(new OpenNewEmailWindowArg
            {
                Subject = "Feedback - Lannolia Outlook Plugin",
                AddressTo = "support@lannolia.com",
                IncludeAttachments = true,
                AttachmentPaths = GetRecentLogFiles(_loggerService.LogFilePath, 5),
                Body = bodyBuilder.ToString()
            });
        }

        /// <summary>
        /// Looks in the current log file's folder for files named by day, starting today and going
        /// backwards. With count 5 it checks today and the four previous days and adds only files
        /// that exist, so it returns 0 to 5 paths, newest first. When the path has no directory
        /// part, the given path is returned alone without checking that it exists.
        /// </summary>
        private List<string> GetRecentLogFiles(string currentFilePath, int count = 5)
        {
            var recentLogFilePaths = new List<string>();

            var dirPath = Path.GetDirectoryName(currentFilePath);

            if (string.IsNullOrEmpty(dirPath))
            {
                recentLogFilePaths.Add(currentFilePath);
                return recentLogFilePaths;
            }

            for (int i = 0; i < count; i++)
            {
                // Offset i gives the day i days before today, formatted dd-MM-yy to match the log
                // file names.
                var date = DateTime.Today.AddDays(-i).ToString("dd-MM-yy");
                var fileName = "Lannolia.Outlook.Plugin." + date + ".txt";
                var path = Path.Combine(dirPath, fileName);

                if (File.Exists(path))
                {
                    recentLogFilePaths.Add(path);
                }
            }

            return recentLogFilePaths;
        }

        private void SignOutCommandExecuted()
        {
            _loggerService.Log("Logging out", LogLevel.Info);
            _lannoliaApiLogicService.LogOut();
            // An empty language value is saved and persisted, so the language choice is cleared
            // along with the session.
            Properties.Settings.Default.LannoliaLanguage = "";
            Properties.Settings.Default.Save();

            // Resets search in the current window. Navigation is cancelled, the filter control
            // gets a new Filter with its tag and type selections cleared, and the search tab gets
            // its own separate new Filter.
            ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.HandleCancelSearchNavigation();
            FiltersControl.Control.Filter = new Filter();
            FiltersControl.Control.TagList.ClearSelections();
            FiltersControl.Control.TypesComboBox.ClearSelections();
            ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.SearchTabViewModel.Filter = new Filter();
        }
        
        /// <summary>
        /// Creates an Outlook Application object to read the COM add-in list, then gathers versions
        /// from the version service and the registry. Add-in descriptions are quoted and
        /// comma-joined, for example 'A', 'B'.
        /// </summary>
        private string GetEnvironmentInformation()
        {
            var outlookApp = new Microsoft.Office.Interop.Outlook.Application();
            var outlookAddIns = outlookApp.COMAddIns;

            //convert to array instead of  IEnumerable<COMAddIn>, IEnumerable<string> - its important!
            var addIns = new COMAddIn[outlookAddIns.Count];

            // COMAddIns is enumerated once to fill the array by index, and the array length comes
            // from Count.
            var counter = 0;
            foreach (COMAddIn addIn in outlookAddIns)
            {
                addIns[counter++] = addIn;
            }
            
            var addInNames = string.Join(", ", addIns.Select(x => "'" + x.Description + "'").ToArray());

            var netVersion = string.Empty;
            var vstoVersion = string.Empty;
            // Both registry lookups share one try, so if the .NET lookup throws, the VSTO lookup
            // is skipped and both values print as "Cannot detect".
            try
            {
                netVersion = GetNetFrameworkVersion();
                vstoVersion = GetVstoVersion();
            }
            catch (Exception ex)
            {
                _loggerService.Log("Cannot detect .NET framework version installed on the machine.", LogLevel.Error);
                _loggerService.Log(ex, LogLevel.Error);
            }

            // An empty string is shown as "Cannot detect" as well; the lookups return one when a
            // key or value is missing or not recognized.
            var dotNetVersion = string.IsNullOrEmpty(netVersion) ? "Cannot detect" : netVersion;
            var vsto = string.IsNullOrEmpty(vstoVersion) ? "Cannot detect" : vstoVersion;

            var sb = new StringBuilder();

            sb.AppendLine($"Lannolia for Outlook version: '{_assemblyVersionService.GetCurrentVersion()}'");
            sb.AppendLine($"Outlook version: '{_assemblyVersionService.GetOutlookVersionName()} ({_assemblyVersionService.GetOutlookVersion()})'");
            sb.AppendLine($"OS version: '{_assemblyVersionService.GetOsName()} ({Environment.OSVersion})'");
            sb.AppendLine($"Device Information: '{_assemblyVersionService.GetModel()}'");
            sb.AppendLine($".NET framework version: " + dotNetVersion);
            sb.AppendLine($"VSTO version: " + vsto);
            // The stored organization is passed through GetOrganizationNameWithoutEnvironment
            // before it is written.
            sb.AppendLine($"Organization name: '{_lannoliaApiLogicService.Organization.GetOrganizationNameWithoutEnvironment()}'");
            sb.AppendLine("List of additional plugins installed: " + addInNames);
            return sb.ToString();
        }
        
        /// <summary>
        /// Records an action description with the exception in telemetry, then rethrows so
        /// GetEnvironmentInformation can fall back to "Cannot detect".
        /// </summary>
        private string GetNetFrameworkVersion()
        {
            try
            {
                return GetNetFrameworkVersionInternal();
            }
            catch(Exception ex)
            {
                var metadata = new ExceptionMetadata();
                metadata.AddAction("Retrieving exact .NET version from registry.");
                _telemetryService.Notify(ex, metadata);
                throw;
            }
        }

        private string GetNetFrameworkVersionInternal()
        {
            using var installedVersionsRegistryKey = GetLocalMachineRegistryKey(InstalledVersionsRegKeyPath);
            if (installedVersionsRegistryKey == null)
            {
                return "";
            }
            // Keeps only subkey names starting with "v", sorts them, and takes the last as the
            // newest. For example, v2.0.50727, v3.5, v4 and v4.0 sort with v4.0 last, which starts
            // with "v4" and is resolved through the v4\Full key. If v3.5 were last, the text
            // "v3.5" itself would be returned.
            var orderedSubKeyNames =
                installedVersionsRegistryKey.GetSubKeyNames()
                    .Where(x => x.StartsWith("v"))
                    .ToArray();
            Array.Sort(orderedSubKeyNames);
            var versionKey = orderedSubKeyNames.Last();

            if (versionKey.StartsWith("v4"))
            {
                return GetNetFramework4Version();
            }

            return versionKey;
        }

        /// <summary>
        /// Reads the Release value under v4\Full as an integer and checks thresholds from highest
        /// down, so the first match wins. For example, 380000 is below 393273 but at least 379893,
        /// which gives "4.5.2 or later". Values below 378389, or text that does not parse, give an
        /// empty string.
        /// </summary>
        private string GetNetFramework4Version()
        {
            using var net4RegistryKey = GetLocalMachineRegistryKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
            if (net4RegistryKey == null)
            {
                return "";
            }
            int releaseKey;
            var releaseValueParseRes = Int32.TryParse(net4RegistryKey.GetValue("Release").ToString(), out releaseKey);
            if (!releaseValueParseRes)
            {
                return "";
            }
            if (releaseKey >= 393273)
            {
                return "4.6 RC or later";
            }
            if ((releaseKey >= 379893))
            {
                return "4.5.2 or later";
            }
            if ((releaseKey >= 378675))
            {
                return "4.5.1 or later";
            }
            if ((releaseKey >= 378389))
            {
                return "4.5 or later";
            }

            return "";
        }

        private string GetVstoVersion()
        {
            try
            {
                return GetVstoVersionInternal();
            }
            catch (Exception ex)
            {
                var metadata = new ExceptionMetadata();
                metadata.AddAction("Retrieving VSTO version from registry");
                _telemetryService.Notify(ex, metadata);
                throw;
            }
        }

        /// <summary>
        /// Returns the Version value as text, or an empty string when neither key exists or the key
        /// has no Version value. The value names are checked first so ToString is never called on a
        /// missing value.
        /// </summary>
        private string GetVstoVersionInternal()
        {
            //assuming that outlook app is 32 bit since its compatible from 32 to 64
            using var vstoRegistryKey = GetLocalMachineRegistryKey(VSTOx86RegistryKeyPath) ?? GetLocalMachineRegistryKey(VSTOx64RegistryKeyPath);

            if (vstoRegistryKey == null)
            {
                return "";
            }

            var hasInformation = vstoRegistryKey.GetValueNames().ToList().Contains("Version");

            if (!hasInformation)
            {
                return "";
            }

            return vstoRegistryKey.GetValue("Version").ToString();
        }

        /// <summary>
        /// Opens the key read-only under HKLM and returns null when the path does not exist;
        /// callers dispose the key through using.
        /// </summary>
        private RegistryKey GetLocalMachineRegistryKey(string basePath)
        {
            return Registry.LocalMachine.OpenSubKey(basePath, false);
        }

        private void ShowNetworkSettingsExecuted()
        {
            Messenger.Default.Send(new OpenNetworkSettingsPopup());
        }
        
        private void ChangeLanguageCommandExecuted()
        {
            Messenger.Default.Send(new OpenLanguageSettingsPopup());
        }
    }
}
