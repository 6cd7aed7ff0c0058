/*
 * Builds an error whose message is the resource text saying the user did not approve access.
 */
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Errors
{
    public class UserNotLoggedInErrorMessage : ErrorMessage
    {
        public UserNotLoggedInErrorMessage()
            : base(Resources.TheUserDidNotApproveAccess)
        {
        }
    }
}
