/*
 * Thin wrappers over System.IO file calls, so callers depend on IFileService rather than on the
 * static File API.
 */
using System.IO;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class FileService : IFileService
    {
        public long GetFileLength(string filePath)
        {
            // FileInfo.Length throws FileNotFoundException for a missing file, unlike ReadFile
            // below.
            var file = new FileInfo(filePath);
            return file.Length;
        }

        public bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public string ReadFile(string path)
        {
            // A missing file reads as an empty string rather than throwing.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void WriteToFile(string path, string data)
        {
            File.WriteAllText(path, data);
        }

        public void Delete(string filePath)
        {
            File.Delete(filePath);
        }
    }
}
