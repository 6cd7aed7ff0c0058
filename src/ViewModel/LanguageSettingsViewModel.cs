/*
 * Backs a language picker. GetLanguages builds Languages from the language service's supported
 * cultures and flags the one matching the current selection. SelectLanguage keeps at most one
 * entry in that list flagged, and SaveSettings persists the flagged entry's code to the
 * application settings. GetLanguages has to run before the other two, since both iterate
 * Languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class LanguageSettingsViewModel : ViewModelBase
    {
        private readonly ILoggerService _logger;
        private readonly ILanguageService _languageService;
        private LannoliaLanguage _selectedLanguage;
        
        /// <summary>
        /// Leaves both services unset, so GetLanguages and SaveSettings need an instance built with
        /// the other constructor.
        /// </summary>
        public LanguageSettingsViewModel()
        {
        }

        public LanguageSettingsViewModel(ILoggerService logger, ILanguageService languageService)
        {
            _logger = logger;
            _languageService = languageService;
        }

        public List<LannoliaLanguage> Languages { get; set; }
        
        public LannoliaLanguage SelectedLanguage
        {
            get { return _selectedLanguage; }
            set { Set(ref _selectedLanguage, value); }
        }

        public void SelectLanguage(LannoliaLanguage selectedLanguage)
        {
            // Clearing every flag first leaves only the passed item selected, which SaveSettings
            // relies on when it takes the first flagged entry.
            foreach (var language in Languages)
            {
                language.IsSelected = false;
            }

            selectedLanguage.IsSelected = true;

            SelectedLanguage = selectedLanguage; 
        }

        public bool SaveSettings()
        {
            try
            {
                var selectedLanguage = Languages.FirstOrDefault(l => l.IsSelected);
                // With no flagged entry the stored code falls back to "en".
                Settings.Default.SelectedLanguage = selectedLanguage?.Code ?? "en";
                Settings.Default.Save();

                _logger.Log($"Changed language to {Settings.Default.SelectedLanguage}", LogLevel.Info);

                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false instead of being thrown.
                _logger.Log("Error while saving language settings", e, LogLevel.Error);
                return false;
            }
        }

        public List<LannoliaLanguage> GetLanguages()
        {
            var selectedLanguage = _languageService.GetSelectedLanguage();

            // A supported culture matches on either the full name or the two-letter code, so a
            // selected culture "de-DE" flags supported entries named "de" and "de-DE" alike.
            var languages = _languageService.SupportedLanguages.Select(s => new LannoliaLanguage
            {
                Name = s.DisplayName,
                IsSelected = selectedLanguage.TwoLetterISOLanguageName == s.Name || selectedLanguage.Name == s.Name,
                Code = s.Name
            }).ToList();

            Languages = languages;
            // Stays null if no supported culture matched.
            SelectedLanguage = Languages.FirstOrDefault(l => l.IsSelected);

            return languages;
        }
    }
}
