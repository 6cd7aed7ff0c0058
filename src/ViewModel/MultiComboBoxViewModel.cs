/*
 * Holds the state of a multi-select tag picker whose items form a tree: Category nodes group child
 * items, and leaf items carry an Id and an IsSelected flag. GetNodesList captures the source items
 * into InitialList and builds NodeList from it through DeepCopy; CheckSomeItems and
 * BuildFilteredList also start from InitialList.DeepCopy(). TemporarySelections, keyed by Id,
 * carries selections across list rebuilds, and both the filtered and the unfiltered rebuild apply
 * it before the caller's selections. Selection marks items by Id and only ever sets flags.
 * IsButtonToggled is static and announced through a static event, so every instance shares one
 * toggle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class MultiComboBoxViewModel : ViewModelBase, IMultiComboBoxViewModel
    {
        private bool _isPopupOpened;
        private bool _isSearchBoxVisible;
        private bool _isTypesTextBlockVisible;
        private static bool _isButtonToggled;

        public MultiComboBoxViewModel()
        {
            NodeList = new List<CheckedItem>();
            InitialList = new List<CheckedItem>();
            TemporarySelections = new Dictionary<string, CheckedItem>();
        }
        /// <summary>
        /// A static property has no instance on which to raise PropertyChanged, so its changes are
        /// announced here with a null sender.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        public bool IsSearchBoxVisible
        {
            get { return _isSearchBoxVisible; }
            set { Set(ref _isSearchBoxVisible, value); }
        }
        public static bool IsButtonToggled
        {
            get { return _isButtonToggled; }
            set
            {
                _isButtonToggled = value;
                NotifyStaticPropertyChanged(nameof(IsButtonToggled));
            }
        }
        public bool IsPopupOpened
        {
            get { return _isPopupOpened; }
            set
            {
                // Opened fires before the field changes, and on every assignment of true, even
                // when the popup is already open.
                if (value)
                {
                    Opened?.Invoke(this, EventArgs.Empty);
                }
                Set(ref _isPopupOpened, value);
            }
        }
        public bool IsTypesTextBlockVisible
        {
            get { return _isTypesTextBlockVisible; }
            set { Set(ref _isTypesTextBlockVisible, value); }
        }
        public List<CheckedItem> NodeList { get; set; }
        public List<CheckedItem> InitialList { get; set; }
        public Dictionary<string, CheckedItem> TemporarySelections { get; set; }
        public event EventHandler Opened;

        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Recurses into categories and, for each selected leaf in selectedItems, flags every leaf
        /// with that Id in initialItems. It only sets flags and returns the list it was given.
        /// </summary>
        public List<CheckedItem> SelectTags(List<CheckedItem> initialItems, List<CheckedItem> selectedItems)
        {
            foreach (var selectedItem in selectedItems)
            {
                if (selectedItem.ItemType == ItemType.Category)
                {
                    SelectTags(initialItems, selectedItem.Items);
                }
                else if (selectedItem.IsSelected)
                {
                    SelectById(initialItems, selectedItem.Id);
                }
            }
            return initialItems;
        }

        public List<CheckedItem> GetSelectedItems()
        {
            // Groups the selected items from GetAllCheckedItems by Id and keeps the first of each
            // group, so two selected copies of "a" plus one "b" give a count of 2.
            return NodeList
                .GetAllCheckedItems()
                .Where(t => t.IsSelected)
                .GroupBy(t => t.Id)
                .Select(g => g.ToList().FirstOrDefault())
                .ToList();
        }

        public int GetSelectItemsCount()
        {
            return GetSelectedItems().Count;
        }

        public List<CheckedItem> GetNodesList(IEnumerable itemsSourceEnumerable)
        {
            // A null source returns an empty list and leaves InitialList and NodeList untouched.
            if (itemsSourceEnumerable is null)
            {
                return new List<CheckedItem>();
            }
            InitialList.Clear();
            foreach (var checkedItem in itemsSourceEnumerable)
            {
                // The as cast adds null for any element that is not a CheckedItem.
                InitialList.Add(checkedItem as CheckedItem);
            }
            NodeList = InitialList.DeepCopy();
            return InitialList;
        }

        public void SetSearchBoxAndPopupVisibility(bool value)
        {
            IsSearchBoxVisible = value;
            IsPopupOpened = value;
        }

        public void UncheckAllItems()
        {
            foreach (var checkedItem in NodeList.GetAllCheckedItems())
            {
                checkedItem.IsSelected = false;
            }
        }

        public void CheckSomeItems(List<CheckedItem> checkedItems)
        {
            // NodeList is rebuilt from InitialList before the given Ids are flagged; flagging
            // never clears anything.
            NodeList = InitialList.DeepCopy();
            foreach (var item in checkedItems)
            {
                SelectById(NodeList, item.Id);
            }
        }

        public void UpdateTagSelections()
        {
            // Records each selected item by Id, overwriting any earlier entry with the same Id.
            foreach (var item in NodeList.GetAllCheckedItems())
            {
                if (item.IsSelected)
                {
                    TemporarySelections[item.Id] = item;
                }
            }

            // Then drops entries whose stored item is no longer selected. ToList takes a snapshot
            // first, because removing from a Dictionary while enumerating it throws.
            foreach (var item in TemporarySelections.Where(t => !t.Value.IsSelected).ToList())
            {
                TemporarySelections.Remove(item.Key);
            }
        }

        public void OpenPopup()
        {
            IsButtonToggled = true;
        }

        public void ChangePopupVisibility()
        {
            IsButtonToggled = !IsButtonToggled;
        }

        public List<CheckedItem> BuildFilteredList(string searchText, List<CheckedItem> selectedItems)
        {
            var initialItems = InitialList?.DeepCopy();
            // Any non-empty search text takes the flat filtered path; null or empty text rebuilds
            // the category tree with selections applied.
            if (!string.IsNullOrEmpty(searchText))
            {
                return GetFilteredList(initialItems, selectedItems, searchText);
            }
            return GetListWithTagCategories(initialItems, selectedItems);
        }

        private List<CheckedItem> GetFilteredList(List<CheckedItem> initialItems, List<CheckedItem> selectedItems, string searchText)
        {
            var filteredItems = new List<CheckedItem>();
            var tags = FilterTags(initialItems, filteredItems, searchText);
            ApplySelectionsOnFilteredList(tags, selectedItems);
            return tags;
        }

        private List<CheckedItem> FilterTags(List<CheckedItem> items, List<CheckedItem> filteredItems, string searchText)
        {
            // Item names are lowered but searchText is not, so only lowercase search text can
            // match. Text equal to the lowered placeholder returns the list unfiltered.
            if (searchText == Resources.SearchOrSelectTags.ToLower())
            {
                return items;
            }
            if (items is null)
            {
                return filteredItems;
            }
            // Every recursion shares filteredItems, so matches from all levels land in one flat
            // list with no repeated Id. Searching "re" over categories holding "Red" and "Green"
            // returns both leaves, and each category's Items is set to that same shared list.
            foreach (var item in items)
            {
                if (item.ItemType == ItemType.Category)
                {
                    item.Items = FilterTags(item.Items, filteredItems, searchText);
                }
                else if (item.Name.ToLower().Contains(searchText)
                         && filteredItems.All(i => i.Id != item.Id))
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }

        private List<CheckedItem> GetListWithTagCategories(List<CheckedItem> initialItems, List<CheckedItem> selectedItems)
        {
            ApplySelections(initialItems, selectedItems);
            return initialItems;
        }

        private void ApplySelections(List<CheckedItem> results, IEnumerable<CheckedItem> selectedItems)
        {
            // Saved selections go first, then the caller's; both only set flags, so the result is
            // their union.
            foreach (var temporaryTag in TemporarySelections)
            {
                SelectById(results, temporaryTag.Key);
            }

            //Apply the current selections
            foreach (var selectedItem in selectedItems)
            {
                SelectById(results, selectedItem.Id);
            }
        }

        private void SelectById(List<CheckedItem> initialItems, string id)
        {
            foreach (var initialItem in initialItems)
            {
                // Walks into every category, so all leaves with the Id are flagged, not just the
                // first.
                if (initialItem.ItemType == ItemType.Category)
                {
                    SelectById(initialItem.Items, id);
                }
                else if (initialItem.Id == id)
                {
                    initialItem.IsSelected = true;
                }
            }
        }

        private void ApplySelectionsOnFilteredList(List<CheckedItem> results, IEnumerable<CheckedItem> selectedItems)
        {
            SelectByIdOnFilteredResults(TemporarySelections.Values.ToList(), results);

            //Apply the current selections            
            SelectByIdOnFilteredResults(selectedItems.ToList(), results);
        }

        private void SelectByIdOnFilteredResults(List<CheckedItem> selectedItems, List<CheckedItem> results)
        {
            foreach (var selectedItem in selectedItems)
            {
                // Ids absent from the flat filtered list are skipped; since FilterTags keeps one
                // item per Id, the first match is the only one.
                if (results.Any(i => i.Id == selectedItem.Id))
                {
                    results.FirstOrDefault(i => i.Id == selectedItem.Id).IsSelected = true;
                }
            }
        }
    }
}
