/*
 * Fetches search suggestions for typed text from the API service, using the improved-search
 * autocomplete or the paged autocomplete depending on an organization flag. Each call cancels the
 * previous request through a shared CancellationTokenSource. It keeps only History suggestions
 * from the result and adds a search command for non-empty text. Cancellation and other failures
 * return an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox
{
    /// <summary>
    /// Provides suggestions for a given text.
    /// </summary>
    public class SearchSuggestionProvider : ISuggestionProvider
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;

        /// <summary>
        /// Shared across calls so that a new request can cancel the one before it; it is replaced
        /// on every call.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The parameterless constructor gets the service from ViewModelLocator; the other
        /// constructor accepts it directly.
        /// </summary>
        public SearchSuggestionProvider()
        {
            _lannoliaApiLogicService = ViewModelLocator.LannoliaApiLogicService;
        }

        public SearchSuggestionProvider(ILannoliaApiLogicService lannoliaApiLogicService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
        }

        public async Task<List<Suggestion>> GetSuggestions(string searchedText)
        {
            try
            {
                const int pageNumber = 0;
                const int pageSize = 3;

                // The previous token is canceled before it is replaced, so an earlier call that is
                // still waiting sees a canceled token. If that surfaces as TaskCanceledException,
                // the earlier call returns an empty list.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _cancellationTokenSource.Token;

                List<Suggestion> autocompleteSuggestionList;

                // The organization model is fetched on every call, before either search starts.
                if ((await _lannoliaApiLogicService.GetOrganizationModelAsync()).SearchV3Enabled)
                {
                    autocompleteSuggestionList = await _lannoliaApiLogicService.GetAutocompleteResultsFromImprovedSearch(
                        searchedText,
                        cancellationToken);
                }
                else
                {
                    // Page 0 with a page size of 3 asks for only the first three results.
                    autocompleteSuggestionList = await _lannoliaApiLogicService.Autocomplete(
                        searchedText,
                        cancellationToken,
                        new PagingParam((uint)pageNumber, (uint)pageSize));
                }

                // Only History entries are kept; every other suggestion type returned by either
                // autocomplete is dropped.
                var suggestionList =
                    autocompleteSuggestionList.Where(i => i.SuggestionType == SuggestionType.History).ToList();

                // Example: typing " deck " gives the history entries plus one SearchCommand entry.
                // Its display text puts the trimmed "deck" into Resources.SearchFor, and its
                // SearchText keeps the untrimmed input.
                if (searchedText.IsNotNullOrEmpty())
                {
                    suggestionList.Add(new Suggestion(string.Format(Resources.SearchFor, searchedText.Trim()) ?? string.Empty, SuggestionType.SearchCommand, searchedText));
                }

                return suggestionList;
            }
            catch (TaskCanceledException)
            {
                // Request was canceled
            }
            catch (Exception exception)
            {
                // All other failures are logged at Error level and, like a cancellation, fall
                // through to the empty list.
                ViewModelLocator.LoggerService.Log(exception, LogLevel.Error);
            }

            return new List<Suggestion>();
        }
    }
}
