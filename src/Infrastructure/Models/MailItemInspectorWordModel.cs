/*
 * Bundles an Outlook MailItem, an Inspector and a Word Document into one object so they can be
 * passed together.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class MailItemInspectorWordModel
    {
        public MailItem MailItem { get; set; }
        public Inspector Inspector { get; set; }
        public Document WordDocument { get; set; }
    }
}
