/*
 * Maps data between the add-in's layers with extension methods: REST responses (channels, channel
 * nodes, assets, uploads, search results, tags, organization settings) become UI models, UI models
 * become showcase data objects and request bodies, and a login callback URI becomes credentials.
 * Most methods are pure object builders, but the improved-search conversion also filters the
 * caller's tag and file-type lists in place using facet counts from the response. Annotations move
 * between model and data-object forms through private converters, so showcase assets can be stored
 * temporarily and rebuilt with their drawings. The organization conversion parses the email
 * disclaimer's HTML anchors into leading text plus a list of link parts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Uploads;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.WpfControls;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;
using Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    /// <summary>
    /// All members are static extension methods with no shared state. Many overloads share the name
    /// Convert, so the receiver's static type decides which mapping runs.
    /// </summary>
    public static class ConverterExtension
    {
        /// <summary>
        /// Only the exact lowercase string "template" yields ChannelTypes.Template; any other
        /// value, including null or "Template", maps to Normal. Missing root node, background,
        /// cover or logo objects leave their fields null rather than throwing.
        /// </summary>
        public static ChannelModel Convert(this ChannelGetResponse channelResponse)
        {
            return new ChannelModel
            {
                NodeId = channelResponse.RootChannelNode?.Id,
                Title = channelResponse.Name,
                BackgroundDownloadUrl = channelResponse.Background?.DownloadUrl,
                CoverDownloadUrl = channelResponse.Cover?.DownloadUrl,
                FocusPointX = channelResponse.CoverFocalPointX,
                FocusPointY = channelResponse.CoverFocalPointY,
                LogoDownloadUrl = channelResponse.Logo?.DownloadUrl,
                LogoPosition = channelResponse.LogoPosition,
                IsPersonal = channelResponse.IsPersonal,
                IsHidden = channelResponse.IsHidden,
                Id = channelResponse.Id,
                Type = channelResponse.Type == "template" ? ChannelTypes.Template : ChannelTypes.Normal,
                CurrentTemplateAsset = channelResponse.CurrentTemplateAsset
            };
        }

        /// <summary>
        /// A collection item with no Asset is marked archived, and its asset-derived fields fall
        /// back: IsShareable becomes true, range start and end become 0, and the others stay null.
        /// </summary>
        public static ChannelNodeModel Convert(this CollectionItemModel collectionItem,
            string collectionId, bool? isChecked = false)
        {
            // The (string)null cast on Pages makes the call resolve to an overload that takes a
            // string, so each page entry is converted with a null collection id.
            return new ChannelNodeModel
            {
                Type = collectionItem.Type.GetEnumMemberStringValue(),
                Title = collectionItem.Name,
                AssetId = collectionItem.Asset?.Id,
                NodeId = collectionItem.Id,
                ParentChannelNodeId = collectionId,
                PreviewUrl = collectionItem.AssetPreviewUrl,
                PreviewType = ChannelNodeModelPreviewType.CollectionItem,
                IsShareable = collectionItem.Asset?.IsShareable ?? true,
                Page = collectionItem.Page,
                IsArchived = collectionItem.Asset == null,
                IsChecked = isChecked,
                Description = collectionItem.Asset?.Description,
                RangeStart = collectionItem.Asset?.RangeStart ?? 0,
                RangeEnd = collectionItem.Asset?.RangeEnd ?? 0,
                ExpiresAt = collectionItem.Asset?.ExpiresAt,
                Annotations = collectionItem.Annotations,
                Extension = collectionItem.Asset?.Extension,
                IsNotShareableLockedPage = collectionItem.IsNotShareableLockedPage,
                Pages = collectionItem.Pages.Select(p => p.Convert((string)null)).ToList(),
                Url = collectionItem.Asset?.Url,
                Downloadlink = collectionItem.Asset?.DownloadLink,
                AssetViewHref = collectionItem.Asset?.AssetView?.Href
            };
        }

        /// <summary>
        /// Delegates to the private ChannelNodeModel-to-ShowcaseAssetModel converter, which carries
        /// shareability and page range but sets no CollectionId.
        /// </summary>
        public static ShowcaseAssetModel Convert(this ChannelNodeItemViewModel nodeItem)
        {
            return nodeItem.ChannelNode.Convert();
        }

        /// <summary>
        /// Unlike the ChannelNodeModel overload, this one produces a showcase asset that records
        /// which collection it came from through collectionId.
        /// </summary>
        public static ShowcaseAssetModel Convert(this CollectionItemModel collectionItem,
            string collectionId)
        {
            return new ShowcaseAssetModel
            {
                AssetId = collectionItem.Asset?.Id,
                Page = collectionItem.Page,
                AnnotationsList = collectionItem.Annotations,
                CollectionId = collectionId,
                AssetName = collectionItem.Name,
                IsNotShareableLockedPage = collectionItem.IsNotShareableLockedPage
            };
        }

        /// <summary>
        /// Keeps only page, asset id and annotations, so this temporary form cannot restore names,
        /// ranges or shareability. A null annotation list stays null rather than becoming empty.
        /// </summary>
        public static ShowcaseAssetTemporaryDataObject Convert(
            this ShowcaseAssetModel showcaseAsset)
        {
            return new ShowcaseAssetTemporaryDataObject
            {
                Page = showcaseAsset.Page,
                AssetId = showcaseAsset.AssetId,
                AnnotationsList = showcaseAsset.AnnotationsList?.Select(x => x.Convert()).ToList(),
            };
        }


        /// <summary>
        /// AssetsIds and Assets are both built from ShowcaseAssetModels in the same order, so index
        /// i in one matches index i in the other.
        /// </summary>
        public static ShowcaseTemporaryDataObject Convert(this ShowcaseModel showcase)
        {
            return new ShowcaseTemporaryDataObject
            {
                ShowcaseId = showcase.Id,
                AssetsIds = showcase.ShowcaseAssetModels.Select(i => i.AssetId).ToList(),
                CollectionsIds = showcase.CollectionIds,
                Assets = showcase.ShowcaseAssetModels.Select(s => new AssetInfo(s.AssetId, s.LinkId, s.CollectionId)).ToList()
            };
        }

        /// <summary>
        /// This is the inverse of the ShowcaseAssetModel-to-temporary conversion. Only Page,
        /// AssetId and AnnotationsList survive the round trip, and every other field keeps its
        /// default.
        /// </summary>
        public static ShowcaseAssetModel Convert(
            this ShowcaseAssetTemporaryDataObject temporaryShowcaseAsset)
        {
            return new ShowcaseAssetModel
            {
                Page = temporaryShowcaseAsset.Page,
                AssetId = temporaryShowcaseAsset.AssetId,
                AnnotationsList = temporaryShowcaseAsset.AnnotationsList?.Select(x => x.Convert()).ToList()
            };
        }
        

        /// <summary>
        /// Personal assets get the Personal preview type and all others get Channel. NodeId and
        /// AssetId are both set to the asset id, because a bare asset has no separate node.
        /// </summary>
        public static ChannelNodeModel Convert(this AssetModel asset)
        {
            if (asset == null)
            {
                throw new System.ArgumentNullException(nameof(asset), "The asset cannot be null");
            }

            return new ChannelNodeModel
            {
                Type = asset.FileType.GetEnumMemberStringValue(),
                Title = asset.Name,
                NodeId = asset.Id,
                AssetId = asset.Id,
                PreviewUrl = asset.PreviewDownloadLink,
                IsShareable = asset.IsShareable,
                PreviewType = asset.IsPersonal ? ChannelNodeModelPreviewType.Personal : ChannelNodeModelPreviewType.Channel,
                Extension = asset.Extension,
                Downloadlink = asset.DownloadLink,
                AssetViewHref = asset.AssetView?.Href
            };
        }

        /// <summary>
        /// Folders take their Type from AssetType.Folder.ToString(), the enum name, while other
        /// uploads use the member's string value. Code that compares Type must allow for both
        /// forms.
        /// </summary>
        public static ChannelNodeModel Convert(this UploadAssetModel uploadAssetModel)
        {
            return new ChannelNodeModel
            {
                Type = uploadAssetModel.IsFolder ? AssetType.Folder.ToString() : uploadAssetModel.Type.GetEnumMemberStringValue(),
                Title = uploadAssetModel.Name,
                NodeId = uploadAssetModel.Id,
                AssetId = uploadAssetModel.Asset?.Id,
                PreviewUrl = uploadAssetModel.Asset?.PreviewDownloadLink,
                MaterialisedPath = uploadAssetModel.MaterialisedPath,
                PreviewType = ChannelNodeModelPreviewType.MyUpload,
                CreatedAt = uploadAssetModel.CreatedAt,
                Extension = uploadAssetModel.Asset?.Extension,
                Annotations = uploadAssetModel.AnnotationsList?.Select(x => x.Convert()).ToList(),
                AssetViewHref = uploadAssetModel.Asset?.AssetView?.Href,
                Downloadlink = uploadAssetModel.Asset?.DownloadLink
            };
        }

        /// <summary>
        /// Convenience overload for unchecked nodes.
        /// </summary>
        public static ChannelNodeModel Convert(this ChannelNode channelNode)
        {
            return channelNode.Convert(false);
        }

        /// <summary>
        /// PreviewUrl comes from the asset's preview link when the node wraps an asset, and
        /// otherwise from the node icon, as for folders. IsShareable defaults to true when there is
        /// no asset.
        /// </summary>
        public static ChannelNodeModel Convert(this ChannelNode channelNode, bool isChecked)
        {
            return new ChannelNodeModel
            {
                IsChecked = isChecked,
                NodeId = channelNode.Id,
                Title = channelNode.Label,
                Type = channelNode.GetChannelNodeModelType(),
                PreviewUrl = channelNode.Asset != null
                    ? channelNode.Asset.PreviewDownloadLink
                    : channelNode.Icon?.DownloadUrl,
                AssetId = channelNode.Asset?.Id,
                ChannelId = channelNode.Channel?.Id,
                ParentChannelNodeId = channelNode.ParentNode?.Id,
                IsShareable = channelNode.Asset?.IsShareable ?? true,
                Url = channelNode.Asset?.Url,
                IsDefaultFolderIcon = channelNode.Icon?.IsDefault ?? false,
                ExpiresAt = channelNode.Asset?.ExpiresAt,
                Extension = channelNode.Asset?.Extension,
                Downloadlink = channelNode.Asset?.DownloadLink,
                AssetViewHref = channelNode.Asset?.AssetView?.Href
            };
        }

        /// <summary>
        /// The item counts are cast explicitly to int to fit the SearchResponseResults fields.
        /// </summary>
        public static SearchResponseResults Convert(
            this PageSearchContent<SearchResult> searchContent) =>
            new SearchResponseResults
            {
                Items = searchContent.Items,
                SearchedQuery = searchContent.SearchedQuery,
                AlternativeQuery = searchContent.AlternativeQuery,
                AlternativeItemsNumber = (int) searchContent.AlternativeItemsNumber,
                SearchedItemsNumber = (int) searchContent.ItemsNumber
            };

        /// <summary>
        /// A null response gives an empty SearchResultsModel instead of an exception, so callers
        /// can always bind the result.
        /// </summary>
        public static SearchResultsModel Convert(this SearchResponseResults searchResultResponse)
        {
            var searchResult = new SearchResultsModel();

            if (searchResultResponse == null)
            {
                return searchResult;
            }

            // The method group Convert resolves to the SearchResult overload below. A null Items
            // list becomes an empty list, so ChannelNodes is never null here.
            searchResult.ChannelNodes = searchResultResponse.Items?.Select(Convert).ToList() ??
                                        new List<ChannelNodeModel>();
            searchResult.SearchedQuery = searchResultResponse.SearchedQuery;
            searchResult.AlternativeQuery = searchResultResponse.AlternativeQuery;
            searchResult.AlternativeResultsCount = searchResultResponse.AlternativeItemsNumber;
            searchResult.SearchedItemsCount = searchResultResponse.SearchedItemsNumber;

            return searchResult;
        }

        /// <summary>
        /// Mutates the input, replacing a null Extract with an empty string, so the Replace calls
        /// below cannot fail on a missing excerpt.
        /// </summary>
        public static ChannelNodeModel Convert(this SearchResult searchResult)
        {
            if (searchResult.Extract == null)
            {
                searchResult.Extract = string.Empty;
            }

            // Folders count as shareable even when the IsShareable flag is unset or false.
            // Newlines and tabs are removed from the excerpt so it renders on one line.
            return new ChannelNodeModel
            {
                IsChecked = false,
                NodeId = searchResult.Id,
                Title = searchResult.DisplayName,
                Type = searchResult.Type.ToString(),
                PreviewUrl = searchResult.PreviewUrls.FirstOrDefault(),
                AssetId = searchResult.Id,
                IsShareable = searchResult.IsShareable.GetValueOrDefault() || searchResult.Type == AssetType.Folder,
                Extract = searchResult.Extract.Replace("\n", string.Empty).Replace("\t", string.Empty),
                Extension = PathHelper.GetExtension(searchResult.OriginalName)?.Trim('.'),
                Tags = searchResult.Tags.Select(i => i.Name).ToList(),
                ChannelId = searchResult.Breadcrumb?.ChannelId,
                ParentChannelNodeId = searchResult.Breadcrumb?.FolderId,
                PreviewType = ChannelNodeModelPreviewType.Search,
                ExpiresAt = searchResult.ExpiresAt
            };
        }

        /// <summary>
        /// Builds the results model and also rewrites the caller's tags and fileTypes lists in
        /// place. Afterwards they hold only entries that have hits in this response or are already
        /// selected in the filter, each with FacetCount set from the facet buckets.
        /// </summary>
        public static SearchResultsModel Convert(
            this ImprovedSearchResponseBody improvedSearchResponseBody, string keywords, List<Tag> tags,
            List<CheckedItem> fileTypes, Filter filter)
        {
            var searchResult = new SearchResultsModel();
            // With a null body, the tag and file-type lists are left untouched.
            if (improvedSearchResponseBody == null)
            {
                return searchResult;
            }

            // Each result resolves its tag ids to names against the full tag list, before that
            // list is narrowed below.
            searchResult.ChannelNodes = improvedSearchResponseBody.Results?.Select(i => i.Convert(tags)).ToList() ?? new List<ChannelNodeModel>();
            // Facet buckets are found by field name, and these names match the FacetOptions
            // requested by the Filter-to-ImprovedSearchRequest conversion.
            var tagFacetResults =
                improvedSearchResponseBody.FacetResults?.FirstOrDefault(f => f.FieldName == "tagIds");
            var fileTypeFacetResults =
                improvedSearchResponseBody.FacetResults?.FirstOrDefault(
                    f => f.FieldName == "objectType");
            // Filtered entries are collected separately because the tags list cannot be changed
            // while it is being enumerated.
            var tagNewList = new List<Tag>();
            foreach (var tag in tags)
            {
                // FacetCount is a string. A tag with no bucket, or a response without a tagIds
                // facet, gets "0".
                tag.FacetCount = tagFacetResults?.Buckets.FirstOrDefault(t => t.Value == tag.Id)?.Count ?? "0";
                // A selected tag stays visible even with zero hits, so the user can still clear
                // it.
                if (tag.FacetCount != "0" || filter.SelectedTags.Any(x => x.Id == tag.Id))
                {
                    tagNewList.Add(tag);
                }
            }

            // Clear and AddRange keep the same list instance the caller passed in, so any
            // reference the caller holds sees the filtered tags.
            tags.Clear();
            tags. AddRange(tagNewList.ToList());

            var fileTypeList = new List<CheckedItem>();
            foreach (var type in fileTypes)
            {
                // A bucket matches a file type, ignoring case, when its value equals either the
                // enum name or its description text.
                var fileType = fileTypeFacetResults?.Buckets.FirstOrDefault(t =>
                    t.Value.ToLower() == type.FilterType.ToString().ToLower() ||
                    t.Value.ToLower() == type.FilterType.GetDescription().ToLower());

                if (fileType == null)
                {
                    type.FacetCount = "0";
                }
                else
                {
                    type.FacetCount = fileType.Count ?? "0";
                }

                // The ExperiencesFolders entry ignores any direct match and takes the sum of the
                // "node" and "webapp" buckets instead. For example, node "3" and webapp "2" give
                // FacetCount "5"; a missing bucket counts as 0.
                if (type.FilterType == FilterTypeEnum.ExperiencesFolders)
                {
                    int nodeCount = 0;
                    string nodeFileType = fileTypeFacetResults?.Buckets.FirstOrDefault(t =>
                        t.Value.ToLower() == "node")?.Count;

                    if (nodeFileType != null)
                    {
                        nodeCount = int.Parse(nodeFileType);
                    }

                    int webAppCount = 0;
                    string webAppFileType = fileTypeFacetResults?.Buckets.FirstOrDefault(t =>
                        t.Value.ToLower() == "webapp")?.Count;

                    if (webAppFileType != null)
                    {
                        webAppCount = int.Parse(webAppFileType);
                    }

                    var experienceFolderItemsCount = nodeCount + webAppCount;
                    type.FacetCount = experienceFolderItemsCount.ToString();
                }

                // Same rule as for tags: keep a type with hits, or one already selected in the
                // filter.
                if (type.FacetCount != "0" || filter.SelectedTypes.Any(x  => x.FilterType == type.FilterType))
                {
                    fileTypeList.Add(type);
                }
            }

            // Replaces the contents of the caller's fileTypes list, not the list object itself.
            fileTypes.Clear();
            fileTypes.AddRange(fileTypeList);

            // SearchedQuery is the caller's keywords, not anything echoed by the server.
            searchResult.SearchedItemsCount = improvedSearchResponseBody.ResultCount;

            var improvedSearchSpellResults = improvedSearchResponseBody.ImprovedSearchSpellResults?.FirstOrDefault();

            searchResult.SearchedQuery = keywords;
            // Alternative query and count are filled only when the response carries a spelling
            // suggestion, and only the first suggestion is used.
            if (improvedSearchSpellResults != null)
            {
                searchResult.AlternativeResultsCount = improvedSearchSpellResults.ResultCount;
                searchResult.AlternativeQuery = improvedSearchSpellResults.SuggestedQuery;
            }


            return searchResult;
        }

        /// <summary>
        /// Prefers the highlighted "name" snippet as the title and the first "text" snippet as the
        /// excerpt. Both may contain the highlight marker set in the search request.
        /// </summary>
        public static ChannelNodeModel Convert(this ImprovedSearchResult improvedSearchResult, List<Tag> tags)
        {
            var nodeTitle = improvedSearchResult.SnippetObjects?.FirstOrDefault(i => i.FieldName == "name")
                ?.Snippets?.FirstOrDefault()?.Snippet;
            var nodeTextMatches = improvedSearchResult.SnippetObjects
                ?.FirstOrDefault(i => i.FieldName == "text")?.Snippets?.FirstOrDefault()?.Snippet;
            var tagNameList = GetTagNameList(improvedSearchResult, tags);
            // The excerpt defaults to empty so the Replace calls cannot fail on a result with no
            // text snippet.
            nodeTextMatches = nodeTextMatches ?? string.Empty;

            // NullSearchObject marks results without a backing object. For those, NodeId, AssetId,
            // Extension and the URLs stay null and IsShareable is false.
            return new ChannelNodeModel
            {
                NullSearchObject = improvedSearchResult.SearchObject == null,
                IsChecked = false,
                Extract = nodeTextMatches.Replace("\n", string.Empty).Replace("\t", string.Empty),
                NodeId = improvedSearchResult.SearchObject?.Id,
                Title = nodeTitle ?? improvedSearchResult.Title,
                Type = improvedSearchResult.Metadata?.Type.ToString(),
                PreviewUrl = improvedSearchResult.SearchObject?.Variations == null
                    ? improvedSearchResult.SearchObject?.Icon.DownloadUrl
                    : improvedSearchResult.SearchObject?.Variations.FirstOrDefault()?.Url,
                AssetId = improvedSearchResult.SearchObject?.Id,
                IsShareable = improvedSearchResult.SearchObject != null &&
                                    (improvedSearchResult.SearchObject.IsShareable.GetValueOrDefault() ||
                                     improvedSearchResult.Metadata?.Type == AssetType.Folder),
                Extension = improvedSearchResult.SearchObject == null
                    ? null
                    : PathHelper.GetExtension(improvedSearchResult.SearchObject.OriginalName)?.Trim('.'),
                Tags = tagNameList,
                PreviewType = ChannelNodeModelPreviewType.SearchV3,
                ExpiresAt = improvedSearchResult.SearchObject?.ExpiresAt,
                Slug = improvedSearchResult.SearchObject?.Slug,
                Url = improvedSearchResult.SearchObject?.Url,
                OriginalName = improvedSearchResult.SearchObject?.OriginalName
            };
        }

        /// <summary>
        /// Each ChannelNodeModel is wrapped into a view model by the supplied factory. Apart from
        /// that, the counts and queries are copied as they are.
        /// </summary>
        public static SearchResults Convert(this SearchResultsModel searchResultsModel,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory)
        {
            return new SearchResults
            {
                ChannelNodeItemViewModels = searchResultsModel.ChannelNodes.Select(channelNodeItemViewModelFactory.Create)
                    .ToList(),
                SearchedQuery = searchResultsModel.SearchedQuery,
                AlternativeItemsNumber = searchResultsModel.AlternativeResultsCount,
                AlternativeQuery = searchResultsModel.AlternativeQuery,
                SearchedItemsCount = searchResultsModel.SearchedItemsCount
            };
        }

        /// <summary>
        /// SearchText drops the ";#sprtr#;" marker, the same string the search request uses as
        /// highlight pre- and post-tag, while DisplayName keeps it. Content suggestions become
        /// Suggestion, and every other type becomes History.
        /// </summary>
        public static Suggestion Convert(this AutocompleteResult autocompleteResult)
        {
            return new Suggestion
            {
                SearchText = autocompleteResult.Label.Replace(";#sprtr#;", ""),
                DisplayName = autocompleteResult.Label,
                SuggestionType = autocompleteResult.SuggestionType == AutocompleteType.Content ? SuggestionType.Suggestion : SuggestionType.History
            };
        }

        /// <summary>
        /// Each annotation item is mapped through the private AnnotationItemModel converter via the
        /// Convert method group.
        /// </summary>
        public static ShowcaseAnnotationDataObject Convert(this AnnotationModel annotation)
        {
            return new ShowcaseAnnotationDataObject
            {
                Page = annotation.Page,
                SchemaVersion = annotation.SchemaVersion,
                AnnotationItems = annotation.Data.Select(Convert).ToList() 
            };
        }

        /// <summary>
        /// Turns the HTML email disclaimer into plain leading text followed by parsed link parts.
        /// An empty disclaimer gives a bare OrganizationModel without id, name or feature flags.
        /// </summary>
        public static OrganizationModel Convert(this OrganizationDataObject organization)
        {
            // CRLF pairs become vertical-tab characters. Literal backslash-u escape sequences for
            // <, " and > are turned back into those characters, and then any remaining backslashes
            // are removed.
            var privacyPolicyText = organization.EmailDisclaimer.Trim()
                .Replace("\r\n", "\u000b")
                .Replace("\\u003C", '<'.ToString())
                .Replace("\\u0022", '"'.ToString())
                .Replace("\\u003E", '>'.ToString())
                .Replace("\\", string.Empty);

            if (string.IsNullOrEmpty(privacyPolicyText))            
                return new OrganizationModel();

            // Splitting on "<a " leaves the text before the first anchor at index 0, and each
            // later piece starts inside an anchor tag. For example, "See <a
            // href=\"u\">policy</a>." splits into "See " and "href=\"u\">policy</a>.".
            var splitText = privacyPolicyText.Split(new[] { "<a " }, System.StringSplitOptions.None);

            // 1 block, it means there are no link, so just show text
            if (splitText.Length == 1)            
                return CreateOrganizationModel(organization, splitText[0]);

            var beginningText = splitText[0];
            var linksWithText = splitText.Skip(1).ToList();
            var parsedLinkContentList = new List<OrganizationModel.LinkContent>();

            foreach (var text in linksWithText)
            {
                // Each piece is parsed into link, link text and trailing text. A piece without a
                // closing </a> comes back as LinkContent.Default and is dropped.
                OrganizationModel.LinkContent parsedLink = GetLinkContent(text);

                if (parsedLink != OrganizationModel.LinkContent.Default)
                    parsedLinkContentList.Add(parsedLink);
            }

            return CreateOrganizationModel(organization, beginningText, parsedLinkContentList);
        }

        /// <summary>
        /// A null response maps to Tag.Default instead of null.
        /// </summary>
        public static Tag Convert(this TagResponse tagResponse)
        {
            if (tagResponse == null)
            {
                return Tag.Default;
            }

            return new Tag {
                Id = tagResponse.Id,
                Name = tagResponse.Name,
                Href = tagResponse.Href,
                TagType = tagResponse.ResourceType,
                TagCategoryIds = tagResponse.TagCategoryIds
            };
        }

        /// <summary>
        /// Child categories and tags start as empty lists so they can be filled in later without
        /// null checks. A null response maps to TagCategory.Default.
        /// </summary>
        public static TagCategory Convert(this TagCategoryResponse tagCategoryResponse)
        {
            if (tagCategoryResponse == null)
            {
                return TagCategory.Default;
            }

            return new TagCategory {
                Id = tagCategoryResponse.Id,
                Name = tagCategoryResponse.Name,
                ParentId = tagCategoryResponse.ParentId,
                Position = tagCategoryResponse.Position,
                TagCategories = new List<TagCategory>(),
                Tags = new List<Tag>()
            };
        }

        /// <summary>
        /// Selected types and tag ids are flattened into strings by helper extensions for the
        /// request.
        /// </summary>
        public static FilterRequest Convert(this Filter filter)
        {
            return new FilterRequest
            {
                TitleOnly = filter.TitleOnly, 
                ExactPhrase = filter.ExactPhrase,
                SelectedFilterTypes = filter.SelectedTypes.GetFilterEnumListValuesIntoString(),
                SelectedFilterTags = filter.SelectedTags.Select(t => t.Id).ToList()
                    .GetStringConcatenateWithoutSpaces()
            };
        }

        /// <summary>
        /// Offset is PageNumber times PageSize, so page numbers start at 0. For example, page 2
        /// with size 20 gives offset 40 and limit 20.
        /// </summary>
        public static ImprovedSearchRequest Convert(this Filter filter, string keywords, PagingParam pagingParams = default)
        {
            return new ImprovedSearchRequest {
                Query = keywords, Limit = pagingParams.PageSize,
                Offset = pagingParams.PageNumber * pagingParams.PageSize,
                DataSourceRestrictions = new List<DataSourceRestrictions> {
                    new() {
                        // Restricts the query to the content source, with filter options taken
                        // from the Filter.
                        SourceName = "content",
                        FilterOptions = filter.GetFilterOptionsList()
                    }
                },
                HighlightOption = new HighlightOption {PostTag = ";#sprtr#;", PreTag = ";#sprtr#;"},
                FacetOptions = new List<FacetOptions> {
                    new() {
                        // Requests the objectType and tagIds facets that the response conversion
                        // above reads back. NumFacetBuckets caps how many buckets are returned for
                        // each facet.
                        FieldName = "objectType",
                        NumFacetBuckets = 13
                    },
                    new() {
                        FieldName = "tagIds",
                        NumFacetBuckets = 2500
                    }
                }
            };
        }

        /// <summary>
        /// Wraps a bare asset id as a showcase asset, with every other field left at its default.
        /// </summary>
        public static ShowcaseAssetModel Convert(this string assetId)
        {
            return new ShowcaseAssetModel
            {
                AssetId = assetId
            };
        }

        public static List<CrmCheckedModel> ConvertToCrmCheckedModels(
            this IEnumerable<CrmEntity> entities)
        {
            // Every entity starts unselected, with the default IsSelected.
            return entities.Select(s => new CrmCheckedModel {Entity = s}).ToList();
        }

        public static NodeIdTitleModel ToNodeIdTitleModel(
            this ChannelNode channelNode)
        {
            return new NodeIdTitleModel
            {
                Title = channelNode.Label,
                NodeId = channelNode.Id
            };
        }
        
        /// <summary>
        /// Reads each credential from the callback URI's query string. Missing keys become null,
        /// and LoginType is Salesforce only when the salesforce_username check passes.
        /// </summary>
        public static LoginCredentials ExtractLoginCredentials(
            this System.Uri uri)
        {
            // Convert.ToInt32 on a null string returns 0, so a missing salesforce_instance_id
            // gives InstanceId 0. A non-numeric value would throw a FormatException.
            return new LoginCredentials
            {
                ApiKey = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("apiKey"),
                AccessToken = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("accessToken"),
                RefreshToken = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("refreshToken"),
                ServiceUrl = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("serviceUrl"),
                LoginType = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("salesforce_username").IsNotNullOrEmpty() ? LoginType.Salesforce : LoginType.LannoliaCredentials,
                InstanceId = System.Convert.ToInt32(System.Web.HttpUtility.ParseQueryString(uri.Query).Get("salesforce_instance_id")),
                SalesforceUsername = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("salesforce_username"),
                OwnerId = uri.RetrieveOwnerId(),
                Code = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("code")
            };
        }
        
        /// <summary>
        /// The extension is taken from the asset name and trimmed of dots at both ends. The caller
        /// supplies the materialised path, because the response does not carry one.
        /// </summary>
        public static ChannelNodeModel Convert(this AssetPostResponse asset, string materialisedPath)
        {
            return new ChannelNodeModel
            {
                Type = asset.FileType.GetEnumMemberStringValue(),
                Title = asset.Name,
                NodeId = asset.Id,
                AssetId = asset.Id,
                IsShareable = asset.IsShareable,
                PreviewUrl = asset.PreviewDownloadLink,
                MaterialisedPath = materialisedPath,
                Extension = PathHelper.GetExtension(asset.Name)?.Trim('.'),
                PreviewType = ChannelNodeModelPreviewType.MyUpload
            };
        }

        /// <summary>
        /// Copies only the selected models into new instances with IsSelected true. The entity
        /// objects themselves are shared with the source, not copied.
        /// </summary>
        public static List<CrmCheckedModel> ToCrmCheckedModelsList(
            this ObservableCollection<CrmCheckedModel> crmCheckedModels)
        {
            var crmCheckedModelsList = new List<CrmCheckedModel>();

            foreach (var crmCheckedModel in crmCheckedModels.Where(i => i.IsSelected))
            {
                crmCheckedModelsList.Add(new CrmCheckedModel {Entity = crmCheckedModel.Entity, IsSelected = true});
            }

            return crmCheckedModelsList;
        }

        /// <summary>
        /// Builds new wrapper objects, so changing selection in the returned collection does not
        /// affect the source list's models.
        /// </summary>
        public static ObservableCollection<CrmCheckedModel> ToCrmCheckedModelsObservableCollection(
            this List<CrmCheckedModel> crmCheckedModelsList)
        {
            var crmCheckedModels = new ObservableCollection<CrmCheckedModel>();

            foreach (var crmCheckedModel in crmCheckedModelsList)
            {
                crmCheckedModels.Add(new CrmCheckedModel
                    {Entity = crmCheckedModel.Entity, IsSelected = crmCheckedModel.IsSelected});
            }

            return crmCheckedModels;
        }

        /// <summary>
        /// Builds a new CrmEntity from each suggestion's fields and gives every result the same
        /// isSelected value.
        /// </summary>
        public static List<CrmCheckedModel> ToCrmCheckedModelsList(
            this List<CrmSuggestion> crmSuggestions, bool isSelected = false)
        {
            var crmCheckedModelsList = new List<CrmCheckedModel>();

            foreach (var crmSuggestion in crmSuggestions)
            {
                var entity = new CrmEntity()
                {
                    Id = crmSuggestion.Id,
                    ContactId = crmSuggestion.ContactId,
                    Name = crmSuggestion.Name,
                    Type = crmSuggestion.Type
                };
                crmCheckedModelsList.Add(new CrmCheckedModel {Entity = entity, IsSelected = isSelected});
            }

            return crmCheckedModelsList;
        }

        /// <summary>
        /// Copies only email, first name and last name for each recipient.
        /// </summary>
        public static List<CrmRecipient> ToCrmRecipients(this List<RecipientModel> recipientModels)
        {
            var crmRecipients = new List<CrmRecipient>();

            foreach (var recipientModel in recipientModels)
            {
                crmRecipients.Add(new CrmRecipient {EmailAddress = recipientModel.EmailAddress, FirstName = recipientModel.FirstName, LastName = recipientModel.LastName});
            }

            return crmRecipients;
        }
        
        /// <summary>
        /// Shared by both disclaimer outcomes. Links is null when the disclaimer has no anchors,
        /// and PersonalContentEnabled is true only for FeatureStatus.Enabled.
        /// </summary>
        private static OrganizationModel CreateOrganizationModel(
            OrganizationDataObject organization,
            string beginningText,
            List<OrganizationModel.LinkContent> parsedLinkContentList = null) =>
            new OrganizationModel
            {
                Id = organization.Id,
                Name = organization.Name,
                ShowPrivacyLink = organization.ShowPrivacyLink,
                PrivacyPolicyLeadingText = beginningText,
                Links = parsedLinkContentList,
                PrivacyPolicyUrl = organization.PrivacyPolicyUrl,
                UrlAssetsEnabled = organization.UrlAssetsEnabled,
                PersonalContentEnabled = organization.PersonalContent == FeatureStatus.Enabled,
                ThreeDimensionalAssetsEnabled = organization.ThreeDimensionalAssetsEnabled,
                ContentTagCategoriesEnabled = organization.ContentTagCategoriesEnabled,
                PluginEmailSharing = organization.PluginEmailSharing,
                SearchV3Enabled = organization.OutlookSearchV3Enabled
            };

        /// <summary>
        /// Used by the ChannelNodeItemViewModel overload. It copies the node's shareability into
        /// IsAssetShareable, along with the page range and annotations.
        /// </summary>
        private static ShowcaseAssetModel Convert(this ChannelNodeModel nodeModelItem)
        {
            return new ShowcaseAssetModel
            {
                AssetId = nodeModelItem.AssetId,
                Page = nodeModelItem.Page,
                AnnotationsList = nodeModelItem.Annotations,
                AssetName = nodeModelItem.Title,
                RangeStart = nodeModelItem.RangeStart,
                RangeEnd = nodeModelItem.RangeEnd,
                IsNotShareableLockedPage = nodeModelItem.IsNotShareableLockedPage,
                IsAssetShareable = nodeModelItem.IsShareable
            };
        }

        /// <summary>
        /// Item nodes that wrap an asset report the asset's file type. Folders, and items without
        /// an asset, report the node type itself.
        /// </summary>
        private static string GetChannelNodeModelType(this ChannelNode channelNode)
        {
            if (channelNode.Type == ChannelNodeType.Item && channelNode.Asset != null)
            {
                return channelNode.Asset.FileType.GetEnumMemberStringValue();
            }
            
            return channelNode.Type.GetEnumMemberStringValue();
        }

        /// <summary>
        /// Model-to-data-object mapping for a single drawing item, field by field.
        /// </summary>
        private static ShowcaseAnnotationItemDataObject Convert(
            this AnnotationItemModel annotationItem)
        {
            return new ShowcaseAnnotationItemDataObject
            {
                Type = annotationItem.Type,
                Size = annotationItem.Size,
                Text = annotationItem.Text,
                Color = annotationItem.Color,
                Points = annotationItem.Points
            };
        }

        /// <summary>
        /// Inverse of the AnnotationModel-to-ShowcaseAnnotationDataObject conversion, used when
        /// temporary showcase assets are turned back into models.
        /// </summary>
        private static AnnotationModel Convert(
            this ShowcaseAnnotationDataObject annotationDataObject)
        {
            return new AnnotationModel
            {
                Page = annotationDataObject.Page,
                SchemaVersion = annotationDataObject.SchemaVersion,
                Data = annotationDataObject.AnnotationItems.Select(Convert).ToList()
            };
        }

        /// <summary>
        /// Data holds a JSON array of annotation items. A JsonSerializationException gives an empty
        /// item list, so the annotation keeps its page and schema but has no drawings.
        /// </summary>
        private static AnnotationModel Convert(
            this AnnotationDataObject annotationDataObject)
        {
            List<AnnotationItemModel> annotationItemsList;
            try
            {
                annotationItemsList = Newtonsoft.Json.JsonConvert
                    .DeserializeObject<List<ShowcaseAnnotationItemDataObject>>(annotationDataObject.Data)
                    .Select(Convert).ToList();
            }
            catch (Newtonsoft.Json.JsonSerializationException)
            {
                annotationItemsList = new List<AnnotationItemModel>();
            }

            // Page is lowered by one here, for example page 3 becomes 2. The other annotation
            // converters copy Page unchanged.
            return new AnnotationModel
            {
                Page = annotationDataObject.Page - 1,
                SchemaVersion = annotationDataObject.SchemaVersion,
                Data = annotationItemsList
            };
        }

        /// <summary>
        /// Data-object-to-model mapping for a single drawing item, the mirror of the converter
        /// above.
        /// </summary>
        private static AnnotationItemModel Convert(
            this ShowcaseAnnotationItemDataObject annotationItem)
        {
            return new AnnotationItemModel
            {
                Type = annotationItem.Type,
                Text = annotationItem.Text,
                Size = annotationItem.Size,
                Color = annotationItem.Color,
                Points = annotationItem.Points
            };
        }
        /// <summary>
        /// Parses one piece of the disclaimer split, which begins just after "&lt;a ". For
        /// "href=\"u\"&gt;Read&lt;/a&gt; more" the link starts at 6 and ends at the quote at 7, so
        /// link is "u". The text runs from 9 to "&lt;/a&gt;" at 13, giving "Read", and the trailing
        /// text is " more".
        /// </summary>
        private static OrganizationModel.LinkContent GetLinkContent(string inputString)
        {
            var linkStartIndex = inputString.IndexOf("href=\"", System.StringComparison.InvariantCultureIgnoreCase) + "href=\"".Length;
            var linkEndIndex = inputString.IndexOf("\"", linkStartIndex, System.StringComparison.InvariantCultureIgnoreCase);
            var link = inputString.Substring(linkStartIndex, linkEndIndex - linkStartIndex);

            // The link text starts after the first ">" that follows the closing quote of href,
            // which skips any other attributes in the tag.
            var textStartIndex = inputString.IndexOf(">", linkEndIndex, System.StringComparison.InvariantCultureIgnoreCase) + 1;
            var textEndIndex = inputString.IndexOf("</a>", System.StringComparison.InvariantCultureIgnoreCase);

            // Without a closing </a> there is no bounded link text, so the sentinel Default is
            // returned for the caller to discard.
            if (textEndIndex.Equals(-1))
            {
                return OrganizationModel.LinkContent.Default;
            }

            var linkText = inputString.Substring(textStartIndex, textEndIndex - textStartIndex);

            var afterTextIndex = textEndIndex + "</a>".Length;
            var textAfterLink = inputString.Substring(afterTextIndex);
            // Stray </a> tags in the trailing text are removed so they do not appear as literal
            // text.
            textAfterLink = textAfterLink.Replace("</a>", "");

            return new OrganizationModel.LinkContent
            {
                Link = link,
                LinkText = linkText,
                TextAfterLink = textAfterLink
            };
        }
        
        /// <summary>
        /// Url-decodes identityUrl and returns its last path segment. For example, "a/b/c" gives
        /// "c", while a trailing slash gives an empty string. A missing parameter gives an empty
        /// string.
        /// </summary>
        private static string RetrieveOwnerId(this System.Uri uri) {
            var identityUrl = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("identityUrl");
            if (identityUrl == null)
            {
                return string.Empty;
            }

            return System.Web.HttpUtility
                .UrlDecode(identityUrl)
                .Split('/')
                .LastOrDefault();
        }

        /// <summary>
        /// Tag ids are resolved against the supplied tags list; ids with no matching tag, or a null
        /// list, add no name.
        /// </summary>
        private static List<string> GetTagNameList(ImprovedSearchResult improvedSearchResult, List<Tag> tags)
        {
            var tagNameList = new List<string>();

            if (improvedSearchResult.SearchObject?.TagIds != null &&
                improvedSearchResult.SearchObject.TagIds.Any())
            {
                foreach (var tagId in improvedSearchResult.SearchObject.TagIds)
                {
                    var tag = tags?.FirstOrDefault(i => i.Id == tagId);

                    if (tag != null)
                    {
                        tagNameList.Add(tag.Name);
                    }
                }
            }

            return tagNameList;
        }
    }
}
