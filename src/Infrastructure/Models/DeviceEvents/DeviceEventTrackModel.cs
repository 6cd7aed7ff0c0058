/*
 * Mutable record of whether tracking has started, with optional start and end times of one plugin
 * usage span.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents
{
    public class DeviceEventTrackModel
    {
        public bool IsInitialized { get; set; }
        public DateTime? StartUtcTimeUsedPlugin { get; set; }
        public DateTime? EndUtcTimeUsedPlugin { get; set; }
    }
}
