/*
 * Values gathered for signing in: API key, access and refresh tokens, service URL, instance id,
 * SalesforceUsername, a code, the login type and an owner id.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class LoginCredentials
    {
        public string ApiKey { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string ServiceUrl { get; set; }
        public int InstanceId { get; set; }
        public string SalesforceUsername { get; set; }
        public string Code { get; set; }
        public LoginType LoginType { get; set; }
        public string OwnerId { get; set; }
    }
}
