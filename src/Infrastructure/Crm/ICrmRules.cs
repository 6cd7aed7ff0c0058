/*
 * Contract for the selection rules applied to lists of CRM candidate models. Most methods return
 * nothing, so their effect must land on the passed models or lists. GetSelectionInfo summarises an
 * observable collection as a string. ApplySuggestionsToRelatedObjects builds a new list of checked
 * models from suggestions.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Crm
{
	using System.Collections.ObjectModel;
	using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
	using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;

	public interface ICrmRules
    {
        void UnselectDisabledTypes(List<CrmCheckedModel> crmCheckedModels, List<string> disabledTypes);

        void ApplyRulesForMaxSelectedEntities(CrmCheckedModel currentCrmCheckedModel,
            List<CrmCheckedModel> crmCheckedModels,
            CrmObjectType objectType);

        string GetSelectionInfo(ObservableCollection<CrmCheckedModel> crmCheckedModels);

        void ApplyRulesForObjects(CrmCheckedModel currentCrmCheckedModel, List<CrmCheckedModel> crmObjects,
            CrmObjectType objectType, List<string> disablesEntityTypes);

        List<CrmCheckedModel> ApplySuggestionsToRelatedObjects(List<CrmSuggestion> suggestions);
    }
}
