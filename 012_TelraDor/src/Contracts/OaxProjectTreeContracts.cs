/*
 * Immutable records carrying project tree figures: one branch with its aggregated subtree counts,
 * and project-wide progress counts by node kind, execution state and references.
 */
namespace TelraDor.Contracts;

public sealed record OaxProjectBranchContract(
    OaxNodeId LocalId,
    string DisplayName,
    string NodeType,
    OaxSubtreeAggregateContract Subtree);

/// <summary>
/// The last three fields have defaults, so callers may omit disk usage and runtime figures;
/// LastRuntimeSeconds stays null unless given.
/// </summary>
public sealed record OaxSubtreeAggregateContract(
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

public sealed record OaxProjectProgressContract(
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
