/*
 * Serializable holder for an ID, a name and an extension, with no JSON mapping attributes.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [Serializable]
    public class IdNameModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
    }
}
