using ApplicationLogic.Apps;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using NLog;
using OAAppFrame.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree;

/// <summary>
/// A node at which program flow execution can start.
/// </summary>
[Serializable]
[XmlInclude(typeof(AppNodeHandler))]
[XmlInclude(typeof(RootNodeHandler))]
[XmlInclude(typeof(GroupNodeHandler))]
public abstract class ExecutableNodeHandler : BaseNodeHandler {

  public abstract string SizeOnHardDrive { get; }
  // The runtime of the app(s) at or below this node, listed in hours, minutes and seconds (e.g. '3 h 15 m 22.5 s').
  // Shown as a sum ('Σ ...') on a level that aggregates the branch below it.
  public abstract string Runtime { get; }

  internal abstract long CalcTotalFileSize();
  public abstract ExecuteAppTask GetExecuteTask();
  internal abstract void Execute(ExecuteAppTask task);
  public abstract void ClearResults();
  public abstract void ClearProperties();

  /// <summary>
  /// The sum mark prefixed to a runtime figure that aggregates a whole branch, so it is
  /// not mistaken for the runtime of a single app.
  /// </summary>
  protected const string SumMark = "Σ ";

  /// <summary>
  /// Saved with the project, unlike FreshExecute.
  /// </summary>
  public int SelectedResultIndex { get; set; }

  [XmlIgnore]
  public bool FreshExecute { get; set; }

  public virtual int ImageHeightWidth { get => 16; }
  public virtual int LargeImageHeightWidth { get => 32; }

  [XmlIgnore]
  public ObservableCollection<ReferenceBadgeData> ReferenceBadgeList { get; } = new();

  protected ExecutableNodeHandler() { }
  protected ExecutableNodeHandler(Project project) : base(project) { }

  public virtual bool IsReleaseCandidateDisplay => false;
  public virtual bool IsReleaseCandidate => false;
  public virtual bool IsTemplateNewer => false;
  public virtual bool HasInvalidSignature => false;

  public virtual string NumData => string.Empty;

  public virtual Tuple<string?, int> StatusImageKeyAndSize => new Tuple<string?, int>(string.Empty, 0);
  public virtual Tuple<string?, int> LayoutIndicatorKeyAndSize => new Tuple<string?, int>(string.Empty, 0);

  public override Tuple<string?, int> NoteImageKeyAndSize {
    get {
      if (Note != null) {
        // Any category other than Warning falls back to the plain note icon.
        switch (Note.Category) {
          case NoteCategory.Info:
            return new Tuple<string, int>("note_text", 16);
          case NoteCategory.Warning:
            return new Tuple<string, int>("note_text-warning", 16);
          default:
            return new Tuple<string, int>("note_text", 16);
        }
      }
      else
        return new Tuple<string, int>("", 0);
    }
  }

  public ExecuteBranchTask GetBranchExecuteTask() {
    return new ExecuteBranchTask(this);
  }

