/*
 * Keeps one serialized Session object in an XML file, which is written, read back and deleted
 * through one static lock so that these file operations run one at a time within the process. The
 * file lives in the configured session folder, or in the app-data folder when no folder is set.
 * Failures are reported to telemetry and the log and are not rethrown. Callers see a failed read
 * as null and get no signal when a save fails. CurrentSession loads the file lazily and caches the
 * result.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    internal class SessionRepository : ISessionRepository
    {
        private ILoggerService _loggerService { get; }
        private ITelemetryService _telemetryService { get; }

        private const string SESSION_FILENAME = "Session.xml";

        /// <summary>
        /// Static, so it is shared by every instance and by the static GetSession.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static Session _currentSession = null;

        /// <summary>
        /// Recomputed on each access, so a change to the folder setting applies to the next read or
        /// write.
        /// </summary>
        private static string SessionFilePath
        {
            get
            {
                string sessionFilePath;

                if (string.IsNullOrEmpty(Settings.Default.SessionFolderPath))
                    sessionFilePath = Path.Combine(PathHelper.GetAppDataLannoliaFolder(), SESSION_FILENAME);
                else
                    sessionFilePath = Path.Combine(Settings.Default.SessionFolderPath, SESSION_FILENAME);

                return sessionFilePath;
            }
        }

        public SessionRepository(ILoggerService loggerService, ITelemetryService telemetryService)
        {
            this._loggerService = loggerService;
            this._telemetryService = telemetryService;
        }

        public void SaveSession(Session session)
        {
            lock (_lockObject)
            {
                this._loggerService.Log($"Saving session to local storage '{SessionFilePath}'", LogLevel.Info);

                try
                {
                    // FileMode.Create replaces any existing file, so each save overwrites the
                    // previous session in full.
                    using (FileStream fileStream = new FileStream(SessionFilePath, FileMode.Create))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(Session));

                        xmlSerializer.Serialize(fileStream, session);
                    }
                }
                catch (Exception ex)
                {
                    this._telemetryService.Notify(ex);
                    this._loggerService.Log(ex, LogLevel.Error);
                }
            }
        }

        public static Session CurrentSession
        {
            get
            {
                // A null result is not cached, so while no file exists each get tries to read it
                // again.
                if (_currentSession == null)
                    _currentSession = GetSession();

                return _currentSession;
            }
            set
            {
                // Changes only the in-memory value and does not write anything to disk.
                _currentSession = value;
            }
        }

        /// <summary>
        /// Static, so it logs through ViewModelLocator rather than through the injected services.
        /// It returns null for a missing file and also for one that cannot be read or deserialized.
        /// </summary>
        public static Session GetSession()
        {
            lock (_lockObject)
            {
                ViewModelLocator.LoggerService.Log($"Getting session from local storage '{SessionFilePath}'", LogLevel.Info);

                if (!File.Exists(SessionFilePath))
                {
                    ViewModelLocator.LoggerService.Log($"There is no session on local storage '{SessionFilePath}'", LogLevel.Info);
                    return null;
                }

                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(Session));
                    using (FileStream fileStream = new FileStream(SessionFilePath, FileMode.Open))
                        return (Session)xmlSerializer.Deserialize(fileStream);
                }
                catch (Exception ex)
                {
                    ViewModelLocator.TelemetryService.Notify(ex);
                    ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
                }

                return null;
            }
        }

        public void ClearSession()
        {
            lock (_lockObject)
            {
                try
                {
                    this._loggerService.Log($"Removing session information from local storage '{SessionFilePath}'", LogLevel.Info);
                    // File.Delete does not throw when the file is already absent, so clearing
                    // twice is harmless.
                    File.Delete(SessionFilePath);
                }
                catch (Exception ex)
                {
                    this._telemetryService.Notify(ex);
                    this._loggerService.Log(ex, LogLevel.Error);
                }
            }
        }
    }
}
