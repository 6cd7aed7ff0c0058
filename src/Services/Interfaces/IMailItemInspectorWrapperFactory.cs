/*
 * Declares creation of a MailItemInspectorWrapper from an Outlook Inspector, an inline-response
 * flag and a Guid.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IMailItemInspectorWrapperFactory
    {
        MailItemInspectorWrapper Create(Inspector inspector, bool isInlineResponse, Guid id);
    }
}
