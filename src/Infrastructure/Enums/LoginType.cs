/*
 * Which sign-in is used; LannoliaCredentials (0) is the default.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum LoginType
    {
        LannoliaCredentials,
        Salesforce
    }
}
