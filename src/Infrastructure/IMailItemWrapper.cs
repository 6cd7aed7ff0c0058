/*
 * Contract for an object that tracks a mail item's recipients by Guid, checks them against CRM,
 * and releases its hooks through Cleanup.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public interface IMailItemWrapper
    {
        void SubscribeToRecipients(MailItem mailItem, Guid id);
        List<string> Recipients { get; set; }
        void CheckRecipientsForCrm(bool forceRecipientsCheck = false);

        void Cleanup();
    }
}
