/*
 * Builds a TicketTimer for one ticket id and hands it the logger, API logic and telemetry services
 * injected into the factory, so callers need to supply only the id.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class TicketTimerFactory : ITicketTimerFactory
    {
        private readonly ILoggerService _loggerService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ITelemetryService _telemetryService;

        public TicketTimerFactory(ILoggerService loggerService, ILannoliaApiLogicService lannoliaApiLogicService, ITelemetryService telemetryService)
        {
            _loggerService = loggerService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _telemetryService = telemetryService;
        }
        
        /// <summary>
        /// Each call returns a new timer and nothing is cached, so two calls with the same id give
        /// two separate timers.
        /// </summary>
        public TicketTimer Create(string ticketId)
        {
            return new TicketTimer(_loggerService, _lannoliaApiLogicService, _telemetryService, ticketId);
        }
    }
}
