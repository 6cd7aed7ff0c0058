/*
 * Declares a view model for a multi-select combo box of CheckedItem entries. It keeps the full
 * node list, an initial list and pending selections keyed by string. It opens a popup with an
 * optional search box and offers operations to check, uncheck, count and filter items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface IMultiComboBoxViewModel
   {
      bool IsPopupOpened { get; set; }
      bool IsSearchBoxVisible { get; set; }
      bool IsTypesTextBlockVisible { get; set; }
      List<CheckedItem> NodeList { get; set; }
      List<CheckedItem> InitialList { get; set; }
      /// <summary>
      /// Keyed by string, so one key holds at most one pending CheckedItem.
      /// </summary>
      Dictionary<string, CheckedItem> TemporarySelections { get; set; }
      event EventHandler Opened;
      List<CheckedItem> SelectTags(List<CheckedItem> initialItems, List<CheckedItem> selectedItems);
      List<CheckedItem> GetSelectedItems();
      int GetSelectItemsCount();
      List<CheckedItem> GetNodesList(IEnumerable itemsSourceEnumerable);
      void SetSearchBoxAndPopupVisibility(bool value);
      void UncheckAllItems();
      void CheckSomeItems(List<CheckedItem> checkedItems);
      void UpdateTagSelections();
      void OpenPopup();
      void ChangePopupVisibility();
      /// <summary>
      /// Takes both the search text and the currently selected items when building the filtered
      /// list.
      /// </summary>
      List<CheckedItem> BuildFilteredList(string searchText, List<CheckedItem> selectedItems);
   }
}
