/*
 * Holds a list of boolean validation outcomes, created empty so callers can add at once, plus one
 * error message.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class FilesValidationResult
    {
        public FilesValidationResult()
        {
            IsFileValidationOk = new List<bool>();
        }

        public List<bool> IsFileValidationOk { get; set; }

        public string ErrorMessage { get; set; }
    }
}
