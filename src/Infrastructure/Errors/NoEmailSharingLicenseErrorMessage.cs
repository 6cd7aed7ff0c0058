/*
 * Builds an error whose message is the resource text about a missing email-sharing license.
 */
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Errors
{
    public class NoEmailSharingLicenseErrorMessage : ErrorMessage
    {
        public NoEmailSharingLicenseErrorMessage()
        : base(Resources.NoEmailSharingLicenseMessage)
        {
        }
    }
}
