/*
 * Gets the mail item and its Word editor document, either from an inspector window or, for an
 * inline response, from the active explorer. GetWordDocument reports any exception to telemetry,
 * with the inline flag, and returns null instead of throwing.
 */
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class MailItemService : IMailItemService
    {
        private readonly ITelemetryService _telemetryService;

        public MailItemService(ITelemetryService telemetryService)
        {
            _telemetryService = telemetryService;
        }

        public MailItem GetMailItem(Inspector inspector, bool isInlineResponse)
        {
            // With isInlineResponse true, the inspector argument is ignored; otherwise a null
            // inspector or a non-mail item yields null.
            return !isInlineResponse
                ? inspector?.CurrentItem as MailItem
                : Globals.ThisAddIn.Application.ActiveExplorer()?.SafeGetActiveInlineResponse();
        }

        public Microsoft.Office.Interop.Word.Document GetWordDocument(Inspector inspector, bool isInlineResponse)
        {
            try
            {
                // As in GetMailItem, the inspector is only used when the item is not an inline
                // response.
                return isInlineResponse
                    ? Globals.ThisAddIn.Application.ActiveExplorer()?.SafeGetActiveInlineResponseWordEditor()
                    : inspector?.WordEditor as Microsoft.Office.Interop.Word.Document;
            }
            catch (System.Exception e)
            {
                // The action and the inline flag travel as metadata entries, which
                // SentryTelemetryService sends as string tags.
                var exceptionMetadata = new ExceptionMetadata();
                exceptionMetadata.AddAction("Getting WordDocument for current inspector");
                exceptionMetadata.AddEntry("isInlineResponse", isInlineResponse);
                _telemetryService.Notify(e, exceptionMetadata);
            }

            return null;
        }
    }
}
