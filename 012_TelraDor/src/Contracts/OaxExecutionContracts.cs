/*
 * Immutable positional records describe the results and previews of node copy, single-node run,
 * branch run and reference-tracing operations. Each property carries a System.ComponentModel
 * Description attribute through the property target, so the text is attached to the generated
 * property rather than to the constructor parameter. None of the records compute or validate
 * values; callers supply every field.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// Result of a structural copy. SourceNodeId and NodeId are kept separate so a caller can map the
/// original node to its fresh copy. CopiedNodeCount counts embedded children, so it can exceed 1
/// when IncludedSubtree is true. Applied reports acceptance, so the other fields may describe a
/// copy that did not take effect.
/// </summary>
public sealed record OaxCopiedNodeContract(
    [property: Description("Node Id from the source graph.")]
    OaxNodeId SourceNodeId,
    [property: Description("Fresh node Id assigned in the target graph.")]
    OaxNodeId NodeId,
    [property: Description("Copied node type.")]
    string NodeType,
    [property: Description("Copied node display name.")]
    string DisplayName,
    [property: Description("Destination parent node Id.")]
    OaxNodeId DestinationId,
    [property: Description("Destination parent node name.")]
    string DestinationName,
    [property: Description("Placement relative to the destination.")]
    string Position,
    [property: Description("New child index in the destination container.")]
    int ChildIndex,
    [property: Description("Number of nodes copied, including embedded children.")]
    int CopiedNodeCount,
    [property: Description("Whether embedded child/input nodes were copied with the target.")]
    bool IncludedSubtree,
    [property: Description("Whether the structural copy was accepted by ApplicationLogic.")]
    bool Applied,
    [property: Description("Recommended follow-up action.")]
    string Next);

/// <summary>
/// Preview for a single-node run. Note is the only parameter with a default, so callers may leave
/// it out. LastRuntimeSeconds is nullable so that a node that never ran is distinguishable from a
/// zero-second run.
/// </summary>
public sealed record OaxSingleRunPreviewContract(
    [property: Description("Nodes the run would execute. Usually 1.")]
    int NodesToRun,
    [property: Description("Nodes in the graph that have no result yet. They do not, themselves, force execution without a sibling/input/file change.")]
    int NodesLeftWithoutResults,
    [property: Description("False. RunStackedNode is a single-node run.")]
    bool IsBranchRun,
    [property: Description("Seconds from the target node's own LastRunTime. Null when it has never run.")]
    double? LastRuntimeSeconds,
    [property: Description("Nodes carrying a LastRunTime (all of the graph, not just the branch).")]
    int NodesWithLastRuntime,
    [property: Description("Empty-root guidance when the root has no InputNodes, otherwise null.")]
    string? Note = null);

/// <summary>
/// Preview comparing two branch runs from the same node, one with
/// RunOnlyNodesWithNoResultsAvailable false and one with it true. The record itself enforces no
/// relation between NodesToRun, NodesToRunKeepingResults and NodesSkipped. Each timing has its own
/// nullable value and its own count of contributing nodes.
/// </summary>
public sealed record OaxBranchRunPreviewContract(
    [property: Description("Nodes a run from the calling node with RunOnlyNodesWithNoResultsAvailable=false would execute. Upper bound, because that flag also suppresses unrelated nodes elsewhere in the graph that never ran.")]
    int NodesToRun,
    [property: Description("Nodes a run with RunOnlyNodesWithNoResultsAvailable=true would execute — only those currently without results.")]
    int NodesToRunKeepingResults,
    [property: Description("Nodes the first run would leave untouched because they already have results.")]
    int NodesSkipped,
    [property: Description("Seconds from LastRunTime over the whole graph. This is not subtree timing.")]
    double? LastRuntimeSeconds,
    [property: Description("Nodes in the graph carrying a LastRunTime.")]
    int NodesWithLastRuntime,
    [property: Description("Seconds from LastRunTime derived the same way Execute timed the first-run branch. Null unless the node has results and a prior LastRunTime.")]
    double? LastRuntimeSecondsKeepingResults,
    [property: Description("Nodes carrying LastRunTime when deriving the RunOnlyNodesWithNoResults=true timing.")]
    int NodesWithLastRuntimeKeepingResults);

/// <summary>
/// Describes one parameter reference between nodes. ToInBranch tells whether the referenced node
/// lies inside the target subtree.
/// </summary>
public sealed record OaxExecutionReferenceContract(
    [property: Description("Local Id of the node holding the parameter.")]
    OaxNodeId FromLocalId,
    [property: Description("Parameter that references the node.")]
    string ParameterName,
    [property: Description("Local id of the referenced node.")]
    OaxNodeId ToLocalId,
    [property: Description("Display name of the referenced node.")]
    string ToItemName,
    [property: Description("Referenced node run state after the call.")]
    string TargetStatus,
    [property: Description("True when the referenced node is inside the target subtree. A false here on a non-null reference is a boundary hit, not a scoping miss.")]
    bool ToInBranch);
