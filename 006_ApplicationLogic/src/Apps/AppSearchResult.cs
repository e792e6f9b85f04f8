using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// The matches of a code search in one app: per script (key) the matching lines by number.
    /// </summary>
    public class AppSearchResult
    {
        public BaseApp App { get; }

        public string DisplayName { get; }

        public string VersionString { get; }

        public Dictionary<string, Tuple<string, int>> ImageKeyAndSizeDict { get; }

        public SortedDictionary<string, SortedDictionary<int, string>> SearchResultMatches { get; }

        /// <summary>The number of matching lines over all scripts.</summary>
        public int SearchResultMatchCount => SearchResultMatches.Values.Sum(lines => lines.Count);

        public AppSearchResult(BaseApp app, Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict, SortedDictionary<string, SortedDictionary<int, string>> searchResultMatches)
        {
            App = app;
            DisplayName = app.Name;
            VersionString = app.VersionString;
            ImageKeyAndSizeDict = imageKeyAndSizeDict;
            SearchResultMatches = searchResultMatches ?? new SortedDictionary<string, SortedDictionary<int, string>>();
        }
    }
}
