/*
 * Polls one upload ticket every 5 seconds until it completes, fails or comes back null. It then
 * disposes its timer and raises ProcessingEnded once with the asset id, ticket id and
 * materialised path (none for a null ticket). IsFailed records the outcome. Network errors are
 * logged and polling continues. Other errors are logged and reported to telemetry, and polling
 * also continues.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System.Net.Http;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class TicketTimer : IDisposable
    {
        private readonly ILoggerService _loggerService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ITelemetryService _telemetryService;
        /// <summary>
        /// Set at the end of polling or by Dispose; later ticks then skip the API call.
        /// </summary>
        private bool _isProcessingCompleted;

        public EventHandler<TicketProcessingEndedEventArgs> ProcessingEnded;

        public TicketTimer(ILoggerService loggerService, ILannoliaApiLogicService lannoliaApiLogicService, ITelemetryService telemetryService, string ticketId)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            TicketId = ticketId;

            // The first poll runs immediately, then every 5 seconds.
            Timer = new Timer(TimeSpan.FromSeconds(5));
            Timer.OnTick += TimerCallBack;
        }

        private Timer Timer { get; }

        public string TicketId { get; }

        public bool IsFailed { get; private set; }

        private async void TimerCallBack(object sender, EventArgs e)
        {
            if (!_isProcessingCompleted)
            {
                try
                {
                    var ticketModel = await _lannoliaApiLogicService.PollingTicketAsync(TicketId);
                    // A null ticket ends polling just like a final status, so a missing ticket
                    // does not poll forever.
                    if (ticketModel == null || ticketModel.Status == TicketStatusEnum.Completed || ticketModel.Status == TicketStatusEnum.Failed)
                    {
                        // Overlapping ticks may each see a final status: only the first ends polling.
                        lock (Timer)
                        {
                            if (_isProcessingCompleted)
                            {
                                return;
                            }
                            _isProcessingCompleted = true;
                        }

                        // True for a null ticket or Failed status; false only for Completed.
                        IsFailed = ticketModel == null || ticketModel.Status == TicketStatusEnum.Failed;
                        Timer.Dispose();

                        // A null ticket raises ProcessingEnded too, with no asset or path, so
                        // listeners learn the upload failed.
                        OnProcessingEnded(ticketModel?.Asset?.Id, TicketId, ticketModel?.MaterialisedPath);
                    }
                }
                catch (HttpRequestException)
                {
                    // Connection failures are logged at Info and not reported, and the next tick
                    // tries again with no retry limit.
                    _loggerService.Log($"There is a problem with internet connection when polling a ticket with id={TicketId} for processed file", LogLevel.Info);
                }
                catch (Exception ex)
                {
                    // Any other error is reported and logged, but polling is not stopped.
                    await _telemetryService.NotifyAsync(ex);
                    _loggerService.Log(ex, LogLevel.Error);
                }
            }
        }

        private void OnProcessingEnded(string assetId, string ticketId, string materialisedPath)
        {
            var args = new TicketProcessingEndedEventArgs(this, assetId, ticketId, materialisedPath);
            ProcessingEnded?.Invoke(this, args);
        }

        public void Dispose()
        {
            // Marking completion first makes any tick already queued skip the poll.
            _isProcessingCompleted = true;
            Timer.Enabled = false;
            Timer.Dispose();
        }
    }
}
