/*
 * Declares the contract shared by the CRM object pickers. It covers events raised to the host,
 * search and selection state for binding, apply and cancel commands, and operations that
 * initialize, open, search, apply and close the popup. ICrmPersonsViewModel and
 * ICrmRelatedObjectsViewModel both extend it, so code written against it can drive either picker.
 * The interface fixes no call order between Initialize, OpenPopup and Cleanup.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public interface ICrmObjectsBaseViewModel
    {

        /// <summary>
        /// Carries a ResponseEventArgs payload, whereas TokenExpired uses the plain EventHandler
        /// and sends no data.
        /// </summary>
        event EventHandler<ResponseEventArgs> ApplyRules;
        event EventHandler TokenExpired;

        List<CrmObjectType> ObjectTypes { get; set; }

        string SearchPlaceholderText { get; set; }
        string SearchText { get; set; }
        string FieldLabel { get; set; }
        string SelectionText { get; set; }

        int SelectedItemsCount { get; }

        bool IsErrorMessageVisible { get; set; }
        bool IsCrmPopupVisible { get; set; }
        bool ApplyManually { get; set; }
        bool IsSearchPerformed { get; set; }

        ErrorMessage ErrorMessage { get; set; }
        ObservableCollection<CrmCheckedModel> CrmObjects { get; set; }
        List<CrmCheckedModel> LastAppliedSelections { get; set; }

        ICommand ApplyCommand { get; set; }
        ICommand CancelCommand { get; set; }

        bool IsEditIconVisible { get; set; }
        bool IsFooterTextVisible { get; set; }
        string FooterHeight { get; }

        bool AreCrmObjectsEmpty { get; }

        void Initialize(CrmObjectRules crmObjectRules, string popupTitle);
        /// <summary>
        /// Both flags default to false, so a bare OpenPopup() call passes false for each.
        /// </summary>
        void OpenPopup(bool isRelatedToSelected = false, bool IsNoneSelected = false);
        void ApplyRuleset(CrmCheckedModel crmCheckedModel);
        /// <summary>
        /// Its (object, EventArgs) signature matches the EventHandler delegate, so it can be
        /// attached directly to an event.
        /// </summary>
        void DoSearchCall(object sender, EventArgs args);
        void UpdateSelectionText(ObservableCollection<CrmCheckedModel> crmObjects);
        void Cleanup();
        void CancelAndClose();
        /// <summary>
        /// Returns a Task so callers can await the search; it is the only asynchronous member of
        /// this interface.
        /// </summary>
        Task SearchByName();
        void Apply(ApplyCommandArgs applyCommandArgs);
        void UpdateFooterText();
        void RemoveUnselectedObjects();
    }
}
