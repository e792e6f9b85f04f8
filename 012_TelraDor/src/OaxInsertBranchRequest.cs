using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to insert a whole described branch under <paramref name="Parent"/>.</summary>
/// <param name="Parent">The node the branch goes under.</param>
/// <param name="Index">The child index of the branch's first level; -1 appends.</param>
/// <param name="Nodes">The described nodes; the created handlers come back in this order.</param>
public sealed record OaxInsertBranchRequest(BaseNodeHandler Parent, int Index, IReadOnlyList<OaxDescribedNode> Nodes);
