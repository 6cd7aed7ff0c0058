/*
 * Per-draft record of CRM selections, plugin use, download permission, device-event tracking and
 * the attached showcase, with creation and update timestamps.
 */
using System;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class MailDraft
    {
        public MailDraft()
        {
            // Uses local time passed through the ConvertToUnixTimestamp extension. UpdatedAt stays
            // 0 until a caller sets it.
            CreatedAt = DateTime.Now.ConvertToUnixTimestamp();
        }

        public long UpdatedAt { get; set; }
        public long CreatedAt { get; set; }

        public bool IsCrmChecked { get; set; }
        public bool CrmAppliedManually { get; set; }

        public string DraftId { get; set; }

        /// <summary>
        /// Neither CRM list is initialized, so both are null until assigned.
        /// </summary>
        public List<CrmCheckedModel> PersonObjects { get; set; }
        public List<CrmCheckedModel> RelatedObjects { get; set; }

        public bool PluginWasOpened { get; set; }

        public bool AllowDownloads { get; set; }

        public DeviceEventTrackModel DeviceEventTrackModel { get; set; }

        public ShowcaseModel Showcase { get; set; }
    }
}
