/*
 * Adds paging to a channel-node tab: LoadNextPageCommand asks the subclass for page LastLoadedPage
 * + 1 until it reports the last page, and ResetPagings starts over. It also builds the
 * result-count and misspelling texts shown for search results.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions
{
    using GalaSoft.MvvmLight.CommandWpf;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
    using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
    using System;
    using System.Windows.Input;

    public abstract class PageableTabViewModel : BaseTabViewModel
    {
        private bool _isAllPagesLoaded;
        private string _searchResultText;
        private string _misspellingText;

        protected int LastLoadedPage { get; private set; }

        protected PageableTabViewModel()
        {
        }

        protected PageableTabViewModel(ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            ITelemetryService telemetryService)
            : base(lannoliaApiLogicService, selectionTrackingService, loggerService, performanceCounterService, telemetryService)
        {
            LoadNextPageCommand = new RelayCommand(LoadNextPageCommandExecuted, LoadNextPageCommandCanExecute);
        }

        public ICommand LoadNextPageCommand { get; }

        public bool IsAllPagesLoaded
        {
            get
            {
                return _isAllPagesLoaded;
            }
            set
            {
                Set(ref _isAllPagesLoaded, value);
            }
        }

        public string SearchResultText
        {
            get
            {
                return _searchResultText;
            }
            private set
            {
                Set(ref _searchResultText, value);
            }
        }

        public string MisspellingText
        {
            get { return _misspellingText; }
            private set { Set(ref _misspellingText, value); }
        }

        /// <summary>
        /// Call before a new query, so the next command run asks for page 1 and the command becomes
        /// executable again.
        /// </summary>
        public void ResetPagings()
        {
            LastLoadedPage = 0;
            IsAllPagesLoaded = false;
        }

        /// <summary>
        /// Does nothing when the results carry no node list, leaving the previous texts. A count of
        /// 1 takes the singular resources, and any other count, including 0, the plural. Example: 3
        /// results for " tax " give "3 ", then ResultsFor, then tax in quotes, trimmed.
        /// </summary>
        public void UpdateSearchText(SearchResults searchResults)
        {
            if (searchResults.ChannelNodeItemViewModels == null) return;

            var resultsCount = searchResults.SearchedItemsCount;

            var resultsText = $"{resultsCount} ";

            if (resultsCount != 1)
            {
                resultsText += searchResults.SearchedQuery.IsNullOrEmpty() ?
                    Properties.Resources.Results :
                    $"{Properties.Resources.ResultsFor} \"{searchResults.SearchedQuery.Trim()}\"";
            }
            else
            {
                resultsText += searchResults.SearchedQuery.IsNullOrEmpty() ?
                    Properties.Resources.Result :
                    $"{Properties.Resources.ResultFor} \"{searchResults.SearchedQuery.Trim()}\"";
            }

            SearchResultText = resultsText;
            // Set even without an alternative query; string.Format inserts an empty string for a
            // null argument.
            MisspellingText = string.Format(Properties.Resources.MisspellingText, searchResults.AlternativeQuery);
        }

        /// <summary>
        /// Always uses the plural resource, even for 1, and clears the misspelling hint.
        /// </summary>
        public void UpdateSearchText(int results)
        {
            SearchResultText = $"{results} {Properties.Resources.Results}";
            MisspellingText = string.Empty;
        }

        /// <summary>
        /// Returns true when the page just loaded was the last one; the result becomes
        /// IsAllPagesLoaded and disables the command.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<bool> DoLoadNextPageCommandExecuted(int pageNumber);

        private bool LoadNextPageCommandCanExecute()
        {
            return IsAllPagesLoaded == false;
        }

        /// <summary>
        /// async void handler: the page number is bumped before the await, so a second run before
        /// the first finishes requests the following page at the same time. An exception from the
        /// subclass leaves LastLoadedPage already advanced.
        /// </summary>
        private async void LoadNextPageCommandExecuted()
        {
            LastLoadedPage++;
            IsAllPagesLoaded = await DoLoadNextPageCommandExecuted(LastLoadedPage);
        }
    }
}
