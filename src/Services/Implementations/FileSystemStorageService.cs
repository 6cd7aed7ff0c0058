/*
 * Keeps downloaded assets as files in one local folder, each named from an asset key and an
 * extension. SaveAsset creates the folder if it is missing and picks an extension from the content
 * type when none is given. If a file of that name already exists it returns it; otherwise it
 * copies the stream into a new file and removes the partial file if the copy fails. Any failure is
 * reported to telemetry and the log and becomes an empty string. GetAsset finds a file for a key
 * by trying each known extension in list order, so saving and reading must see the same folder
 * setting and extension list.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    internal class FileSystemStorageService : IFileStorageService
    {
        /// <summary>
        /// Order matters: GetExtensionByContentType starts from the first entry found inside the
        /// content type, and GetAsset returns the first existing file, so earlier entries win.
        /// </summary>
        public static string[] PossibleAssetExtensions { get; } = new[]
        {
            "mp3",
            "m4a",
            "wma",
            "wav",
            "dwg",
            "dxf",
            "stl",
            "iges",
            "step",
            "epub",
            "pdf",
            "ppt",
            "pptx",
            "pps",
            "ppsx",
            "key",
            "xls",
            "xlsx",
            "doc",
            "docx",
            "rtf",
            "txt",
            "pages",
            "numbers",
            "ibooks",
            "mov",
            "mp4",
            "m4v",
            "wmv",
            "3gp",
            "mpg",
            "mpeg",
            "rm",
            "avi",
            "asf",
            "flv",
            "ogv",
            "ogg",
            "jpg",
            "jpeg",
            "png",
            "zip"
        };

        /// <summary>
        /// Subfolder of the add-in's app data folder, used only when no folder path is configured
        /// in settings.
        /// </summary>
        private const string IMAGES_FOLDERNAME = "Images";

        private readonly ILoggerService _loggerService;
        private readonly ITelemetryService _telemetryService;

        public FileSystemStorageService(ILoggerService loggerService, ITelemetryService telemetryService)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
        }

        public async Task<string> SaveAsset(Stream stream, string assetUri, string extension = null, string contentType = null)
        {
            try
            {
                // GetFilesPath reads settings on each call, so the folder is checked and created
                // at whatever path is configured at save time.
                if (!Directory.Exists(GetFilesPath()))
                {
                    Directory.CreateDirectory(GetFilesPath());
                }


                // An explicit extension always wins. A null contentType here reaches Contains and
                // throws, which the outer catch reports and turns into an empty string.
                if (extension == null)
                {
                    extension = GetExtensionByContentType(contentType);
                }

                var fileName = GetAssetFileName(assetUri, extension);
                // An existing file for the same key and extension is returned without reading the
                // stream, so saving the same asset twice never overwrites it.
                if (File.Exists(fileName))
                {
                    return fileName;
                }

                using (var fileStream = File.Create(fileName))
                {
                    try
                    {
                        await stream.CopyToAsync(fileStream);
                    }
                    catch (Exception)
                    {
                        // The handle must be closed before File.Delete can remove the file.
                        // Deleting the partial file keeps the existence check above from later
                        // returning a truncated asset.
                        fileStream.Dispose();
                        File.Delete(fileName);
                        throw;
                    }
                }
               
                return fileName;
            }
            catch (Exception exc)
            {
                _telemetryService.Notify(exc);
                _loggerService.Log(exc, LogLevel.Error);
                
                // Failure gives an empty string, while GetAsset signals "not found" with null.
                return string.Empty;
            }
        }

        /// <summary>
        /// Matching is an ordinal, case-sensitive substring test in list order, and no match gives
        /// null. For "application/pdf" no entry before "pdf" is contained, "pdf" hits, and its MIME
        /// mapping equals the content type, so "pdf" is returned.
        /// </summary>
        private static string GetExtensionByContentType(string contentType)
        {
            foreach (var extension in PossibleAssetExtensions)
            {
                if (contentType.Contains(extension))
                {
                    // A hit inside another type's text (as "doc" in an Office spreadsheet's) gives way to the extension of that type.
                    return MimeMapping.GetMimeMapping("asset." + extension) == contentType
                        ? extension
                        : PossibleAssetExtensions.FirstOrDefault(x => MimeMapping.GetMimeMapping("asset." + x) == contentType) ?? extension;
                }
            }

            return null;
        }

        /// <summary>
        /// A null key gives null. Otherwise the result is the first path that exists among key plus
        /// each extension, or null if none does.
        /// </summary>
        public string GetAsset(string assetUri)
        {
            if (assetUri == null)
            {
                return null;
            }

            foreach (var extension in PossibleAssetExtensions)
            {
                var fileName = Path.Combine(GetFilesPath(), $"{assetUri.GetValidFileNameString()}.{extension}");

                if (File.Exists(fileName))
                {
                    return fileName;
                }
            }

            return null;
        }

        private string GetAssetFileName(string assetUri, string extension)
        {
            return Path.Combine(GetFilesPath(), $"{assetUri.GetValidFileNameString()}.{extension}");
        }

        /// <summary>
        /// A configured path is used as it is; Path.Combine with one argument returns it unchanged.
        /// </summary>
        private static string GetFilesPath()
        {
            return string.IsNullOrEmpty(Settings.Default.ImagesFolderPath)
                ? Path.Combine(PathHelper.GetAppDataLannoliaFolder(), IMAGES_FOLDERNAME)
                : Path.Combine(Settings.Default.ImagesFolderPath);
        }
    }
}
