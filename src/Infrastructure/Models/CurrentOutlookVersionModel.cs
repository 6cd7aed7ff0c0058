/*
 * Reads the current version string and the list of known versions, each an OutlookVersionModel.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CurrentOutlookVersionModel
    {
        [JsonProperty("current")]
        public string Current { get; set; }

        [JsonProperty("versions")]
        public List<OutlookVersionModel> Versions { get; set; }
    }
}
