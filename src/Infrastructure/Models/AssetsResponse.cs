/*
 * Same shape as the asset-list reply but with ChannelNode items; unattributed members are matched
 * by name, case-insensitively on read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class AssetsResponse
    {
        public int Count { get; set; }

        public List<ChannelNode> Items { get; set; }
    }

    public class AssetsResponseBody
    {
        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        public AssetsResponse Response { get; set; }
    }
}
