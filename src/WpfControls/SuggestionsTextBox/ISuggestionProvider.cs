using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox
{
    public interface ISuggestionProvider
    {
        /// <summary>
        /// Gets the suggestions.
        /// </summary>
        /// <param name="searchedText">The searched text.</param>
        /// <returns>List of suggestions.</returns>
        Task<List<Suggestion>> GetSuggestions(string searchedText);
    }
}
