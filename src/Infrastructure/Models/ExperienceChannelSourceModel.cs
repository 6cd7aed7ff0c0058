/*
 * Maps the JSON "src" field onto Url.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class ExperienceChannelSourceModel
    {
        [JsonProperty("src")]
        public string Url { get; set; }
    }
}
