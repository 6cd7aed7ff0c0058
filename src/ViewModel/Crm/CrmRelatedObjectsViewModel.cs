/*
 * Backs the popup for picking CRM related objects, a list that carries a None entry and can be
 * disabled as a whole. Opening, searching and pruning rebuild CrmObjects with None added. Each
 * toggle runs CrmRules with a disabled-type list from GetDisablesRelatedTypes, then writes the
 * selected items into the current draft and saves it. ResetRelatedObjects collapses the list to
 * None and clears the selection text when related objects are turned off, and Cleanup turns them
 * back on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public class CrmRelatedObjectsViewModel : CrmObjectsBaseViewModel, ICrmRelatedObjectsViewModel
    {
        private readonly ICrmServiceWrapper _crmServiceWrapper;
        private bool _relatedObjectsAreEnabled;

        public CrmRelatedObjectsViewModel(ICrmServiceWrapper crmServiceWrapper, ILoggerService loggerService, ICrmRules crmRules, IDraftsRepository draftsRepository) : base(crmRules, loggerService, draftsRepository)
        {
            _crmServiceWrapper = crmServiceWrapper;
            RelatedObjectsAreEnabled = true;
        }
        
        public bool RelatedObjectsAreEnabled
        {
            get => _relatedObjectsAreEnabled;
            set
            {
                Set(ref _relatedObjectsAreEnabled, value);
                // IsTooltipVisible is derived from this flag, so it is notified on every set.
                RaisePropertyChanged(() => IsTooltipVisible);
            }
        }

        public bool IsTooltipVisible => !RelatedObjectsAreEnabled;

        public override void OpenPopup(bool isRelatedToSelected = false, bool IsNoneSelected = false)
        {
            IsCheckBoxVisible = false;
            IsFooterTextVisible = false;
            // Lists the last applied selections plus None, or starts empty when none were applied.
            CrmObjects = LastAppliedSelections?.AddNone().ToCrmCheckedModelsObservableCollection() ?? new ObservableCollection<CrmCheckedModel>();
            base.OpenPopup(isRelatedToSelected);
        }

        public override async Task SearchByName()
        {
            try
            {
                // Every exception type is caught and logged here, and only the token refresh
                // message calls OnTokenExpired.
                var crmCheckedModels = await _crmServiceWrapper.SearchForObjects(SearchText, ObjectTypes.Select(i => i.Type.ToString().ToLower()).ToList()); ;
                var result = _crmServiceWrapper.ProcessSearchResults(crmCheckedModels, CrmObjects?.ToList());
                // None is re-added so the option survives a search.
                result.AddNone();
                CrmObjects = new ObservableCollection<CrmCheckedModel>(result);
            }
            catch (Exception e)
            {
                _loggerService.Log(e, LogLevel.Error);
                if (e.Message == "Crm token refresh failed. Relogin required.")
                {
                    OnTokenExpired();
                }
            }
        }

        public override void ApplyRuleset(CrmCheckedModel crmCheckedModel)
        {
            var objectType = ObjectTypes?.FirstOrDefault(i => i.Type == crmCheckedModel.Entity.Type);
            var disablesRelatedTypes = GetDisablesRelatedTypes(crmCheckedModel, objectType);

            TryCatch(() => CrmRules.ApplyRulesForObjects(crmCheckedModel, CrmObjects.ToList(), objectType, disablesRelatedTypes));
            // Every toggle stores the selected subset in the current draft and saves it, so the
            // draft follows the popup.
            _draftsRepository.CurrentDraft.RelatedObjects = CrmObjects.Where(i => i.IsSelected).ToList();
            _draftsRepository.SaveDraft();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            RelatedObjectsAreEnabled = true;
        }

        public override void RemoveUnselectedObjects()
        {
            CrmObjects = CrmObjects.Where(i => i.IsSelected).ToList().AddNone().ToCrmCheckedModelsObservableCollection();
        }

        public void ResetRelatedObjects(bool relatedObjectsAreEnabled = false)
        {
            RelatedObjectsAreEnabled = relatedObjectsAreEnabled;

            // Enabling only flips the flag and keeps the list; disabling replaces it with None
            // alone.
            if (RelatedObjectsAreEnabled)
            {
                return;
            }

            CrmObjects = new ObservableCollection<CrmCheckedModel>
            {
                CrmCheckedModel.None
            };
            SelectionText = Resources.CrmNoSelection;
        }

        public void ApplySuggestions(List<CrmSuggestion> relatedObjectsSuggestions)
        {
            LastAppliedSelections = CrmRules.ApplySuggestionsToRelatedObjects(relatedObjectsSuggestions);
            SetCrmObjects();
        }

        private List<string> GetDisablesRelatedTypes(CrmCheckedModel crmCheckedModel, CrmObjectType objectType)
        {
            // ToList copies the type's list, so the additions below don't change ObjectTypes.
            var disablesRelatedTypes = objectType?.DisablesRelatedTypes?.ToList() ?? new List<string>();

            // Picking None merges every type's disabled types except none, so any other selection
            // gets unselected. Picking anything else adds none if it is absent: for example, a
            // type disabling account yields account and none, so None is cleared.
            if (crmCheckedModel.IsNone())
            {
                foreach (var type in ObjectTypes)
                {
                    disablesRelatedTypes.AddRange(type.DisablesRelatedTypes.Where(i => i != Resources.None.ToLower()));
                }
            }
            else if (disablesRelatedTypes.All(i => i != Resources.None.ToLower()))
            {
                disablesRelatedTypes.Add(Resources.None.ToLower());
            }
            
            return disablesRelatedTypes;
        }
    }
}
