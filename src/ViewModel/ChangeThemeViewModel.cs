/*
 * Keeps the list of selectable themes for the active mail window, chooses the initial theme and
 * stores the user's choice. InitializeThemes fetches themes from the API service and wraps each
 * one through the factory. It then picks a selection from the open showcase's theme id, then the
 * stored last theme id, then a default or master theme, and starts logo downloads without awaiting
 * them. SelectTheme updates the check flags and, through SaveTheme, stores the id locally and
 * writes it to an open showcase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class ChangeThemeViewModel : ViewModelBase, IChangeThemeViewModel
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ILoggerService _loggerService;
        private readonly ILannoliaDataRepository _lannoliaDataRepository;
        private readonly IMailInteractionService _mailInteractionService;
        private readonly IThemeViewModelFactory _themeViewModelFactory;
        private readonly ITabsControlViewModel _tabsControlViewModel;
        private ThemeViewModel _selectedTheme;
        private ObservableCollection<ThemeViewModel> _themes;

        public ChangeThemeViewModel(ITabsControlViewModel tabsControlViewModel,
            ILoggerService loggerService,
            ILannoliaApiLogicService lannoliaApiLogicService,
            ILannoliaDataRepository lannoliaDataRepository,
            IMailInteractionService mailInteractionService,
            IThemeViewModelFactory themeViewModelFactory)
        {
            _tabsControlViewModel = tabsControlViewModel;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _loggerService = loggerService;
            _lannoliaDataRepository = lannoliaDataRepository;
            _mailInteractionService = mailInteractionService;
            _themeViewModelFactory = themeViewModelFactory;
            Themes = new ObservableCollection<ThemeViewModel>();
        }

        public ObservableCollection<ThemeViewModel> Themes
        {
            get => _themes;
            set => Set(ref _themes, value);
        }

        public ThemeViewModel SelectedTheme
        {
            get => _selectedTheme;
            set => Set(ref _selectedTheme, value);
        }
        /// <summary>
        /// Read only between themes in LoadImagesForThemes, so cancelling stops further logo loads
        /// from starting but does not affect ones already running.
        /// </summary>
        public CancellationToken Token { get; set; }

        public async Task InitializeThemes()
        {
            var allThemes = await _lannoliaApiLogicService.GetThemes();
            LoadThemes(allThemes);
        }

        public void SelectTheme(string title)
        {
            // Reselecting the current title only refreshes SelectedTheme from Themes and re-checks
            // it, returning before SaveTheme, so nothing is stored.
            if (SelectedTheme != null && SelectedTheme.Title == title)
            {
                SelectedTheme = Themes.FirstOrDefault(i => i.Title == title);
                SelectedTheme.IsChecked = true;
                return;
            }

            // After this loop only themes whose title equals `title` are checked; an unknown title
            // leaves none checked and SelectedTheme null.
            foreach (ThemeViewModel theme in Themes)
            {
                if (theme.IsChecked && theme.Title != title) theme.IsChecked = false;

                if (theme.Title == title) theme.IsChecked = true;
            }

            SelectedTheme = Themes.FirstOrDefault(i => i.Title == title);
            // Runs even when SelectedTheme is null, in which case a null id is stored.
            SaveTheme();
        }

        public void SaveTheme()
        {
            // SaveSelectedTheme is async void, so this log line can be written before the showcase
            // update finishes, and failures there are not seen here.
            SaveSelectedTheme();
            if (SelectedTheme != null)
                _loggerService.Log($"Theme '{SelectedTheme.Theme.Title}' is applied", LogLevel.Info);
        }

        private void LoadThemes(List<ThemeModel> allThemes)
        {
            // A null list leaves Themes and SelectedTheme as they were.
            if (allThemes == null) return;
            var inspectorWrapper = _mailInteractionService.ActiveWindowInspectorWrapper;
            // Replacing the collection instance raises a change notification through Set, unlike
            // editing the existing one.
            Themes = new ObservableCollection<ThemeViewModel>(allThemes.Select(_themeViewModelFactory.Create));
            SetSelectedTheme(inspectorWrapper);

            if (SelectedTheme == null) return;
            // Looks the selection up again by title so the matching instance in the current list
            // is marked checked.
            var crossCheckSelectedTheme = Themes.FirstOrDefault(i => i.Title == SelectedTheme.Title);
            if (crossCheckSelectedTheme != null) crossCheckSelectedTheme.IsChecked = true;

            // Logos load only when a selection was found, and loading is fire-and-forget because
            // LoadImagesForThemes is async void.
            LoadImagesForThemes();
        }

        private void SetSelectedTheme(MailItemInspectorWrapper inspectorWrapper)
        {
            // An open showcase's theme id wins; if it matches no theme, SelectedTheme becomes null
            // and the fallbacks below are skipped.
            if (!string.IsNullOrWhiteSpace(inspectorWrapper?.CurrentShowcase.ThemeId))
            {
                SelectedTheme = Themes.FirstOrDefault(x => x.Theme.Id == inspectorWrapper.CurrentShowcase.ThemeId);
                return;
            }

            var lastThemeId = _lannoliaDataRepository.GetLastThemeId();
            var lastSelectedTheme = Themes.FirstOrDefault(x => x.Theme.Id == lastThemeId);

            // For example, with no stored id match, the first IsDefault theme is chosen, and only
            // if none exists the first IsMaster theme.
            SelectedTheme = lastSelectedTheme
                            ?? Themes.FirstOrDefault(x => x.Theme.IsDefault)
                            ?? Themes.FirstOrDefault(x => x.Theme.IsMaster);
        }

        private async void LoadImagesForThemes()
        {
            var tasks = new List<Task>();
            foreach (ThemeViewModel theme in Themes)
            {
                // Themes without a logo link get no download task.
                if (theme.Theme.LogoAssetDownloadLink == null) continue;
                if (Token.IsCancellationRequested) break;
                var task = LoadImageForTheme(theme);
                tasks.Add(task);
            }

            await Task.WhenAll(tasks.ToArray());
        }

        private async Task LoadImageForTheme(ThemeViewModel themeViewModel)
        {
            // The image must finish loading before UpdateImageSource refreshes the view model.
            await _lannoliaApiLogicService.LoadImage(themeViewModel.Theme.LogoAssetDownloadLink, null, null);
            themeViewModel.UpdateImageSource();
        }

        private async void SaveSelectedTheme()
        {
            // The local save happens first, whether or not a showcase is open.
            _lannoliaDataRepository.SaveLastThemeId(SelectedTheme?.Theme.Id);
            var inspectorWrapper = _mailInteractionService.ActiveWindowInspectorWrapper;
            // Only showcases with a non-empty Id are updated; the theme id is set on that showcase
            // object before it is sent.
            if (!string.IsNullOrEmpty(inspectorWrapper?.CurrentShowcase.Id))
            {
                inspectorWrapper.CurrentShowcase.ThemeId = SelectedTheme?.Theme.Id;
                await _lannoliaApiLogicService.UpdateShowcaseAsync(inspectorWrapper.CurrentShowcase);
            }
        }
    }
}
