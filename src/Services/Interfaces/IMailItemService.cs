/*
 * Declares access to the MailItem and the Word Document of an inspector or of an inline response.
 */
using Microsoft.Office.Interop.Outlook;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IMailItemService
    {
        MailItem GetMailItem(Inspector inspector, bool isInlineResponse);
        Microsoft.Office.Interop.Word.Document GetWordDocument(Inspector inspector, bool isInlineResponse);
    }
}
