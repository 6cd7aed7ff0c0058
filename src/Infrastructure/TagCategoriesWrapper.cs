/*
 * Builds a tree of tag categories with their tags attached, for search. Categories are fetched
 * from the API once per wrapper and deep-copied on every call, because linking fills their Tags
 * and TagCategories lists in place. The copy is indexed by Id and tags are attached to it. Root
 * categories then get their children attached recursively.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class TagCategoriesWrapper : ITagCategoriesWrapper
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private List<TagCategory> _allTagCategories;
        private List<TagCategory> _categoriesCache;

        public TagCategoriesWrapper(ILannoliaApiLogicService lannoliaApiLogicService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
        }

        public async Task<List<TagCategory>> BuildTagCategoriesList(List<Tag> allTags)
        {
            if (_categoriesCache == null)
            {
                _categoriesCache = await _lannoliaApiLogicService.GetTagCategories();
            }

            // Without a fresh copy, repeated calls would add the same tags and children to the
            // cached objects again. An empty list comes back when the copy is null.
            _allTagCategories = _categoriesCache.DeepCopy();

            if (_allTagCategories == null)
            {
                return new List<TagCategory>();
            }

            var tagCategoriesDictionary = LinkTagsToTagCategories(_allTagCategories, allTags);

            // Roots are sorted by Name first, and the later stable OrderBy on Position keeps that
            // order for ties. So roots A (position 2), B (position 1) and C (position 1) come out
            // B, C, A.
            var categories =
                tagCategoriesDictionary.Where(i => i.Value.ParentId == null).OrderBy(i => i.Value.Name).Select(i => i.Value).ToList();

            AddChildrenCategories(categories, tagCategoriesDictionary);


            return categories.OrderBy(i => i.Position).ToList();
        }

        private static Dictionary<string, TagCategory> LinkTagsToTagCategories(List<TagCategory> allTagCategories, List<Tag> allTags)
        {
            // ToDictionary throws if two categories share an Id. Every category needs non-null
            // Tags and TagCategories lists, since items are added to them directly.
            var tagCategoriesDictionary = allTagCategories.ToDictionary(i => i.Id, i => i);

            if (allTags is null)
            {
                return tagCategoriesDictionary;
            }

            // A tag joins every listed category that exists, and ids with no matching category are
            // ignored.
            foreach (var tag in allTags.Where(i => i.TagCategoryIds != null))
            {
                foreach (var tagCategoryId in tag.TagCategoryIds)
                {
                    if (tagCategoriesDictionary.ContainsKey(tagCategoryId))
                    {
                        tagCategoriesDictionary[tagCategoryId].Tags.Add(tag);
                    }
                }
            }

            // The extra bucket is added only when allTags is non-null and gathers tags whose id
            // list is null or empty.
            var tagsWithoutCategories = allTags.Where(t => t.TagCategoryIds is null || t.TagCategoryIds.Count == 0).ToList();

            tagCategoriesDictionary["TAGS_WITHOUT_CATEGORY"] = new TagCategory
            {
                Tags = new List<Tag>(),
                TagCategories = new List<TagCategory>(),
                Id = "TAGS_WITHOUT_CATEGORY"
            };

            tagCategoriesDictionary["TAGS_WITHOUT_CATEGORY"].Tags.AddRange(tagsWithoutCategories);

            return tagCategoriesDictionary;
        }

        /// <summary>
        /// Children are found by scanning the whole dictionary at every level and keep dictionary
        /// order. A category whose ParentId matches no category is never attached. ParentId links
        /// that form a cycle would recurse until the stack overflows.
        /// </summary>
        private static void AddChildrenCategories(List<TagCategory> categories,
            Dictionary<string, TagCategory> tagCategoriesDictionary)
        {
            foreach (var category in categories)
            {
                // LINQ query to get list of child categories by category id
                category.TagCategories.AddRange(tagCategoriesDictionary.Where(i => i.Value.ParentId == category.Id).Select(i => i.Value));
                AddChildrenCategories(category.TagCategories, tagCategoriesDictionary);
            }
        }
    }
}
