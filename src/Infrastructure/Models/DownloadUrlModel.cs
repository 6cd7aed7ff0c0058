/*
 * Base model holding a download URL, read from "downloadUrl"; IconModel adds to it.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class DownloadUrlModel
    {
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }
    }
}
