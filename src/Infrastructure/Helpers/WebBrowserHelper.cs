/*
 * Supports the embedded WebView2 browser in three ways. It reads script files from disk and
 * registers them to run in every new document. It reads the installed runtime's version string and
 * classifies its channel. When no runtime is found, it shows the install dialog on the UI thread.
 * The script path constants are relative to AssemblyDirectory, the add-in's folder, whatever the
 * process's current directory is.
 */
using GalaSoft.MvvmLight.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Lannolia.OutlookDesktopAddIn.Views;
using MessageBox = System.Windows.MessageBox;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public class WebBrowserHelper
    {
        public const string LannoliaNativePath = "./Resources/JS/lannolia_native.js";
        public const string LannoliaJSPath = "./Resources/JS/lannoliaJS.js";
        public const string PdfJsPath = "./Resources/JS/pdf.js";
        public const string PdfWorkerJsPath = "./Resources/JS/pdf.worker.js";
        public const string PdfHelperJsPath = "./Resources/JS/pdfHelper.js";
        /// <summary>
        /// Static, so the most recently shown dialog stays referenced after it closes.
        /// </summary>
        private static InstallWebView2Runtime InstallWebView2Runtime;

        public static string AssemblyDirectory
        {
            get 
            {
                // CodeBase is a file URI with escaped characters. Unescaping turns sequences such
                // as %20 back into spaces before the directory is taken.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// CoreWebView2 must already be initialized or it is null. The script runs in documents
        /// created after registration, not in the one already loaded.
        /// </summary>
        public static async Task InjectScript(WebView2 webView, string path)
        {
            var scriptAsset = File.ReadAllText(Path.Combine(AssemblyDirectory, path));
            await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(scriptAsset);
        }

        public static string GetWebView2Version()
        {
            try
            {
                // Null means no fixed browser folder, so the installed runtime is looked up. When
                // none is found the exception is swallowed and an empty string returned.
                return CoreWebView2Environment.GetAvailableBrowserVersionString(null);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static InstallType GetInstallType()
        {
            var installedVersion = GetWebView2Version();

            // The channel checks come first and are case-sensitive. A version string containing
            // "beta" gives EdgeChromiumBeta. Only a non-empty string with none of the tags is
            // WebView2, and an empty string means NotInstalled.
            if (installedVersion.Contains("dev"))
                return InstallType.EdgeChromiumDev;

            if (installedVersion.Contains("beta"))
                return InstallType.EdgeChromiumBeta;

            if (installedVersion.Contains("canary"))
                return InstallType.EdgeChromiumCanary;

            return !string.IsNullOrEmpty(installedVersion) ? InstallType.WebView2 : InstallType.NotInstalled;
        }

        public static bool ShowWarningIfWebView2RuntimeNotInstalled()
        {
            if (GetInstallType() == InstallType.NotInstalled)
            {
                // ShowDialog is modal, so Invoke blocks the caller until the dialog closes. If
                // UIDispatcher is null, nothing is shown but true is still returned.
                DispatcherHelper.UIDispatcher?.Invoke(() =>
                {
                    InstallWebView2Runtime = new InstallWebView2Runtime();
                    InstallWebView2Runtime.ShowDialog();
                });
                return true;
            }

            return false;
        }
    }
}
