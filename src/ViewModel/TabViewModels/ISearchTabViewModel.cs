/*
 * Extends the tab contract for the search tab. It adds a multi-combo-box view model, tag and
 * file-type lists, a Filter, SearchResults, and flags for popup, history, placeholder, filter and
 * navigation state. Two events report tab activation, with a bool, and filter changes. Operations
 * include an awaitable CreateSearchTask returning results for keywords, a filter and a page
 * number, void DoSearch and SearchForAssets, and task-returning loaders for autocomplete history
 * and tags.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    public interface ISearchTabViewModel : IBaseTabViewModel
    {
        IMultiComboBoxViewModel MultiComboBoxViewModel { get; }
        event EventHandler<bool> SearchTabActivation;

        bool IsSpinnerVisibleInTags { get; set; }
        List<CheckedItem> Tags { get; set; }
        List<CheckedItem> FileTypes { get; set; }
        Filter Filter { get; set; }

        bool ShouldClearFilters { get; set; }
        bool IsClearAllAction { get; set; }
        bool WasInsideSearchFolder { get; set; }
        int TabIndexBeforeSearch { get; set; }
        bool SearchPopupIsVisible { get; set; }
        bool SearchTabIsActive { get; set; }
        bool HistoryIsVisible { get; set; }
        bool NoHistoryMessageIsVisible { get; set; }
        bool IsFiltersPopupOpened { get; set; }
        bool ContentTagCategoriesEnabled { get; set; }
        bool SearchV3Enabled { get; set; }
        SearchResults SearchResults { get; set; }
        ObservableCollection<NodeIdTitleModel> PathNodesBeforeSearch { get; set; }
        string SearchText { get; set; }
        /// <summary>
        /// Typed as MvvmLight's RelayCommand rather than ICommand, unlike CloseErrorCommand in the
        /// base interface.
        /// </summary>
        RelayCommand CloseSearchPopupCommand { get; }
        bool IsBackButtonVisible { get; set; }
        bool IsEnterSearchQueryVisible { get; set; }
        string PreviousFolderId { get; set; }
        bool IsInsideFolder { get; set; }
        bool IsApplyingFilters { get; set; }
        bool PlaceholderIsVisible { get; set; }

        event EventHandler FilterChanged;

        void HandleSwitchFromSearch();
        Task LoadAutocompleteHistory();
        /// <summary>
        /// pageNumber defaults to 0 when omitted.
        /// </summary>
        Task<SearchResults> CreateSearchTask(string keywords, Filter filter, int pageNumber = 0);
        void HandleCancelSearchNavigation();
        void SetListOfAvailableFileTypes(OrganizationModel organizationModel);
        void DoSearch();
        void SearchForAssets();
        Task LoadMyTags();
    }
}
