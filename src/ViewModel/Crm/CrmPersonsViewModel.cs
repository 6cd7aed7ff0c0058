/*
 * Backs the popup for choosing CRM person records, where a lead may not be combined with contacts
 * or with a selected related object. OpenPopup rebuilds CrmObjects from LastAppliedSelections,
 * stores the related-to and none flags passed in, and refreshes the footer. Every toggle goes
 * through ApplyRuleset, which either unselects a conflicting lead and raises an error or hands the
 * item to CrmRules. Searches merge server results with the current list, and ApplySuggestions
 * replaces LastAppliedSelections while keeping e-mail and account values already held for matching
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public class CrmPersonsViewModel : CrmObjectsBaseViewModel, ICrmPersonsViewModel
    {
        private readonly ICrmServiceWrapper _crmServiceWrapper;
        private string _footerText;
        private bool _isRelatedToSelected;
        private bool _isNoneSelected;

        public CrmPersonsViewModel() : base(null, null, null) { }

        public CrmPersonsViewModel(ICrmServiceWrapper crmServiceWrapper, ILoggerService loggerService, ICrmRules crmRules, IDraftsRepository draftsRepository) : base(crmRules, loggerService, draftsRepository)
        {
            _crmServiceWrapper = crmServiceWrapper;
        }

        public string FooterText
        {
            get => _footerText;
            set => Set(ref _footerText, value);
        }

        public void DisableRelatedObjects(List<CrmCheckedModel> relatedCheckedModels)
        {
            // Takes the type of the first entity in CrmObjects and lets CrmRules unselect related
            // items of the types it disables; an empty list gives a null type, and null is then
            // passed as the disabled list.
            var entityType = CrmObjects.GroupBy(p => p.Entity.Type).FirstOrDefault()?.Key;
            var objectType = ObjectTypes?.FirstOrDefault(i => i.Type == entityType);
            CrmRules.UnselectDisabledTypes(relatedCheckedModels, objectType?.DisablesRelatedTypes);
        }

        public override void OpenPopup(bool isRelatedToSelected = false, bool isNoneSelected = false)
        {
            IsCheckBoxVisible = true;
            IsFooterTextVisible = true;
            // Rebuilds the list from the last applied selections, or starts empty when none were
            // applied yet.
            CrmObjects = LastAppliedSelections?.ToCrmCheckedModelsObservableCollection() ?? new ObservableCollection<CrmCheckedModel>();
            _isRelatedToSelected = isRelatedToSelected;
            // Both flags are stored before the base call so that ApplyRuleset sees this opening's
            // values.
            _isNoneSelected = isNoneSelected;
            UpdateFooterText();
            base.OpenPopup(isRelatedToSelected);
        }

        public override void UpdateFooterText()
        {
            // Notifies SelectedItemsCount first so bindings re-read it; for example, three
            // selected items format SelectedObjectsText with 3, while zero shows the select-up-to
            // hint.
            RaisePropertyChanged(nameof(SelectedItemsCount));
            FooterText = SelectedItemsCount > 0
                ? string.Format(Resources.SelectedObjectsText, SelectedItemsCount)
                : Resources.SelectUpTo50ContactsOrOneLead;
        }

        public override void CancelAndClose()
        {
            base.CancelAndClose();
            // After the base cancel, the selection text reverts to what was last applied.
            UpdateSelectionText(LastAppliedSelections?.ToCrmCheckedModelsObservableCollection());
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Only the related-to flag is cleared here; the none flag keeps its value until the
            // next OpenPopup.
            _isRelatedToSelected = false;
        }

        public override void ApplyRuleset(CrmCheckedModel crmCheckedModel)
        {
            var objectType = ObjectTypes?.FirstOrDefault(i => i.Type == crmCheckedModel.Entity.Type);

            // A lead picked after contacts, or after a related object as judged from the stored
            // flags, is rejected; any other item gets the normal rules with the person types its
            // object type disables.
            if (crmCheckedModel.IsLeadSelectedAfterContacts(CrmObjects) || crmCheckedModel.IsLeadSelectedAfterRelatedTo(_isRelatedToSelected, _isNoneSelected))
            {
                TryCatch(() => DisplayErrorAndUnselectCurrentItem(crmCheckedModel));
            }
            else
            {
                TryCatch(() =>
                    CrmRules.ApplyRulesForObjects(crmCheckedModel, CrmObjects.ToList(), objectType, objectType?.DisablesPersonTypes));
            }
        }

        public void ApplySuggestions(List<CrmSuggestion> personObjectSuggestions)
        {
            // The current list is captured before LastAppliedSelections is replaced so that e-mail
            // and account values already loaded for an id carry over to the suggestion models;
            // null suggestions leave LastAppliedSelections null.
            var crmCheckedModels = CrmObjects.ToList();
            LastAppliedSelections = personObjectSuggestions?.ToCrmCheckedModelsList(true);
            if (LastAppliedSelections != null)
            {
                foreach (var lastAppliedSelection in LastAppliedSelections)
                {
                    var crmObject = crmCheckedModels.FirstOrDefault(i => i.Entity.Id == lastAppliedSelection.Entity.Id);
                    if (crmObject != null)
                    {
                        lastAppliedSelection.Entity.EmailAddress = crmObject.Entity.EmailAddress;
                        lastAppliedSelection.Entity.Account = crmObject.Entity.Account;
                    }
                }
            }

            SetCrmObjects();
        }

        public override async Task SearchByName()
        {
            try
            {
                // Object type names are lower-cased to form the search filter, and the wrapper
                // merges the results with the current list.
                var crmCheckedModels = await _crmServiceWrapper.SearchForObjects(SearchText, ObjectTypes?.Select(i => i.Type.ToString().ToLower()).ToList());
                var result = _crmServiceWrapper.ProcessSearchResults(crmCheckedModels, CrmObjects?.ToList());
                CrmObjects = new ObservableCollection<CrmCheckedModel>(result);
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException is caught here, and only that exact message
                // triggers OnTokenExpired; other exceptions reach the caller.
                _loggerService.Log(e, LogLevel.Error);
                if (e.Message == "Crm token refresh failed. Relogin required.")
                {
                    OnTokenExpired();
                }
            }
        }

        public override void RemoveUnselectedObjects()
        {
            CrmObjects = CrmObjects.Where(i => i.IsSelected).ToList().ToCrmCheckedModelsObservableCollection();
        }

        private void DisplayErrorAndUnselectCurrentItem(CrmCheckedModel crmCheckedModel)
        {
            crmCheckedModel.UnselectItem();
            // Evaluated after the lead is unselected, so the first selected entry is another item,
            // whose type goes into the message; otherwise a generic object description is used.
            var lastCrmObjectSelectedType = crmCheckedModel.IsLeadSelectedAfterContacts(CrmObjects) ? CrmObjects.FirstOrDefault(i => i.IsSelected)?.Entity.Type : Resources.AccountOpportunityOrCustomObject;
            var errorMessage = string.Format(Resources.CannotSelectLeadTogetherWith, lastCrmObjectSelectedType);
            // Thrown inside the TryCatch call made by ApplyRuleset.
            throw new CrmGeneralException(true, new ErrorMessage(errorMessage));
        }
    }
}
