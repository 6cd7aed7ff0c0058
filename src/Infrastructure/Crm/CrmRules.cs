/*
 * Applies selection rules to lists of CRM entries with check boxes. GetSelectionInfo builds the
 * summary text for the current selection, preferring a selected lead's name. ApplyRulesForObjects
 * first clears entries of disabled types, then enforces the per-type maximum for the current
 * entry, which may unselect an earlier entry, unselect the current one, or end in a
 * CrmGeneralException. ApplySuggestionsToRelatedObjects turns suggestions into entries with the
 * first one preselected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Crm
{
    public class CrmRules : ICrmRules
    {
        public string GetSelectionInfo(ObservableCollection<CrmCheckedModel> crmCheckedModels)
        {
            // No selected entry, or a first selected entry satisfying IsNone, gives the
            // no-selection text.
            if (!crmCheckedModels.Any(e => e.IsSelected) || crmCheckedModels.FirstOrDefault(i => i.IsSelected).IsNone())
            {
                return Resources.CrmNoSelection;
            }

            // A selected lead wins over the count: with one lead and two other entries selected,
            // the lead's name is returned, not the count text.
            var leadCrmEntity = crmCheckedModels.FirstOrDefault(e => e.Entity.Type == "lead" && e.IsSelected);
            if (leadCrmEntity != null)
            {
                return leadCrmEntity.Entity.Name;
            }

            var count = crmCheckedModels.Count(e => e.IsSelected);
            // Two or more selected entries put the count into SelectedObjectsText, e.g. 3 selected
            // gives that text with 3; exactly one returns its name.
            return count > 1 ? string.Format(Resources.SelectedObjectsText, count) : crmCheckedModels.FirstOrDefault(e => e.IsSelected)?.Entity.Name;
        }

        public void ApplyRulesForObjects(CrmCheckedModel currentCrmCheckedModel, List<CrmCheckedModel> crmObjects, CrmObjectType objectType, List<string> disablesEntityTypes)
        {
            // Runs before the maximum check, so entries cleared here are already unselected when
            // the counts are taken.
            UnselectDisabledTypes(crmObjects, disablesEntityTypes);
            if (!currentCrmCheckedModel.IsNone())
            {
                ApplyRulesForMaxSelectedEntities(currentCrmCheckedModel, crmObjects, objectType);
            }
        }

        public void UnselectDisabledTypes(List<CrmCheckedModel> crmCheckedModels, List<string> disabledTypes)
        {
            // A null list of disabled types clears nothing.
            if (disabledTypes == null)
            {
                return;
            }

            foreach (var crmEntityType in disabledTypes)
            {
                UnselectEntitiesOfType(crmCheckedModels, crmEntityType);
            }
        }

        public void ApplyRulesForMaxSelectedEntities(CrmCheckedModel currentCrmCheckedModel, List<CrmCheckedModel> crmCheckedModels, CrmObjectType objectType)
        {
            // With a null objectType, a null type and a null maximum are passed on; a null maximum
            // fails both comparisons below and leads to the error path.
            var pastSelectedEntity = crmCheckedModels.GetPastSelectedEntity(currentCrmCheckedModel.Entity?.Id, objectType?.Type);
            var selectedEntitiesCount = crmCheckedModels.GetSelectedEntitiesCount(objectType?.Type);

            ApplyRulesBasedOnPreviousSelectedEntities(objectType?.MaxObjects, currentCrmCheckedModel, pastSelectedEntity, selectedEntitiesCount);
        }

        public List<CrmCheckedModel> ApplySuggestionsToRelatedObjects(List<CrmSuggestion> suggestions)
        {
            // A null suggestions list returns null, not an empty list; otherwise the first
            // converted entry is selected.
            var suggestionsConverted = suggestions?.ToCrmCheckedModelsList(false);
            var intentAccount = suggestionsConverted?.FirstOrDefault();
            if (intentAccount != null)
            {
                intentAccount.IsSelected = true;
            }

            return suggestionsConverted;
        }

        private void ApplyRulesBasedOnPreviousSelectedEntities(int? maxSelectedEntities, CrmCheckedModel currentCrmCheckedModel, CrmCheckedModel previousSelectedEntity, int previousSelectedEntitiesCount)
        {
            // A maximum of one acts like a single choice: the earlier selected entry of this type,
            // if any, is unselected and the current one stays.
            if (maxSelectedEntities == 1)
            {
                previousSelectedEntity?.UnselectItem();
            }
            else if (previousSelectedEntitiesCount <= maxSelectedEntities)
            {
                // Within the maximum, e.g. 2 selected with a maximum of 3, the selection stands
                // and a CrmGeneralException with the visible flag false and no message is thrown.
                throw new CrmGeneralException(false, null);
            }
            else
            {
                // Above the maximum, e.g. 4 selected with a maximum of 3, the current entry is
                // rejected with a shown error.
                DisplayErrorWhenMaxExceeded(currentCrmCheckedModel, maxSelectedEntities);
            }
        }

        private void DisplayErrorWhenMaxExceeded(CrmCheckedModel crmCheckedModel, int? maxSelectedEntities)
        {
            // Unselecting before the throw means the offending entry is no longer selected when
            // the caller catches the exception.
            crmCheckedModel.UnselectItem();
            // The message gets the maximum and the type passed through FirstCharToUpper with "s"
            // appended; a null Entity leaves just "s".
            throw new CrmGeneralException(true,
                new ErrorMessage(string.Format(Resources.ErrorMessageMoreThanMaxCrmEntities, maxSelectedEntities, crmCheckedModel.Entity?.Type.FirstCharToUpper() + "s")));
        }

        private void UnselectEntitiesOfType(List<CrmCheckedModel> crmObjects, string crmEntityType)
        {
            // Entity is read without a null check, so every entry in the list needs one.
            foreach (var crmCheckedModel in crmObjects.Where(i => i.Entity.Type == crmEntityType))
            {
                crmCheckedModel.IsSelected = false;
            }
        }
    }
}
