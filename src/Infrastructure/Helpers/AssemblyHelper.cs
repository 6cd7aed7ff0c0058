/*
 * Reports facts about the running add-in and machine: the add-in assembly version, the host
 * client's version string, its major number and friendly name, its bitness, and total physical
 * memory. Version text flows from GetOutlookVersion through GetOutlookMajorVersion into
 * GetOutlookVersionName, and each step falls back to a fixed value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Microsoft.VisualBasic.Devices;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    static class AssemblyHelper
    {
        private static readonly Dictionary<int, string> Versions = new Dictionary<int, string>
        {
            { 16, "Outlook 2016" },
            { 15, "Outlook 2013" },
            { 14, "Outlook 2010" },
            { 12, "Outlook 2007" },
            { 11, "Outlook 2003" }
        };

        public static Version GetCurrentAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static string GetOutlookVersion()
        {
            try
            {
                return Globals.ThisAddIn.Application.Version;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Takes the text before the first dot, so "16.0.4266" gives "16"; a null version throws
        /// inside and returns "0".
        /// </summary>
        public static string GetOutlookMajorVersion(string version)
        {
            try
            {
                return version.Split('.')[0];
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Example: "15.0.5023" gives major 15 and "Outlook 2013", or "Outlook_2013" with
        /// avoidSpaces; an empty, null or unlisted version such as "17.0" fails the conversion or
        /// the lookup and returns "Unknown".
        /// </summary>
        public static string GetOutlookVersionName(string version, bool avoidSpaces = false)
        {
            string result;
            try
            {
                var major = Convert.ToInt16(GetOutlookMajorVersion(version));
                result = Versions[major];
            }
            catch
            {
                return "Unknown";
            }

            return avoidSpaces ? result?.Replace(" ", "_") : result;
        }

        public static string GetOutlookBitness()
        {
            try
            {
                if (!Guid.TryParse(Globals.ThisAddIn.Application.ProductCode, out var productCode))
                    productCode = new Guid();
                // The byte at index 8 of the product code decides: nonzero reports x64 and zero
                // reports x86; any exception also gives x86.
                return productCode.ToByteArray()[8] != 0 ? "x64" : "x86";
            }
            catch (Exception)
            {
                return "x86";
            }
        }

        public static ulong GetAvailableMemoryVolume()
        {
            // Total installed physical memory in bytes, taken from ComputerInfo.
            return new ComputerInfo().TotalPhysicalMemory;
        }

        public static double GetAvailableMemoryVolumeGb()
        {
            var memVolume = GetAvailableMemoryVolume();
            // Three divisions by 1024 turn bytes into GiB, then rounding gives a whole number with
            // halves going up, so 12.5 becomes 13 and 7.9 becomes 8.
            var gbytes = (double)memVolume / 1024 / 1024 / 1024;
            return Math.Round(gbytes, MidpointRounding.AwayFromZero);
        }
    }
}
