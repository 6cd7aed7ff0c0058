// Stand-in replacement of the Lannolia server for local runs and tests: search (v3 query and the
// newer search/v3 query), autocomplete and suggest. Matching is a plain case-insensitive test on
// the asset's name (title only) or name, text and tag names; queries are kept as search history.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Lannolia.Stubs.LannoliaServer
{
    public sealed partial class LannoliaServer
    {
        private List<Asset> Match(string q, bool exact, bool titleOnly, ICollection<string> tagIds, ICollection<string> types)
        {
            q = (q ?? "").Trim();
            var words = q.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return Store.Assets.Where(a =>
            {
                if (tagIds != null && tagIds.Count > 0 && !a.TagIds.Any(tagIds.Contains)) return false;
                if (types != null && types.Count > 0 && !types.Contains(a.FileType)) return false;
                if (q.Length == 0) return true;
                var text = titleOnly
                    ? a.Name
                    : a.Name + " " + a.Text + " " + string.Join(" ", a.TagIds.Select(id => Store.Tags.FirstOrDefault(t => t.Id == id)?.Name));
                return exact
                    ? text.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                    : words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
            }).OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private void RememberQuery(string q)
        {
            q = (q ?? "").Trim();
            if (q.Length == 0)
            {
                return;
            }

            Store.SearchHistory.RemoveAll(h => string.Equals(h, q, StringComparison.OrdinalIgnoreCase));
            Store.SearchHistory.Insert(0, q);
        }

        private static string Highlight(string text, string q, string preTag, string postTag)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(q) || string.IsNullOrEmpty(preTag))
            {
                return text;
            }

            foreach (var word in q.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var at = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
                if (at >= 0)
                {
                    text = text.Substring(0, at) + preTag + text.Substring(at, word.Length) + postTag + text.Substring(at + word.Length);
                }
            }

            return text;
        }

        private static HashSet<string> CsvSet(string text)
        {
            return new HashSet<string>((text ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
        }

        // ---- GET v3/search/query ----

        private Result Search(Req r)
        {
            var q = r.Query["q"];
            var matches = Match(q, IsTrue(r.Query["exact"]), IsTrue(r.Query["title-only"]), CsvSet(r.Query["tag-ids"]), CsvSet(r.Query["asset-types"]));
            RememberQuery(q);
            var results = Page(r, matches.Select(a => SearchResultJson(r, a, q)));
            results["query"] = q;
            return Single(new JObject
            {
                ["results"] = results,
                ["alternativeResults"] = new JObject { ["count"] = 0, ["items"] = new JArray(), ["query"] = null }
            });
        }

        private static bool IsTrue(string text) => string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);

        private JObject SearchResultJson(Req r, Asset a, string q)
        {
            var node = Store.ChannelNodes.FirstOrDefault(n => n.AssetId == a.Id);
            var folder = node?.ParentId == null ? null : Store.FindNode(node.ParentId);
            var channel = node == null ? null : Store.FindChannel(node.ChannelId);
            return new JObject
            {
                ["id"] = a.Id,
                ["displayName"] = a.Name,
                ["originalName"] = a.Extension == null || a.Name.EndsWith("." + a.Extension) ? a.Name : a.Name + "." + a.Extension,
                ["type"] = a.FileType,
                ["previewUrls"] = new JArray(PreviewUrl(r, a)),
                ["isShareable"] = a.IsShareable,
                ["extract"] = Highlight(a.Text ?? "", q, "", ""),
                ["tags"] = new JArray(a.TagIds.Select(id => Store.Tags.FirstOrDefault(t => t.Id == id)).Where(t => t != null).Select(t => new JObject
                {
                    ["id"] = t.Id,
                    ["name"] = t.Name,
                    ["href"] = $"{r.Api}v3/tags/{t.Id}",
                    ["tagType"] = t.ResourceType,
                    ["tagCategoryIds"] = new JArray(t.TagCategoryIds)
                })),
                ["breadcrumb"] = folder == null ? null : new JObject
                {
                    ["folderId"] = folder.Id,
                    ["folderName"] = folder.Label,
                    ["folderLevel"] = folder.Level,
                    ["rootNodeId"] = channel?.RootNodeId,
                    ["channelId"] = channel?.Id,
                    ["channelName"] = channel?.Name
                },
                ["expiresAt"] = a.ExpiresAt
            };
        }

        // ---- POST search/v3/query ----

        private Result ImprovedSearch(Req r)
        {
            var body = r.JsonBody;
            var q = (string)body["q"];
            var offset = (int?)body["offset"] ?? 0;
            var limit = (int?)body["limit"] ?? 0;
            var types = new HashSet<string>();
            var tagIds = new HashSet<string>();
            var knownTags = new HashSet<string>(Store.Tags.Select(t => t.Id));
            foreach (var restriction in body["dataSourceRestrictions"] as JArray ?? new JArray())
            {
                if ((string)restriction["sourceName"] != "content")
                {
                    continue;
                }

                foreach (var option in restriction["filterOptions"] as JArray ?? new JArray())
                {
                    var objectType = (string)option["objectType"];
                    if (!string.IsNullOrEmpty(objectType))
                    {
                        types.Add(objectType);
                    }

                    // The filter's shape is free: any string in it naming a tag id filters by that tag.
                    var filter = option["filter"] ?? option["Filter"];
                    if (filter != null)
                    {
                        foreach (var value in filter.SelectTokens("$..*").Concat(new[] { filter }).OfType<JValue>().Where(v => v.Type == JTokenType.String))
                        {
                            if (knownTags.Contains((string)value))
                            {
                                tagIds.Add((string)value);
                            }
                        }
                    }
                }
            }

            var preTag = (string)body["highlightOption"]?["preTag"] ?? "";
            var postTag = (string)body["highlightOption"]?["postTag"] ?? "";
            var matches = Match(q, false, false, tagIds, types);
            RememberQuery(q);
            IEnumerable<Asset> page = matches.Skip(offset);
            if (limit > 0)
            {
                page = page.Take(limit);
            }

            var results = page.Select(a => new JObject
            {
                ["metadata"] = new JObject { ["id"] = a.Id, ["objectType"] = a.FileType, ["sourceName"] = "content" },
                ["object"] = new JObject
                {
                    ["name"] = a.Name,
                    ["id"] = a.Id,
                    ["type"] = a.FileType,
                    ["slug"] = Slug(a.Name),
                    ["variations"] = new JArray(new JObject { ["url"] = PreviewUrl(r, a) }),
                    ["isShareable"] = a.IsShareable,
                    ["tagIds"] = new JArray(a.TagIds),
                    ["expiresAt"] = a.ExpiresAt,
                    ["icon"] = new JObject { ["downloadUrl"] = PreviewUrl(r, a), ["isDefault"] = false },
                    ["url"] = a.Url,
                    ["extension"] = a.Extension
                },
                ["snippets"] = new JArray(
                    new JObject { ["fieldName"] = "name", ["snippets"] = new JArray(new JObject { ["snippet"] = Highlight(a.Name, q, preTag, postTag) }) },
                    new JObject { ["fieldName"] = "text", ["snippets"] = new JArray(new JObject { ["snippet"] = Highlight(a.Text ?? "", q, preTag, postTag) }) }),
                ["title"] = a.Name
            });

            return Json(200, new JObject
            {
                ["resultCount"] = matches.Count,
                ["results"] = new JArray(results),
                ["spellResults"] = new JArray(),
                ["facetResults"] = new JArray(
                    Facet("objectType", matches.Select(a => a.FileType)),
                    Facet("tagIds", matches.SelectMany(a => a.TagIds)))
            });
        }

        private static JObject Facet(string fieldName, IEnumerable<string> values)
        {
            return new JObject
            {
                ["fieldName"] = fieldName,
                ["buckets"] = new JArray(values.Where(v => v != null).GroupBy(v => v).OrderByDescending(g => g.Count())
                    .Select(g => new JObject { ["count"] = g.Count().ToString(), ["value"] = g.Key }))
            };
        }

        // ---- GET v3/search/autocomplete ----

        private Result Autocomplete(Req r)
        {
            var q = (r.Query["q"] ?? "").Trim();
            int.TryParse(r.Query["historyLimit"], out var historyLimit);
            int.TryParse(r.Query["historyOffset"], out var historyOffset);
            var history = Store.SearchHistory
                .Where(h => h.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                .Skip(historyOffset).Take(historyLimit)
                .Select(h => (JToken)new JObject { ["assetId"] = null, ["label"] = h, ["suggestionType"] = "history" });
            var content = q.Length == 0
                ? new List<Asset>()
                : Store.Assets.Where(a => a.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var contentItems = Paged(r, content).Select(a => (JToken)new JObject
            {
                ["assetId"] = a.Id,
                ["label"] = a.Name,
                ["type"] = a.FileType,
                ["suggestionType"] = "content"
            });
            var items = history.Concat(contentItems).ToList();
            return Json(200, new JObject { ["meta"] = Meta(), ["response"] = new JObject { ["count"] = items.Count, ["items"] = new JArray(items) } });
        }

        // ---- POST search/v3/suggest ----

        private Result Suggest(Req r)
        {
            var body = r.JsonBody;
            var q = ((string)body["q"] ?? "").Trim();
            var limit = (int?)body["limit"] ?? 5;
            var preTag = (string)body["highlightOption"]?["preTag"] ?? "";
            var postTag = (string)body["highlightOption"]?["postTag"] ?? "";
            var sources = (body["dataSourceRestrictions"] as JArray ?? new JArray()).Select(x => (string)x["sourceName"]).ToList();
            var suggestions = new JArray();
            if (sources.Contains("query-history"))
            {
                foreach (var h in Store.SearchHistory.Where(h => h.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).Take(limit))
                {
                    suggestions.Add(new JObject
                    {
                        ["title"] = Highlight(h, q, preTag, postTag),
                        ["metadata"] = new JObject { ["sourceName"] = "query-history", ["objectType"] = "history", ["id"] = null },
                        ["object"] = new JObject { ["id"] = null }
                    });
                }
            }

            if (sources.Contains("content") && q.Length > 0)
            {
                foreach (var a in Store.Assets.Where(a => a.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).Take(limit))
                {
                    suggestions.Add(new JObject
                    {
                        ["title"] = Highlight(a.Name, q, preTag, postTag),
                        ["metadata"] = new JObject { ["sourceName"] = "content", ["objectType"] = a.FileType, ["id"] = a.Id },
                        ["object"] = new JObject { ["id"] = a.Id, ["type"] = a.FileType }
                    });
                }
            }

            return Json(200, new JObject { ["suggestResults"] = suggestions });
        }
    }
}
