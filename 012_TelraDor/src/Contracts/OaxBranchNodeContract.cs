namespace TelraDor.Contracts;

/// <summary>One inserted node of a branch: its place in the description and its new id.</summary>
public sealed record OaxBranchNodeContract(
    int Index,
    int ParentIndex,
    string Kind,
    string? AppName,
    string? DisplayName,
    OaxNodeId NodeId);
