/*
 * Extends the download URL model, inheriting DownloadUrl, and adds an isDefault flag.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class IconModel : DownloadUrlModel
    {
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
    }
}
