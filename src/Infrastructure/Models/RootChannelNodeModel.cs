/*
 * Holds only the id of a channel's root node.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class RootChannelNodeModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