  /// <summary>
  /// With isRegex set, an invalid pattern makes the Regex constructor throw ArgumentException. Both
  /// regex variants match culture-invariantly.
  /// </summary>
  public SearchBranchTask GetBranchSearchTask(string pattern, bool isRegex, bool isCaseSensitive) {
    SearchBranchTask task = null;
    if (!isRegex) {
      task = new SearchBranchTask(this, new Tuple<string, int>("method", 16), new Tuple<string, int>("folder", 16), pattern, isCaseSensitive);
    } else {
      if (!isCaseSensitive)
        task = new SearchBranchTask(this, new Tuple<string, int>("method", 16), new Tuple<string, int>("folder", 16), new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant));
      else
        task = new SearchBranchTask(this, new Tuple<string, int>("method", 16), new Tuple<string, int>("folder", 16), new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.CultureInvariant));
    }
    return task;
  }

  public TestBranchTask GetBranchTestTask() {
    return new TestBranchTask(this, new Tuple<string, int>("method", 16), new Tuple<string, int>("folder", 16));
  }

  public override void UpdateAll() {
    base.UpdateAll();
    UpdateProperty("SizeOnHardDrive");
    UpdateProperty("Runtime");
  }

  /// <summary>
  /// Counts the progress steps of this node and the executable nodes below it.
  /// </summary>
  public virtual int CountProgressSteps() {
    // One step for this node plus one per executable node below it. Non-executable children and
    // everything under them add nothing.
    int count = 1;
    foreach (var item in Children) {
      if (item is ExecutableNodeHandler executableChild)
        count += executableChild.CountProgressSteps();
    }
    return count;
  }

  /// <summary>
  /// Implements the check whether a branch has nodes with results stored in an execution task.
  /// </summary>
  /// <returns>true if such data exists in the branch</returns>
  public bool HasBranchExecutedAppsWithResults() {
    // This node is checked first. The search passes through non-app executable nodes but stops at
    // non-executable children.
    if (HoldsDiscardableResults(this)) {
      return true;
    }
    if (Children == null || Children.Count == 0) {
      return false;
    }
    foreach (var child in Children) {
      if (child is ExecutableNodeHandler executableChild && executableChild.HasBranchExecutedAppsWithResults()) {
        return true;
      }
    }
    return false;
  }

  // True when this node is an app whose results a run would wipe: executed,
  // with table results, and not frozen.
  private static bool HoldsDiscardableResults(BaseNodeHandler node) {
    return node is AppNodeHandler appNodeHandler
        && appNodeHandler.App != null
        && appNodeHandler.App.ExecutionStatus == BaseApp.Status.Executed
        && appNodeHandler.App.HasTableResults
        && !appNodeHandler.App.IsFrozen;
  }

  /// <summary>
  /// Estimates how much work a run would do from this node: how many nodes it would
  /// rerun, and how long those app nodes took in known runs. Runtime is summed over the
  /// nodes of this tally that are runnable and have a recorded runtime (frozen nodes are
  /// skipped and not runnable); the attached count tells the caller how many such nodes
  /// went into the sum, so it can say when the total is incomplete.
  /// </summary>
  public ExecutionPreview GetExecutionPreview() {
    // Example: app A with results has child app B with results, and sibling app C has not run.
    // Without keeping results, 3 nodes run. Keeping results, A and B are skipped (A does not
    // rerun, so B is not forced to) and 1 node runs.
    BranchTally withoutResults = new BranchTally();
    TallyBranch(this, keepResults: false, clearedFromAbove: false, withoutResults);
    BranchTally withResults = new BranchTally();
    TallyBranch(this, keepResults: true, clearedFromAbove: false, withResults);
    // Root, group and folder nodes have no single run: their single-run figures equal the full
    // rerun of the branch.
    bool branch = this is not AppNodeHandler;
    int singleRun;
    int behindSingleRun;
    BranchTally singleRunTally = new BranchTally();
    if (branch) {
      singleRun = withoutResults.NodesToRun;
      behindSingleRun = 0;
      singleRunTally = withoutResults;
    }
    else {
      // A frozen app runs nothing and discards nothing.
      bool frozen = (this as AppNodeHandler)?.App is { IsFrozen: true };
      singleRun = frozen ? 0 : 1;
      behindSingleRun = frozen ? 0 : CountBelowHoldingResults(this);
      // A single app run only counts the runtime of the app itself, not that of the nodes below
      // it.
      if (!frozen && this is AppNodeHandler singleApp)
        singleRunTally.AddRuntime(singleApp.App?.KnownRuntime);
    }
    return new ExecutionPreview(branch, singleRun, behindSingleRun,
        withoutResults.NodesToRun, withResults.NodesToRun, withResults.NodesSkipped, withoutResults.FrozenKept) {
      SingleRunRuntimeSeconds = singleRunTally.KnownRuntimeSeconds,
      SingleRunNodesWithRuntime = singleRunTally.NodesWithRuntime,
      BranchRuntimeSeconds = withoutResults.KnownRuntimeSeconds,
      BranchNodesWithRuntime = withoutResults.NodesWithRuntime,
      BranchRuntimeSecondsKeepingResults = withResults.KnownRuntimeSeconds,
      BranchNodesWithRuntimeKeepingResults = withResults.NodesWithRuntime,
    };
  }

  /// <summary>
  /// Number of nodes a run would rerun from this node. With keepResults set, each app
  /// below keeps its results (executed, table results) - except where an upstream node
  /// is rerun too, since a rerun app's downstream nodes can no longer rely on their own
  /// results.
  /// </summary>
  public int CountNodesToRun(bool keepResults) {
    BranchTally tally = new BranchTally();
    TallyBranch(this, keepResults, clearedFromAbove: false, tally);
    return tally.NodesToRun;
  }

  // Number of nodes anywhere below this node that hold discardable results themselves.
  private static int CountBelowHoldingResults(ExecutableNodeHandler node) {
    int result = 0;
    if (node.Children == null) {
      return result;
    }
    foreach (var child in node.Children) {
      if (child is ExecutableNodeHandler executableChild) {
        if (HoldsDiscardableResults(executableChild)) {
          result++;
        }
        result += CountBelowHoldingResults(executableChild);
      }
    }
    return result;
  }

  // Walks a branch and tallies each app node: frozen apps are kept, apps with results are
  // skipped when results are kept and no ancestor reruns, all others rerun - and then
  // every app below them reruns as well.
  private static void TallyBranch(ExecutableNodeHandler node, bool keepResults, bool clearedFromAbove, BranchTally tally) {
    bool cleared = false;
    // An app node without an App counts toward nothing but still passes the flag down.
    if (node is AppNodeHandler appNodeHandler && appNodeHandler.App is { } app) {
      if (app.IsFrozen) {
        tally.FrozenKept++;
      }
      else if (keepResults && !clearedFromAbove && app.ExecutionStatus == BaseApp.Status.Executed && app.HasTableResults) {
        tally.NodesSkipped++;
      }
      else {
        tally.NodesToRun++;
        cleared = true;
        // A rerun node with no known runtime adds to NodesToRun but not to NodesWithRuntime.
        tally.AddRuntime(app.KnownRuntime);
      }
    }
    if (node.Children == null) {
      return;
    }
    foreach (var child in node.Children) {
      if (child is ExecutableNodeHandler executableChild) {
        TallyBranch(executableChild, keepResults, clearedFromAbove || cleared, tally);
      }
    }
  }

  /// <summary>
  /// Fires change events for the displayed totals on this node and on every executable
  /// node above it.
  /// </summary>
  public void NotifyTotalsChangedUpwards() {
    // Walks up to the root; non-executable ancestors are skipped.
    for (BaseNodeHandler node = this; node != null; node = node.ParentHandler) {
      if (node is ExecutableNodeHandler executableNode) {
        executableNode.NotifyDisplayTotalsChanged();
      }
    }
  }

  /// <summary>
  /// Fires change events for the displayed totals on this node only - both the aggregated
  /// figures and their tooltips.
  /// </summary>
  public void NotifyDisplayTotalsChanged() {
    UpdateProperty("SizeOnHardDrive");
    UpdateProperty("Runtime");
    UpdateProperty("SizeTooltip");
    UpdateProperty("RuntimeTooltip");
  }

  /// <summary>
  /// Tooltip over the branch file-size figure: how the aggregated total is built up.
  /// </summary>
  public string SizeTooltip => WithExplanation(SizeOnHardDrive, SizeExplanation);

  /// <summary>
  /// Tooltip over the branch runtime figure: how the aggregated total is built up.
  /// </summary>
  public string RuntimeTooltip => WithExplanation(Runtime, RuntimeExplanation);

  protected virtual string SizeExplanation => null;
  protected virtual string RuntimeExplanation => null;

  /// <summary>
  /// A null or empty explanation leaves the figure alone.
  /// </summary>
  private static string WithExplanation(string figure, string explanation) {
    if (!string.IsNullOrEmpty(explanation)) {
      return figure + Environment.NewLine + explanation;
    }
    return figure;
  }

  /// <summary>
  /// Formats a runtime in seconds for display, e.g. <c>3 h 15 m 22.5 s</c>.
  /// No runtime is recorded as '-', a recorded runtime of 0 s as '0 s'.
  /// </summary>
  protected static string FormatRuntime(double? seconds, string format = "") {
    if (seconds == null) {
      return "-";
    }
    // A negative value is shown as "0 s" as well.
    if (seconds.Value <= 0) {
      return "0 s";
    }
    return StringFunctions.DurationNotation(seconds.Value, format);
  }

  /// <summary>
  /// Aggregated runtime of this node and all nodes below it, with the sum mark prefixed so
  /// the figure is not mistaken for the runtime of a single app.
  /// </summary>
  protected string GetTotalRuntime() {
    var (seconds, hasRuntime) = CalcTotalRuntime();
    // "-" only when no node in the branch has a recorded runtime; a recorded total of zero shows
    // as "Σ 0 s".
    if (!hasRuntime) {
      return "-";
    }
    return SumMark + FormatRuntime(seconds, "##0.00");
  }

  /// <summary>
  /// Summed runtime of all app nodes in the branch. Only nodes with a recorded runtime are
  /// included; the flag tells whether any node contributed at all, so apps that have not run
  /// yet do not show up as zero runtime.
  /// </summary>
  protected (double seconds, bool hasRuntime) CalcTotalRuntime() {
    double result = 0;
    bool hasRuntime = false;
    // Unlike the preview tallies, frozen apps are counted here, and OwnRuntime is read rather than
    // KnownRuntime.
    if (this is AppNodeHandler own && own.OwnRuntime is { } ownRuntime) {
      result += ownRuntime;
      hasRuntime = true;
    }
    foreach (var node in Children) {
      if (node is ExecutableNodeHandler executableChild) {
        var (seconds, childHasRuntime) = executableChild.CalcTotalRuntime();
        result += seconds;
        hasRuntime = hasRuntime || childHasRuntime;
      }
    }
    return (result, hasRuntime);
  }

  /// <summary>
  /// File size of this branch on the hard drive, formatted for display.
  /// </summary>
  protected string GetTotalFileSize() {
    // The sum mark is always prefixed, even for a size of zero.
    return SumMark + StringFunctions.FileSizeNotation(CalcTotalFileSize());
  }

  // Accumulates the run figures over a branch (see TallyBranch above).
  private sealed class BranchTally {
    public int NodesToRun;
    public int NodesSkipped;
    public int FrozenKept;
    public int NodesWithRuntime;
    public double RuntimeSeconds;

    /// <summary>
    /// Null rather than 0 when no node contributed, so "unknown" stays distinct from "zero
    /// seconds".
    /// </summary>
    public double? KnownRuntimeSeconds => NodesWithRuntime > 0 ? RuntimeSeconds : null;

    public void AddRuntime(double? seconds) {
      if (seconds == null)
        return;
      NodesWithRuntime++;
      RuntimeSeconds += seconds.Value;
    }
  }
}
