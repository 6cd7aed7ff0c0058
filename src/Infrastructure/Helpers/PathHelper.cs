using System;
using System.IO;
using System.Reflection;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class PathHelper
    {
        private const string LannoliaFolderName = "Lannolia";

        /// <summary>
        /// The add-in's folder under the user's roaming application data, created when missing.
        /// Session, drafts, data and images are kept there unless a setting names another folder.
        /// </summary>
        public static string GetAppDataLannoliaFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LannoliaFolderName);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Folder the add-in was loaded from (its Resources folder sits beside it). CodeBase is used
        /// rather than Location, which points into the shadow-copy cache when the host shadow-copies.
        /// </summary>
        public static string GetAssemblyLocation()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        /// <summary>
        /// Extension with its dot (".pdf"), empty when there is none, null for a null path. A name
        /// the framework rejects as a path gets the text after its last dot.
        /// </summary>
        public static string GetExtension(string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (ArgumentException)
            {
                return path.GetExtensionForFileWithIllegalCharacters();
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it. A folder still held by a closing browser
        /// process is left for the next time.
        /// </summary>
        public static void DeleteCacheFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
