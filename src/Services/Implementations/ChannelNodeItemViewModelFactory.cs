/*
 * Builds ChannelNodeItemViewModel instances for channel tree nodes. It holds the seven services
 * every view model needs, so callers only supply the node model. It also passes itself as the
 * final constructor argument, so every view model built here receives this same factory instance.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    internal class ChannelNodeItemViewModelFactory : IChannelNodeItemViewModelFactory
    {
        private readonly IBrowserService browserService;
        private readonly IDateTimeService dateTimeService;
        private readonly ISelectionTrackingService _selectionTrackingService;
        private readonly IFileStorageService _fileStorageService;
        private readonly ITelemetryService _telemetryService;
        private readonly ILannoliaApiLogicService lannoliaApiLogicService;
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// The services are stored as given and are shared by reference across every view model
        /// this factory creates. Nothing is checked for null here.
        /// </summary>
        public ChannelNodeItemViewModelFactory(IBrowserService browserService, IDateTimeService dateTimeService, 
                                               ISelectionTrackingService selectionTrackingService, IFileStorageService fileStorageService,
                                               ILannoliaApiLogicService lannoliaApiLogicService, ILoggerService loggerService,
                                               ITelemetryService telemetryService)
        {
            this.browserService = browserService;
            this.dateTimeService = dateTimeService;
            _selectionTrackingService = selectionTrackingService;
            _fileStorageService = fileStorageService;
            this.lannoliaApiLogicService = lannoliaApiLogicService;
            _loggerService = loggerService;
            _telemetryService = telemetryService;
        }

        /// <summary>
        /// The argument order must match the ChannelNodeItemViewModel constructor, which differs
        /// from this constructor's order: the node model sits between the API logic service and the
        /// logger.
        /// </summary>
        public ChannelNodeItemViewModel Create(ChannelNodeModel channelNodeModel)
        {
            return new ChannelNodeItemViewModel(browserService, dateTimeService, _selectionTrackingService, _fileStorageService,
                                                lannoliaApiLogicService, channelNodeModel, _loggerService, _telemetryService, this);
        }
    }
}
