using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Searches the scripts of the app nodes of a branch for a plain pattern or a regex.
    /// </summary>
    public class SearchBranchTask : ExecuteAppTask
    {
        private readonly Tuple<string, int> _iconRoot;
        private readonly Tuple<string, int> _iconGroup;
        private readonly string _pattern;
        private readonly bool _isCaseSensitive;
        private readonly Regex _rx;

        public SortedDictionary<string, List<AppSearchResult>> SearchResultDict { get; } = new();

        public SearchBranchTask(ExecutableNodeHandler nodeHandler, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, string pattern, bool isCaseSensitive) : base(nodeHandler)
        {
            _iconRoot = iconRoot;
            _iconGroup = iconGroup;
            _pattern = pattern;
            _isCaseSensitive = isCaseSensitive;
        }

        public SearchBranchTask(ExecutableNodeHandler nodeHandler, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, Regex rxSearch) : base(nodeHandler)
        {
            _iconRoot = iconRoot;
            _iconGroup = iconGroup;
            _rx = rxSearch;
        }

        protected override void DoAction(CancellationToken token)
        {
            throw new NotImplementedException();
        }
    }
}
