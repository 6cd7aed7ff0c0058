/*
 * Autocomplete reply in which each suggestion has a title, source metadata, and an object with its
 * id and asset type.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class AutocompleteResponseObject
    {
        public List<SuggestResult> SuggestResults { get; set; }

    }

    public class SuggestResult
    {
        public string Title { get; set; }
        public Metadata Metadata { get; set; }
        public Object Object { get; set; }
    }

    public class Metadata
    {
        public string SourceName { get; set; }
        public string ObjectType { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Inside this namespace the name Object means this class and not System.Object, while the
    /// lowercase object keyword is unaffected.
    /// </summary>
    public class Object
    {
        public string Id { get; set; }
        public Enums.AssetType Type { get; set; }
    }
}
