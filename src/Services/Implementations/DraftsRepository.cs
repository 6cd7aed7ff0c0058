/*
 * Keeps per-mail draft metadata as an indented JSON array in Drafts.json, in the configured drafts
 * folder or else the app-data folder. Each change reads the whole file into a list, edits the list
 * and writes the whole list back. The lock wraps each single file read or write. CurrentDraft is
 * loaded lazily from the mail item in the active inspector window and matched to stored drafts by
 * its EntryID. A draft without an id is never written.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class DraftsRepository : IDraftsRepository
    {
        private readonly object _lockObject = new object();
        private const string DRAFTS_FILENAME = "Drafts.json";
        private MailDraft _currentDraft;

        private static string LannoliaDraftsFilePath
        {
            // A null or empty folder setting falls back to the app-data folder.
            get => string.IsNullOrEmpty(Settings.Default.LannoliaDraftsFolderPath)
                ? Path.Combine(PathHelper.GetAppDataLannoliaFolder(), DRAFTS_FILENAME)
                : Path.Combine(Settings.Default.LannoliaDraftsFolderPath, DRAFTS_FILENAME);
        }

        public MailDraft CurrentDraft
        {
            get
            {
                // The loaded draft is cached; assigning null makes the next read load it again.
                _currentDraft = _currentDraft ?? LoadCurrentDraft();

                return _currentDraft;
            }
            set
            {
                _currentDraft = value;
            }
        }

        public void SaveDraft()
        {
            // Drafts without an id, such as the blank one LoadCurrentDraft returns on failure, are
            // silently not saved.
            if (CurrentDraft.DraftId.IsNullOrEmpty())
            {
                return;
            }

            var drafts = GetAllDrafts();

            MailDraft mailDraft = drafts.FirstOrDefault(d => d.DraftId == CurrentDraft.DraftId);

            if (mailDraft == null)
            {
                // A new draft is stored as given, so its UpdatedAt is not stamped here, unlike the
                // update path.
                drafts.Add(CurrentDraft);
            }
            else
            {
                UpdateDraft(CurrentDraft, mailDraft);
            }

            SaveDrafts(drafts);
        }

        public void RemoveDraft(string draftId)
        {
            if (draftId.IsNullOrEmpty())
            {
                return;
            }

            var drafts = GetAllDrafts();

            MailDraft mailDraft = drafts.FirstOrDefault(d => d.DraftId == draftId);

            // The file is rewritten only when a matching draft is found.
            if (mailDraft != null)
            {
                drafts.Remove(mailDraft);
                SaveDrafts(drafts);
            }
        }

        public MailDraft GetDraftById(string draftId)
        {
            MailDraft mailDraft = GetAllDrafts().FirstOrDefault(d => d.DraftId == draftId);

            // An unknown id yields a fresh draft carrying that id, which is not stored until
            // SaveDraft runs.
            if (mailDraft == null)
            {
                mailDraft = new MailDraft();
                mailDraft.DraftId = draftId;
            }

            return mailDraft;
        }

        private void SaveDrafts(List<MailDraft> drafts)
        {
            lock (_lockObject)
            {
                File.WriteAllText(LannoliaDraftsFilePath, JsonConvert.SerializeObject(drafts, Formatting.Indented));
            }
        }

        private MailDraft LoadCurrentDraft()
        {
            try
            {
                // Needs an existing wrapper for the current window; passing false asks not to
                // create one. The draft id is the EntryID of the mail item in that window's
                // inspector.
                if (Globals.ThisAddIn.GetOrCreateCurrentWrapper(false) != null)
                {
                    var draftId = ViewModelLocator.Resolve<Services.Interfaces.IMailInteractionService>(Globals.ThisAddIn.GetOrCreateCurrentWrapper(false).Id)
                                      .ActiveWindowInspectorWrapper?.MailItem?.EntryID;
                    if (!string.IsNullOrWhiteSpace(draftId))
                    {
                        return GetDraftById(draftId);
                    }
                }

                return new MailDraft();
            }
            catch
            {
                return new MailDraft();
            }
        }

        private List<MailDraft> GetAllDrafts()
        {
            // A missing file is created holding an empty array, so later reads find valid JSON.
            if (!File.Exists(LannoliaDraftsFilePath))
            {
                lock (_lockObject)
                {
                    File.WriteAllText(LannoliaDraftsFilePath, "[]");
                }

                return new List<MailDraft>();
            }

            var json = "[]";
            lock (_lockObject)
            {
                json = File.ReadAllText(LannoliaDraftsFilePath);
            }

            // An empty file counts as no drafts rather than being handed to the deserializer.
            if (json.IsNullOrEmpty())
            {
                return new List<MailDraft>();
            }

            return JsonConvert.DeserializeObject<List<MailDraft>>(json);
        }

        /// <summary>
        /// Copies only the listed fields onto the stored draft, keeping its DraftId. UpdatedAt is
        /// set from local DateTime.Now converted to a Unix timestamp.
        /// </summary>
        private void UpdateDraft(MailDraft draft, MailDraft existingDraft)
        {
            existingDraft.PersonObjects = draft.PersonObjects;
            existingDraft.RelatedObjects = draft.RelatedObjects;
            existingDraft.UpdatedAt = System.DateTime.Now.ConvertToUnixTimestamp();
            existingDraft.IsCrmChecked = draft.IsCrmChecked;
            existingDraft.AllowDownloads = draft.AllowDownloads;
            existingDraft.CrmAppliedManually = draft.CrmAppliedManually;
            existingDraft.DeviceEventTrackModel = draft.DeviceEventTrackModel;
            existingDraft.Showcase = draft.Showcase;
        }
    }
}
