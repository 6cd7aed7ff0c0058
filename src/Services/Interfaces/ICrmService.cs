/*
 * Declares the asynchronous CRM calls: fetching the first instance, searching entities by text and
 * type or by an emails string, getting suggestions for checked CRM objects, creating a task from a
 * request, and reading the authentication status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ICrmService
    {
        Task<CrmInstance> GetFirstInstance();
        Task<List<CrmEntity>> SearchBySearchTextAsync(string searchText, string type);
        Task<List<CrmEntity>> SearchByEmailsAsync(string emails);
        Task<CrmSuggestionsResponse<CrmSuggestion>> GetSuggestionsBasedOnCrmObjects(List<CrmCheckedModel> selectedContacts);
        Task CreateCrmTask(CrmTaskRequest crmTaskRequest);
        Task<Authentication> GetStatus();
    }
}
