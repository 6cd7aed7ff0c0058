/*
 * Supplies SharpRaven with the user for Sentry events. User starts empty, SentryTelemetryService
 * sets it during Configure, and each Create call builds a SentryUser from its current value.
 */
using SharpRaven.Data;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class LannoliaUserFactory : ISentryUserFactory
    {
        public LannoliaUserFactory()
        {
            User = string.Empty;
        }

        public string User { get; set; }
        public SentryUser Create()
        {
            return new SentryUser(User);
        }
    }
}
