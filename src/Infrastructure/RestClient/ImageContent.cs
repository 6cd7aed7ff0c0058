/*
 * Holds a downloaded image stream with its content type and entity tag, and owns and disposes the
 * stream.
 */
using System;
using System.IO;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class ImageContent : IDisposable
    {
        private bool _disposedValue;

        public ImageContent(Stream imageStream, string contentType, string entityTag)
        {
            ImageStream = imageStream;
            ContentType = contentType;
            EntityTag = entityTag;
            IsNewContent = false;
        }

        /// <summary>
        /// For cases where only the entity tag is known: the stream is null and the content type
        /// empty.
        /// </summary>
        public ImageContent(string entityTag) : this(null, string.Empty, entityTag) { IsNewContent = false; }

        /// <summary>
        /// The stream for the image content. It can be null if only the entityTag is known
        /// </summary>
        public Stream ImageStream { get; }

        /// <summary>
        /// The content type for the image
        /// </summary>
        public string ContentType { get; }

        /// <summary>
        /// The entityTag for the image content. It can be empty if it is not supported.
        /// </summary>
        public string EntityTag { get; }

        /// <summary>
        /// Both constructors set it to false and it has no setter, so it is always false.
        /// </summary>
        public bool IsNewContent { get;}

        /// <summary>
        /// Runs once; the flag makes further calls do nothing, and the stream is disposed only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    ImageStream?.Dispose();
                }

                // Marked disposed even when disposing is false.
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
