/*
 * Exception carrying the login status it was raised with, alongside its message.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Exceptions
{
    public class SalesforceLoginException : Exception
    {
        private readonly SalesforceLoginStatus? _salesforceLoginStatus;
        /// <summary>
        /// Reports Unknown when the stored status is null; the constructor here always sets a
        /// status, so the stored value is returned.
        /// </summary>
        public SalesforceLoginStatus SalesforceLoginStatus => _salesforceLoginStatus ?? SalesforceLoginStatus.Unknown;

        public SalesforceLoginException(SalesforceLoginStatus loginStatus, string message) : base(message)
        {
            _salesforceLoginStatus = loginStatus;
        }
    }
}
