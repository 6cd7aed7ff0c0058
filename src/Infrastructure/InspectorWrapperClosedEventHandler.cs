/*
 * Declares the callback signature used to report that a wrapper identified by a Guid has closed.
 */
using System;
using System.Windows;
using Microsoft.Office.Interop.Outlook;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public delegate void InspectorWrapperClosedEventHandler(Guid id);
}
