/*
 * Declares a source for the current DateTime, read through Now.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IDateTimeService
    {
        DateTime Now { get; }
    }
}
