/*
 * Holds an event type string with an untyped data payload object.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    public class LannoliaEvent
    {
        public string Type { get; set; }

        public object Data { get; set; }
    }
}
