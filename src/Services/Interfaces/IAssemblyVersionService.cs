/*
 * Declares queries for the current Version, several string facts about the operating system,
 * device and Outlook, and available memory both as a ulong and as a double.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IAssemblyVersionService
    {
        Version GetCurrentVersion();
        string GetOsName();
        string GetOsBitness();
        string GetOsVersion();
        string GetModel();
        string GetChasisType();
        string GetOutlookVersion();
        string GetOutlookVersionName();
        string GetOutlookBitness();
        ulong GetAvailableMemory();
        double GetAvailableMemoryGb();
    }
}
