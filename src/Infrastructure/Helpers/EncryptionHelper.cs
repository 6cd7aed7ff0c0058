/*
 * Reads proxy and install settings from the executable's appSettings section, and can encrypt that
 * section in place. Settings opens the configuration file again on every access, so each read sees
 * what is saved on disk. ProtectSection works on whatever Configuration object the caller passes
 * in and saves it.
 */
using System.Configuration;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public class EncryptionHelper
    {
        /// <summary>
        /// Each use reopens the exe configuration, so GetProxySettings loads the file five times. A
        /// missing key yields null from the indexer.
        /// </summary>
        public static KeyValueConfigurationCollection Settings => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;

        public static void ProtectSection(Configuration config)
        {
            ConfigurationSection section = config.GetSection("appSettings");
            // An already protected section is left alone, so repeat calls don't rewrite the file.
            // ForceSave makes Save write the section even when no value changed.
            if (section != null && !section.SectionInformation.IsProtected)
            {
                section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                section.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Full);
            }
        }

        public static ProxySettings GetProxySettings()
        {
            // A missing key throws on .Value. Convert.ToBoolean accepts only "true" or "false" in
            // any case, or null, which gives false.
            var proxySettings = new ProxySettings
            {
                ProxyUseDefault = System.Convert.ToBoolean(Settings["ProxyUseDefault"].Value),
                ProxyUseManual = System.Convert.ToBoolean(Settings["ProxyUseManual"].Value),
                ProxyUrl = Settings["ProxyUrl"].Value,
                ProxyUserName = Settings["ProxyUsername"].Value,
                ProxyPassword = Settings["ProxyPassword"].Value,
            };

            // Set only when both flags are false, e.g. false and false give NoProxy true.
            proxySettings.NoProxy = (!proxySettings.ProxyUseDefault) && (!proxySettings.ProxyUseManual);

            return proxySettings;
        }

        public static string GetInstallUsingSetting()
        {
            return Settings["InstalledUsing"]?.Value;
        }

        public static bool IsInstalledUsingExe()
        {
            // Compares exactly and case-sensitively with "exe". A missing setting gives false.
            return GetInstallUsingSetting()?.Equals("exe") ?? false;
        }
    }

    public class ProxySettings
    {
        public bool ProxyUseDefault { get; set; }
        public bool ProxyUseManual { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyUrl { get; set; }
        public bool NoProxy { get; set; }
        public string ProxyPassword { get; set; }
    }
}
