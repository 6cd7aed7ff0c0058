/*
 * File logger whose file name carries the add-in version, the Outlook version and bitness, the
 * available memory in GB and the current day, and whose lines hold only the message. A name looks
 * like Lannolia_<version>_<Outlook version><bitness>_<ram>Gb_<dd-MM-yy>.txt.
 */
using System;
using System.Globalization;
using System.Text;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers
{
    public class PerformanceCounterFileLoggerService : FileLoggerService
    {
        public PerformanceCounterFileLoggerService(string logStorageFolder, Type type) : base(logStorageFolder, type)
        {
        }

        protected override string GetFileName()
        {
            var ramGb = AssemblyHelper.GetAvailableMemoryVolumeGb();
            var assemblyVersion = AssemblyHelper.GetCurrentAssemblyVersion();
            var outlookBitness = AssemblyHelper.GetOutlookBitness();
            var outlookVersion = AssemblyHelper.GetOutlookVersionName(AssemblyHelper.GetOutlookVersion(), true);

            // The invariant culture keeps the date separators the same on any locale, and the name
            // changes once per day.
            var fileNameBuilder = new StringBuilder("Lannolia")
                .Append("_").Append(assemblyVersion)
                .Append("_").Append(outlookVersion + outlookBitness)
                .Append("_").Append($"{ramGb}Gb")
                .Append("_").Append(DateTime.Now.ToString("dd-MM-yy", CultureInfo.InvariantCulture));

            fileNameBuilder.Append(".txt");
            return fileNameBuilder.ToString();
        }

        protected override string GetConversionPattern()
        {
            // Message followed by a newline, with no timestamp, level or logger name.
            return "%m%n";
        }
    }
}
