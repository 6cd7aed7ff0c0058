/*
 * A tag chosen in the tag filter: its id, its display name, and the ids of the tag categories it
 * belongs to (filled in from the tag list before a search request is built).
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox
{
    public class TagItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<string> CategoryIds { get; set; } = new List<string>();
    }
}
