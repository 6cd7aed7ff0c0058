/*
 * Holds one suggestion entry: the text shown, its type, and the text passed on when it is
 * selected.
 */
namespace Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox
{
    /// <summary>
    /// Represents a suggestion data.
    /// </summary>
    public class Suggestion
    {
        /// <summary>
        /// Leaves every property at its default: null strings and the default SuggestionType value.
        /// </summary>
        public Suggestion()
        {
        }

        public Suggestion(string displayName, SuggestionType suggestionType = SuggestionType.Suggestion, string searchText = null)
        {
            DisplayName = displayName;
            SuggestionType = suggestionType;
            // Without a searchText argument, SearchText falls back to displayName, so a plain
            // suggestion searches for exactly what it shows.
            SearchText = searchText ?? displayName;
        }

        public SuggestionType SuggestionType { get; set; }

        /// <summary>
        /// Displayable suggestion value.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// This value will be passed to the search control when an item is selected.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Returning DisplayName means anything that renders the item by its string form shows the
        /// display text.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
