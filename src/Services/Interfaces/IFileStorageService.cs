/*
 * Contract for storing asset streams as local files under a key and finding them again by that
 * key.
 */
using System.IO;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IFileStorageService
    {
        Task<string> SaveAsset(Stream stream, string assetUri, string extension = null, string contentType = null);
        string GetAsset(string assetUri);
    }
}
