/*
 * Declares the supported CultureInfo list and the selected culture, which start-up applies to
 * threads and resources.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ILanguageService
    {
        List<CultureInfo> SupportedLanguages { get; }
        CultureInfo GetSelectedLanguage();
    }
}
