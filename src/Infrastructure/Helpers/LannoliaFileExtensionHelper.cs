/*
 * Classifies file names by extension. It decides which files can be picked in the open dialog,
 * which have a preview, and which media category a file belongs to. The two semicolon lists are
 * used twice: as filter text for the file dialog, and, split into dotted extensions, as lookup
 * tables compared case-insensitively. GetFileType uses separate short lists without dots and
 * compares them case-sensitively. Names that contain characters invalid in file names get their
 * extension by splitting on dots instead of through PathHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class LannoliaFileExtensionHelper
    {
        private const string PossibleFileExtensions = "*.ppt;*.pptx;*.pps;*.ppsx;*.xls;*.xlsx;*.doc;*.docx;*.key;*.pages;*.numbers;*.pdf;*.txt;*.rtf;" +
            "*.mp3;*.m4a;*.wma;*.wav;*.jpg;*.jpeg;*.png;*.mov;*.wmv;*.mp4;*.m4v;*.3gp;*.mpg;*.mpeg;*.rm;*.avi;*.asf;*.flv;*.ogv;*.ogg;" +
            "*.zip;*.dwg;*.dxf;*.stl;*.iges;*.step;*.epub;*.epub3;*.ibooks;*.rvt;*.gdoc;*.gsheet;*.gslide";

        /// <summary>
        /// Also lists .url and .lannoliapage, which are absent from PossibleFileExtensions. Such
        /// files can have a preview but can't be chosen with the dialog's custom filter.
        /// </summary>
        private const string FileExtensionsWithPreview = "*.ppt;*.pptx;*.xls;*.xlsx;*.doc;*.docx;*.pdf;*.jpg;*.jpeg;*.png;" +
            "*.mov;*.wmv;*.mp4;*.m4v;*.3gp;*.mpg;*.mpeg;*.rm;*.avi;*.asf;*.flv;*.ogv;*.ogg;" +
            "*.zip;*.url;*.lannoliapage;*.gdoc;*.gsheet;*.gslide";

        /// <summary>
        /// Follows the dialog filter format of label|patterns pairs. All Files is the second
        /// choice.
        /// </summary>
        public static string DialogFileFilter => "Custom files|" + PossibleFileExtensions + "|All Files|*.*";

        /// <summary>
        /// Splitting on '*' and ';' and dropping empty pieces leaves the dotted extensions, e.g.
        /// "*.ppt;*.pptx" becomes ".ppt" and ".pptx". A match therefore needs an extension that
        /// starts with a dot.
        /// </summary>
        private static string[] PossibleFileExtensionsArray { get; } = PossibleFileExtensions.Split(new[] { '*', ';' }, StringSplitOptions.RemoveEmptyEntries);
        private static string[] FileExtensionsWithPreviewArray { get; } = FileExtensionsWithPreview.Split(new[] { '*', ';' }, StringSplitOptions.RemoveEmptyEntries);

        private static List<string> PhotoFileExtensions { get; } = new List<string> { "jpg", "jpeg", "png" };
        private static List<string> AudioFileExtensions { get; } = new List<string> { "mp3", "m4a", "wav", "wma" };
        private static List<string> VideoFileExtensions { get; } = new List<string> { "mov", "wmv", "mp4", "m4v", "3gp", "mpg", "mpeg", "rm", "avi", "asf", "flv", "ogv", "ogg" };
        public static List<string> UnsupportedFileExtensions { get; } = new List<string> { "zip" };
        public static List<string> IosFileExtensions { get; } = new List<string> { "key", "numbers", "pages", "ibooks", "iges" };

        public static bool IsValidFileExtension(this string filePath)
        {
            // Case-insensitive, so ".PDF" matches ".pdf".
            return PossibleFileExtensionsArray.Any(x => string.Compare(x, PathHelper.GetExtension(filePath), StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public static bool FileHasPreview(this string fullFileName)
        {
            if (string.IsNullOrEmpty(fullFileName))
            {
                return false;
            }

            // The empty guard above keeps FilenameContainsIllegalCharacters from throwing. Path
            // separators are in the invalid set, so a name that includes a folder path also takes
            // the dot-split route.
            string fileExtension = fullFileName.FilenameContainsIllegalCharacters()
                ? fullFileName.GetExtensionForFileWithIllegalCharacters()
                : PathHelper.GetExtension(fullFileName);

            // Removes a parenthesised suffix, e.g. "a|b.docx(2)" gives ".docx(2)" and then
            // ".docx". A null extension later compares unequal to every entry, so it gives false.
            if (!string.IsNullOrEmpty(fileExtension) && fileExtension.Contains("("))
            {
                fileExtension = fileExtension.Split('(')[0];
            }

            return fileExtension.FileTypeHasPreview();
        }

        public static bool FilenameContainsIllegalCharacters(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename should not be empty or null");
            }

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Stops at the first invalid character found, which is enough to decide.
                if (fileName.Contains(c))
                {
                    return true;
                }
            }

            return false;
        }

        public static string GetExtensionForFileWithIllegalCharacters(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename should not be empty or null");
            }

            // Takes the text after the last dot of the whole string: "a.b.pdf" gives ".pdf", a
            // name with no dot gives an empty string, and "a." gives ".".
            var nameParts = fileName.Split('.');
            return nameParts.Length > 1 ? "." + nameParts[nameParts.Length - 1] : string.Empty;
        }

        public static string GetFileType(this string filePath)
        {
            // Trim removes the leading dot. Matching is case-sensitive, so "JPG" or a null
            // extension falls through to "document".
            var fileExtension = PathHelper.GetExtension(filePath)?.Trim('.');

            if (PhotoFileExtensions.Contains(fileExtension))
            {
                return "photo";
            }

            if (AudioFileExtensions.Contains(fileExtension))
            {
                return "audio";
            }

            if (VideoFileExtensions.Contains(fileExtension))
            {
                return "video";
            }

            // Everything else, zip and unknown extensions included, counts as a document.
            return "document";
        }

        private static bool FileTypeHasPreview(this string fileExtension)
        {
            return FileExtensionsWithPreviewArray.Any(x =>
                string.Compare(x, fileExtension, StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }
}
