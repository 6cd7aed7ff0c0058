/*
 * Serializable add-in state: counters for the new-version prompt, the last theme, files still
 * processing, pending showcases and their owners, and device identifiers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    [Serializable]
    public class LannoliaData
    {
        /// <summary>
        /// A new instance starts with empty lists, so callers can add items without null checks
        /// unless a setter later assigns null.
        /// </summary>
        public LannoliaData()
        {
            ProcessingFiles = new List<IdNameModel>();
            ShowcaseModels = new List<ShowcaseModel>();
            ShowcaseOwners = new List<ShowcaseOwner>();
        }

        /// <summary>
        /// Plain integer with no bounds; nothing here increments or resets it.
        /// </summary>
        public int DismissesNewVersionCount { get; set; }

        public string LastReleasedVersion { get; set; }

        public string LastThemeId { get; set; }

        public List<IdNameModel> ProcessingFiles { get; set; }

        public List<ShowcaseModel> ShowcaseModels { get; set; }

        public string DeviceId { get; set; }

        public string UserDevice { get; set; }

        public List<ShowcaseOwner> ShowcaseOwners { get; set; }

        /// <summary>
        /// Set on the empty data returned when the file exists but could not be opened, so it is never saved over it.
        /// </summary>
        [XmlIgnore]
        public bool IsUnreadable { get; set; }
    }
}
