/*
 * Collects version and machine facts for diagnostics. Add-in and Outlook details come from
 * AssemblyHelper, operating system details come from Environment, and the OS name, machine model
 * and chassis kind come from WMI queries. Each WMI-based method catches any exception and returns
 * "Unknown", so the caller gets a string and not an error. The methods keep no state and can be
 * called in any order.
 */
using System;
using System.Linq;
using System.Management;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class AssemblyVersionService : IAssemblyVersionService
    {
        public Version GetCurrentVersion()
        {
            return AssemblyHelper.GetCurrentAssemblyVersion();
        }

        public string GetOsName()
        {
            try
            {
                // Takes the Caption of the first Win32_OperatingSystem row; with no rows or a null
                // Caption the result is null and the method returns "Unknown".
                var name = (from x in new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
                            select x.GetPropertyValue("Caption")).FirstOrDefault();
                return name?.ToString() ?? "Unknown";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        public string GetOsBitness()
        {
            return Environment.Is64BitOperatingSystem ? "x64" : "x86";
        }

        public string GetOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        public string GetModel()
        {
            try
            {
                // Joins the manufacturer and model of the first Win32_ComputerSystem row with a
                // space; a null property becomes an empty piece of the string, so only an empty
                // result set gives null and thus "Unknown".
                var name = (from x in new ManagementObjectSearcher("Select Model, Manufacturer  from Win32_ComputerSystem").Get().Cast<ManagementObject>()
                            select $"{x.GetPropertyValue("Manufacturer")} {x.GetPropertyValue("Model")}").FirstOrDefault();
                return name ?? "Unknown";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        public string GetChasisType()
        {
            object chassis;
            try
            {
                ObjectQuery query = new ObjectQuery("Select ChassisTypes from Win32_SystemEnclosure");
                ManagementScope scope = new ManagementScope(@"root/cimv2");
                // The searcher and the result collection are disposed when this block ends, so the
                // first ChassisTypes value is held in chassis before leaving it.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    chassis = ((from x in results.Cast<ManagementObject>()
                        select x.GetPropertyValue("ChassisTypes")).FirstOrDefault());
                }
            }
            catch (Exception)
            {
                return "Unknown";
            }

            if (chassis == null)
            {
                return "Unknown";
            }
            // ChassisTypes is an array property and only its first entry decides the result, so an
            // enclosure reporting {10, 3} is read as 10 and yields "Laptop".
            ushort[] types = (ushort[])chassis;

            if (types.Length == 0)
            {
                return "Unknown";
            }
            var type = types[0];

            // Values 1 and 2 give "Unknown", matching the empty and missing cases above, while any
            // value not listed, such as 3 or 4, falls to the default and is reported as "Desktop".
            switch (type)
            {
                case 1:
                case 2:
                    return "Unknown";
                case 8:
                case 11:
                case 30:
                case 31:
                case 32:
                    return "Tablet";
                case 9:
                case 10:
                    return "Laptop";
                default:
                    return "Desktop";
            }
        }


        public string GetOutlookVersion()
        {
            return AssemblyHelper.GetOutlookVersion();
        }

        public string GetOutlookVersionName()
        {
            // Feeds this service's own Outlook version string into AssemblyHelper to get the
            // display name.
            return AssemblyHelper.GetOutlookVersionName(GetOutlookVersion(), false);
        }

        public string GetOutlookBitness()
        {
            return AssemblyHelper.GetOutlookBitness();
        }

        public ulong GetAvailableMemory()
        {
            return AssemblyHelper.GetAvailableMemoryVolume();
        }

        public double GetAvailableMemoryGb()
        {
            return AssemblyHelper.GetAvailableMemoryVolumeGb();
        }
    }
}
