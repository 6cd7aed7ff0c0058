/*
 * Why the login form closed; CancelLogin (0) is the default.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum CloseLoginFormReason
    {
        CancelLogin,
        AccessApproved,
        NoInternetConnection
    }
}
