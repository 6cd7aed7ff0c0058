/*
 * Declares three suggestion kinds: Suggestion, History and SearchCommand.
 */
namespace Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox
{
    public enum SuggestionType
    {
        Suggestion,
        History,
        SearchCommand
    }
}
