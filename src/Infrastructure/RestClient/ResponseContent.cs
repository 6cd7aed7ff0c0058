/*
 * Wraps a parsed response with its entity tag, last-modified time and whether the content changed.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class ResponseContent<TResponse>
    {
        public TResponse Response;

        public bool IsContentModified { get; private set; }

        /// <summary>
        /// Without an argument IsContentModified is true, and it can only be false by passing
        /// false, since the setter is private.
        /// </summary>
        public ResponseContent() : this(true) {}

        public ResponseContent(bool isContentModified)
        {
            IsContentModified = isContentModified;
        }

        /// <summary>
        /// The entityTag for the content. It can be empty if it is not supported.
        /// </summary>
        public string ETagValue { get; set; }

        /// <summary>
        /// Null when unknown.
        /// </summary>
        public DateTime? LastModified { get; set; }
    }
}
