using Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Outcome of a Salesforce sign-in. The login window looks for each description in the path
    /// of the pages it is sent to, in member order.
    /// </summary>
    public enum SalesforceLoginStatus
    {
        [EnumDescription("login-no-user")]
        LoginNoUser,

        [EnumDescription("login-failed")]
        LoginFailed,

        [EnumDescription("login-no-sf-access")]
        LoginNoSfAccess,

        [EnumDescription("login-different-sf-org")]
        LoginDifferentSfOrg,

        [EnumDescription("login-unknown-status")]
        Unknown
    }
}
