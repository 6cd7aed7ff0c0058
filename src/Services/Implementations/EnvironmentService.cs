/*
 * Works out an environment name from an organization string and stores it in the application
 * settings. Later, it maps the stored name to one of the LannoliaEnvironment presets and logs the
 * value it read. GetLannoliaEnvironment only reflects a new organization after
 * SetLannoliaEnvironment has run; until then it sees whatever the settings already hold.
 */
using System.Collections;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class EnvironmentService : IEnvironmentService
    {
        private readonly ILoggerService _loggerService;

        public EnvironmentService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public void SetLannoliaEnvironment(string organization)
        {
            // A null organization returns early and leaves the stored environment unchanged.
            if (organization == null) return;
            // A stack's Pop returns the last pushed part, so "org.staging" stores "staging", while
            // a name with no dot stores "production".
            var parts = new Stack(organization.Split('.'));
            Properties.Settings.Default.Environment = parts.Count == 1 ? "production" : parts.Pop().ToString();
        }

        public LannoliaEnvironment GetLannoliaEnvironment()
        {
            _loggerService.Log($"Current environment configuration - '{Properties.Settings.Default.Environment}'", LogLevel.Info);
            switch (Properties.Settings.Default.Environment)
            {
                case "staging":
                    return LannoliaEnvironment.GetStagingEnvironment();
                case "preproduction":
                    return LannoliaEnvironment.GetPreProdEnvironment();
                // Any other value, including "production" and an empty string, falls back to the
                // production preset.
                default:
                    return LannoliaEnvironment.GetProdEnvironment();
            }
        }
    }
}
