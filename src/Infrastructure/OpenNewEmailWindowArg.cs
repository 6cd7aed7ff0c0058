/*
 * Describes a new email to open: recipient, subject, body and attachment paths, with a flag for
 * including attachments.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class OpenNewEmailWindowArg
    {
        public string AddressTo { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IncludeAttachments { get; set; }

        public List<string> AttachmentPaths { get; set; }
    }
}
