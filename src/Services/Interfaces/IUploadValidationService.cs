using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IUploadValidationService
    {
        /// <summary>
        /// Validates the files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns>Validation result.</returns>
        FilesValidationResult ValidateFiles(string[] files);
    }
}
