/*
 * Holds one showcase being composed and turns it into the form fields of a share request.
 * AddAssets fills ShowcaseAssetModels from the selected nodes: it stamps each node's assets with a
 * fresh LinkId and returns a warning text for anything left out. UpdateOrderOfAssetsInShowcase
 * later reorders those assets to follow a given list of links, matching them by LinkId.
 * ToDictionary flattens the subject, message, flags and recipients into key/value pairs, and
 * through GetShareAssetModels puts all assets into one JSON field. Clone copies the whole model
 * through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Share;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases
{
    [Serializable]
    public class ShowcaseModel
    {
        /// <summary>
        /// Only the asset list is created here. CollectionIds and RecipientModels stay null until
        /// set, which GetDefault does.
        /// </summary>
        public ShowcaseModel()
        {
            ShowcaseAssetModels = new List<ShowcaseAssetModel>();
        }

        public string Id { get; set; }
        public string UntrackedPreviewURL { get; set; }

        public string ThemeId { get; set; }

        [XmlElement]
        public string ShareUrl { get; set; }

        public string Subject { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public bool SendToSelf { get; set; }
        public bool IsDraft { get; set; }
        public List<string> CollectionIds { get; set; }
        public List<ShowcaseAssetModel> ShowcaseAssetModels { get; set; }
        public List<RecipientModel> RecipientModels { get; set; }

        /// <summary>
        /// Left out of both XML and JSON serialization, so Clone always gives back a null task.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Task<bool> UpdateCurrentShowcaseTask { get; set; }

        public bool AllowDownloads { get; set; }

        /// <summary>
        /// Starting point for a new draft: a "single" type, empty texts, draft on, not sent to
        /// self, and empty lists for assets, recipients and collection ids. AddAssets needs
        /// CollectionIds to be non-null.
        /// </summary>
        public static ShowcaseModel GetDefault()
        {
            return new ShowcaseModel
            {
                Type = "single",
                Title = string.Empty,
                Message = string.Empty,
                IsDraft = true,
                SendToSelf = false,
                Subject = string.Empty,
                ShowcaseAssetModels = new List<ShowcaseAssetModel>(),
                RecipientModels = new List<RecipientModel>(),
                CollectionIds = new List<string>()
            };
        }

        /// <summary>
        /// Builds the form fields for a share request. Booleans become lower-case "true" or "false"
        /// text, and isLink is always "false". Recipients are written as indexed keys. When there
        /// are no recipients and no ShareUrl yet, a single anonymous recipient is added instead.
        /// When there are assets, they go into one JSON string under "assets".
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            // The message is sent after RemoveLinksFromMessage, given the matches
            // GetLannoliaLinkMatchesFromBody finds for ShareUrl.
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {
                { "subject", Subject },
                { "title", Title },
                { "message", Message.RemoveLinksFromMessage(Message.GetLannoliaLinkMatchesFromBody(ShareUrl)) },
                { "type", Type },
                { "isLink", false.ToString().ToLower() },
                { "sendToSelf", SendToSelf.ToString().ToLower() },
                { "isDraft", IsDraft.ToString().ToLower() },
                { "allowDownloads", AllowDownloads.ToString().ToLower() }
            };
            if (RecipientModels != null && RecipientModels.Any())
            {
                // The key index is the recipient's position in the list, so the second recipient's
                // first name goes under "recipients[1][firstName]".
                for (int i = 0; i < RecipientModels.Count; i++)
                {
                    AddRecipientProperty(dictionary, i, "emailAddress", RecipientModels[i].EmailAddress);
                    AddRecipientProperty(dictionary, i, "origin", RecipientModels[i].Origin);
                    AddRecipientProperty(dictionary, i, "isExternalEmail", RecipientModels[i].IsExternalEmail.ToString().ToLower());
                    AddRecipientProperty(dictionary, i, "firstName", RecipientModels[i].FirstName);
                    AddRecipientProperty(dictionary, i, "lastName", RecipientModels[i].LastName);
                }
            }
            else if(ShowcaseIsNotCreated())
            {
                // Reached only when the list is empty or null and ShareUrl is null. If ShareUrl is
                // set and there are no recipients, no recipient keys are sent at all.
                dictionary.Add("recipients[0][anonymous]", "true");
                dictionary.Add("recipients[0][origin]", $"Lannolia For Outlook {AssemblyHelper.GetCurrentAssemblyVersion()}");
                dictionary.Add("recipients[0][isExternalEmail]", "true");
            }
            if (ShowcaseAssetModels != null && ShowcaseAssetModels.Count > 0)
            {
                var shareAssetModels = GetShareAssetModels();
                // Null values are left out of the JSON, so an asset or annotation without a page
                // has no "page" key instead of "page":null.
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var showcaseModelsAsJson = JsonConvert.SerializeObject(shareAssetModels, Formatting.None, jsonSerializerSettings);
                dictionary.Add("assets", showcaseModelsAsJson);
            }
            return dictionary;
        }

        /// <summary>
        /// Maps each showcase asset, in list order, to a ShareAssetModel with its id, a page string
        /// and its converted annotations. An asset with a null AnnotationsList gets an empty
        /// annotation list.
        /// </summary>
        private List<ShareAssetModel> GetShareAssetModels()
        {
            List<ShareAssetModel> shareAssetModels = new List<ShareAssetModel>();
            this.ShowcaseAssetModels.ForEach(delegate (ShowcaseAssetModel asset)
            {
                List<ShareAnnotationModel> shareAnnotations = new List<ShareAnnotationModel>();
                asset.AnnotationsList?.ForEach(delegate (AnnotationModel annotation)
                {
                    // A null annotation page stays null, and any other value becomes its decimal
                    // text; the Default annotation's -1 becomes "-1".
                    ShareAnnotationModel item = new ShareAnnotationModel
                    {
                        Page = ((annotation.Page?.ToString()) != null ? annotation.Page.Value.ToString() : null),
                        SchemaVersion = annotation.SchemaVersion,
                        Items = annotation.Data
                    };
                    shareAnnotations.Add(item);
                });
                // The asset page is lowered by one before it becomes text: Page 3 gives "2" and
                // Page 1 gives "0". A null page stays null and is then dropped from the JSON.
                ShareAssetModel shareAssetModel = new ShareAssetModel
                {
                    Id = asset.AssetId,
                    Annotations = shareAnnotations,
                    Page = ((asset.Page - 1)?.ToString()).IsNullOrEmpty() ? null : (asset.Page - 1)?.ToString()
                };
                shareAssetModels.Add(shareAssetModel);
            });
            return shareAssetModels;
        }

        /// <summary>
        /// Adds "recipients[i][propertyName]" only when the value is not null or empty. A recipient
        /// with no last name therefore sends no lastName key at all. The index is never reused for
        /// another recipient, so Dictionary.Add meets no duplicate key.
        /// </summary>
        private void AddRecipientProperty(Dictionary<string, string> dictionary, int i, string propertyName, string propertyValue)
        {
            if (propertyValue.IsNotNullOrEmpty())
            {
                dictionary.Add(string.Format("recipients[{0}][{1}]", i, propertyName), propertyValue);
            }
        }

        /// <summary>
        /// A null ShareUrl is taken to mean the showcase has not been created yet; ToDictionary
        /// uses this to decide whether to add the anonymous recipient.
        /// </summary>
        private bool ShowcaseIsNotCreated()
        {
            return this.ShareUrl == null;
        }

        /// <summary>
        /// Appends the assets of the selected nodes to ShowcaseAssetModels and returns either an
        /// empty string or a warning listing what was left out. Every selected node gets a new GUID
        /// LinkId. All assets taken from that node carry the same GUID, which
        /// UpdateOrderOfAssetsInShowcase uses later to group them. Collections also add their Id to
        /// CollectionIds, so CollectionIds must already exist.
        /// </summary>
        public string AddAssets(List<ChannelNodeItemViewModel> selectedNodes, List<CollectionModel> collectionModels)
        {
            List<string> notShareableLockedPages = new List<string>();
            List<string> notShareableFromAdmin = new List<string>();
            List<ShowcaseAssetModel> notShareableAssets = new List<ShowcaseAssetModel>();
            int numberOfAssetsFromCollections = 0;
            foreach (ChannelNodeItemViewModel selectedNode in selectedNodes)
            {
                string currentShowcaseLink = Guid.NewGuid().ToString();
                selectedNode.LinkId = currentShowcaseLink;
                if (selectedNode.ChannelNode.IsUserCollection)
                {
                    // A collection node with no matching CollectionModel is skipped. It adds
                    // nothing to the counts, the assets or the warning.
                    CollectionModel collection = collectionModels.FirstOrDefault((CollectionModel x) => x.Id == selectedNode.ChannelNode.NodeId);
                    if (collection != null)
                    {
                        // The whole item count goes into the total, shareable or not, so it
                        // matches the denominator of the warning.
                        numberOfAssetsFromCollections += collection.CollectionItems.Count;
                        notShareableAssets.AddRange(collection.GetAllUnshareableAssets());
                        List<ShowcaseAssetModel> shareableAssets = collection.GetAllShareableAssets();
                        InsertAssetModels(shareableAssets, currentShowcaseLink);
                        CollectionIds.Add(collection.Id);
                    }
                }
                else
                {
                    // A node that is not a collection is converted to a single asset and goes
                    // through two checks, in order. An asset that can't be shared at all is
                    // reported under the admin section. A locked page is reported by title and
                    // page range. Only an asset passing both checks is added.
                    ShowcaseAssetModel showcaseAssetModel = selectedNode.Convert();
                    if (!showcaseAssetModel.IsAssetShareable)
                    {
                        notShareableAssets.Add(showcaseAssetModel);
                        continue;
                    }
                    if (showcaseAssetModel.IsNotShareableLockedPage)
                    {
                        notShareableLockedPages.Add(selectedNode.ChannelNode.Title.ToTitleWithPageRange(hasLockedPages: false, showcaseAssetModel.RangeStart, showcaseAssetModel.RangeEnd, showcaseAssetModel.Page.GetValueOrDefault()));
                        continue;
                    }
                    showcaseAssetModel.LinkId = currentShowcaseLink;
                    ShowcaseAssetModels.Add(showcaseAssetModel);
                    // When the asset has locked pages, the node's separate page models are
                    // appended right after it, under the same LinkId.
                    if (showcaseAssetModel.HasLockedPages)
                    {
                        InsertAssetModels(selectedNode.ChannelNode.Pages, currentShowcaseLink);
                    }
                }
            }
            if (notShareableAssets.Any())
            {
                foreach (ShowcaseAssetModel notShareableAsset in notShareableAssets)
                {
                    // Each excluded asset becomes a title with its page range; a null page is
                    // passed on as 0.
                    notShareableFromAdmin.Add(notShareableAsset.AssetName.ToTitleWithPageRange(hasLockedPages: false, notShareableAsset.RangeStart, notShareableAsset.RangeEnd, notShareableAsset.Page.GetValueOrDefault()));
                }
            }
            if (notShareableLockedPages.Count > 0 || notShareableFromAdmin.Count > 0)
            {
                // Worked example: 3 single nodes, one of them a locked page, plus one collection
                // of 5 items with 1 that can't be shared. That gives 1 + 1 = 2 excluded out of 2 +
                // 5 = 7 in total, and the resource format receives (2, 7).
                int numberOfAssetsNotIncluded = notShareableLockedPages.Count + notShareableAssets.Count;
                string notIncludedMessage = string.Format(Resources.NotIncludedResources, numberOfAssetsNotIncluded, selectedNodes.Count(i => !i.ChannelNode.IsUserCollection) + numberOfAssetsFromCollections) + Environment.NewLine + Environment.NewLine;
                if (notShareableLockedPages.Count > 0)
                {
                    // Each section has a heading line and then one "- " line per title, with a
                    // blank line between sections.
                    notIncludedMessage = notIncludedMessage + Resources.LockedPagesWarning + Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", notShareableLockedPages) + Environment.NewLine + Environment.NewLine;
                }
                if (notShareableFromAdmin.Count > 0)
                {
                    notIncludedMessage = notIncludedMessage + Resources.AdminDisabledShareFor + Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", notShareableFromAdmin);
                }
                return notIncludedMessage;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the LinkId on each given model itself and appends it, so the caller's objects are
        /// the ones stored in the showcase.
        /// </summary>
        private void InsertAssetModels(List<ShowcaseAssetModel> assetsFromCollections, string currentShowcaseLink)
        {
            foreach (ShowcaseAssetModel assetModel in assetsFromCollections)
            {
                assetModel.LinkId = currentShowcaseLink;
                ShowcaseAssetModels.Add(assetModel);
            }
        }

        /// <summary>
        /// Reorders the assets so that the groups follow the order of the given links, each link
        /// matched through the value GetQueryParam returns for "linkId". Assets with no LinkId go
        /// last. Returns true only when the order actually changed and the list was replaced.
        /// </summary>
        public bool UpdateOrderOfAssetsInShowcase(List<string> lannoliaLinks)
        {
            // An empty link list leaves the order as it is.
            if (lannoliaLinks.Count == 0)
            {
                return false;
            }
            List<ShowcaseAssetModel> sortedAssets = new List<ShowcaseAssetModel>();
            foreach (string lannoliaLink in lannoliaLinks)
            {
                // A link that appears twice adds its assets twice, which makes the count differ.
                sortedAssets.AddRange(ShowcaseAssetModels.Where((ShowcaseAssetModel s) => s.LinkId == lannoliaLink.GetQueryParam("linkId")));
            }
            sortedAssets.AddRange(ShowcaseAssetModels.Where((ShowcaseAssetModel s) => s.LinkId.IsNullOrEmpty()));
            // The new order is given up when the counts differ and at least one asset has no
            // LinkId. When every asset has a LinkId, a count mismatch does not stop the
            // replacement, and the new list holds only the assets that some link matched.
            if (sortedAssets.Count != ShowcaseAssetModels.Count && ShowcaseAssetModels.Any((ShowcaseAssetModel s) => s.LinkId.IsNullOrEmpty()))
            {
                return false;
            }
            // Walks both lists and replaces the list at the first position where the LinkIds
            // differ. For assets A (link x) then B (link y), links given as [y, x] give [B, A];
            // position 0 differs, so the method returns true. If the lists agree at every shared
            // position, nothing changes and the result is false.
            for (int i = 0; i < sortedAssets.Count; i++)
            {
                if (i >= ShowcaseAssetModels.Count || !(sortedAssets[i].LinkId != ShowcaseAssetModels[i].LinkId))
                {
                    continue;
                }
                ShowcaseAssetModels = sortedAssets;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deep copy by a Newtonsoft.Json round trip. The copy gets new lists and nested objects,
        /// while members that JSON skips, such as UpdateCurrentShowcaseTask, come back with their
        /// default values.
        /// </summary>
        public ShowcaseModel Clone()
        {
            return JsonConvert.DeserializeObject<ShowcaseModel>(JsonConvert.SerializeObject(this));
        }
    }
}
