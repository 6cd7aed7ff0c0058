/*
 * Generic envelope that pairs the meta block with one typed payload read from response.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class SingleItemResponse<T>
    {
        #region Properties

        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        [JsonProperty("response")]
        public T Response { get; set; }

        #endregion
    }
}
