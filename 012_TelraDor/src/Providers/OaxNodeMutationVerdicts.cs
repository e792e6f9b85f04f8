using System.Collections.Generic;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// The agent-facing verdicts returned by the OAX node-mutation tools. Some records carry a
/// derived member (e.g. <see cref="OaxMoveVerdict.SubnodesIncluded"/>).
/// </summary>
internal sealed record OaxRenameVerdict(OaxNodeId NodeId, string NodeType, string PreviousName, string Name,
    bool NameCleaned, bool Unchanged, bool IsStep);

/// <summary>
/// MovedNodeCount includes the moved node itself, so 1 is a leaf move and gives null, while 3 gives
/// true. SubnodesIncluded is never false here.
/// </summary>
internal sealed record OaxMoveVerdict(
    OaxNodeId NodeId, string NodeType, string Name,
    OaxNodeId DestinationId, string? DestinationName,
    string Position, int MovedNodeCount, int ResultsDiscardedNodeCount)
{
    // null when the node carried no subtree: "subnodes included" on a leaf move is misleading
    // (nothing was there to include).
    internal bool? SubnodesIncluded => this.MovedNodeCount > 1 ? true : null;
}

/// <summary>
/// SubnodesIncluded comes from the two flags, not from CopiedNodeCount. A source with subnodes
/// copied without its subtree reports false, the only case where either verdict says false.
/// </summary>
internal sealed record OaxCopyVerdict(
    OaxNodeId SourceNodeId, string NodeType, string Name,
    OaxNodeId DestinationId, string? DestinationName,
    string Position, int CopiedNodeCount, bool IncludeSubtree, bool HasSubnodes)
{
    // null when the source node carries no subtree — there is nothing subtree-related in the copy
    // and the verdict stays minimal rather than carrying an always-false flag.
    internal bool? SubnodesIncluded => this.HasSubnodes ? this.IncludeSubtree : null;
}

/// <summary>
/// The verdict of an apply/clear call: the complaints that remain, the suppressed and accepted
/// counts, and the resulting assignments.
/// </summary>
internal sealed record OaxAssignmentVerdict(
    List<string> Complaints, int SuppressedComplaints, int AcceptedCount,
    bool LeavesNodeIncomplete, int NodesLosingResults,
    List<OaxAssignmentSummary> Assignments,
    IReadOnlyDictionary<string, string>? ListFingerprints = null);
