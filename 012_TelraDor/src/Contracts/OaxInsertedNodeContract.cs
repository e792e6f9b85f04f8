namespace TelraDor.Contracts;

/// <summary>The node oax_insert_app_node inserted.</summary>
public sealed record OaxInsertedNodeContract(
    OaxNodeId NodeId,
    bool Executed,
    string Next);
