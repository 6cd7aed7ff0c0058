/*
 * Body with meta and a response of count and AssetModel items; the unattributed members are
 * matched by name, ignoring case when Newtonsoft.Json reads.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class AssetsModelResponse
    {
        public int Count { get; set; }

        public List<AssetModel> Items { get; set; }
    }

    public class AssetsModelResponseBody
    {
        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        public AssetsModelResponse Response { get; set; }
    }
}
