// Stand-in replacement of the Lannolia server for local runs and tests: the calls under
// {ServerUrl}{org}/api/ (sign-in, user, organisation, channels, collections, uploads, search, tags,
// themes, catalogs, devices). Answers follow the add-in's response models and envelopes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannolia.Stubs.LannoliaServer
{
    public sealed partial class LannoliaServer
    {
        private Result Api(Req r)
        {
            var p = r.ApiSegments.ToArray();
            if (p.Length > 0 && p[p.Length - 1].EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                p[p.Length - 1] = p[p.Length - 1].Substring(0, p[p.Length - 1].Length - 5);
            }

            var path = string.Join("/", p);
            var m = r.Method;

            // Anonymous: sign-in and the CRM login page opened in a browser.
            if (m == "GET" && path == "v2/oauth2/authorize") return Authorize(r);
            if (m == "GET" && path == "v2/oauth2/done") return Html("<html><body>Signed in.</body></html>");
            if (m == "POST" && path == "v3/oauth2/token") return Token(r);
            if (m == "GET" && path == "crm/v1/auth/login") return CrmLogin(r);

            if (!Store.IsAccessTokenValid(r.Bearer))
            {
                return Error(401, 40101, "Invalid or expired access token.");
            }

            return ApiData(r, m, path, p);
        }

        private Result ApiData(Req r, string m, string path, string[] p)
        {
            if (p.Length > 0 && p[0] == "crm")
            {
                return Crm(r, m, path, p);
            }

            switch (m + " " + path)
            {
                case "POST v3/users/me": return GiveConsent(r);
                case "GET v3/users/me": return Single(UserJson(r));
                case "GET v3/userpermissions": return Collection(r, new[] { new JObject { ["id"] = Store.User.Id, ["crm"] = Store.User.CrmPermission } });
                case "GET v3/organisations/mine": return Single(OrganisationJson());
                case "GET v3/search/algorithms": return SearchAlgorithms();
                case "GET v3/catalogsettings": return Collection(r, Store.Themes.Select(t => ThemeJson(r, t)));
                case "GET v3/users/me/channels": return Collection(r, Store.Channels.OrderBy(c => c.Name).Select(c => ChannelJson(r, c)), useETag: true);
                case "GET v3/channelnodes": return ChannelNodes(r);
                case "GET v3/channels": return ChannelsByAppLink(r);
                case "GET v3/contactsessionassets": return RecentAssets(r);
                case "GET v3/batch": return Batch(r);
                case "GET v3/users/me/collections": return MyCollections(r);
                case "POST v3/divisions/mine/assets": return UploadAsset(r);
                case "GET v3/search/query": return Search(r);
                case "POST search/v3/query": return ImprovedSearch(r);
                case "GET v3/search/autocomplete": return Autocomplete(r);
                case "POST search/v3/suggest": return Suggest(r);
                case "GET v3/tags/mine": return Json(200, new JObject { ["meta"] = Meta(), ["data"] = Page(r, Store.Tags.Where(t => t.Mine).Select(t => TagJson(r, t))) });
                case "GET content/v2/tags": return Json(200, Page(r, Store.Tags.Select(t => TagJson(r, t))));
                case "GET content/v2/tag-categories": return Json(200, Page(r, Store.TagCategories.Select(TagCategoryJson)));
                case "POST v3/catalogs": return SaveCatalog(r, null);
                case "POST v3/devices": return RegisterDevice(r);
                case "POST v3/deviceevents": return RegisterDeviceEvent(r);
            }

            if (p.Length == 3)
            {
                var id = p[2];
                switch (m + " " + p[0] + "/" + p[1])
                {
                    case "GET v3/channelnodes": return SingleOrNotFound(Store.FindNode(id), n => NodeJson(r, n));
                    case "GET v3/collections": return SingleOrNotFound(Store.FindCollection(id), c => CollectionDetailsJson(r, c));
                    case "GET v3/tickets": return PollTicket(r, id);
                    case "GET v3/assets": return SingleOrNotFound(Store.FindAsset(id), a => AssetJson(r, a));
                    case "GET v3/assetviews": return AssetViews(r, id);
                    case "GET v3/catalogs": return SingleOrNotFound(Store.FindCatalog(id), c => CatalogJson(r, c));
                    case "PUT v3/catalogs": return SaveCatalog(r, id);
                }
            }

            if (m == "GET" && p.Length == 4 && p[0] == "content" && p[1] == "v2" && p[2] == "assets")
            {
                var asset = Store.FindAsset(p[3]);
                return asset == null
                    ? NotFound()
                    : Json(200, new JObject { ["id"] = asset.Id, ["name"] = asset.Name, ["downloadUrl"] = DownloadUrl(r, asset) });
            }

            if (m == "GET" && p.Length == 4 && p[0] == "v3" && p[1] == "experience" && p[2] == "view")
            {
                var channel = Store.FindChannel(p[3]);
                return channel == null ? NotFound() : Json(200, new JObject { ["src"] = $"{r.ServerUrl}{r.Org}/experience/{channel.Id}" });
            }

            if (m == "GET" && p.Length == 4 && p[0] == "v3" && p[1] == "channels" && p[3] == "channelnodes")
            {
                return ChannelPath(r, p[2]);
            }

            if (m == "GET" && p.Length == 4 && p[0] == "v3" && p[1] == "collections" && p[3] == "collectionitems")
            {
                var collection = Store.FindCollection(p[2]);
                return collection == null ? NotFound() : Collection(r, collection.Items.Select(i => CollectionItemJson(r, i)));
            }

            return NotFound();
        }

        private static Result SingleOrNotFound<T>(T item, Func<T, JToken> toJson) where T : class
        {
            return item == null ? NotFound() : Single(toJson(item));
        }

        // ---- sign-in ----

        private Result Authorize(Req r)
        {
            // Only response_type is checked here. client_id, scope and state are never read, and a
            // missing client_id is let through. OAuth 2.0 authorization servers require client_id
            // and reject a request without it.
            if (r.Query["response_type"] != "code")
            {
                return Error(400, 40000, "response_type must be code.");
            }

            var code = Store.IssueAuthorizationCode();
            var redirect = r.Query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect))
            {
                redirect = $"{r.Api}v2/oauth2/done";
            }

            // The redirect carries only the code. A state value sent with the request is not
            // passed back, whereas OAuth 2.0 requires the server to return state unchanged
            // whenever the request included it.
            return Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + HttpUtility.UrlEncode(code));
        }

        private Result Token(Req r)
        {
            var form = r.Form;
            bool granted;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    // Only the code is checked. The redirect_uri and client credentials that
                    // arrive with an authorization_code grant are ignored. Under OAuth 2.0, the
                    // server must reject the grant when redirect_uri is missing or differs from
                    // the one given in the authorization request.
                    granted = Store.RedeemAuthorizationCode(form["code"]);
                    break;
                case "lannolia_api_key":
                    granted = !string.IsNullOrEmpty(form["api_key"]) && form["api_key"] == Store.User.ApiKey;
                    break;
                case "refresh_token":
                    granted = Store.IsRefreshTokenValid(form["refresh_token"]);
                    break;
                default:
                    return Json(400, new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Unsupported grant type." });
            }

            // 400, not 401: a 401 would make the add-in's token client try a refresh inside a refresh.
            if (!granted)
            {
                return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The grant is invalid or expired." });
            }

            var tokens = Store.IssueTokens();
            return Json(200, new JObject
            {
                ["access_token"] = tokens.Item1,
                ["expires_in"] = 3600,
                ["token_type"] = "bearer",
                ["scope"] = "default",
                ["refresh_token"] = tokens.Item2
            });
        }

        // ---- user and organisation ----

        private Result GiveConsent(Req r)
        {
            var body = r.JsonBody;
            if (body["personalContentEnabled"]?.Type == JTokenType.Boolean && (bool)body["personalContentEnabled"])
            {
                Store.PersonalContentConsentGiven = true;
                Store.User.ConsentRequired = false;
                Store.User.ConsentGivenAt = DateTime.UtcNow;
            }

            return Single(UserJson(r));
        }

        private JObject UserJson(Req r)
        {
            var u = Store.User;
            return new JObject
            {
                ["id"] = u.Id,
                ["resourcetype"] = "user",
                ["href"] = $"{r.Api}v3/users/{u.Id}",
                ["email"] = u.Email,
                ["firstName"] = u.FirstName,
                ["lastName"] = u.LastName,
                ["userPermission"] = new JObject { ["crm"] = u.CrmPermission },
                ["personalContentFileSizeUsed"] = u.PersonalContentFileSizeUsed,
                ["personalContentTotalFileSizeLimit"] = u.PersonalContentTotalFileSizeLimit,
                ["personalContentEnabled"] = Store.PersonalContentConsentGiven,
                ["consentRequired"] = u.ConsentRequired,
                ["consentGivenAt"] = u.ConsentGivenAt,
                ["myUploadsCollectionId"] = u.MyUploadsCollectionId,
                ["apiKey"] = u.ApiKey,
                ["language"] = u.Language
            };
        }

        private JObject OrganisationJson()
        {
            var o = Store.Organisation;
            return new JObject
            {
                ["id"] = o.Id,
                ["name"] = o.Name,
                ["showPrivacyLink"] = o.ShowPrivacyLink,
                ["emailDisclaimer"] = o.EmailDisclaimer ?? "",
                ["privacyPolicyUrl"] = o.PrivacyPolicyUrl,
                ["urlAssetsEnabled"] = o.UrlAssetsEnabled,
                ["personalContentFeature"] = o.PersonalContentFeature,
                ["3dModelsEnabled"] = o.ThreeDModelsEnabled,
                ["contentTagCategoriesEnabled"] = o.ContentTagCategoriesEnabled,
                ["pluginEmailSharing"] = false, // the stand-in grants no e-mail sharing licence
                ["emailSharingEnabled"] = o.EmailSharingEnabled,
                ["outlookSearchV3Enabled"] = o.OutlookSearchV3Enabled,
                ["salesForceIntegrationFeature"] = o.SalesForceIntegrationFeature,
                ["salesForceContactOwnerOnly"] = o.SalesForceContactOwnerOnly
            };
        }

        private Result SearchAlgorithms()
        {
            return Json(200, new JObject
            {
                ["algorithms"] = new JArray(Store.SearchAlgorithms.Select(a => new JObject { ["id"] = a.Id, ["name"] = a.Name })),
                ["selectedAlgorithm"] = Store.SelectedSearchAlgorithm
            });
        }

        private static JObject ThemeJson(Req r, Theme t)
        {
            return new JObject
            {
                ["id"] = t.Id,
                ["title"] = t.Title,
                ["accentColor"] = t.AccentColor,
                ["biography"] = t.Biography,
                ["isDefault"] = t.IsDefault,
                ["isMaster"] = t.IsMaster,
                ["logoAssetDownloadLink"] = t.HasLogo ? $"{r.ServerUrl}files/logo/theme-{t.Id}.png" : null,
                ["channels"] = new JObject
                {
                    ["count"] = t.ChannelIds.Count,
                    ["items"] = new JArray(t.ChannelIds.Select(id => new JObject { ["id"] = id, ["href"] = $"{r.Api}v3/channels/{id}" }))
                }
            };
        }

        // ---- assets ----

        private static string PreviewUrl(Req r, Asset a) => $"{r.ServerUrl}files/{a.Id}/thumbnail.png";

        private static string DownloadUrl(Req r, Asset a) =>
            a.FileType == "url" || a.FileType == "page" ? null : $"{r.ServerUrl}files/{a.Id}/download.{a.Extension ?? "bin"}";

        private static string AssetAppLink(Asset a) => $"lannolia://file/{a.Id}";

        private JObject AssetJson(Req r, Asset a)
        {
            return new JObject
            {
                ["id"] = a.Id,
                ["resourcetype"] = "asset",
                ["href"] = $"{r.Api}v3/assets/{a.Id}",
                ["name"] = a.Name,
                ["filetype"] = a.FileType,
                ["extension"] = a.Extension,
                ["url"] = a.Url,
                ["downloadLink"] = DownloadUrl(r, a),
                ["previewDownloadLink"] = PreviewUrl(r, a),
                ["appLink"] = AssetAppLink(a),
                ["isPersonal"] = a.IsPersonal,
                ["slug"] = Slug(a.Name),
                ["isShareable"] = a.IsShareable,
                ["expiresAt"] = a.ExpiresAt,
                ["lockedPages"] = a.LockedPages == null ? null : new JArray(a.LockedPages),
                ["assetView"] = new JObject { ["id"] = a.Id, ["href"] = $"{r.Api}v3/assetviews/{a.Id}" },
                ["createdAt"] = a.CreatedAt
            };
        }

        private static string Slug(string name)
        {
            var chars = (name ?? "").ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray();
            return string.Join("-", new string(chars).Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private Result AssetViews(Req r, string id)
        {
            var a = Store.FindAsset(id);
            if (a == null)
            {
                return NotFound();
            }

            var presentations = new JArray
            {
                new JObject { ["type"] = "thumbnail", ["numberOfPages"] = 1, ["urls"] = new JArray(PreviewUrl(r, a)) }
            };
            if (a.FileType == "document")
            {
                presentations.Add(new JObject
                {
                    ["type"] = "processed",
                    ["numberOfPages"] = a.NumberOfPages,
                    ["urls"] = new JArray($"{r.ServerUrl}files/{a.Id}/processed.pdf")
                });
            }

            return Single(new JObject { ["id"] = a.Id, ["href"] = $"{r.Api}v3/assetviews/{a.Id}", ["presentations"] = presentations });
        }

        // ---- channels and channel nodes ----

        private JObject ChannelJson(Req r, Channel c)
        {
            return new JObject
            {
                ["id"] = c.Id,
                ["href"] = $"{r.Api}v3/channels/{c.Id}",
                ["resourcetype"] = "channel",
                ["name"] = c.Name,
                ["isPersonal"] = c.IsPersonal,
                ["isHidden"] = c.IsHidden,
                ["logoPosition"] = c.LogoPosition,
                ["type"] = c.Type,
                ["template"] = c.Template,
                ["coverFocalPoint"] = c.CoverFocalPoint,
                ["rootChannelNode"] = new JObject { ["id"] = c.RootNodeId, ["href"] = $"{r.Api}v3/channelnodes/{c.RootNodeId}" },
                ["background"] = new JObject { ["downloadUrl"] = $"{r.ServerUrl}files/channel/background-{c.Id}.png" },
                ["cover"] = new JObject { ["downloadUrl"] = $"{r.ServerUrl}files/channel/cover-{c.Id}.png" },
                ["logo"] = new JObject { ["downloadUrl"] = $"{r.ServerUrl}files/channel/logo-{c.Id}.png" },
                ["currentTemplateAsset"] = c.Type == "template"
                    ? new JObject { ["previewDownloadLink"] = $"{r.ServerUrl}files/channel/template-{c.Id}.png" }
                    : null,
                ["appLink"] = $"lannolia://profile/{c.Id}"
            };
        }

        private JObject NodeJson(Req r, ChannelNode n)
        {
            var asset = n.AssetId == null ? null : Store.FindAsset(n.AssetId);
            var parent = n.ParentId == null ? null : Store.FindNode(n.ParentId);
            return new JObject
            {
                ["id"] = n.Id,
                ["resourcetype"] = "channelnode",
                ["href"] = $"{r.Api}v3/channelnodes/{n.Id}",
                ["label"] = n.Label,
                ["type"] = n.Type,
                ["asset"] = asset == null ? null : AssetJson(r, asset),
                ["icon"] = new JObject { ["downloadUrl"] = asset == null ? $"{r.ServerUrl}files/channel/icon-{n.Id}.png" : PreviewUrl(r, asset), ["isDefault"] = asset == null },
                ["channel"] = new JObject { ["id"] = n.ChannelId, ["href"] = $"{r.Api}v3/channels/{n.ChannelId}" },
                ["parentNode"] = parent == null ? null : new JObject { ["id"] = parent.Id, ["href"] = $"{r.Api}v3/channelnodes/{parent.Id}" },
                ["level"] = n.Level,
                ["left"] = n.Left,
                ["right"] = n.Right,
                ["url"] = n.Url ?? asset?.Url,
                ["appLink"] = asset == null ? $"lannolia://folder/{n.Id}" : AssetAppLink(asset)
            };
        }

        /// <summary>channelnodes(.json) filtered by parentNodeId, assetAppLink (value or {"in":[...]}) and appLink.</summary>
        private Result ChannelNodes(Req r)
        {
            IEnumerable<ChannelNode> nodes = Store.ChannelNodes;
            var parentId = r.Query["parentNodeId"];
            if (parentId != null)
            {
                nodes = Store.Children(parentId);
            }

            var assetAppLinks = JsonFilterValues(r.Query["assetAppLink"], "in");
            if (assetAppLinks != null)
            {
                nodes = nodes.Where(n => n.AssetId != null && Store.FindAsset(n.AssetId) is Asset a && assetAppLinks.Contains(AssetAppLink(a)));
            }

            var appLinks = JsonFilterValues(r.Query["appLink"], "in");
            if (appLinks != null)
            {
                nodes = nodes.Where(n => n.AssetId == null && appLinks.Contains($"lannolia://folder/{n.Id}"));
            }

            return Collection(r, nodes.Select(n => NodeJson(r, n)));
        }

        /// <summary>Breadcrumb nodes of a channel below its root (the add-in puts the channel itself first): level/left {"lte":n}, type {"in":[...]}.</summary>
        private Result ChannelPath(Req r, string channelId)
        {
            if (Store.FindChannel(channelId) == null)
            {
                return NotFound();
            }

            IEnumerable<ChannelNode> nodes = Store.ChannelNodes.Where(n => n.ChannelId == channelId && n.ParentId != null);
            var level = JsonFilterNumber(r.Query["level"], "lte");
            var left = JsonFilterNumber(r.Query["left"], "lte");
            var types = JsonFilterValues(r.Query["type"], "in");
            if (level != null) nodes = nodes.Where(n => n.Level <= level);
            if (left != null) nodes = nodes.Where(n => n.Left <= left);
            if (types != null) nodes = nodes.Where(n => types.Contains(n.Type));
            return Collection(r, nodes.OrderBy(n => n.Left).Select(n => NodeJson(r, n)));
        }

        private Result ChannelsByAppLink(Req r)
        {
            var appLink = r.Query["appLink"];
            var channels = Store.Channels.Where(c => appLink == null || $"lannolia://profile/{c.Id}" == appLink);
            return Collection(r, channels.Select(c => new JObject
            {
                ["id"] = c.Id,
                ["name"] = c.Name,
                ["appLink"] = $"lannolia://profile/{c.Id}",
                ["isPersonal"] = c.IsPersonal,
                ["isShareable"] = false
            }));
        }

        /// <summary>Values of a filter given as a plain value or as JSON {"op": [...]}; null when absent.</summary>
        private static HashSet<string> JsonFilterValues(string text, string op)
        {
            if (text == null)
            {
                return null;
            }

            var trimmed = text.Trim();
            if (trimmed.StartsWith("{"))
            {
                try
                {
                    var token = JObject.Parse(trimmed)[op];
                    return token is JArray array ? new HashSet<string>(array.Select(x => (string)x)) : new HashSet<string> { (string)token };
                }
                catch (JsonException)
                {
                }
            }

            return new HashSet<string> { text };
        }

        private static int? JsonFilterNumber(string text, string op)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                var trimmed = text.Trim();
                var token = trimmed.StartsWith("{") ? JObject.Parse(trimmed)[op] : JToken.Parse(trimmed);
                return token == null || token.Type == JTokenType.Null ? (int?)null : (int)token;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ---- recent and batch ----

        private Result RecentAssets(Req r)
        {
            var items = Store.RecentItems
                .Select(i => new { Item = i, Asset = Store.FindAsset(i.AssetId) })
                .Where(x => x.Asset != null)
                .Select(x => new JObject { ["page"] = x.Item.Page, ["asset"] = AssetJson(r, x.Asset) });
            return Collection(r, items);
        }

        /// <summary>GET batch?requestBody={"requests":[{method,url}]}: one {meta, response} per inner request.</summary>
        private Result Batch(Req r)
        {
            JObject body;
            try
            {
                body = JObject.Parse(r.Query["requestBody"] ?? "{}");
            }
            catch (JsonException)
            {
                return Error(400, 40000, "requestBody is not valid JSON.");
            }

            var answers = new JArray();
            foreach (var request in body["requests"] as JArray ?? new JArray())
            {
                var inner = r.Inner((string)request["method"] ?? "GET", (string)request["url"] ?? "/");
                Result answer;
                if (inner.Method != "GET" || inner.Segments.Length < 2 || inner.Segments[1] != "api" || inner.Segments[0] != r.Org)
                {
                    answer = Error(400, 40000, "Only GET calls of this organisation's API can be batched.");
                }
                else
                {
                    inner.Org = r.Org;
                    inner.ApiSegments = inner.Segments.Skip(2).ToArray();
                    answer = Api(inner);
                }

                answers.Add(answer.Json ?? JValue.CreateNull());
            }

            return Json(200, answers);
        }

        // ---- collections ----

        private IEnumerable<Collection> UserCollections =>
            Store.Collections.Where(c => !c.IsMyUploads).OrderByDescending(c => c.ItemsUpdatedAt).ThenByDescending(c => c.UpdatedAt);

        private Result MyCollections(Req r)
        {
            var expand = r.Query["expand"] ?? "";
            var limit = 4;
            var limitAt = expand.IndexOf("limit:", StringComparison.Ordinal);
            if (limitAt >= 0)
            {
                int.TryParse(new string(expand.Substring(limitAt + 6).TakeWhile(char.IsDigit).ToArray()), out limit);
            }

            return Collection(r, UserCollections.Select(c =>
            {
                var items = c.Items.Take(limit).Select(i => CollectionItemJson(r, i)).ToList();
                return new JObject
                {
                    ["id"] = c.Id,
                    ["name"] = c.Name,
                    ["version"] = c.Version,
                    ["updatedAt"] = c.UpdatedAt,
                    ["itemsUpdatedAt"] = c.ItemsUpdatedAt,
                    ["collectionItems"] = new JObject { ["count"] = items.Count, ["items"] = new JArray(items) }
                };
            }), useETag: true);
        }

        private JObject CollectionDetailsJson(Req r, Collection c)
        {
            return new JObject
            {
                ["id"] = c.Id,
                ["resourcetype"] = "collection",
                ["href"] = $"{r.Api}v3/collections/{c.Id}",
                ["name"] = c.Name,
                ["version"] = c.Version,
                ["itemsVersion"] = c.Version,
                ["itemsUpdatedAt"] = c.ItemsUpdatedAt,
                ["createdAt"] = c.CreatedAt,
                ["updatedAt"] = c.UpdatedAt,
                ["shareableItemsCount"] = c.Items.Count(i => Store.FindAsset(i.AssetId)?.IsShareable == true),
                ["collectionItems"] = new JObject { ["count"] = c.Items.Count, ["href"] = $"{r.Api}v3/collections/{c.Id}/collectionitems" }
            };
        }

        /// <summary>One collection item; serves both CollectionItemDataObject and UploadAssetModel.</summary>
        private JObject CollectionItemJson(Req r, CollectionItem i)
        {
            var asset = i.AssetId == null ? null : Store.FindAsset(i.AssetId);
            var item = new JObject
            {
                ["id"] = i.Id,
                ["resourcetype"] = "collectionitem",
                ["name"] = i.Name ?? asset?.Name,
                ["asset"] = asset == null ? null : AssetJson(r, asset),
                ["page"] = i.Page,
                ["assetPreviewUrl"] = asset == null ? null : PreviewUrl(r, asset),
                ["annotations"] = i.Annotations ?? new JArray(),
                ["materialisedPath"] = i.MaterialisedPath,
                ["isFolder"] = i.IsFolder,
                ["createdAt"] = i.CreatedAt
            };

            // The add-in reads "type" into a non-nullable enum in collections: leave it out rather than send null.
            var type = i.IsFolder ? "node" : asset?.FileType;
            if (type != null)
            {
                item["type"] = type;
            }

            return item;
        }

        // ---- uploads ----

        private Result UploadAsset(Req r)
        {
            var parts = Multipart.Parse(r.RawBody, r.ContentType);
            var file = parts.FirstOrDefault(x => x.Name == "file" && x.FileName != null);
            if (file == null)
            {
                return Error(400, 40000, "A file part is required.");
            }

            var materialisedPath = "/";
            var instructions = parts.FirstOrDefault(x => x.Name == "postProcessingInstructions");
            if (instructions != null)
            {
                try
                {
                    materialisedPath = (string)JObject.Parse(Encoding.UTF8.GetString(instructions.Data))["materialisedPath"] ?? "/";
                }
                catch (JsonException)
                {
                }
            }

            var fileName = System.IO.Path.GetFileName(file.FileName);
            var extension = System.IO.Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            var asset = new Asset
            {
                Id = Store.NextId(),
                Name = fileName,
                Extension = extension,
                FileType = FileTypeOf(extension),
                IsPersonal = true,
                Content = file.Data,
                CreatedAt = DateTime.UtcNow,
                Text = ""
            };
            Store.Assets.Add(asset);
            var ticket = new Ticket { Id = Store.NextId(), AssetId = asset.Id, MaterialisedPath = materialisedPath, Status = "processing" };
            Store.Tickets.Add(ticket);
            Store.Uploads.Add(new Upload { FileName = fileName, Content = file.Data, MaterialisedPath = materialisedPath, AssetId = asset.Id, TicketId = ticket.Id });
            Store.User.PersonalContentFileSizeUsed += file.Data.Length;

            return Single(new JObject
            {
                ["id"] = ticket.Id,
                ["resourceType"] = "ticket",
                ["filetype"] = asset.FileType,
                ["name"] = asset.Name,
                ["previewDownloadLink"] = PreviewUrl(r, asset),
                ["isShareable"] = asset.IsShareable
            }, 201);
        }

        private static string FileTypeOf(string extension)
        {
            switch (extension)
            {
                case "png":
                case "jpg":
                case "jpeg":
                case "gif":
                case "bmp":
                    return "photo";
                case "mp4":
                case "mov":
                case "avi":
                case "wmv":
                    return "video";
                case "mp3":
                case "wav":
                case "m4a":
                    return "audio";
                default:
                    return "document";
            }
        }

        /// <summary>A ticket is done on its first poll: the asset then appears in "my uploads".</summary>
        private Result PollTicket(Req r, string id)
        {
            var ticket = Store.Tickets.FirstOrDefault(t => t.Id == id);
            if (ticket == null)
            {
                return NotFound();
            }

            ticket.PollCount++;
            if (ticket.Status != "completed")
            {
                ticket.Status = "completed";
                var myUploads = Store.MyUploads;
                if (myUploads != null)
                {
                    var now = DateTime.UtcNow;
                    myUploads.Items.Add(new CollectionItem { Id = Store.NextId(), AssetId = ticket.AssetId, MaterialisedPath = ticket.MaterialisedPath, CreatedAt = now });
                    myUploads.ItemsUpdatedAt = now;
                    myUploads.UpdatedAt = now;
                    myUploads.Version++;
                }
            }

            return Single(new JObject
            {
                ["id"] = ticket.Id,
                ["resourcetype"] = "ticket",
                ["status"] = ticket.Status,
                ["asset"] = new JObject { ["id"] = ticket.AssetId, ["href"] = $"{r.Api}v3/assets/{ticket.AssetId}" },
                ["materialisedPath"] = ticket.MaterialisedPath
            });
        }

        // ---- tags ----

        private static JObject TagJson(Req r, Tag t)
        {
            return new JObject
            {
                ["id"] = t.Id,
                ["name"] = t.Name,
                ["href"] = $"{r.Api}v3/tags/{t.Id}",
                ["resourcetype"] = t.ResourceType,
                ["tagCategoryIds"] = new JArray(t.TagCategoryIds)
            };
        }

        private static JObject TagCategoryJson(TagCategory c)
        {
            return new JObject { ["id"] = c.Id, ["name"] = c.Name, ["parentId"] = c.ParentId, ["position"] = c.Position };
        }

        // ---- catalogs ----

        private Result SaveCatalog(Req r, string id)
        {
            Catalog catalog;
            var now = DateTime.UtcNow;
            if (id == null)
            {
                catalog = new Catalog { Id = Store.NextId(), Organisation = r.Org, CreatedAt = now };
            }
            else
            {
                catalog = Store.FindCatalog(id);
                if (catalog == null)
                {
                    return NotFound();
                }

                if (!catalog.IsDraft)
                {
                    return Error(400, 40001, "The catalog is no longer a draft.");
                }

                catalog.UpdateCount++;
            }

            var form = r.Form;
            var fields = form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
            catalog.Fields = fields;
            catalog.Subject = form["subject"];
            catalog.Title = form["title"];
            catalog.Message = form["message"];
            catalog.Type = form["type"];
            catalog.IsDraft = form["isDraft"] != "false";
            catalog.AllowDownloads = form["allowDownloads"] == "true";
            catalog.SendToSelf = form["sendToSelf"] == "true";
            catalog.UpdatedAt = now;
            var themeId = LinkId(r.Header("Link"), "CatalogSetting");
            if (themeId != null)
            {
                catalog.ThemeId = themeId;
            }

            var recipients = new List<CatalogRecipient>();
            for (var i = 0; fields.Keys.Any(k => k.StartsWith($"recipients[{i}]")); i++)
            {
                string F(string name) => fields.TryGetValue($"recipients[{i}][{name}]", out var v) ? v : null;
                recipients.Add(new CatalogRecipient
                {
                    EmailAddress = F("emailAddress"),
                    FirstName = F("firstName"),
                    LastName = F("lastName"),
                    Origin = F("origin"),
                    IsExternalEmail = F("isExternalEmail") == "true",
                    Anonymous = F("anonymous") == "true"
                });
            }

            if (recipients.Count > 0 || id == null)
            {
                catalog.Recipients = recipients;
            }

            if (form["assets"] != null)
            {
                try
                {
                    catalog.Assets = JArray.Parse(form["assets"]).Select(a => new CatalogAsset
                    {
                        Id = (string)a["id"],
                        Page = (string)a["page"],
                        Annotations = a["annotations"]
                    }).ToList();
                }
                catch (JsonException)
                {
                    return Error(400, 40000, "assets is not valid JSON.");
                }
            }

            if (catalog.Assets.Any(a => Store.FindAsset(a.Id) == null))
            {
                return Error(400, 40002, "Unknown asset in assets.");
            }

            if (id == null)
            {
                Store.Catalogs.Add(catalog);
            }

            if (!catalog.IsDraft)
            {
                catalog.FinalizedAt = now;
                foreach (var asset in catalog.Assets)
                {
                    int.TryParse(asset.Page, out var page);
                    Store.RecentItems.Insert(0, new RecentItem { AssetId = asset.Id, Page = asset.Page == null ? (int?)null : page + 1 });
                }
            }

            return Single(CatalogJson(r, catalog), id == null ? 201 : 200);
        }

        private static JObject CatalogJson(Req r, Catalog c)
        {
            return new JObject
            {
                ["id"] = c.Id,
                ["resourcetype"] = "catalog",
                ["href"] = $"{r.Api}v3/catalogs/{c.Id}",
                ["subject"] = c.Subject,
                ["title"] = c.Title,
                ["message"] = c.Message,
                ["type"] = c.Type,
                ["allowDownloads"] = c.AllowDownloads,
                ["anonymousShareURL"] = $"{r.ServerUrl}{c.Organisation}/share/{c.Id}",
                ["untrackedPreviewURL"] = $"{r.ServerUrl}{c.Organisation}/share/{c.Id}?preview=true",
                ["recipients"] = new JArray(c.Recipients.Where(x => !x.Anonymous).Select(x => new JObject
                {
                    ["emailAddress"] = x.EmailAddress,
                    ["firstName"] = x.FirstName,
                    ["lastName"] = x.LastName,
                    ["origin"] = x.Origin,
                    ["isExternalEmail"] = x.IsExternalEmail
                })),
                ["assets"] = new JArray(c.Assets.Select(a => new JObject { ["id"] = a.Id, ["page"] = a.Page })),
                ["isDraft"] = c.IsDraft,
                ["createdAt"] = c.CreatedAt,
                ["updatedAt"] = c.UpdatedAt
            };
        }

        /// <summary>Reads the id out of a Link header such as &lt;123&gt;;rel="CatalogSetting".</summary>
        private static string LinkId(string header, string rel)
        {
            if (string.IsNullOrEmpty(header) || header.IndexOf($"rel=\"{rel}\"", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }

            var start = header.IndexOf('<');
            var end = header.IndexOf('>', start + 1);
            return start < 0 || end < 0 ? null : header.Substring(start + 1, end - start - 1);
        }

        // ---- devices ----

        private Result RegisterDevice(Req r)
        {
            var body = r.JsonBody;
            var now = DateTime.UtcNow;
            var userId = LinkId(r.Header("Link"), "User");
            if (userId != Store.User.Id)
            {
                return Error(400, 40004, "Unknown user.");
            }

            var device = new Device { Id = Store.NextId(), UserId = userId, Body = body, CreatedAt = now };
            Store.Devices.Add(device);
            return Single(new JObject
            {
                ["id"] = device.Id,
                ["resourcetype"] = "device",
                ["href"] = $"{r.Api}v3/devices/{device.Id}",
                ["type"] = body["type"],
                ["os"] = body["os"],
                ["model"] = body["model"],
                ["appVersion"] = body["appVersion"],
                ["appRevision"] = body["appRevision"],
                ["appDistributionType"] = body["appDistributionType"],
                ["appPushNotificationId"] = null,
                ["createdAt"] = now,
                ["updatedAt"] = now,
                ["user"] = new JObject { ["id"] = device.UserId, ["href"] = $"{r.Api}v3/users/{device.UserId}" }
            }, 201);
        }

        private Result RegisterDeviceEvent(Req r)
        {
            var deviceId = LinkId(r.Header("Link"), "Device");
            var device = Store.Devices.FirstOrDefault(d => d.Id == deviceId);
            if (device == null)
            {
                return Error(400, 40003, "Unknown device.");
            }

            var body = r.JsonBody;
            var deviceEvent = new DeviceEvent
            {
                Id = Store.NextId(),
                DeviceId = device.Id,
                Context = (string)body["context"],
                Action = (string)body["action"],
                StartedAt = FromUnix(body["startedAt"]),
                EndedAt = FromUnix(body["endedAt"]),
                Body = body
            };
            Store.DeviceEvents.Add(deviceEvent);
            return Single(new JObject
            {
                ["id"] = deviceEvent.Id,
                ["resourcetype"] = "deviceevent",
                ["href"] = $"{r.Api}v3/deviceevents/{deviceEvent.Id}",
                ["action"] = deviceEvent.Action,
                ["context"] = deviceEvent.Context,
                ["startedAt"] = deviceEvent.StartedAt,
                ["endedAt"] = deviceEvent.EndedAt,
                ["longitude"] = null,
                ["latitude"] = null,
                ["page"] = null,
                ["extra"] = null,
                ["channel"] = null,
                ["asset"] = null,
                ["user"] = new JObject { ["id"] = device.UserId, ["href"] = $"{r.Api}v3/users/{device.UserId}" },
                ["device"] = new JObject { ["id"] = device.Id, ["href"] = $"{r.Api}v3/devices/{device.Id}" }
            }, 201);
        }

        private static DateTime FromUnix(JToken value)
        {
            long seconds = 0;
            if (value != null && (value.Type == JTokenType.Integer || value.Type == JTokenType.Float))
            {
                seconds = (long)value;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }
    }
}
