/*
 * Reply to a catalog post: its id, the anonymous share URL, the untracked preview URL, the
 * recipient list and a draft flag. RecipientModel gives each recipient's address, first and last
 * name, origin and whether the address is external, and it is also Serializable. Both classes are
 * DataContracts, so only their JsonProperty members are read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CatalogPostResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("anonymousShareURL")]
        public string AnonymousShareUrl { get; set; }
        [JsonProperty("untrackedPreviewURL")]
        public string UntrackedPreviewURL { get; set; }
        [JsonProperty("recipients")]
        public List<RecipientModel> Recipients { get; set; }
        [JsonProperty("isDraft")]
        public bool IsDraft { get; set; }

    }

    [Serializable]
    [DataContract]
    public class RecipientModel
    {
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("origin")]
        public string Origin { get; set; }

        [JsonProperty("isExternalEmail")]
        public bool IsExternalEmail { get; set; }

    }
}
