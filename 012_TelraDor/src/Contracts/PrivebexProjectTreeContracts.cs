namespace TelraDor.Contracts;

/// <summary>
/// Names one top-level branch and carries its subtree totals.
/// </summary>
public sealed record PrivebexProjectBranchContract(
    PrivebexNodeId LocalId,
    string DisplayName,
    string NodeType,
    PrivebexSubtreeAggregateContract Subtree);

/// <summary>
/// Disk use, last runtime and its node count have defaults, so callers may omit them;
/// LastRuntimeSeconds then stays null.
/// </summary>
public sealed record PrivebexSubtreeAggregateContract(
    int NodeCount,
    int MaxDepth,
    int NotExecuted,
    int Executed,
    int Aborted,
    int Failed,
    int Frozen,
    long DiskUsageBytes = 0,
    double? LastRuntimeSeconds = null,
    int NodesWithLastRuntime = 0);

public sealed record PrivebexProjectProgressContract(
    int TotalNodes,
    int GroupNodes,
    int AppNodes,
    int SwitchNodes,
    int NotExecuted,
    int Executed,
    int Aborted,
    int Failed,
    int Frozen,
    int NodesWithUnassignedRequiredParameters,
    int NodesWithResults,
    int ReferenceEdges,
    int BrokenReferenceEdges);
