/*
 * Collects named diagnostic values about a failure into one dictionary, with helpers for the fixed
 * keys file title, URI, action and request method. Each key keeps its first value. GetEntries
 * hands back the live dictionary, so later changes by a caller show up in it.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class ExceptionMetadata
    {
        private const string FileTitleEntry = "File Title";
        private const string UriEntry = "Uri";
        private const string ActionEntry = "Action";
        private const string RequestMethodEntry = "Request method";
        private const string InternalErrorEntry = "Internal error";
        private Dictionary<string, object> _entries = new();

        /// <summary>
        /// On a duplicate name the first value stays, and one Internal error entry records only the
        /// first collision; later collisions add nothing. A null name throws from the dictionary.
        /// </summary>
        public void AddEntry(string entryName, object entryValue)
        {
            if (_entries.ContainsKey(entryName))
            {
                if (_entries.ContainsKey(InternalErrorEntry))
                {
                    return;
                }

                _entries.Add(InternalErrorEntry, $"Cannot add metadata entry '{entryName}' with value '{entryValue}', because it's already added");

                return;
            }

            _entries.Add(entryName, entryValue);
        }

        public void AddFileTitle(string entryValue)
        {
            AddEntry(FileTitleEntry, entryValue);
        }

        public void AddUri(string entryValue)
        {
            AddEntry(UriEntry, entryValue);
        }

        public void AddAction(string entryValue)
        {
            AddEntry(ActionEntry, entryValue);
        }

        public void AddRequestMethod(HttpMethod entryValue)
        {
            AddEntry(RequestMethodEntry, entryValue);
        }

        public Dictionary<string, object> GetEntries()
        {
            return _entries;
        }
    }
}
