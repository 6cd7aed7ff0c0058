using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IUploadValidationService
    {
        FilesValidationResult ValidateFiles(string[] files);
    }
}
