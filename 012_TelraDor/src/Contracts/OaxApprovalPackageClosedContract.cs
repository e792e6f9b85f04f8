namespace TelraDor.Contracts;

/// <summary>
/// A HITL approval package with no decisions left.
/// </summary>
public sealed record OaxApprovalPackageClosedContract(
    string Status,
    string Hint);
