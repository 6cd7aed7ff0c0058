/*
 * Contract for turning a flat list of tags into a list of tag categories, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public interface ITagCategoriesWrapper
    {
        Task<List<TagCategory>> BuildTagCategoriesList(List<Tag> allTags);
    }
}
