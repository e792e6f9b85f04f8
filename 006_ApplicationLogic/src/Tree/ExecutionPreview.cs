namespace ApplicationLogic.Tree;

/// <summary>
/// How much work a prospective run would do from a node, shown to the user before the
/// run is confirmed. The figures are kept apart for a single run of the node, a branch
/// run that reruns every runnable app, and a branch run that keeps existing results.
/// </summary>
public sealed class ExecutionPreview {

  /// <summary>
  /// Five int parameters in a row: the compiler will not catch swapped arguments, so the call in
  /// GetExecutionPreview must keep this order. The runtime figures are set through init and stay
  /// null or 0 if omitted.
  /// </summary>
  internal ExecutionPreview(bool singleRunIsBranchRun, int singleRunNodesToRun, int singleRunNodesLeftWithoutResults,
      int branchNodesToRun, int branchNodesToRunKeepingResults, int branchNodesSkipped, int frozenNodesKept) {
    SingleRunIsBranchRun = singleRunIsBranchRun;
    SingleRunNodesToRun = singleRunNodesToRun;
    // For a branch this is always 0. For an app it counts the nodes below it that hold discardable
    // results, not the app itself.
    SingleRunNodesLeftWithoutResults = singleRunNodesLeftWithoutResults;
    BranchNodesToRun = branchNodesToRun;
    BranchNodesToRunKeepingResults = branchNodesToRunKeepingResults;
    BranchNodesSkipped = branchNodesSkipped;
    FrozenNodesKept = frozenNodesKept;
  }

  // The node is a branch (folder, root or group), so there is no single run to report.
  public bool SingleRunIsBranchRun { get; }

  // Nodes a single run of the clicked node would rerun (0 for a frozen app).
  public int SingleRunNodesToRun { get; }

  // Nodes below a single-run app that hold discardable results themselves.
  public int SingleRunNodesLeftWithoutResults { get; }

  // Whole branch without keeping results: every app that is not frozen gets a fresh run.
  public int BranchNodesToRun { get; }

  // Whole branch keeping results: apps that are not frozen and hold no results, or lie
  // below an app that reruns.
  public int BranchNodesToRunKeepingResults { get; }

  // Executed app nodes a keep-results run skips because they hold their own results.
  public int BranchNodesSkipped { get; }

  // Frozen app nodes in this branch; no run recomputes them.
  public int FrozenNodesKept { get; }

  // Summed runtime of the nodes that would rerun in each scenario above; each figure only
  // counts the nodes that are runnable and have a recorded runtime (frozen nodes are
  // skipped). The attached count tells how many went into the runtime sum, so the sum can
  // be labelled as a lower bound where it does not cover every node.
  public double? SingleRunRuntimeSeconds { get; init; }
  public int SingleRunNodesWithRuntime { get; init; }
  public double? BranchRuntimeSeconds { get; init; }
  public int BranchNodesWithRuntime { get; init; }
  public double? BranchRuntimeSecondsKeepingResults { get; init; }
  public int BranchNodesWithRuntimeKeepingResults { get; init; }
}
