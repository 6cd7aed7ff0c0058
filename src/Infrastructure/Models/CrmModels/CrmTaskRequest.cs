/*
 * Shapes the JSON body that logs an email as a CRM task: subject and content, the people the email
 * went to, the CRM objects the task is linked to, and a catalog id. Each member is written under
 * its JsonProperty key.
 */
using System;
using System.Collections.Generic;
using StringValueAttribute = Lannolia.OutlookDesktopAddIn.Infrastructure.EnumHelpers.StringValueAttribute;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels
{
    [Serializable, DataContract]
    public class CrmRecipient
    {
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }
    }

    [DataContract]
    public class TaskObject
    {
        [JsonProperty("type")]
        public string Type { get; set; } 

        [JsonProperty("id")]
        public string Id { get; set; } 

        [JsonProperty("name")]
        public string Name { get; set; } 

        /// <summary>
        /// Left false unless set, so an object is flagged as an email recipient only when the
        /// caller does so.
        /// </summary>
        [JsonProperty("isEmailRecipient")]
        public bool IsEmailRecipient { get; set; } 
    }

    [DataContract]
    public class CrmTaskRequest
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// A null list is written as JSON null rather than an empty array under Json.NET's default
        /// null handling.
        /// </summary>
        [JsonProperty("recipients")]
        public List<CrmRecipient> Recipients { get; set; }

        [JsonProperty("objects")]
        public List<TaskObject> Objects { get; set; }

        [JsonProperty("catalogId")]
        public string CatalogId { get; set; }
    }
}
