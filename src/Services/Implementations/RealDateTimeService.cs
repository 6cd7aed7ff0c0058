/*
 * Supplies local wall-clock time through IDateTimeService, reading DateTime.Now on every access.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations {
    public class RealDateTimeService : IDateTimeService {
        public DateTime Now { get { return DateTime.Now; } }
    }
}
