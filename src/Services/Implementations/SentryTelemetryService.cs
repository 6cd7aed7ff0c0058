/*
 * Reports exceptions to Sentry through a SharpRaven RavenClient, tagged with the assembly version
 * as the release and the environment stored in settings. The constructor builds the client and
 * turns reporting on; if that fails, the error is logged locally. Configure attaches the user ID
 * and an organization tag once, and later calls are ignored. Any Notify failure is logged locally
 * rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using SharpRaven;
using SharpRaven.Data;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class SentryTelemetryService : ITelemetryService
    {
        private readonly ILoggerService _loggerService;
        private readonly RavenClient _ravenClient;
        /// <summary>
        /// Kept so Configure can set the user that the client reads through this factory.
        /// </summary>
        private readonly LannoliaUserFactory _lannoliaUserFactory;
        /// <summary>
        /// Static, so its value is shared by all instances of the service.
        /// </summary>
        private static bool IsEnabled { get; set; }

        public bool IsConfigured { get; private set; }

        private const string SentryDsn = "YOUR_SENTRY_DSN";

        public SentryTelemetryService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            try
            {
                _lannoliaUserFactory = new LannoliaUserFactory();
                _ravenClient = new RavenClient(SentryDsn, null, null, _lannoliaUserFactory)
                {
                    Release = Assembly.GetExecutingAssembly().GetName().Version.ToString()
                };
                // Read once here, so an environment stored later by EnvironmentService only
                // affects clients built afterwards.
                _ravenClient.Environment = Properties.Settings.Default.Environment;
                IsEnabled = true;
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
            }
        }

        public void Configure(string organizationId, UserModel userModel)
        {
            // Skipped when already configured or when the client failed to build, so the user and
            // organization are set at most once.
            if (IsConfigured || _ravenClient == null)
            {
                return;
            }

            // From here on, the factory's Create returns this user ID.
            _lannoliaUserFactory.User = userModel.UserId;
            _ravenClient.Tags["organization"] = organizationId;
            IsConfigured = true;
        }

        #region notify non async

        public void Notify(Exception exception)
        {
            if (!IsEnabled) return;
            try
            {
                _ravenClient.Capture(new SentryEvent(exception));
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
            }
        }

        public void Notify(Exception exception, ExceptionMetadata exceptionMetadata)
        {
            if (!IsEnabled) return;
            try
            {
                var sentryEvent = new SentryEvent(exception);
                // Each metadata entry becomes a tag whose value is the entry's ToString.
                sentryEvent.Tags.AddRange(GetTags(exceptionMetadata));
                _ravenClient.Capture(sentryEvent);
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
            }
        }

        #endregion

        #region notify async

        /// <summary>
        /// Same as Notify, but awaits the send; a failing send is logged, and the returned task
        /// still completes normally.
        /// </summary>
        public async Task NotifyAsync(Exception exception)
        {
            if (!IsEnabled) return;
            try
            {
                await _ravenClient.CaptureAsync(new SentryEvent(exception));
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
            }
        }

        public async Task NotifyAsync(Exception exception, ExceptionMetadata exceptionMetadata)
        {
            if (!IsEnabled) return;
            try
            {
                var sentryEvent = new SentryEvent(exception);
                sentryEvent.Tags.AddRange(GetTags(exceptionMetadata));
                await _ravenClient.CaptureAsync(sentryEvent);
            }
            catch (Exception exc)
            {
                _loggerService.Log(exc, LogLevel.Error);
            }
        }

        #endregion

        private IEnumerable<KeyValuePair<string, string>> GetTags(ExceptionMetadata exceptionMetadata)
        {
            foreach (KeyValuePair<string, object> entry in exceptionMetadata.GetEntries())
            {
                // A lazy iterator: entries are read when AddRange enumerates it, which happens
                // inside the caller's try block.
                yield return new KeyValuePair<string, string>(entry.Key, entry.Value.ToString());
            }
        }
    }
}
