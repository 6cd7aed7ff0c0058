/*
 * Permission flags for a user, where only the crm flag is read, into CrmEnabled.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class UserPermissionModel
    {
        [JsonProperty("crm")]
        public bool CrmEnabled { get; set; }
    }
}
