/*
 * Extends the shared CRM picker contract with an enabled flag and a read-only tooltip flag. It
 * declares its own ApplySuggestions, which the base interface lacks, so that method is unreachable
 * through ICrmObjectsBaseViewModel.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public interface ICrmRelatedObjectsViewModel: ICrmObjectsBaseViewModel
    {
        bool RelatedObjectsAreEnabled { get; set; }
        bool IsTooltipVisible { get; }

        /// <summary>
        /// Omitting the argument passes false.
        /// </summary>
        void ResetRelatedObjects(bool relatedObjectsAreEnabled = false);
        void ApplySuggestions(List<CrmSuggestion> relatedObjectsSuggestions);



    }
}
