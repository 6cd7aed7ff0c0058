/*
 * Carries the reason a login form was closed, as a settable CloseLoginFormReason value.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class LoginFormAlreadyClosedMessage
    {
        public CloseLoginFormReason CloseReason { get; set; }
    }
}
