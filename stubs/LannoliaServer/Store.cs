// Stand-in replacement of the Lannolia server for local runs and tests: the in-memory store. It is
// filled from seed.json (embedded in this assembly, also copied next to it) and holds what the
// add-in's writes created (catalogs, uploads, tickets, devices, device events, consent, CRM tasks)
// so that later reads show them and tests can assert on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannolia.Stubs.LannoliaServer
{
    public sealed class Store
    {
        private int _nextId = 90000;
        private readonly HashSet<string> _accessTokens = new HashSet<string>();
        private readonly HashSet<string> _refreshTokens = new HashSet<string>();
        private readonly HashSet<string> _authorizationCodes = new HashSet<string>();

        /// <summary>Every request is handled under this lock; take it too when reading lists while the server runs.</summary>
        public object SyncRoot { get; } = new object();

        public Organisation Organisation { get; set; }
        public User User { get; set; }
        public List<Asset> Assets { get; set; } = new List<Asset>();
        public List<Channel> Channels { get; set; } = new List<Channel>();
        public List<ChannelNode> ChannelNodes { get; set; } = new List<ChannelNode>();
        public List<Collection> Collections { get; set; } = new List<Collection>();
        public List<Tag> Tags { get; set; } = new List<Tag>();
        public List<TagCategory> TagCategories { get; set; } = new List<TagCategory>();
        public List<Theme> Themes { get; set; } = new List<Theme>();
        public List<SearchAlgorithm> SearchAlgorithms { get; set; } = new List<SearchAlgorithm>();
        public string SelectedSearchAlgorithm { get; set; }
        /// <summary>Assets the user shared, newest first (the Recent tab); finalised catalogs add to it.</summary>
        public List<RecentItem> RecentItems { get; set; } = new List<RecentItem>();
        /// <summary>Queries run through either search call, newest first (autocomplete history).</summary>
        public List<string> SearchHistory { get; } = new List<string>();
        public CrmData Crm { get; set; }
        public JObject Versions { get; set; }
        public JObject PreProductionVersions { get; set; }

        // Writes made by the add-in.
        public List<Catalog> Catalogs { get; } = new List<Catalog>();
        public List<Upload> Uploads { get; } = new List<Upload>();
        public List<Ticket> Tickets { get; } = new List<Ticket>();
        public List<Device> Devices { get; } = new List<Device>();
        public List<DeviceEvent> DeviceEvents { get; } = new List<DeviceEvent>();
        public List<CrmTask> CrmTasks { get; } = new List<CrmTask>();
        /// <summary>Set when POST users/me.json sends personalContentEnabled=true.</summary>
        public bool PersonalContentConsentGiven { get; set; }

        public static Store LoadSeed()
        {
            var assembly = typeof(Store).Assembly;
            using (var stream = assembly.GetManifestResourceStream("Lannolia.Stubs.LannoliaServer.seed.json"))
            using (var reader = new StreamReader(stream))
            {
                return FromJson(reader.ReadToEnd());
            }
        }

        public static Store LoadSeed(string path)
        {
            return FromJson(File.ReadAllText(path));
        }

        public static Store FromJson(string json)
        {
            var settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
            var store = JsonConvert.DeserializeObject<Store>(json, settings);
            store.ComputeNestedSets();
            return store;
        }

        public string NextId()
        {
            return (++_nextId).ToString();
        }

        public bool IsKnownOrganisation(string org)
        {
            return org != null && Organisation.Names.Any(n => string.Equals(n, org, StringComparison.OrdinalIgnoreCase));
        }

        public Asset FindAsset(string id) => Assets.FirstOrDefault(a => a.Id == id);
        public ChannelNode FindNode(string id) => ChannelNodes.FirstOrDefault(n => n.Id == id);
        public Channel FindChannel(string id) => Channels.FirstOrDefault(c => c.Id == id);
        public Collection FindCollection(string id) => Collections.FirstOrDefault(c => c.Id == id);
        public Catalog FindCatalog(string id) => Catalogs.FirstOrDefault(c => c.Id == id);
        public Collection MyUploads => FindCollection(User.MyUploadsCollectionId);

        // ---- sign-in ----

        public string IssueAuthorizationCode()
        {
            var code = Guid.NewGuid().ToString("N");
            _authorizationCodes.Add(code);
            return code;
        }

        public bool RedeemAuthorizationCode(string code)
        {
            return code != null && _authorizationCodes.Remove(code);
        }

        public bool IsRefreshTokenValid(string token) => token != null && _refreshTokens.Contains(token);

        public bool IsAccessTokenValid(string token) => token != null && _accessTokens.Contains(token);

        /// <summary>Issues a new access/refresh token pair.</summary>
        public Tuple<string, string> IssueTokens()
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            _accessTokens.Add(access);
            _refreshTokens.Add(refresh);
            return Tuple.Create(access, refresh);
        }

        /// <summary>Makes every issued access token unknown (next data call answers 401); optionally the refresh tokens too.</summary>
        public void RevokeAccessTokens(bool alsoRefreshTokens = false)
        {
            lock (SyncRoot)
            {
                _accessTokens.Clear();
                if (alsoRefreshTokens)
                {
                    _refreshTokens.Clear();
                }
            }
        }

        // ---- channel tree: left/right/level from parent links, ordered by position ----

        private void ComputeNestedSets()
        {
            foreach (var channel in Channels)
            {
                var root = FindNode(channel.RootNodeId);
                if (root == null)
                {
                    continue;
                }

                var counter = 1;
                Walk(root, 0, ref counter);
            }
        }

        private void Walk(ChannelNode node, int level, ref int counter)
        {
            node.Level = level;
            node.Left = counter++;
            foreach (var child in Children(node.Id))
            {
                Walk(child, level + 1, ref counter);
            }

            node.Right = counter++;
        }

        public IEnumerable<ChannelNode> Children(string parentId)
        {
            return ChannelNodes.Where(n => n.ParentId == parentId).OrderBy(n => n.Position);
        }
    }

    public class Organisation
    {
        /// <summary>Organisation texts accepted in URLs, e.g. "acme" and "acme.staging".</summary>
        public List<string> Names { get; set; } = new List<string>();
        public string Id { get; set; }
        public string Name { get; set; }
        public bool ShowPrivacyLink { get; set; }
        public string EmailDisclaimer { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public bool UrlAssetsEnabled { get; set; }
        public string PersonalContentFeature { get; set; }
        public bool ThreeDModelsEnabled { get; set; }
        public bool ContentTagCategoriesEnabled { get; set; }
        public bool EmailSharingEnabled { get; set; }
        public bool OutlookSearchV3Enabled { get; set; }
        public bool SalesForceIntegrationFeature { get; set; }
        public bool SalesForceContactOwnerOnly { get; set; }
    }

    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ApiKey { get; set; }
        public string Language { get; set; }
        public bool CrmPermission { get; set; }
        public bool ConsentRequired { get; set; }
        public DateTime? ConsentGivenAt { get; set; }
        public long PersonalContentFileSizeUsed { get; set; }
        public long PersonalContentTotalFileSizeLimit { get; set; }
        public string MyUploadsCollectionId { get; set; }
    }

    public class Asset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>Asset type text as the add-in's AssetType reads it (photo, video, document, audio, url, page, 3d-model...).</summary>
        public string FileType { get; set; }
        public string Extension { get; set; }
        public string Url { get; set; }
        public bool IsPersonal { get; set; }
        public bool IsShareable { get; set; } = true;
        public DateTime? ExpiresAt { get; set; }
        public List<string> LockedPages { get; set; }
        public int NumberOfPages { get; set; } = 1;
        public List<string> TagIds { get; set; } = new List<string>();
        /// <summary>Searchable body text (extract).</summary>
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>Uploaded bytes (null for seeded assets, which are served as generated files).</summary>
        [JsonIgnore]
        public byte[] Content { get; set; }
    }

    public class Channel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>"classic" or "template".</summary>
        public string Type { get; set; }
        public string Template { get; set; }
        public bool IsPersonal { get; set; }
        public bool IsHidden { get; set; }
        public string LogoPosition { get; set; }
        public string CoverFocalPoint { get; set; }
        public string RootNodeId { get; set; }
    }

    public class ChannelNode
    {
        public string Id { get; set; }
        public string ChannelId { get; set; }
        public string ParentId { get; set; }
        public string Label { get; set; }
        /// <summary>Channel node type text (collection, smartCollection, album, item, uri...).</summary>
        public string Type { get; set; }
        public string AssetId { get; set; }
        public string Url { get; set; }
        public int Position { get; set; }
        [JsonIgnore] public int Level { get; set; }
        [JsonIgnore] public int Left { get; set; }
        [JsonIgnore] public int Right { get; set; }
    }

    public class Collection
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsMyUploads { get; set; }
        public int Version { get; set; } = 1;
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime ItemsUpdatedAt { get; set; }
        public List<CollectionItem> Items { get; set; } = new List<CollectionItem>();
    }

    public class CollectionItem
    {
        public string Id { get; set; }
        public string AssetId { get; set; }
        /// <summary>Shown name; the asset's name when empty.</summary>
        public string Name { get; set; }
        public int? Page { get; set; }
        public string MaterialisedPath { get; set; }
        public bool IsFolder { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>Annotations as the server returns them: [{page, schemaVersion, data}], data being a JSON text.</summary>
        public JArray Annotations { get; set; }
    }

    public class Tag
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ResourceType { get; set; } = "tag";
        public List<string> TagCategoryIds { get; set; } = new List<string>();
        /// <summary>Whether the tag is listed by tags/mine.</summary>
        public bool Mine { get; set; } = true;
    }

    public class TagCategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public int Position { get; set; }
    }

    public class Theme
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string AccentColor { get; set; }
        public string Biography { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMaster { get; set; }
        public bool HasLogo { get; set; }
        public List<string> ChannelIds { get; set; } = new List<string>();
    }

    public class SearchAlgorithm
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class RecentItem
    {
        public string AssetId { get; set; }
        public int? Page { get; set; }
    }

    public class CrmData
    {
        public string InstanceId { get; set; }
        public string InstanceName { get; set; }
        /// <summary>CRM type text (salesforce...).</summary>
        public string Type { get; set; }
        /// <summary>Authentication status text returned by auth/status, one the add-in reads: valid, or invalid for a lapsed connection.</summary>
        public string AuthenticationStatus { get; set; }
        /// <summary>Ruleset object returned as is with the instance.</summary>
        public JObject Ruleset { get; set; }
        public List<CrmEntityRecord> Entities { get; set; } = new List<CrmEntityRecord>();
        /// <summary>The q of each search, in the order asked.</summary>
        [JsonIgnore] public List<string> Searches { get; } = new List<string>();
    }

    public class CrmEntityRecord
    {
        public string Id { get; set; }
        /// <summary>contact, lead, account, opportunity...</summary>
        public string Type { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string AccountName { get; set; }
        /// <summary>For related objects: the ids of the persons (contacts/leads) they are suggested for.</summary>
        public List<string> RelatedTo { get; set; } = new List<string>();
    }

    public class Catalog
    {
        public string Id { get; set; }
        public string Organisation { get; set; }
        /// <summary>Every form field of the last POST/PUT, as sent.</summary>
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
        public string Subject { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public bool IsDraft { get; set; }
        public bool AllowDownloads { get; set; }
        public bool SendToSelf { get; set; }
        /// <summary>From the Link header &lt;id&gt;;rel="CatalogSetting".</summary>
        public string ThemeId { get; set; }
        public List<CatalogRecipient> Recipients { get; set; } = new List<CatalogRecipient>();
        public List<CatalogAsset> Assets { get; set; } = new List<CatalogAsset>();
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? FinalizedAt { get; set; }
        public int UpdateCount { get; set; }
    }

    public class CatalogRecipient
    {
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Origin { get; set; }
        public bool IsExternalEmail { get; set; }
        public bool Anonymous { get; set; }
    }

    public class CatalogAsset
    {
        public string Id { get; set; }
        public string Page { get; set; }
        public JToken Annotations { get; set; }
    }

    public class Upload
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string MaterialisedPath { get; set; }
        public string AssetId { get; set; }
        public string TicketId { get; set; }
    }

    public class Ticket
    {
        public string Id { get; set; }
        public string AssetId { get; set; }
        public string MaterialisedPath { get; set; }
        /// <summary>Status text; becomes "completed" on the first poll.</summary>
        public string Status { get; set; }
        public int PollCount { get; set; }
    }

    public class Device
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public JObject Body { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class DeviceEvent
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public string Context { get; set; }
        public string Action { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime EndedAt { get; set; }
        public JObject Body { get; set; }
    }

    public class CrmTask
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public string CatalogId { get; set; }
        public JArray Recipients { get; set; }
        public JArray Objects { get; set; }
        public JObject Body { get; set; }
    }
}
