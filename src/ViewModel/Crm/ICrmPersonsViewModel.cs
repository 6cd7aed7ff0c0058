/*
 * Extends the shared CRM picker contract for persons with a read-only footer text, a way to
 * disable entries given related checked models, and a suggestion-applying operation.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public interface ICrmPersonsViewModel: ICrmObjectsBaseViewModel
    {

        string FooterText { get; }

        void DisableRelatedObjects(List<CrmCheckedModel> relatedCheckedModels);
        void ApplySuggestions(List<CrmSuggestion> personObjectSuggestions);

    }
}
