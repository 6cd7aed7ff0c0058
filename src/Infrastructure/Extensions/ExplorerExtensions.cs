/*
 * Reads the ActiveInlineResponse and ActiveInlineResponseWordEditor properties of an Outlook
 * Explorer by late-bound reflection. Null comes back when the explorer is null, when reading the
 * property throws, or when the value is not of the expected type.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class ExplorerExtensions
    {
        public static MailItem SafeGetActiveInlineResponse(this Explorer explorer)
        {
            try
            {
                // InvokeMember with GetProperty looks the public instance property up by name at
                // run time, and "as" turns a value of another type into null.
                return explorer?.GetType().
                    InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                     null, explorer, null)
                                   as MailItem;
            }
            catch (System.Exception)
            {
                // ignored
            }

            // Reached only when the property read threw.
            return null;
        }

        public static Document SafeGetActiveInlineResponseWordEditor(this Explorer explorer)
        {
            try
            {
                return explorer?.GetType().
                    InvokeMember("ActiveInlineResponseWordEditor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                     null, explorer, null)
                                   as Document;
            }
            catch (System.Exception)
            {
                // ignored
            }

            return null;
        }
    }
}
