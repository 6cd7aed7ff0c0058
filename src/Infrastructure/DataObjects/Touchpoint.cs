/*
 * Describes a touchpoint with its own id, name and URL, plus the id and name of both its source
 * and its destination.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    public class Touchpoint
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string SourceId { get; set; }

        public string SourceName { get; set; }

        public string Url { get; set; }

        public string DestinationId { get; set; }

        public string DestinationName { get; set; }
    }
}
