/*
 * Removes the add-in's Outlook load-time records from the current user's registry.
 * CleanAddinLoadTimes builds paths under the Office key of the running Outlook major version. It
 * first deletes only this add-in's value from the shared AddInLoadTimes key, then clears every
 * value under the Addins key for both the current and the older add-in name. Each helper opens its
 * key writable, returns quietly when the key is absent, and closes the key when done.
 */
using Microsoft.Win32;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using System.Linq;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RegistryEditor
{
    public class AddinRegistryEditor
    {
        #region Private Methods

        /// <summary>
        /// Opens the path under HKEY_CURRENT_USER with write access; a missing key yields null,
        /// which both cleaners treat as nothing to do.
        /// </summary>
        private RegistryKey GetRegistryKey(string basePath)
        {
            // Get a registry key to read/write.
            return Registry.CurrentUser.OpenSubKey(basePath, true);
        }

        private void CleanAddinLoadTimeKey(string key)
        {
            using var regKey = GetRegistryKey(key);
            if (regKey == null)
            {
                return;
            }

            // GetValueNames returns an array, so deleting inside the loop does not disturb it;
            // subkeys and the key itself stay.
            var valueNames = regKey.GetValueNames();
            foreach (var valueName in valueNames)
            {
                regKey.DeleteValue(valueName);
            }
        }

        private void CleanAddinLoadTimeValue(string key, string valueName)
        {
            using var regKey = GetRegistryKey(key);
            if (regKey == null)
            {
                return;
            }
            var valueNames = regKey.GetValueNames().ToList();
            // DeleteValue throws when the name is absent, so the check comes first.
            if (!valueNames.Contains(valueName))
            {
                return;
            }

            regKey.DeleteValue(valueName);
        }

        #endregion Private Methods

        #region Public Methods

        public void CleanAddinLoadTimes()
        {
            var majorVersion = AssemblyHelper.GetOutlookMajorVersion(AssemblyHelper.GetOutlookVersion());
            var addinName = "Lannolia.OutlookDesktopAddIn";
            var oldAddinName = "LannoliaOutlookAddin";

            // If the helper returns 16, this becomes
            // Software\Microsoft\Office\16.0\Outlook\AddInLoadTimes.
            var addinLoadTimes = $@"Software\Microsoft\Office\{majorVersion}.0\Outlook\AddInLoadTimes";

            var addinKey = $@"Software\Microsoft\Office\{majorVersion}.0\Outlook\Addins\{addinName}";
            var addinKeyOld = $@"Software\Microsoft\Office\{majorVersion}.0\Outlook\Addins\{oldAddinName}";

            CleanAddinLoadTimeValue(addinLoadTimes, addinName);
            CleanAddinLoadTimeKey(addinKey);
            CleanAddinLoadTimeKey(addinKeyOld);
        }
        #endregion Public Methods


    }
}
