/*
 * Passes a URL to Process.Start only when it is a well-formed absolute URI; any other string,
 * including null, is silently ignored.
 */
using System;
using System.Diagnostics;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    internal class BrowserService : IBrowserService
    {
        public void OpenBrowser(string url)
        {
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Process.Start(url);
            }
        }
    }
}
