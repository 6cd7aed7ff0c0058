/*
 * Holds the proxy choice shown in a settings view, keeps the three modes (default, manual, none)
 * exclusive, and reads and writes them to the executable's configuration. LoadSettings pulls
 * stored values through EncryptionHelper on the UI thread. SaveSettings checks that manual mode
 * has a URL, derives NoProxy from the other two flags, writes every value into appSettings and
 * then hands the configuration to EncryptionHelper.ProtectSection. ProxyUrlIsEmpty is the flag the
 * view can show when that URL check fails.
 */
using System.Configuration;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;

using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Security;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class NetworkSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when the object is built through the design-time constructor.
        /// </summary>
        private readonly ILoggerService _logger;
        private bool _proxyUseDefault;
        private bool _proxyUseManual;
        private string _proxyUrl;
        private string _proxyUserName;
        private SecureString _proxyPassword;
        private bool _noProxy;
        private bool _proxyUrlIsEmpty;

        public NetworkSettingsViewModel()
        {
            //Use for design time support
        }

        public NetworkSettingsViewModel(ILoggerService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Setting true clears the other two modes. Setting false changes nothing else, which also
        /// stops the setters from calling each other in a loop.
        /// </summary>
        public bool ProxyUseDefault
        {
            get { return _proxyUseDefault; }
            set
            {
                Set(ref _proxyUseDefault, value);
                if(!value)
                    return;
                ProxyUseManual = false;
                NoProxy = false;
            }
        }

        public bool ProxyUrlIsEmpty
        {
            get { return _proxyUrlIsEmpty; }
            set { Set(ref _proxyUrlIsEmpty, value); }
        }

        public bool ProxyUseManual
        {
            get { return _proxyUseManual; }
            set
            {
                Set(ref _proxyUseManual, value);
                if(!value)
                    return;
                ProxyUseDefault = false;
                NoProxy = false;
            }
        }

        public string ProxyUrl
        {
            get { return _proxyUrl; }
            set { Set(ref _proxyUrl, value); }
        }

        public string ProxyUserName
        {
            get { return _proxyUserName; }
            set { Set(ref _proxyUserName, value); }
        }

        public SecureString ProxyPassword
        {
            get { return _proxyPassword; }
            set { Set(ref _proxyPassword, value); }
        }

        /// <summary>
        /// Unlike the other two setters, this one clears the other modes before it stores its own
        /// field.
        /// </summary>
        public bool NoProxy
        {
            get { return _noProxy; }
            set
            {
                if (value)
                {
                    ProxyUseDefault = false;
                    ProxyUseManual = false;
                }
                Set(ref _noProxy, value);
            }
        }

        public bool SaveSettings()
        {
            try
            {
                _logger.Log("Saving proxy settings", LogLevel.Info);
                // Example: manual mode with an empty or null URL raises ProxyUrlIsEmpty and
                // returns false before anything is written.
                if(ProxyUseManual && ProxyUrl.IsNullOrEmpty())
                {
                    ProxyUrlIsEmpty = true;
                    _logger.Log("Proxy set to manual but url is missing", LogLevel.Info);
                    return false;
                }
                // Neither default nor manual means no proxy, so NoProxy is recomputed here rather
                // than taken from the view.
                if (!ProxyUseDefault && !ProxyUseManual)
                    NoProxy = true;
                else
                    NoProxy = false;
                ProxyUrlIsEmpty = false;
                // A missing key makes the indexer return null, and the resulting exception lands
                // in the catch, so the method returns false.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings["ProxyUseDefault"].Value = ProxyUseDefault.ToString();
                config.AppSettings.Settings["ProxyUseManual"].Value = ProxyUseManual.ToString();
                config.AppSettings.Settings["ProxyUrl"].Value = ProxyUrl;
                config.AppSettings.Settings["ProxyUsername"].Value = ProxyUserName;
                // The SecureString is converted to a plain string for storage before the section
                // is passed to ProtectSection.
                config.AppSettings.Settings["ProxyPassword"].Value =
                    Infrastructure.Helpers.SecureStringUtility.ToUnsecureString(ProxyPassword);
                config.Save(ConfigurationSaveMode.Modified);
                Infrastructure.Helpers.EncryptionHelper.ProtectSection(config);
                // Refreshing appSettings makes later ConfigurationManager.AppSettings reads see
                // the saved values instead of cached ones.
                ConfigurationManager.RefreshSection("appSettings");
                _logger.Log("Saved proxy settings successfully", LogLevel.Info);
                return true;
            }
            catch (Exception exc)
            {
                _logger.Log("Error while saving proxy settings", LogLevel.Info);
                _logger.Log(exc, LogLevel.Error);
                return false;
            }
        }

        public void LoadSettings()
        {
            // Invoke blocks until the body has run on the UI thread, so the change notifications
            // are raised there.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                var proxySettings = Infrastructure.Helpers.EncryptionHelper.GetProxySettings();
                // Assignment order matters: a later true mode clears an earlier one. If default
                // and manual were both stored as true, manual wins, and NoProxy set to false
                // leaves the others untouched.
                ProxyUseDefault = proxySettings.ProxyUseDefault;
                ProxyUseManual = proxySettings.ProxyUseManual;
                ProxyUrl = proxySettings.ProxyUrl;
                ProxyUserName = proxySettings.ProxyUserName;
                ProxyPassword = Infrastructure.Helpers.SecureStringUtility.ToSecureString(proxySettings.ProxyPassword);
                NoProxy = proxySettings.NoProxy;
            });
        }
    }
}
