/*
 * Turns an email's subject, body, recipients and selected CRM objects into a single CRM task
 * request. Objects with no entity or an empty entity id are dropped. Each remaining object is
 * flagged by whether its email address matches one of the recipients.
 */
using System.Collections.Generic;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class CrmTaskHelper
    {
        public static CrmTaskRequest BuildCrmTaskRequest(string subject, string body,
            List<CrmRecipient> recipientModels, List<CrmCheckedModel> crmObjects, string catalogId)
        {
            var taskObjects = new List<TaskObject>();
            foreach (var crmObject in crmObjects.Where(x => x.Entity != null && !string.IsNullOrEmpty(x.Entity.Id)))
            {
                // Ordinal, case-sensitive equality, so addresses differing only in case don't
                // match. A null address matches a recipient with a null address.
                var objectIsEmailRecipient = recipientModels.Exists(i => i.EmailAddress == crmObject.Entity.EmailAddress);

                taskObjects.Add(new TaskObject
                {
                    Id = crmObject.Entity.Id,
                    IsEmailRecipient = objectIsEmailRecipient,
                    Name = crmObject.Entity.Name,
                    Type = crmObject.Entity.Type.ToString().ToLower()
                });
            }

            return new CrmTaskRequest
            {
                Objects = taskObjects,
                Content = body,
                Subject = subject,
                Recipients = recipientModels,
                CatalogId = catalogId
            };
        }
    }
}
