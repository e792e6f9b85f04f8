namespace TelraDor.Contracts;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// Structural summary of the opened OAX project — node counts by
/// kind, maximum tree depth, approximate serialized size, the inverse
/// reference index (which apps are used where, and how often), and
/// the branch points of each app where the execution flow diverges.
/// Lets an agent orient in one call before traversing values node by
/// node.
/// </summary>
public sealed record OaxProjectOverviewContract(
    string ProjectTitle,
    string Language,
    string ValuePolicy,
    int NodeCount,
    int MaxDepth,
    string Size,
    string TraversalHint,
    OaxTokenBudgetContract TokenBudget,
    int AppNodeCount,
    int GroupNodeCount,
    int SwitchNodeCount,
    OaxProjectProgressContract Progress,
    int AppUsageCount,
    int UsagesOmitted,
    List<OaxAppUsageContract> AppUsage,
    int ProfilesOmitted,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? AppProfileNote,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    int? AppProfileDocVersion,
    int BranchCount,
    int BranchesOmitted,
    List<OaxProjectBranchContract> Branches,
    long? DiskUsageBytes = null,
    OaxCultureContract? ExecutionCulture = null,
    List<OaxAppCultureContract>? AppCultures = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    int AppCulturesOmitted = 0,
    OaxWorkingDirectoryContract? WorkingDirectory = null);

/// <summary>
/// XBase++ culture of one culture facet — how numeric and
/// date literals are read.
/// </summary>
public sealed record OaxCultureContract(
    string Name,
    string Source,
    string DecimalSeparator,
    string GroupSeparator,
    string ShortDatePattern);

/// <summary>
/// An app‑specific culture override with its local id.
/// </summary>
public sealed record OaxAppCultureContract(OaxNodeId LocalId, string Culture);
