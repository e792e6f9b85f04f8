namespace TelraDor.Contracts;

/// <summary>The branch oax_insert_app_branch inserted, one row per described node.</summary>
public sealed record OaxInsertedBranchContract(
    int NodeCount,
    int Depth,
    OaxRows<OaxBranchNodeContract> Nodes,
    bool Executed,
    bool Applied,
    string Next);
