/*
 * MailItem helpers: one clears a MAPI property through PropertyAccessor and logs failures, and two
 * overloads test whether an Outlook mail or a MailDraft is a draft.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class MailItemExtensions
    {
        private const string UseTnefProperty = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B";

        public static void SetUsingTnefToFalse(this MailItem mail)
        {
            try
            {
                // A failure is logged at Error level and not rethrown, so the caller continues.
                mail.PropertyAccessor.SetProperty(UseTnefProperty, false);
            }
            catch (System.Exception ex)
            {
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
            }
        }

        public static bool IsDraft(this MailItem mail, bool checkSaved)
        {
            try
            {
                // A draft is non-null, not sent, has a size above zero and, when checkSaved is
                // set, is also saved; with checkSaved false, unsaved changes do not matter.
                return mail != null && !mail.Sent && mail.Size > 0 && (!checkSaved || mail.Saved);
            }
            catch (System.Exception)
            {
                // Any exception while reading the item's properties counts as not a draft.
                return false;
            }
        }

        public static bool IsDraft(this MailDraft mailDraft)
        {
            // A MailDraft counts as a draft when it has a non-empty DraftId.
            return !string.IsNullOrEmpty(mailDraft.DraftId);
        }
    }
}
