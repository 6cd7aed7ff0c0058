/*
 * Holds an event's type string and the touchpoint it concerns.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    public class ExperienceEvent
    {
        public string Type { get; set; }

        public Touchpoint Touchpoint { get; set; }
    }
}
