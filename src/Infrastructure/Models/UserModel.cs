/*
 * Profile of the signed-in user. The JSON id fills UserId, and the personal-content usage and
 * limit fill UsedSpace and AvailableSpace, which stay null when absent. The other properties bind
 * by name, and a nullable ConsentGivenAt can be told apart from a missing date.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class UserModel
    {
        [JsonProperty("id")]
        public string UserId { get; set; }
        public UserPermissionModel UserPermission { get; set; }
        public string Email { get; set; }
        [JsonProperty("personalContentFileSizeUsed")]
        public long? UsedSpace { get; set; }
        [JsonProperty("personalContentTotalFileSizeLimit")]
        public long? AvailableSpace { get; set; }
        public bool ConsentRequired { get; set; }

        public string MyUploadsCollectionId { get; set; }
        public System.DateTime? ConsentGivenAt { get; set; }
        public string ApiKey { get; set; }
        public string Language { get; set; }
    }
}
