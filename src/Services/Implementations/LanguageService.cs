/*
 * Chooses the add-in's UI culture and logs every input it considers. GetSelectedLanguage reads
 * Outlook's UI language, then GetCultureForUser tries each source in turn: an explicit choice
 * saved in settings, the Outlook culture, the thread's UI culture, and the stored
 * LannoliaLanguage. It returns the first one whose two-letter language appears in
 * SupportedLanguages, otherwise English. The explicit choice is returned without checking it
 * against the supported list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class LanguageService : ILanguageService
    {
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Thirteen cultures. Matching compares only two-letter ISO codes, so pt-PT matches the
        /// pt-BR entry and zh-TW matches zh-CN, and the caller's culture is returned rather than
        /// the list entry.
        /// </summary>
        public List<CultureInfo> SupportedLanguages { get; }

        public LanguageService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            SupportedLanguages = new List<CultureInfo>
            {
                new CultureInfo("en"),
                new CultureInfo("cs"),
                new CultureInfo("de"),
                new CultureInfo("es"),
                new CultureInfo("fr"),
                new CultureInfo("it"),
                new CultureInfo("ja"),
                new CultureInfo("ko"),
                new CultureInfo("pl"),
                new CultureInfo("pt-BR"),
                new CultureInfo("ru"),
                new CultureInfo("tr"),
                new CultureInfo("zh-CN")
            };
        }

        public CultureInfo GetSelectedLanguage()
        {
            var outlookCultureInfo = GetOutlookUICulture();
            _loggerService.Log($"System UI culture is {Thread.CurrentThread.CurrentUICulture.DisplayName}", LogLevel.Info);
            _loggerService.Log($"Outlook UI culture is {outlookCultureInfo.DisplayName}", LogLevel.Info);
            _loggerService.Log($"User Lannolia language is {Properties.Settings.Default.LannoliaLanguage}", LogLevel.Info);
            _loggerService.Log($"User selected language is {Properties.Settings.Default.SelectedLanguage}", LogLevel.Info);
            var selectedCultureInfo = GetCultureForUser(outlookCultureInfo, Properties.Settings.Default.LannoliaLanguage);
            _loggerService.Log($"Selected UI culture is {selectedCultureInfo.DisplayName}", LogLevel.Info);
            return selectedCultureInfo;
        }

        /// <summary>
        /// Virtual, so a subclass can override it; any failure to read Outlook's setting falls back
        /// to the thread's current UI culture.
        /// </summary>
        protected virtual CultureInfo GetOutlookUICulture()
        {
            try
            {
                // Office reports the UI language as a numeric language ID, which the
                // CultureInfo(int) constructor turns into a culture.
                return new CultureInfo(Globals.ThisAddIn.Application.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);
            }
            catch (Exception exc)
            {
                _loggerService.Log("Failed to get current UI culture for Outlook", exc, LogLevel.Error);
                return CultureInfo.CurrentUICulture;
            }
        }

        private CultureInfo GetCultureForUser(CultureInfo outlookCultureInfo, string userLanguage)
        {
            // A saved explicit choice takes priority over every other source; its name goes
            // straight to CultureInfo, so an unknown name throws CultureNotFoundException.
            if (Properties.Settings.Default.SelectedLanguage.IsNotNullOrEmpty())
            {
                _loggerService.Log($"Using language selected by user: {Properties.Settings.Default.SelectedLanguage}", LogLevel.Info);
                return new CultureInfo(Properties.Settings.Default.SelectedLanguage);
            }

            // The stored LannoliaLanguage is parsed here but is only the third choice, after the
            // Outlook and system cultures.
            var userCulture = new CultureInfo(userLanguage);

            if (SupportedLanguages.Any(c => c.TwoLetterISOLanguageName == outlookCultureInfo.TwoLetterISOLanguageName))
            {
                _loggerService.Log($"Setting language to Outlook culture: {outlookCultureInfo.Name}", LogLevel.Info);
                return outlookCultureInfo;
            }

            // CultureInfo.CurrentUICulture is the calling thread's UI culture, the same one logged
            // above as the system culture.
            if (SupportedLanguages.Any(c => c.TwoLetterISOLanguageName == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))
            {
                _loggerService.Log($"Setting language to system culture: {CultureInfo.CurrentUICulture.Name}", LogLevel.Info);
                return CultureInfo.CurrentUICulture;
            }

            if (SupportedLanguages.Any(c => c.TwoLetterISOLanguageName == userCulture.TwoLetterISOLanguageName))
            {
                _loggerService.Log($"Using Lannolia language: {userCulture.Name}", LogLevel.Info);
                return userCulture;
            }

            _loggerService.Log("Setting language to English as default", LogLevel.Info);
            // English is used when none of the three cultures shares a language with the supported
            // list.
            return new CultureInfo("en");
        }
    }
}
