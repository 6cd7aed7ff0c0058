/*
 * Matches a mail item's outside-domain recipients against the sales system once edits settle.
 * MailItemOnPropertyChange restarts _timer on recipient fields, and TimerOnElapsed then runs
 * CheckRecipientsForCrm. That method reads the recipients of _mailItem, updates the MainViewModel
 * resolved by _id, and queries _crmServiceWrapper for matching objects and suggestions. It then
 * applies them to the popup view model. Recipients keeps the last applied outside-domain list, so
 * an unchanged list is not queried twice.
 */
using Microsoft.Office.Interop.Outlook;
using Polly;
using RestSharp.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Timers;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class MailItemWrapper : IMailItemWrapper
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ICrmServiceWrapper _crmServiceWrapper;
        private readonly IMailInteractionService _mailInteractionService;
        private readonly ITelemetryService _telemetryService;
        private System.Timers.Timer _timer;

        public List<string> Recipients { get; set; } = new List<string>();
        private Guid _id;
        private MailItem _mailItem;

        public MailItemWrapper(ILannoliaApiLogicService lannoliaApiLogicService, ICrmServiceWrapper crmServiceWrapper,
            IMailInteractionService mailInteractionService, ITelemetryService telemetryService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _crmServiceWrapper = crmServiceWrapper;
            _mailInteractionService = mailInteractionService;
            _telemetryService = telemetryService;
        }

        public void SubscribeToRecipients(MailItem mailItem, Guid id)
        {
            _mailItem = mailItem;
            _id = id;
            _timer = new System.Timers.Timer(Consts.Second) { AutoReset = false };
            _timer.Elapsed += TimerOnElapsed;
            _mailItem.PropertyChange += MailItemOnPropertyChange;
        }

        public void Cleanup()
        {
            if (_mailItem != null)
            {
                _mailItem.PropertyChange -= MailItemOnPropertyChange;
            }

            if (_timer != null)
            {
                _timer.Elapsed -= TimerOnElapsed;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it; every failure is caught below
        /// and sent to telemetry. forceRecipientsCheck bypasses only IsCrmChecked, not the
        /// changed-list or ApplyManually checks.
        /// </summary>
        public async void CheckRecipientsForCrm(bool forceRecipientsCheck = false)
        {
            MainViewModel mainViewModel = default!;
            try
            {
                if (_lannoliaApiLogicService.UserEmail.IsNullOrEmpty())
                {
                    return;
                }

                // Takes everything after the last '@'. With no '@', LastIndexOf gives -1 and the
                // whole address becomes the domain.
                var domain = _lannoliaApiLogicService.UserEmail.Substring(_lannoliaApiLogicService.UserEmail.LastIndexOf("@", StringComparison.Ordinal) + 1);

                var mailRecipients = _mailInteractionService.GetRecipientModelsFromMail(_mailItem);

                mainViewModel = ViewModelLocator.Resolve<MainViewModel>(_id);

                mainViewModel.CrmViewModel.ModifyCrmStateBasedOnRecipients(mailRecipients, domain);
                if (mainViewModel.CrmViewModel.IsCrmChecked || forceRecipientsCheck)
                {
                    var recipients = mailRecipients.Where(i => !i.EmailAddress.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase)).Select(i => i.EmailAddress).ToList();

                    // Work runs only when the aggregated outside-domain list differs from the last
                    // applied one and selections are not being applied manually. Recipients is
                    // then replaced, so the same list does not trigger another query.
                    if (recipients.Aggregate() != Recipients.Aggregate() && !mainViewModel.CrmViewModel.CrmPopupViewModel.ApplyManually)
                    {
                        ViewModelLocator.LoggerService.Log("Applying recipients to CRM contacts", LogLevel.Info);
                        Recipients = recipients;
                        var matches = new List<CrmCheckedModel>();

                        if (Recipients.Any())
                        {
                            ViewModelLocator.LoggerService.Log($"There are {Recipients.Count} from other domain", LogLevel.Info);
                            mainViewModel.CrmViewModel.IsLoadingField = true;

                            recipients.ForEach(i => i.UrlEncode());

                            var encodedRecipients = recipients.Select(i => i.UrlEncode()).ToList();

                            // Encoded addresses are joined with commas into one query parameter.
                            var recipientsListQueryParam = string.Join(",", encodedRecipients);
                            matches = await _crmServiceWrapper.SearchForObjectsBasedOnRecipients(recipientsListQueryParam);
                            // Every match starts selected.
                            matches.ForEach(i => { i.IsSelected = true; });
                            mainViewModel.CrmViewModel.IsLoadingField = false;
                        }
                        else
                        {
                            ViewModelLocator.LoggerService.Log("Recipients are from the same domain", LogLevel.Info);
                        }

                        // This also runs with an empty matches list, so same-domain recipients
                        // clear earlier objects and suggestions are requested for an empty list.
                        mainViewModel.CrmViewModel.CrmPopupViewModel.CrmObjects = new ObservableCollection<CrmCheckedModel>(matches);
                        var crmSuggestionsResponse = await _crmServiceWrapper.GetSuggestions(matches);
                        mainViewModel.CrmViewModel.CrmPopupViewModel.ApplySelections(false, crmSuggestionsResponse);
                    }
                }
            }
            catch (System.Exception e)
            {
                // mainViewModel is still null if the failure came before it was resolved;
                // otherwise the loading flag is reset. The list is not applied, so the next check queries it again.
                if (mainViewModel != null)
                {
                    mainViewModel.CrmViewModel.IsLoadingField = false;
                }

                Recipients = new List<string>();
                await _telemetryService.NotifyAsync(e);
            }
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            CheckRecipientsForCrm();
        }

        private void MailItemOnPropertyChange(string name)
        {
            // Toggling Enabled off and on restarts the timer's interval, so a burst of TO, CC or
            // BCC edits leads to one check after the last edit. Other properties are ignored.
            switch (name)
            {
                case "TO":
                case "BCC":
                case "CC":
                    _timer.Enabled = false;
                    _timer.Enabled = true;
                    break;
            }
        }
    }
}
