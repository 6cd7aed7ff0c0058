/*
 * Retries finalizing one showcase in the background until it succeeds or fails three times. The
 * callback runs on the thread pool, first at once and then every 10 seconds. Each tick checks
 * connectivity, initializes the API service if needed, and awaits FinalizeShowcaseAsync. Success
 * and giving up both end with the timer disposed and FinalizationEnd raised with the showcase id.
 * Dispose stops the work without raising the event.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class ShowcaseFinalizationTimer : IDisposable
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ILoggerService _loggerService;
        private readonly ILannoliaApiService _lannoliaApiService;
        private readonly ShowcaseModel _showcaseModel;

        /// <summary>
        /// Set on success or by Dispose; once true, ticks do nothing.
        /// </summary>
        private bool _isFinalizationCompleted;
        /// <summary>
        /// Counts only finalize attempts that threw; ticks skipped while offline are not counted.
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// Ticks can arrive while an earlier async callback is still awaiting the API, so this flag
        /// makes such ticks return at once instead of finalizing the same showcase twice.
        /// </summary>
        private bool _isCurrentlyWorking;

        public ShowcaseFinalizationTimer(
            ILannoliaApiLogicService lannoliaApiLogicService,
            ILoggerService loggerService,
            ILannoliaApiService lannoliaApiService,
            ShowcaseModel showcaseModel)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _loggerService = loggerService;
            _lannoliaApiService = lannoliaApiService;
            _showcaseModel = showcaseModel;

            // The custom Timer fires immediately and then every 10 seconds, so the first attempt
            // starts during construction.
            Timer = new Timer(TimeSpan.FromSeconds(10));
            Timer.OnTick += TimerCallBack;
        }

        public event EventHandler<string> FinalizationEnd;

        private Timer Timer { get; }

        public string ShowcaseId => _showcaseModel.Id;

        private async void TimerCallBack(object sender, EventArgs e)
        {
            if (!_isCurrentlyWorking)
            {
                _isCurrentlyWorking = true;
                if (!_isFinalizationCompleted)
                {
                    try
                    {
                        // Offline ticks return early and use no retry, so a long outage never
                        // exhausts the three attempts.
                        if (!_lannoliaApiService.IsNetworkConnectivityAvailable)
                        {
                            _isCurrentlyWorking = false;
                            return;
                        }

                        if (!_lannoliaApiLogicService.ApiService.IsInitialized)
                        {
                            _lannoliaApiLogicService.ApiService.Initialize();
                        }

                        await _lannoliaApiLogicService.FinalizeShowcaseAsync(_showcaseModel);

                        _isFinalizationCompleted = true;
                        StopFinalization();
                    }
                    catch (Exception exception)
                    {
                        _loggerService.Log(exception, LogLevel.Error);

                        // With failures on the first three attempts (about 0, 10 and 20 seconds),
                        // the count reaches 3 on the third and finalization stops.
                        _retryCount++;
                        if (_retryCount >= 3)
                        {
                            StopFinalization();
                        }
                    }
                }

                _isCurrentlyWorking = false;
            }
        }

        private void StopFinalization()
        {
            // Called both after success and after the third failure, so a FinalizationEnd handler
            // gets the showcase id in either case and cannot tell them apart from the arguments.
            Timer.Dispose();
            FinalizationEnd?.Invoke(this, ShowcaseId);
        }

        public void Dispose()
        {
            // Marking completion first means a tick already queued does nothing and raises no
            // FinalizationEnd.
            _isFinalizationCompleted = true;
            Timer.Enabled = false;
            Timer.Dispose();
        }
    }
}
