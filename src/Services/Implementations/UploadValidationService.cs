/*
 * Checks files chosen for upload: each path must exist, be larger than zero and no larger than 75
 * MB, and have an extension LannoliaFileExtensionHelper accepts. The result holds one flag per
 * input path in input order, plus one combined message. Missing files skip the size and extension
 * checks, but an existing file can fail both and be listed under each. The message groups names by
 * reason, with missing files first, then size, then extension, and lists only file names without
 * folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class UploadValidationService : IUploadValidationService
    {
        /// <summary>
        /// 75 × 1024 × 1024 = 78,643,200 bytes, computed as long.
        /// </summary>
        private const long MaxFileSize = 75L * 1024 * 1024;

        private readonly IFileService _fileService;

        public UploadValidationService(IFileService fileService)
        {
            _fileService = fileService;
        }

        public FilesValidationResult ValidateFiles(string[] files)
        {
            var filesValidationResult = new FilesValidationResult();
            var filesWithWrongSizeOnValidation = new List<string>();
            var filesWithWrongExtensionOnValidation = new List<string>();
            var filesThatNotExistOnValidation = new List<string>();

            // An empty array gives no flags and an empty message.
            foreach (var file in files)
            {
                var isValid = true;
                if (!_fileService.IsFileExist(file))
                {
                    isValid = false;
                    filesThatNotExistOnValidation.Add(Path.GetFileName(file));
                }
                else
                {
                    var size = _fileService.GetFileLength(file);
                    // An empty file fails the size check, and a file of exactly MaxFileSize bytes
                    // passes.
                    if (size > MaxFileSize || size <= 0)
                    {
                        isValid = false;
                        filesWithWrongSizeOnValidation.Add(Path.GetFileName(file));
                    }

                    if (!LannoliaFileExtensionHelper.IsValidFileExtension(file))
                    {
                        isValid = false;
                        filesWithWrongExtensionOnValidation.Add(Path.GetFileName(file));
                    }
                }

                // One flag is added per path, even for duplicates, so index i matches files[i].
                filesValidationResult.IsFileValidationOk.Add(isValid);
            }

            // The message is empty when every file passed.
            filesValidationResult.ErrorMessage = GetErrorMessage(filesWithWrongSizeOnValidation, filesWithWrongExtensionOnValidation, filesThatNotExistOnValidation);

            return filesValidationResult;
        }


        /// <summary>
        /// For example, a missing "a.txt" and an oversized "b.pdf" give "Something went wrong:
        /// a.txt", a line break, then "Unsupported File Size: b.pdf can not be uploaded".
        /// </summary>
        private string GetErrorMessage(List<string> filesWithWrongSize, List<string> filesWithWrongExtension, List<string> filesThatNotExist)
        {
            var stringBuilder = new StringBuilder();

            if (filesThatNotExist.Any())
            {
                stringBuilder.Append(GetFileNotExistMessage(filesThatNotExist));
            }

            if (filesWithWrongSize.Any())
            {
                // Line breaks go only between sections, so the message never starts or ends with
                // one.
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine();
                }

                stringBuilder.Append(GetWrongSizeMessage(filesWithWrongSize));
            }

            if (filesWithWrongExtension.Any())
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine();
                }

                stringBuilder.Append(GetMessageWrongExtension(filesWithWrongExtension));
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Missing files get generic wording with no reason given.
        /// </summary>
        private string GetFileNotExistMessage(IEnumerable<string> filesThatNotExist)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Something went wrong: ");
            stringBuilder.Append(string.Join(", ", filesThatNotExist));
            return stringBuilder.ToString();
        }

        private string GetMessageWrongExtension(IEnumerable<string> filesWithWrongExtension)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Unsupported File Type: ");
            stringBuilder.Append(string.Join(", ", filesWithWrongExtension));
            stringBuilder.Append(" can not be uploaded");
            return stringBuilder.ToString();
        }

        private string GetWrongSizeMessage(IEnumerable<string> filesWithTooBigSize)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Unsupported File Size: ");
            stringBuilder.Append(string.Join(", ", filesWithTooBigSize));
            stringBuilder.Append(" can not be uploaded");
            return stringBuilder.ToString();
        }
    }
}
