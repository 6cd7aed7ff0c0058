/*
 * Serializable pair of owner and showcase IDs with no behaviour of its own.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [Serializable]
    public class ShowcaseOwner
    {
        public string OwnerId { get; set; }
        public string ShowcaseId { get; set; }
    }
}
