/*
 * Searches the code of a set of apps as a cancelable task, collecting matches by app GlobalID. The
 * constructor picks the mode: one overload stores a Regex, the other stores a plain pattern and a
 * case flag. DoAction uses the Regex whenever one is set. Each app's non-empty PerformCodeSearch
 * result is wrapped in an AppSearchResult and appended to the list under that app's GlobalID. An
 * exception while searching one app is swallowed, and the search moves on to the next app. After
 * the run, SearchMatchCount totals the matches and GetSearchResultList renders one text block per
 * GlobalID.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tree;
using OAAppFrame;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    public class SearchAppStoreTask : BaseCancelableTask
    {
        private bool _isCaseSensitive;
        private List<BaseApp> _searchApps = new();
        private System.Text.RegularExpressions.Regex _rx;
        /// <summary>
        /// Holds only the "method" and "folder" icon entries from the constructor; it is passed to
        /// every AppSearchResult.
        /// </summary>
        private Dictionary<string, Tuple<string, int>> imageKeyAndSizeDict = new();
        private Project _prj;
        private string _pattern = string.Empty;
        private DateTime _start = DateTime.Now;
        /// <summary>
        /// A sorted dictionary, so results iterate in GlobalID order under the default string
        /// comparer.
        /// </summary>
        public SortedDictionary<string, List<AppSearchResult>> SearchResultDict { get; set; } = new();

        /// <summary>
        /// Sums every result's SearchResultMatchCount; for example, two results with 3 and 2
        /// matches give 5.
        /// </summary>
        public int SearchMatchCount
        {
            get
            {
                if (SearchResultDict.Count > 0)
                {
                    int count = 0;
                    foreach (List<AppSearchResult> list in SearchResultDict.Values)
                    {
                        foreach (AppSearchResult item in list)
                        {
                            count += item.SearchResultMatchCount;
                        }
                    }
                    return count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Each block has an "App GlobalID" header and a blank line. Then, for each node, a heading
        /// line, each script key indented two spaces, and each match as its line number and text
        /// indented four spaces. A blank line separates nodes but does not follow the last one, and
        /// the lines are joined with CRLF.
        /// </summary>
        public List<string> GetSearchResultList()
        {
            List<string> returnList = new List<string>();
            if (SearchResultDict.Count > 0)
            {
                foreach (string key in SearchResultDict.Keys)
                {
                    // Null or empty lists produce no block.
                    if (SearchResultDict[key] != null && SearchResultDict[key].Count > 0)
                    {
                        List<string> resultText = new List<string>();
                        resultText.Add($"App GlobalID: {key}");
                        resultText.Add($"");
                        int nodeNumber = 1;
                        int nodeCount = SearchResultDict[key].Count;
                        foreach (AppSearchResult appSearchResult in SearchResultDict[key])
                        {
                            resultText.Add($"AppNode: [{appSearchResult.DisplayName}] Version {appSearchResult.VersionString}");
                            foreach (string scriptKey in appSearchResult.SearchResultMatches.Keys)
                            {
                                resultText.Add($"  {scriptKey}:");
                                foreach (int lineNumber in appSearchResult.SearchResultMatches[scriptKey].Keys)
                                {
                                    resultText.Add($"    {lineNumber}: {appSearchResult.SearchResultMatches[scriptKey][lineNumber]}");
                                }
                            }
                            if (nodeNumber < nodeCount)
                            {
                                resultText.Add("");
                            }
                            nodeNumber++;
                        }
                        returnList.Add(string.Join("\r\n", resultText));
                    }
                }
            }
            return returnList;
        }


        public SearchAppStoreTask(Project useProject, ObservableCollection<BaseApp> allApps, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, System.Text.RegularExpressions.Regex rxSearch)
        {
            _prj = useProject;
            // With a null or empty app collection nothing further is set, so _rx stays null,
            // _pattern stays empty, and DoAction returns at once. Apps without a GlobalID are left
            // out, because GlobalID is the result key.
            if (allApps != null && allApps.Count > 0)
            {
                foreach (BaseApp app in allApps)
                {
                    if (app != null && !string.IsNullOrWhiteSpace(app.GlobalID))
                    {
                        _searchApps.Add(app);
                    }
                }
                _ = imageKeyAndSizeDict.TryAdd("method", iconRoot);
                _ = imageKeyAndSizeDict.TryAdd("folder", iconGroup);
                _rx = rxSearch;
            }
        }

        /// <summary>
        /// Plain-pattern overload; _rx stays null, so DoAction takes the pattern branch.
        /// </summary>
        public SearchAppStoreTask(Project useProject, ObservableCollection<BaseApp> allApps, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup, string pattern, bool isCaseSensitive)
        {
            _prj = useProject;
            if (allApps != null && allApps.Count > 0)
            {
                foreach (BaseApp app in allApps)
                {
                    if (app != null && !string.IsNullOrWhiteSpace(app.GlobalID))
                    {
                        _searchApps.Add(app);
                    }
                }
                _ = imageKeyAndSizeDict.TryAdd("method", iconRoot);
                _ = imageKeyAndSizeDict.TryAdd("folder", iconGroup);
                _pattern = pattern;
                _isCaseSensitive = isCaseSensitive;
            }
        }

        /// <summary>
        /// Cancels the token and raises the canceled event right away; DoAction stops after the app
        /// in progress.
        /// </summary>
        public override void CancelTask()
        {
            Logging.TraceEnterMethods();
            CancellationTokenSource.Cancel();
            RaiseCanceledEvent(new TaskCanceledEventArgs(this));
            Logging.TraceLeaveMethods();
        }

        protected override void DoAction(CancellationToken token)
        {
            // This early return raises no finished event.
            if (_searchApps.Count == 0)
            {
                return;
            }
            int doneCount = 0;
            foreach (BaseApp app in _searchApps)
            {
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, app.Name), true));
                try
                {
                    SortedDictionary<string, SortedDictionary<int, string>> appSearchResults = new();
                    if (_rx != null)
                    {
                        appSearchResults = app.PerformCodeSearch(_prj, null, this, _rx);
                    }
                    else
                    {
                        appSearchResults = app.PerformCodeSearch(_prj, null, this, _pattern, _isCaseSensitive );
                    }
                    if (appSearchResults.Count > 0)
                    {
                        AppSearchResult currSearchResult = new AppSearchResult(app, imageKeyAndSizeDict, appSearchResults);
                        // Apps that share a GlobalID add their results to the same list.
                        if (!SearchResultDict.ContainsKey(app.GlobalID))
                        {
                            SearchResultDict.Add(app.GlobalID, new List<AppSearchResult>());
                        }
                        SearchResultDict[app.GlobalID].Add(currSearchResult);
                    }
                }
                catch
                {
                }
                // doneCount counts the apps done before this one, so reports run from 0 to N-1 of N.
                RaiseProgressEvent(doneCount, doneCount, _searchApps.Count, _start);
                // Checked after the progress report and before doneCount++, so a cancel takes
                // effect only between apps.
                if (token.IsCancellationRequested)
                {
                    RaiseCanceledEvent(new TaskCanceledEventArgs(this));
                    return;
                }
                doneCount++;
            }
            // Reached only when every app was searched without a cancel.
            RaiseFinishedEvent(new TaskFinishedEventArgs(this));
        }
    }
}
