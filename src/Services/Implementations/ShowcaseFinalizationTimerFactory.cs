/*
 * Builds one ShowcaseFinalizationTimer per showcase. Each timer gets the API logic service, logger
 * and API service held by this factory, plus the showcase model given to Create. The services are
 * shared among all timers, while each model belongs to one timer; the timer's constructor takes
 * the logger before the API service.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class ShowcaseFinalizationTimerFactory : IShowcaseFinalizationTimerFactory
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ILannoliaApiService _lannoliaApiService;
        private readonly ILoggerService _loggerService;

        public ShowcaseFinalizationTimerFactory(ILannoliaApiLogicService lannoliaApiLogicService,
            ILannoliaApiService lannoliaApiService,
            ILoggerService loggerService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _lannoliaApiService = lannoliaApiService;
            _loggerService = loggerService;
        }

        public ShowcaseFinalizationTimer Create(ShowcaseModel showcaseModel)
        {
            return new ShowcaseFinalizationTimer(_lannoliaApiLogicService, _loggerService, _lannoliaApiService, showcaseModel);
        }
    }
}
