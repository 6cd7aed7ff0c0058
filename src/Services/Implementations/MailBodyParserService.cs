/*
 * Inspects share links in a mail's HTML body: it counts them, extracts asset IDs, detects
 * collection links, and rewrites each link to carry a positional index instead of query
 * parameters. Matching comes from the GetLannoliaLinkMatchesFromBody extension, and capture group
 * 1 of each match is read as the link's parameter text. RemoveShareUrlParamsAndAddIndexes walks
 * the showcase's asset models to find how many models each body link covers. It then strips every
 * link's ?id= query, replaces the bare links one at a time with ShareUrl/index, and writes each
 * index back into the first model of its link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class MailBodyParserService : IMailBodyParserService
    {
        public int GetNumberOfLannoliaLinksFromBody(string htmlBody, string shareUrl)
        {
            var matchList = htmlBody.GetLannoliaLinkMatchesFromBody(shareUrl);
            // A null match list counts as zero links.
            return matchList?.Count ?? 0;
        }

        /// <summary>
        /// Collection links and links with an empty ID are dropped, so the result can be shorter
        /// than the input list.
        /// </summary>
        public List<string> GetListAssetsIdsFromActualLinks(List<string> links, string shareUrl)
        {
            var list = new List<string>();
            foreach (var link in links)
            {
                var assetId = GetAssetIdFromLink(link, shareUrl);
                if (!string.IsNullOrEmpty(assetId))
                {
                    list.Add(assetId);
                }
            }

            return list;
        }

        public bool IsCollectionPresentInBody(string htmlBody, string shareUrl)
        {
            var matchList = htmlBody.GetLannoliaLinkMatchesFromBody(shareUrl);
            if (matchList != null)
            {
                // True when any link's parameter text contains isCollection=, whatever value
                // follows it.
                return matchList
                    .Cast<Match>()
                    .Select(match => match.Groups[1].Value)
                    .Select(parsedString => parsedString.IndexOf("isCollection=", StringComparison.Ordinal))
                    .Any(indexOfAssets => indexOfAssets != -1);
            }

            return false;
        }

        private string GetAssetIdFromLink(string address, string shareUrl)
        {
            // Each link is taken to start with shareUrl plus ?id=, so the ID begins right after
            // that prefix; a 20-character share URL puts it at index 24.
            int startIndexOfId = (shareUrl + "?id=").Length;
            var urlAfterId = address.Substring(startIndexOfId);
            return GetAssetIdByUrlPart(urlAfterId);
        }

        private static string GetAssetIdByUrlPart(string urlAfterId)
        {
            // Collection links yield no asset ID; otherwise the ID runs to the first & or to the
            // end of the string.
            if (urlAfterId.IndexOf("isCollection=true", StringComparison.Ordinal) == -1)
            {
                int endIndexOfId = urlAfterId.IndexOf("&", StringComparison.Ordinal);

                var assetId = endIndexOfId != -1
                    ? urlAfterId.Substring(0, endIndexOfId)
                    : urlAfterId;

                if (!string.IsNullOrWhiteSpace(assetId))
                {
                    // A colon marks an annotation suffix, and only the text before the first colon
                    // is kept, so abc:12 becomes abc.
                    if (HasAnnotation(assetId))
                    {
                        assetId = RemoveAnnotationFromId(assetId);
                    }

                    return assetId;
                }
            }

            return string.Empty;
        }

        private static bool HasAnnotation(string assetId)
        {
            return assetId.Contains(":");
        }

        private static string RemoveAnnotationFromId(string assetId)
        {
            return assetId.Split(':').FirstOrDefault();
        }

        public string RemoveShareUrlParamsAndAddIndexes(string htmlBody, ShowcaseModel showcaseModel)
        {
            var assetCountsInLinks = new List<int>();
            var collectionIdsInLinks = new List<string>();

            // Counts links to the current collection not yet given an entry; whenever it is zero,
            // it is reloaded from the body's count for that collection.
            var sameCollectionsNotHandled = 0;

            // i indexes the flat model list. Each branch appends how many models one body link
            // covers and moves i past them, so assetCountsInLinks ends with one entry per link, in
            // model order.
            for (var i = 0; i < showcaseModel.ShowcaseAssetModels.Count; i++)
            {
                var currentShowcaseAssetModel = showcaseModel.ShowcaseAssetModels[i];
                if (currentShowcaseAssetModel.IsCollection())
                {
                    int sameCollectionsCount = GetCountOfSameCollectionsFromBody(htmlBody, showcaseModel.ShareUrl, currentShowcaseAssetModel.CollectionId);
                    
                    if (sameCollectionsNotHandled == 0)
                    {
                        sameCollectionsNotHandled = sameCollectionsCount;
                    }

                    // A collection ID seen before only opens a new link while links to it remain
                    // unclaimed, so two links to the same collection each get their own entry.
                    if (!collectionIdsInLinks.Contains(currentShowcaseAssetModel.CollectionId) || sameCollectionsNotHandled > 0)
                    {
                        collectionIdsInLinks.Add(currentShowcaseAssetModel.CollectionId);
                        sameCollectionsNotHandled--;

                        // Each link to a collection covers an equal share of its models, and i
                        // jumps to the last one before the loop increments it. For example, 6
                        // models linked twice give 3 per link, and from i = 0 the next pass starts
                        // at 3.
                        int nrAssetsInCollection = GetNrOfAssetsInCollection(showcaseModel, currentShowcaseAssetModel, sameCollectionsCount);
                        i = GetNextLinkAssetIndex(i, nrAssetsInCollection);
                        assetCountsInLinks.Add(nrAssetsInCollection);
                    }
                }
                else if (currentShowcaseAssetModel.HasLockedPages)
                {
                    // A locked page range covers RangeEnd - RangeStart + 1 models; pages 2 to 5
                    // give 4, so i skips the next 3.
                    var assetCount = currentShowcaseAssetModel.RangeEnd - currentShowcaseAssetModel.RangeStart + 1;
                    assetCountsInLinks.Add(assetCount);
                    i += assetCount - 1;
                }
                else
                {
                    // A plain asset is one link covering one model.
                    assetCountsInLinks.Add(1);
                }
            }

            // Parameters must be stripped first, because AddIndexesToShareUrl only finds links
            // whose quoted value is exactly the bare share URL.
            var htmlBodyWithoutParameters = RemoveIdParametersFromShareUrlInText(htmlBody, showcaseModel.ShareUrl);
            return AddIndexesToShareUrl(showcaseModel, assetCountsInLinks, htmlBodyWithoutParameters);
        }
        
        private static string AddIndexesToShareUrl(ShowcaseModel showcaseModel, List<int> assetCountsInLinks,
            string htmlBodyWithoutParameters)
        {
            var showcaseAssetModelIndex = 0;

            foreach (var assetCountInLink in assetCountsInLinks)
            {
                // Only the first remaining bare link is replaced, so successive passes number the
                // links in body order. Each index is the position of the link's first model:
                // counts 1, 3, 1 give indexes 0, 1, 4.
                var regex = new Regex(Regex.Escape("\"" + showcaseModel.ShareUrl + "\""));
                htmlBodyWithoutParameters = regex.Replace(htmlBodyWithoutParameters, $"\"{showcaseModel.ShareUrl}/{showcaseAssetModelIndex}\"", 1);

                // The link's first model records the same index that was written into the link.
                showcaseModel.ShowcaseAssetModels[showcaseAssetModelIndex].Index = showcaseAssetModelIndex;
                showcaseAssetModelIndex += assetCountInLink;
            }

            return htmlBodyWithoutParameters;
        }

        private int GetCountOfSameCollectionsFromBody(string htmlBody, string shareUrl, string collectionId)
        {
            var matchList = htmlBody.GetLannoliaLinkMatchesFromBody(shareUrl);
            if (matchList != null)
            {
                // Counts collection links whose ID, the text before the first &, equals
                // collectionId.
                return matchList
                    .Cast<Match>()
                    .Where(match => match.Groups[1].Value.Contains("isCollection=true"))
                    .Select(match => match.Groups[1].Value)
                    .Select(collectionMatch => collectionMatch.Split('&')[0]).ToList()
                    .Count(i => i.Equals(collectionId));
            }

            return 0;
        }

        private static int GetNrOfAssetsInCollection(ShowcaseModel showcaseModel, ShowcaseAssetModel currentShowcaseAssetModel, int sameCollectionsCount)
        {
            var showcaseAssetModelsInCollection = showcaseModel.ShowcaseAssetModels.Count(a => a.CollectionId == currentShowcaseAssetModel.CollectionId);
            // Dividing only when there are two or more links avoids division by zero when no link
            // to this collection is found; integer division drops any remainder.
            if (sameCollectionsCount > 1)
            {
                showcaseAssetModelsInCollection /= sameCollectionsCount;
            }

            return showcaseAssetModelsInCollection;
        }

        private static int GetNextLinkAssetIndex(int i, int nrAssetsInCollection)
        {
            // Returns the index of the collection's last model; the for loop's own increment then
            // moves to the next link's first model.
            return i + nrAssetsInCollection - 1;
        }

        private static string RemoveIdParametersFromShareUrlInText(string htmlBody, string shareUrl)
        {
            // Matches href= with either quote, the share URL, ?id with an optional =, and
            // everything lazily up to the next quote, across newlines. Each match is rewritten as
            // a double-quoted href to the bare share URL.
            var reg = new Regex("(?:href)=[\"|']" + shareUrl + @"\?id=?(.*?)[""|']", RegexOptions.CultureInvariant | RegexOptions.Singleline);
            return reg.Replace(htmlBody, "href=\"" + shareUrl + "\"");
        }
    }
}
