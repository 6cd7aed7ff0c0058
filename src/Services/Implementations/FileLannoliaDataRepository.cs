/*
 * Persists a single LannoliaData record as an XML file and offers a getter or updater for each
 * stored piece: theme id, device details, processing files, showcase models and owners, and
 * new-version prompt data. No copy is kept in memory. Every call deserializes the whole file again
 * through GetLannoliaData, and every change edits that fresh object and writes it back whole
 * through SaveLannoliaData. A missing file reads as an empty record, and read or write errors go
 * to telemetry and the logger instead of being thrown. A static lock orders file reads and writes
 * among all instances in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class FileLannoliaDataRepository : ILannoliaDataRepository
    {
        private const string LANNOLIA_DATA_FILENAME = "LannoliaData.xml";
        /// <summary>
        /// Computed on each access, so a changed LannoliaDataFolderPath setting takes effect on the
        /// next read or save; when the setting is empty, the file sits in the folder that
        /// PathHelper gives for application data.
        /// </summary>
        private static string LannoliaDataFilePath
        {
            get
            {
                return string.IsNullOrEmpty(Settings.Default.LannoliaDataFolderPath) 
                    ? Path.Combine(PathHelper.GetAppDataLannoliaFolder(), LANNOLIA_DATA_FILENAME) 
                    : Path.Combine(Settings.Default.LannoliaDataFolderPath, LANNOLIA_DATA_FILENAME);
            }
        }
        /// <summary>
        /// Static, so every repository instance shares it; it covers a single read or a single
        /// write, not a whole read-change-save sequence.
        /// </summary>
        private static readonly object _lockObject = new object();
        private readonly ILoggerService _loggerService;
        private readonly ITelemetryService _telemetryService;

        public FileLannoliaDataRepository(ILoggerService loggerService, ITelemetryService telemetryService)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
        }



        public string GetLastThemeId()
        {
            // When the file is missing or unreadable this is an empty record, so the result is
            // whatever default a new LannoliaData carries.
            var lannoliaData = GetLannoliaData();

            return lannoliaData.LastThemeId;
        }

        public void SaveLastThemeId(string themeId)
        {
            var lannoliaData = GetLannoliaData();
            lannoliaData.LastThemeId = themeId;
            SaveLannoliaData(lannoliaData);
        }

        public string GetDeviceId()
        {
            return GetLannoliaData().DeviceId;
        }

        public string GetUserDevice()
        {
            return GetLannoliaData().UserDevice;
        }

        public void SaveDeviceIdAndUserModel(string deviceId, string userDevice)
        {
            var lannoliaData = GetLannoliaData();
            lannoliaData.DeviceId = deviceId;
            lannoliaData.UserDevice = userDevice;

            SaveLannoliaData(lannoliaData);
        }

        public void AddProcessingFile(IdNameModel file)
        {
            var lannoliaData = GetLannoliaData();

            // The stored list may be null, so it is created before the first add.
            if (lannoliaData.ProcessingFiles == null)
            {
                lannoliaData.ProcessingFiles = new List<IdNameModel>();
            }

            // There is no duplicate check: adding the same Id twice stores two entries, and
            // RemoveProcessingFile then removes one per call.
            lannoliaData.ProcessingFiles.Add(file);

            SaveLannoliaData(lannoliaData);
        }


        public void RemoveProcessingFile(string ticketId)
        {
            var lannoliaData = GetLannoliaData();

            // Only the first entry with a matching Id is removed; with no match the file is left
            // untouched and no save happens.
            var processingFile = lannoliaData.ProcessingFiles?.FirstOrDefault(x => x.Id == ticketId);

            if (processingFile != null)
            {
                lannoliaData.ProcessingFiles.Remove(processingFile);
                SaveLannoliaData(lannoliaData);
            }
        }

        public void ClearProcessingFiles()
        {
            var lannoliaData = GetLannoliaData();
            // The record is saved even when the list was null and nothing was cleared.
            lannoliaData.ProcessingFiles?.Clear();
            SaveLannoliaData(lannoliaData);
        }

        public List<IdNameModel> GetAllProcessingFiles()
        {
            var lannoliaData = GetLannoliaData();

            // The list comes from a freshly read record, so editing it changes nothing on disk;
            // changes are persisted only through the Add and Remove methods.
            return lannoliaData.ProcessingFiles ?? new List<IdNameModel>();
        }

        public void RemoveShowcaseFinalizationModel(string showcaseId)
        {
            var lannoliaData = GetLannoliaData();

            // Matches by Id and removes only the first hit; with no match nothing is written.
            var showcaseModel = lannoliaData.ShowcaseModels?.FirstOrDefault(x => x.Id == showcaseId);

            if (showcaseModel != null)
            {
                lannoliaData.ShowcaseModels.Remove(showcaseModel);
                SaveLannoliaData(lannoliaData);
            }
        }

        public List<ShowcaseModel> GetShowcaseModels()
        {
            var lannoliaData = GetLannoliaData();

            return lannoliaData.ShowcaseModels ?? new List<ShowcaseModel>();
        }

        public void AddShowcaseModel(ShowcaseModel showcaseModel)
        {
            var lannoliaData = GetLannoliaData();

            if (lannoliaData.ShowcaseModels == null)
            {
                lannoliaData.ShowcaseModels = new List<ShowcaseModel>();
            }

            lannoliaData.ShowcaseModels.Add(showcaseModel);

            SaveLannoliaData(lannoliaData);
        }

        public void SaveDismissesNewVersionCount(int count)
        {
            var lannoliaData = GetLannoliaData();

            lannoliaData.DismissesNewVersionCount = count;

            SaveLannoliaData(lannoliaData);
        }

        public int? GetDismissesNewVersionCount()
        {
            var lannoliaData = GetLannoliaData();

            return lannoliaData.DismissesNewVersionCount;
        }

        public void SaveLastReleasedVersion(string newReleasedVersion)
        {
            var lannoliaData = GetLannoliaData();

            lannoliaData.LastReleasedVersion = newReleasedVersion;

            SaveLannoliaData(lannoliaData);
        }

        public string GetLastReleasedVersion()
        {
            var lannoliaData = GetLannoliaData();

            return lannoliaData.LastReleasedVersion;
        }

        public void SaveShowcaseOwner(ShowcaseOwner showcaseOwner)
        {
            var lannoliaData = GetLannoliaData();

            if (lannoliaData.ShowcaseOwners == null)
            {
                lannoliaData.ShowcaseOwners = new List<ShowcaseOwner>();
            }

            // Owners are appended with no check on ShowcaseId, so several owners for one showcase
            // can build up; RemoveShowcaseOwner drops only the first.
            lannoliaData.ShowcaseOwners.Add(showcaseOwner);

            SaveLannoliaData(lannoliaData);
        }

        public List<ShowcaseOwner> GetShowcaseOwners()
        {
            var lannoliaData = GetLannoliaData();

            return lannoliaData.ShowcaseOwners ?? new List<ShowcaseOwner>();
        }

        public void RemoveShowcaseOwner(string showcaseId)
        {
            var lannoliaData = GetLannoliaData();

            var model = lannoliaData.ShowcaseOwners?.FirstOrDefault(x => x.ShowcaseId == showcaseId);

            if (model != null)
            {
                lannoliaData.ShowcaseOwners.Remove(model);
                SaveLannoliaData(lannoliaData);
            }
        }

        private LannoliaData GetLannoliaData()
        {
            try
            {
                // With no file yet, control skips to the final return and an empty record comes
                // back; the first save then writes it as a new file.
                if (File.Exists(LannoliaDataFilePath))
                {
                    var serializer = new XmlSerializer(typeof(LannoliaData));

                    // The lock keeps a read from overlapping a save in this process; if another
                    // process holds the file, File.OpenRead fails and control lands in the catch
                    // below.
                    lock (_lockObject)
                    using (var reader = File.OpenRead(LannoliaDataFilePath))
                    {
                        return (LannoliaData)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors other than IO or access failures, such as the InvalidOperationException
                // that XmlSerializer throws for malformed XML, leave IsUnreadable false, so the
                // next save replaces that file with the updated empty record.
                _telemetryService.Notify(exception);
                _loggerService.Log(exception, LogLevel.Error);

                // A file that is there but cannot be opened is kept: no save writes this empty data over it.
                return new LannoliaData { IsUnreadable = exception is IOException || exception is UnauthorizedAccessException };
            }

            return new LannoliaData();
        }

        private void SaveLannoliaData(LannoliaData lannoliaData)
        {
            // Every updater passes through here, so this single check enforces the rule for all of
            // them; the caller's change is dropped without notice.
            if (lannoliaData.IsUnreadable)
            {
                return;
            }

            lock (_lockObject)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(LannoliaData));

                    // Written beside the file and then swapped in, so a save cut off midway leaves the last whole file.
                    var writer = new FileStream(LannoliaDataFilePath + ".tmp", FileMode.Create);

                    serializer.Serialize(writer, lannoliaData);

                    // The stream must be closed before Replace or Move runs, or the temporary file
                    // would still be open and the swap would fail.
                    writer.Close();
                    writer.Dispose();

                    // File.Replace needs an existing destination, so the first save moves the
                    // temporary file into place instead; passing null as the backup name means no
                    // backup copy is kept.
                    if (File.Exists(LannoliaDataFilePath))
                    {
                        File.Replace(LannoliaDataFilePath + ".tmp", LannoliaDataFilePath, null);
                    }
                    else
                    {
                        File.Move(LannoliaDataFilePath + ".tmp", LannoliaDataFilePath);
                    }
                }
                catch (Exception exception)
                {
                    // Save failures are reported but not rethrown, so callers cannot tell that the
                    // change was not written.
                    _telemetryService.Notify(exception);
                    _loggerService.Log(exception, LogLevel.Error);
                }
            }
        }
    }
}
