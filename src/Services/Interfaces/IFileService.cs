/*
 * Declares file queries by path: the length as a long, and existence.
 */
namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IFileService
    {
        long GetFileLength(string filePath);
        bool IsFileExist(string filePath);
    }
}
