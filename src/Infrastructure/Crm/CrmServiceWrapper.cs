/*
 * Wraps the CRM service for the view layer, turning its raw results into check-box entries and
 * request objects. GetCrmData gathers the first instance, a label naming its type, and whether
 * authentication is valid. The search methods convert entity lists and fall back to empty lists on
 * null. ProcessSearchResults merges new results with entries selected earlier, and CreateCrmTask
 * builds a request with CrmTaskHelper before sending it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Crm
{
    public class CrmServiceWrapper : ICrmServiceWrapper
    {
        private readonly ICrmService _crmService;

        public CrmServiceWrapper(ICrmService crmService)
        {
            _crmService = crmService;
        }

        public async Task<CrmData> GetCrmData()
        {
            // With no instance returned, CrmInstance.Default is used so the type check below has a
            // value to read.
            var currentCrmInstance = await _crmService.GetFirstInstance() ?? CrmInstance.Default;
            // A None type yields an empty label; any other type has its description formatted into
            // LogToCrm.
            var crmLabel = currentCrmInstance.Type != CrmType.None
                ? string.Format(Resources.LogToCrm, currentCrmInstance.Type.GetDescription()) : string.Empty;
            // Only a Valid status sets IsCrmChecked; every other status leaves it false.
            var isCrmChecked = (await _crmService.GetStatus()).Status == CrmAuthenticationStatus.Valid;

            return new CrmData
            {
                CrmLabel = crmLabel,
                Instance = currentCrmInstance,
                IsCrmChecked = isCrmChecked
            };
        }

        public async Task<Authentication> GetStatus()
        {
            return await _crmService.GetStatus();
        }

        public async Task<List<CrmCheckedModel>> SearchForObjects(string searchText, List<string> objectTypes)
        {
            // Types are sent comma-joined, e.g. lead and contact become "lead,contact";
            // string.Join throws on a null list.
            var types = string.Join(",", objectTypes);
            var searchResults = await _crmService.SearchBySearchTextAsync(searchText, types);
            return ConvertToUIResults(searchResults);
        }

        public async Task<List<CrmCheckedModel>> SearchForObjectsBasedOnRecipients(string emails)
        {
            var searchResults = await _crmService.SearchByEmailsAsync(emails);
            return ConvertToUIResults(searchResults);
        }

        // It is to persist the selected search results if search text changes
        public List<CrmCheckedModel> ProcessSearchResults(List<CrmCheckedModel> convertedSearchResults,
            List<CrmCheckedModel> previousSearchResults)
        {
            // Entries selected earlier come first and keep their state; new results whose Id
            // matches one of them are dropped, so earlier selected A with new results A and B
            // gives A, then B.
            var selectedSearchResults = previousSearchResults?.Where(i => i.IsSelected).ToList();

            if (selectedSearchResults != null)
            {
                var itemsToAdd = convertedSearchResults.Where(i =>
                        selectedSearchResults.All(a => a.Entity.Id != i.Entity.Id)).ToList();

                return selectedSearchResults.Union(itemsToAdd).ToList();
            }

            // Without earlier results, the new list is returned as it is, or an empty list if it
            // is null.
            return convertedSearchResults ?? new List<CrmCheckedModel>();
        }

        public async Task<CrmSuggestionsResponse<CrmSuggestion>> GetSuggestions(List<CrmCheckedModel> crmCheckedModels)
        {
            return await _crmService.GetSuggestionsBasedOnCrmObjects(crmCheckedModels);
        }

        public async Task CreateCrmTask(string subject, string body, List<CrmRecipient> recipientModels, List<CrmCheckedModel> crmObjects, string catalogId)
        {
            var crmTaskRequest = CrmTaskHelper.BuildCrmTaskRequest(subject, body, recipientModels, crmObjects, catalogId);
            await _crmService.CreateCrmTask(crmTaskRequest);
        }

        private List<CrmCheckedModel> ConvertToUIResults(List<CrmEntity> searchResults)
        {
            // A null list from the service becomes an empty list.
            return searchResults?.ConvertToCrmCheckedModels() ?? new List<CrmCheckedModel>();
        }
    }
}
