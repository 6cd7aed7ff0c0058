/*
 * Converts a tree of TagCategory into a tree of CheckedItem. Categories recurse into their
 * subcategories, and leaf categories map their tags. Tags are deduplicated by Id through a static
 * dictionary that each ToCheckedItems call resets. As a result, a tag listed under several
 * categories becomes one shared CheckedItem instance.
 */
using System.Collections.Generic;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class SearchExtensions
    {
        private static Dictionary<string, CheckedItem> _tagsDictionary;

        public static List<CheckedItem> ToCheckedItems(this List<TagCategory> categories)
        {
            // The reset limits deduplication to a single conversion; the private builders rely on
            // this dictionary already existing.
            _tagsDictionary = new Dictionary<string, CheckedItem>();
            return categories.Select(CreateCategoryCheckedItem).ToList();
        }

        private static CheckedItem CreateTagCheckedItem(Tag tag)
        {
            // A repeated tag Id returns the item from its first occurrence, which keeps that
            // occurrence's Name and FacetCount.
            if (_tagsDictionary.ContainsKey(tag.Id))
            {
                return _tagsDictionary[tag.Id];
            }

            var item = new CheckedItem
            {
                Id = tag.Id,
                Name = tag.Name,
                ItemType = ItemType.Tag,
                FacetCount = tag.FacetCount
            };

            _tagsDictionary[tag.Id] = item;

            return item;
        }

        private static CheckedItem CreateCategoryCheckedItem(TagCategory category)
        {
            var item = new CheckedItem
            {
                Id = category.Id,
                Name = category.Name,
                ItemType = ItemType.Category
            };

            // Subcategories take precedence, so a category that has both subcategories and tags
            // gets only the subcategory items.
            if (category.TagCategories != null && category.TagCategories.Count > 0)
            {
                item.Items = category.TagCategories.Select(CreateCategoryCheckedItem).ToList();
            }
            else
            {
                item.Items = category.Tags.ToTags();
            }

            return item;
        }

        private static List<CheckedItem> ToTags(this List<Tag> categoryTags)
        {
            // Null Tags give null Items.
            return categoryTags?.Select(CreateTagCheckedItem).ToList();
        }
    }
}
