namespace TelraDor.Contracts;

/// <summary>
/// Describes where an ApplicationLogic working directory came from, without
/// serializing the MCP client's absolute path.
/// </summary>
public sealed record OaxWorkingDirectoryContract(
    string Source,
    string FolderName,
    bool? Exists);

/// <summary>
/// Design-time size guidance only. These are not runtime input caps.
/// </summary>
public sealed record OaxTokenBudgetContract(
    int WholeProjectOutline,
    int WholeProjectDetail,
    int PerOutlineNode,
    int PerDetailNode,
    int PerEdge,
    int PerAnswer,
    int? PerTableColumn,
    int? PerParameterValue,
    int? PerNodeNote,
    string Basis);
