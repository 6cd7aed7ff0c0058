/*
 * Holds the services that every MailItemInspectorWrapper needs, received once through the
 * constructor, so callers pass only per-window values. Create builds a new wrapper for one
 * inspector or inline response, identified by the given Guid. The services, including the single
 * IMailItemWrapper, are shared by all wrappers created, while each wrapper gets a Timer of its
 * own.
 */
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using Timer = Lannolia.OutlookDesktopAddIn.Infrastructure.Timer;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class MailItemInspectorWrapperFactory : IMailItemInspectorWrapperFactory
    {
        private readonly IDraftsRepository _draftsRepository;
        private readonly ITelemetryService _telemetryService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IMailBodyParserService _mailBodyParserService;
        private readonly IWordDocumentService _wordDocumentService;
        private readonly ILannoliaRibbon _lannoliaRibbon;
        private readonly IMailItemService _mailItemService;
        private readonly IMailItemWrapper _mailItemWrapper;

        public MailItemInspectorWrapperFactory(IDraftsRepository draftsRepository, ITelemetryService telemetryService, ILannoliaApiLogicService lannoliaApiLogicService,
            IMailBodyParserService mailBodyParserService, IWordDocumentService wordDocumentService, ILannoliaRibbon lannoliaRibbon, IMailItemService mailItemService, IMailItemWrapper mailItemWrapper)
        {
            _draftsRepository = draftsRepository;
            _telemetryService = telemetryService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _mailBodyParserService = mailBodyParserService;
            _wordDocumentService = wordDocumentService;
            _lannoliaRibbon = lannoliaRibbon;
            _mailItemService = mailItemService;
            _mailItemWrapper = mailItemWrapper;
        }

        public MailItemInspectorWrapper Create(Inspector inspector, bool isInlineResponse, Guid id)
        {
            // The wrapper's argument order differs from this factory's parameter order. A new
            // Timer with a three-second TimeSpan is built on every call, so no two wrappers share
            // one.
            return new MailItemInspectorWrapper(_draftsRepository, _telemetryService, _mailItemWrapper, _lannoliaApiLogicService, _mailBodyParserService, _wordDocumentService,
                _mailItemService, inspector, _lannoliaRibbon, new Timer(TimeSpan.FromSeconds(3)), isInlineResponse, id);
        }
    }
}
