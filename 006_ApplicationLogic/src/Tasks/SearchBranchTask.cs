/*
 * Walks the app nodes of a branch, asks each one to search its code with either a regex or a plain
 * pattern, and gathers the hits per node into SearchResultDict. CollectAppNodes first flattens the
 * branch into a list. DoAction then visits that list, raising an update message and a progress
 * event for each node, and ends with either a canceled or a finished event. TestBranchTask reuses
 * CollectAppNodes for the same flattening.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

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

        /// <summary>
        /// Plain-text search: _rx stays null, and that is what makes DoAction call the pattern
        /// overload.
        /// </summary>
        public SearchBranchTask(ExecutableNodeHandler nodeHandler, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, string pattern, bool isCaseSensitive) : base(nodeHandler)
        {
            _iconRoot = iconRoot;
            _iconGroup = iconGroup;
            _pattern = pattern;
            _isCaseSensitive = isCaseSensitive;
        }

        /// <summary>
        /// Regex search: _pattern and _isCaseSensitive keep their defaults and are not read,
        /// because DoAction takes the regex overload whenever _rx is set.
        /// </summary>
        public SearchBranchTask(ExecutableNodeHandler nodeHandler, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, Regex rxSearch) : base(nodeHandler)
        {
            _iconRoot = iconRoot;
            _iconGroup = iconGroup;
            _rx = rxSearch;
        }

        /// <summary>
        /// Searches the app nodes of the branch in tree order. Results are keyed by the node's
        /// LocalID; a node whose search fails is passed over. Cancellation is checked after each
        /// node, and results found so far stay in SearchResultDict.
        /// </summary>
        protected override void DoAction(CancellationToken token)
        {
            List<AppNodeHandler> appNodes = new List<AppNodeHandler>();
            CollectAppNodes(NodeHandler, appNodes);
            // Built once per run, this maps the image keys "method" and "folder" to the root and
            // group icons; the same instance is handed to every AppSearchResult.
            Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict = new Dictionary<string, Tuple<string, int>>();
            _ = imageKeyAndSizeDict.TryAdd("method", _iconRoot);
            _ = imageKeyAndSizeDict.TryAdd("folder", _iconGroup);
            DateTime start = DateTime.Now;
            int doneCount = 0;
            foreach (AppNodeHandler appNode in appNodes)
            {
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, appNode.DisplayName), true));
                try
                {
                    SortedDictionary<string, SortedDictionary<int, string>> matches = _rx != null
                        ? appNode.SearchCode(this, _rx)
                        : appNode.SearchCode(this, _pattern, _isCaseSensitive);
                    // A null or empty match map adds nothing, so SearchResultDict holds only nodes
                    // with hits.
                    if (matches != null && matches.Count > 0)
                    {
                        // The dictionary is ordered by LocalID, not by tree order; two app nodes
                        // sharing a LocalID end up in the same list.
                        if (!SearchResultDict.ContainsKey(appNode.LocalID))
                        {
                            SearchResultDict.Add(appNode.LocalID, new List<AppSearchResult>());
                        }
                        SearchResultDict[appNode.LocalID].Add(new AppSearchResult(appNode.App, imageKeyAndSizeDict, matches));
                    }
                }
                catch
                {
                }
                RaiseProgressEvent(doneCount, doneCount, appNodes.Count, start);
                // Cancellation is seen only between nodes, so a running SearchCode call completes
                // first, and a canceled run raises no finished event.
                if (token.IsCancellationRequested)
                {
                    RaiseCanceledEvent(new TaskCanceledEventArgs(this));
                    return;
                }
                doneCount++;
            }
            RaiseFinishedEvent(new TaskFinishedEventArgs(this));
        }

        /// <summary>The app nodes (with an app) of a branch, depth-first in tree order.</summary>
        internal static void CollectAppNodes(BaseNodeHandler node, List<AppNodeHandler> appNodes)
        {
            // Pre-order: a node is added before its children. A node without an app is left out,
            // but its subtree is still walked. Nodes are appended to the caller's list, so entries
            // already in it are kept.
            if (node is AppNodeHandler appNode && appNode.App != null)
            {
                appNodes.Add(appNode);
            }
            foreach (BaseNodeHandler child in node.Children)
            {
                CollectAppNodes(child, appNodes);
            }
        }
    }
}
