/*
 * Declares parsing of an HTML mail body against a share URL: counting links, extracting asset ids
 * from links, checking for a collection, and rewriting share URL parameters with indexes for a
 * ShowcaseModel.
 */
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IMailBodyParserService
    {
        int GetNumberOfLannoliaLinksFromBody(string htmlBody, string shareUrl);
        List<string> GetListAssetsIdsFromActualLinks(List<string> links, string shareUrl);
        bool IsCollectionPresentInBody(string htmlBody, string shareUrl);
        string RemoveShareUrlParamsAndAddIndexes(string htmlBody, ShowcaseModel showcaseModel);
    }
}
