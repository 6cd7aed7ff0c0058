/*
 * Code-behind for a CRM record picker: typing in the search box scrolls the results to the top and
 * passes the query to the view model, and a row can be chosen by its checkbox, its radio button or
 * a click anywhere on it. The view model's IsRadioButtonVisible flag picks single- or multi-select
 * mode, and each handler checks it so that only the visible control's events reach the view model.
 */
using System.Windows;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel.Crm;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Controls;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class CrmControl : UserControl, TabControls.IListBoxHost
    {
        public CrmObjectsBaseViewModel ViewModel => DataContext as CrmObjectsBaseViewModel;

        public CrmControl()
        {
            InitializeComponent();
        }

        public void ScrollToTheTop()
        {
            // Bring-into-view suppression is lifted only while scrolling and is then restored.
            SearchResults.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;
            SearchResults.ScrollToTop();
            SearchResults.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
        }

        private void ClosePopup(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ViewModel.CancelAndClose();
        }

        private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the list from scrolling to a row when it is
            // clicked or focused.
            e.Handled = true;
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.Invoke(ScrollToTheTop);
            ViewModel.SearchTextChanged(SearchText?.Text);
        }

        private void OnCheckboxToggled(object sender, RoutedEventArgs e)
        {
            // Both controls are bound to IsSelected, so the collapsed checkbox still fires in
            // radio mode, and that case is dropped here.
            if (!((sender as CheckBox)?.DataContext is CrmCheckedModel checkedItem) || ViewModel.IsRadioButtonVisible) { return; }
            ViewModel.UpdateFooterText();
            
            if (checkedItem.IsSelected)
                ViewModel.ApplyRuleset(checkedItem);
            else
                ViewModel.ErrorMessage = null;
        }

        private void OnRadioButtonSelected(object sender, RoutedEventArgs e)
        {
            if (!((sender as RadioButton)?.DataContext is CrmCheckedModel checkedItem) || !ViewModel.IsRadioButtonVisible) { return; }

            if (checkedItem.IsSelected)
                ViewModel.ApplyRuleset(checkedItem);
        }

        private void ToggleItem(object sender, MouseButtonEventArgs e)
        {
            if (!((sender as Grid)?.DataContext is CrmCheckedModel checkedItem)) { return; }

            // In radio mode, a click on the selected row leaves it selected, so the single choice
            // can't be cleared by clicking. Otherwise the click flips the row.
            if (ViewModel.IsRadioButtonVisible && checkedItem.IsSelected)
                checkedItem.IsSelected = checkedItem.IsSelected;
            else
                checkedItem.IsSelected = !checkedItem.IsSelected;
        }
    }
}
