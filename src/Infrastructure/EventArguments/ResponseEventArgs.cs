/*
 * Event arguments carrying a response of CrmSuggestion items together with a draft flag. Both are
 * set by the constructor but remain publicly settable.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments
{
    public class ResponseEventArgs : EventArgs
    {
        public CrmSuggestionsResponse<CrmSuggestion> CrmSuggestionsResponse { get; set; }

        public bool IsDraft { get; set; }

        public ResponseEventArgs(CrmSuggestionsResponse<CrmSuggestion> crmSuggestionsResponse, bool isDraft)
        {
            CrmSuggestionsResponse = crmSuggestionsResponse;
            IsDraft = isDraft;
        }
    }
}
