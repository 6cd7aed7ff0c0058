// Stand-in replacement of the Lannolia server for local runs and tests: the CRM proxy calls under
// {ServerUrl}{org}/api/crm/v1/ (instance with authentication and ruleset, auth status, search,
// search by recipients, suggestions, tasks) and the CRM login page a browser opens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Lannolia.Stubs.LannoliaServer
{
    public sealed partial class LannoliaServer
    {
        private Result Crm(Req r, string m, string path, string[] p)
        {
            var crm = Store.Crm;
            if (crm == null || !Store.Organisation.SalesForceIntegrationFeature)
            {
                return Error(404, 40404, "No CRM instance.");
            }

            switch (m + " " + path)
            {
                case "GET crm/v1/auth/status":
                    return Json(200, AuthenticationJson(r));
                case "GET crm/v1/instances":
                    return Json(200, Page(r, new[]
                    {
                        new JObject
                        {
                            ["id"] = crm.InstanceId,
                            ["name"] = crm.InstanceName,
                            ["type"] = crm.Type,
                            ["authentication"] = AuthenticationJson(r),
                            ["ruleset"] = crm.Ruleset
                        }
                    }));
                case "GET crm/v1/search":
                    return CrmSearch(r);
                case "GET crm/v1/search/recipients":
                    var emails = CsvSet(r.Query["email"]);
                    return Json(200, Page(r, crm.Entities
                        .Where(e => e.EmailAddress != null && emails.Contains(e.EmailAddress, StringComparer.OrdinalIgnoreCase))
                        .Select(CrmEntityJson)));
                case "GET crm/v1/suggestions":
                    return CrmSuggestions(r);
                case "POST crm/v1/tasks":
                    return CrmCreateTask(r);
            }

            return NotFound();
        }

        private JObject AuthenticationJson(Req r)
        {
            return new JObject
            {
                ["status"] = Store.Crm.AuthenticationStatus,
                ["loginUrl"] = $"{r.Api}crm/v1/auth/login"
            };
        }

        /// <summary>Browser page of the CRM sign-in: marks the CRM connection valid and goes to the web app's callback.</summary>
        private Result CrmLogin(Req r)
        {
            if (Store.Crm == null)
            {
                return NotFound();
            }

            Store.Crm.AuthenticationStatus = "valid";
            var orgHost = r.Org.Split('.')[0];
            return Redirect($"https://{orgHost}.lannolia.biz/api/crm/v1/callback");
        }

        private static JObject CrmEntityJson(CrmEntityRecord e)
        {
            return new JObject
            {
                ["id"] = e.Id,
                ["contactId"] = e.Type == "contact" ? e.Id : null,
                ["type"] = e.Type,
                ["name"] = e.Name,
                ["firstName"] = e.FirstName,
                ["lastName"] = e.LastName,
                ["emailAddress"] = e.EmailAddress,
                ["account"] = e.AccountName == null ? null : new JObject { ["name"] = e.AccountName }
            };
        }

        private Result CrmSearch(Req r)
        {
            var q = (r.Query["q"] ?? "").Trim();
            Store.Crm.Searches.Add(q);
            var types = CsvSet((r.Query["type"] ?? "").ToLowerInvariant());
            var found = Store.Crm.Entities.Where(e =>
                (types.Count == 0 || types.Contains(e.Type.ToLowerInvariant()))
                && (q.Length == 0
                    || (e.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                    || (e.EmailAddress ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0));
            return Json(200, Page(r, found.Select(CrmEntityJson)));
        }

        /// <summary>suggestions?recipient=type:id,...: the persons themselves and the objects related to them.</summary>
        private Result CrmSuggestions(Req r)
        {
            var persons = new List<CrmEntityRecord>();
            foreach (var recipient in CsvSet(r.Query["recipient"]))
            {
                var colon = recipient.IndexOf(':');
                var id = colon < 0 ? recipient : recipient.Substring(colon + 1);
                var entity = Store.Crm.Entities.FirstOrDefault(e => e.Id == id);
                if (entity != null)
                {
                    persons.Add(entity);
                }
            }

            var personIds = new HashSet<string>(persons.Select(x => x.Id));
            var related = Store.Crm.Entities.Where(e => e.RelatedTo.Any(personIds.Contains)).ToList();

            JObject Suggestion(CrmEntityRecord e, string contactId) => new JObject
            {
                ["object"] = new JObject { ["contactId"] = contactId, ["type"] = e.Type, ["id"] = e.Id, ["name"] = e.Name },
                ["manual"] = false
            };

            return Json(200, new JObject
            {
                ["personObjects"] = new JArray(persons.Select(e => Suggestion(e, e.Type == "contact" ? e.Id : null))),
                ["relatedObjects"] = new JArray(related.Select(e => Suggestion(e, e.RelatedTo.FirstOrDefault(personIds.Contains))))
            });
        }

        private Result CrmCreateTask(Req r)
        {
            var body = r.JsonBody;
            if (Store.Crm.AuthenticationStatus != "valid")
            {
                return Error(401, 40102, "The CRM connection is not valid.");
            }

            var task = new CrmTask
            {
                Id = Store.NextId(),
                Subject = (string)body["subject"],
                Content = (string)body["content"],
                CatalogId = (string)body["catalogId"],
                Recipients = body["recipients"] as JArray ?? new JArray(),
                Objects = body["objects"] as JArray ?? new JArray(),
                Body = body
            };
            Store.CrmTasks.Add(task);
            var answer = (JObject)body.DeepClone();
            answer["id"] = task.Id;
            return Json(201, answer);
        }
    }
}
