namespace TelraDor;

/// <summary>One node of a described branch, in the order the branch is built.</summary>
/// <param name="ParentIndex">The index of the described node it goes under; -1 for the branch's parent.</param>
/// <param name="IsGroup">A group node rather than an app node.</param>
/// <param name="GlobalId">The app's full global id; null for a group.</param>
/// <param name="DisplayName">The node's own name, or null.</param>
public sealed record OaxDescribedNode(int ParentIndex, bool IsGroup, string? GlobalId, string? DisplayName);
