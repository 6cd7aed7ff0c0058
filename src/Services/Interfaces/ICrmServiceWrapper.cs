/*
 * Declares a CRM layer whose searches return CrmCheckedModel lists, taking either text with a list
 * of object types or a recipients' emails string. ProcessSearchResults is synchronous and takes
 * converted search results together with the current CRM objects. CreateCrmTask takes the mail's
 * subject, body, recipients, chosen objects and a catalog id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ICrmServiceWrapper
    {
        Task<CrmData> GetCrmData();
        Task<Authentication> GetStatus();
        Task<List<CrmCheckedModel>> SearchForObjects(string searchText, List<string> objectTypes);
        Task<List<CrmCheckedModel>> SearchForObjectsBasedOnRecipients(string emails);
        List<CrmCheckedModel> ProcessSearchResults(List<CrmCheckedModel> convertedSearchResults, List<CrmCheckedModel> crmObjects);
        Task<CrmSuggestionsResponse<CrmSuggestion>> GetSuggestions(List<CrmCheckedModel> crmCheckedModels);
        Task CreateCrmTask(string subject, string body, List<CrmRecipient> recipientModels, List<CrmCheckedModel> crmObjects, string catalogId);
    }
}
