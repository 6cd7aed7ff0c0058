/*
 * Maps the JSON description of an organization: its id, its name, its privacy and disclaimer
 * texts, and a set of feature switches. PersonalContent deserialises into the FeatureStatus enum.
 * The other switches are plain booleans that stay false when the JSON omits them.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    [DataContract]
    public class OrganizationDataObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("personalContentFeature")]
        public FeatureStatus PersonalContent { get; set; }

        [JsonProperty("showPrivacyLink")]
        public bool ShowPrivacyLink { get; set; }

        [JsonProperty("emailDisclaimer")]
        public string EmailDisclaimer { get; set; }

        [JsonProperty("privacyPolicyUrl")]
        public string PrivacyPolicyUrl { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("urlAssetsEnabled")]
        public bool UrlAssetsEnabled { get; set; }

        /// <summary>
        /// The JSON key starts with a digit, which a C# identifier cannot, so the property needs a
        /// different name.
        /// </summary>
        [JsonProperty("3dModelsEnabled")]
        public bool ThreeDimensionalAssetsEnabled { get; set; }

        [JsonProperty("contentTagCategoriesEnabled")]
        public bool ContentTagCategoriesEnabled { get; set; }

        [JsonProperty("pluginEmailSharing")]
        public bool PluginEmailSharing { get; set; }

        [JsonProperty("outlookSearchV3Enabled")]
        public bool OutlookSearchV3Enabled { get; set; }

    }
}
