/*
 * Extension helpers for strings and string lists. They clean file names, join lists, split
 * suggestion text into normal and bold runs, measure rendered text width with WPF, read URL query
 * values, find and strip links in mail bodies, and wrap search hits in delimiters. Many methods
 * return an empty string, null or the input instead of throwing on null or empty input. The two
 * MatchCollection finders produce what RemoveLinksFromMessage consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Media;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Remove illegal path and filename characters.
        /// </summary>
        /// <param name="currentString">string from which invalid filename characters are removed</param>
        /// <returns>string that does not contain any invalid filename characters</returns>
        public static string GetValidFileNameString(this string currentString)
        {
            if (currentString == null)
            {
                return string.Empty;
            }

            // Invalid file-name and path characters are merged into one regex character class, and
            // Regex.Escape keeps the backslash literal inside it. On Windows, "a:b?.txt" becomes
            // "ab.txt".
            var invalidCharacters = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var regex = new Regex("[" + Regex.Escape(invalidCharacters) + "]");

            return regex.Replace(currentString, "");
        }

        public static string GetStringConcatenateWithoutSpaces(this List<string> currentStringList)
        {
            if (currentStringList == null)
            {
                return string.Empty;
            }

            // Spaces inside items are removed as well as those after the commas, so ["a b", "c"]
            // becomes "ab,c".
            return currentStringList.GetStringConcatenate().Replace(" ", string.Empty);
        }

        public static string GetStringConcatenate(this List<string> currentStringList)
        {
            if (currentStringList == null)
            {
                return string.Empty;
            }

            return string.Join(", ", currentStringList);
        }

        /// <summary>
        /// Concatenates the items with no separator, so ["a", "b"] gives "ab". The inner call
        /// passes a lambda, so it binds to LINQ's Enumerable.Aggregate and does not recurse into
        /// this method.
        /// </summary>
        public static string Aggregate(this List<string> emails)
        {
            if (!emails.Any())
            {
                return string.Empty;
            }

            return emails.Aggregate((current, next) => current + next);
        }

        public static string FirstCharToUpper(this string input)
        {
            if (input == string.Empty)
            {
                return string.Empty;
            }

            // For null input, the ?. chain yields null, and concatenating two nulls gives "", so
            // null returns "". Otherwise "abc" becomes "Abc" with current-culture upper-casing.
            return input?.First().ToString().ToUpper() + input?.Substring(1);
        }

        /// <summary>
        /// This function is used exclusively for autosuggestion
        /// </summary>
        public static List<KeyValuePair<Enum, string>> GetTextToHighlight(this string suggestionString)
        {
            var highlightedWords = new List<KeyValuePair<Enum, string>>();

            if (String.IsNullOrEmpty(suggestionString))
            {
                return highlightedWords;
            }

            GetWordsAndTheirStyle(suggestionString, highlightedWords);

            return highlightedWords;
        }

        /// <summary>
        /// Splits the text on the 9-character ;#sprtr#; marker and recurses on the remainder. Text
        /// before a marker is Normal, and text between a pair of markers is Bold. For
        /// "ab;#sprtr#;cd;#sprtr#;ef" it adds Normal "ab", then Bold "cd", then Normal "ef".
        /// </summary>
        private static void GetWordsAndTheirStyle(string suggestionString, List<KeyValuePair<Enum, string>> highlightedWords)
        {
            if (suggestionString.Contains(";#sprtr#;"))
            {
                var firstSeparatorIndex = suggestionString.IndexOf(";#sprtr#;", StringComparison.Ordinal);

                if (firstSeparatorIndex != 0)
                {
                    highlightedWords.Add(new KeyValuePair<Enum, string>(WordStyleType.Normal, suggestionString.Substring(0, firstSeparatorIndex)));
                    suggestionString = suggestionString.Remove(0, firstSeparatorIndex);

                    GetWordsAndTheirStyle(suggestionString, highlightedWords);

                    return;
                }

                var lastSeparatorIndex = suggestionString.IndexOf(";#sprtr#;", StringComparison.Ordinal) + ";#sprtr#;".Length;
                var nextIndexOfSeparator = suggestionString.IndexOf(";#sprtr#;", lastSeparatorIndex, StringComparison.Ordinal);

                // With no closing marker, IndexOf returns -1, and the text after the opening
                // marker is not added.
                if (nextIndexOfSeparator < lastSeparatorIndex)
                {
                    return;
                }

                var boldedWord = suggestionString.Substring(lastSeparatorIndex, nextIndexOfSeparator - lastSeparatorIndex);
                highlightedWords.Add(new KeyValuePair<Enum, string>(WordStyleType.Bold, boldedWord));

                suggestionString = suggestionString.Remove(0, nextIndexOfSeparator + ";#sprtr#;".Length);
                if (!String.IsNullOrEmpty(suggestionString))
                {
                    GetWordsAndTheirStyle(suggestionString, highlightedWords);
                }
            }
            else
            {
                // Text with no marker, including the tail after the last bold word, becomes one
                // Normal segment.
                highlightedWords.Add(new KeyValuePair<Enum, string>(WordStyleType.Normal, suggestionString));
            }
        }

        public static string GetOrganizationNameWithoutEnvironment(this string organization)
        {
            // Keeps only the part before the first dot, so "acme.staging" becomes "acme".
            if (organization.Contains("."))
            {
                return organization.Split('.').First();
            }

            return organization;
        }

        public static string FixHyperlinks(this string mailBody)
        {
            try
            {
                // Removes text of the form HYPERLINK "target" and leaves the surrounding text. Any
                // exception, such as one from a null body, yields an empty string.
                return Regex.Replace(mailBody, @"HYPERLINK ""([^""]+)""", "");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetLastNode(this string materialisedPath)
        {
            // Null and "/" both map to "/". Otherwise the outer slashes are trimmed and the last
            // segment is returned, so "/a/b/c/" gives "c".
            if (materialisedPath == "/" || materialisedPath == null)
            {
                return "/";
            }

            return materialisedPath.Trim('/').Split('/').Last();
        }

        public static bool FitsInsideBreadcrumbs(this string candidate, double availableWidth)
        {
            // With 200 units available, text fits when it renders at 140 units or less.
            return candidate.GetTextLength() <= availableWidth * 0.7;
        }

        public static double GetTextLength(this string text)
        {
            // Measures the rendered width in Segoe UI, normal weight, size 12, in WPF
            // device-independent units.
            var formattedText = new FormattedText(text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), new FontStyle(), FontWeights.Normal, new FontStretch()),
                12,
                Brushes.Black);

            return formattedText.Width;
        }

        public static string GetQueryParam(this string url, string parameterName)
        {
            try
            {
                // Returns the decoded value, or null when the query lacks the parameter. A
                // relative or malformed URL makes the Uri constructor throw, which becomes an
                // empty string.
                return HttpUtility.ParseQueryString((new Uri(url)).Query)[parameterName];
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string ToTitleWithPageRange(this string title, bool hasLockedPages, int start, int end, int page)
        {
            // A locked range with distinct ends takes precedence over the page number. ("Deck",
            // true, 2, 5, 3) gives "Deck (2-5)", ("Deck", true, 4, 4, 4) gives "Deck (4)", and
            // page 0 leaves the title unchanged.
            if (hasLockedPages && start != end)
            {
                title += $" ({start}-{end})";
            }
            else if (page != 0)
            {
                title += $" ({page})";
            }

            return title;
        }

        public static bool IsNotNullOrEmpty(this string str)
        {
            return !String.IsNullOrEmpty(str);
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

        public static MatchCollection GetLannoliaLinkMatchesFromBody(this string htmlBody, string shareUrl)
        {
            // Returns null rather than an empty collection, both for an empty body and when
            // nothing matches. RemoveLinksFromMessage accepts that null directly.
            if (htmlBody.IsNullOrEmpty())
            {
                return null;
            }

            // shareUrl enters the pattern unescaped, so any regex metacharacters in it keep their
            // regex meaning. Group 1 lazily captures the text after ?id or ?id= up to the first
            // run of quote, apostrophe, pipe or > characters. Singleline lets the capture cross
            // line breaks.
            var lannoliaLinkPatternRegex = new Regex(shareUrl + @"\?id=?(.*?)[""|'|>]+(&isCollection=true)?", RegexOptions.Singleline | RegexOptions.CultureInvariant);

            return lannoliaLinkPatternRegex.IsMatch(htmlBody) ? lannoliaLinkPatternRegex.Matches(htmlBody) : null;
        }

        public static MatchCollection GetLinksMatchesFromBody(this string plainBody)
        {
            if (plainBody.IsNullOrEmpty())
            {
                return null;
            }

            // Matches either a <...> span containing http and then lannolia, or an http URL
            // containing lannolia through to sesame.gif. Without Singleline, each match stays
            // within one line.
            var removeLannoliaLinkRegex = new Regex(@"(\<.*http.*lannolia).*\>|(http.[^\s]+lannolia).*sesame.gif", RegexOptions.Multiline | RegexOptions.CultureInvariant);

            return removeLannoliaLinkRegex.IsMatch(plainBody) ? removeLannoliaLinkRegex.Matches(plainBody) : null;
        }

        public static string RemoveLinksFromMessage(this string message, MatchCollection matchedLinks)
        {
            if (message.IsNullOrEmpty())
            {
                return message;
            }

            if (matchedLinks == null || matchedLinks.Count == 0)
            {
                return message;
            }

            foreach (Match link in matchedLinks)
            {
                // Each match removes only the first occurrence of its text, searched in the
                // message as already shortened by earlier removals.
                var index = message.IndexOf(link.Value, StringComparison.Ordinal);
                if (index >= 0)
                {
                    // One character before the match is removed with it, except at index 0.
                    // Removing "X" from "ab X" (index 3) deletes 2 characters from index 2,
                    // leaving "ab".
                    message = message.Remove(Math.Max(index - 1, 0), link.Value.Length + Math.Min(index, 1));
                }
            }

            return message;
        }

        public static string ReplaceText(this string originalText, string searchString, string delimiter)
        {
            // Wraps every case-insensitive hit in the delimiter while keeping the original casing,
            // so ("Abcabc", "bc", "*") gives "A*bc*a*bc*".
            if (originalText.IsNullOrEmpty() || searchString.IsNullOrEmpty())
            {
                return originalText;
            }

            var firstPosition = 0;
            do
            {
                var positionBasedOnUpdatedString = firstPosition;
                // firstPosition is relative to the suffix being searched, and
                // positionBasedOnUpdatedString shifts it back to an index in the growing string.
                // In the example, the second hit is found at 1 in the suffix that starts at 5, so
                // the delimiters go in at 6 and 9.
                firstPosition = originalText.Substring(firstPosition).ToLower().IndexOf(searchString.ToLower(), StringComparison.InvariantCulture);
                if (firstPosition != -1)
                {
                    originalText = originalText.Insert(firstPosition + positionBasedOnUpdatedString, delimiter);
                    originalText = originalText.Insert(firstPosition + positionBasedOnUpdatedString + searchString.Length + delimiter.Length, delimiter);
                    // The search resumes past the closing delimiter, so inserted delimiters are
                    // never rescanned.
                    firstPosition = firstPosition + searchString.Length + positionBasedOnUpdatedString + (delimiter.Length * 2);
                }
            }
            while (firstPosition != -1);

            return originalText;
        }

        public static string AppendModePickerToUrlString(this string urlString)
        {
            if (string.IsNullOrEmpty(urlString))
            {
                return urlString;
            }

            // "x" gives "x?mode=picker", and "x?a=1" gives "x?a=1&mode=picker".
            if (!urlString.Contains("?"))
            {
                return urlString + "?mode=picker";
            }

            return urlString + "&mode=picker";
        }
    }
}
