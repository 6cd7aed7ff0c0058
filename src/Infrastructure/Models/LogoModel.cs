/*
 * Logo of a channel, holding only the URL its image is downloaded from.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class LogoModel
    {
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }
    }
}
