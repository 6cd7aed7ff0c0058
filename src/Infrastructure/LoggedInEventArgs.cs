/*
 * Carries the signed-in user's name, ID and organization name as settable strings, and does not
 * derive from EventArgs.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class LoggedInEventArgs
    {
        /// <summary>
        /// the current user's full name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The current user's ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The current user's organization name
        /// </summary>
        public string OrganizationName { get; set; }
    }
}
