/*
 * Declares setting the environment from an organization string and reading back the
 * LannoliaEnvironment.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IEnvironmentService
    {
        void SetLannoliaEnvironment(string organization);
        LannoliaEnvironment GetLannoliaEnvironment();
    }
}
