/*
 * Immutable records describe a project node's detail view (the node, its ancestor and child ids,
 * and references in and out), optional branch totals, and an app's localized texts with
 * per-parameter text rows.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>
/// When serialized with System.Text.Json, AppCulture is left out of the output if null, while the
/// other null optional members are still written.
/// </summary>
public sealed record OaxProjectNodeDetailContract(
    string ProjectTitle,
    string Language,
    string ValuePolicy,
    OaxProjectNodeContract Node,
    List<OaxNodeId> AncestorLocalIds,
    List<OaxNodeId> ChildLocalIds,
    OaxRows<OaxProjectReferenceContract> ReferencesOut,
    OaxRows<OaxProjectReferenceContract> ReferencesIn,
    string? SelectionOrigin = null,
    OaxBranchTotalsContract? BranchTotals = null,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    OaxCultureContract? AppCulture = null);

/// <summary>
/// DiskUsageBytes is a long, so totals past the int range still fit.
/// </summary>
public sealed record OaxBranchTotalsContract(
    int AppNodes,
    long DiskUsageBytes,
    double? LastRuntimeSeconds,
    int NodesWithLastRuntime);

public sealed record OaxAppLocalizationContract(
    OaxNodeId NodeLocalId,
    OaxAppId GlobalId,
    string AppName,
    string Version,
    string AppDescription,
    List<string> Keywords,
    string Language,
    bool IsAuthoringLanguage,
    string TextSource,
    string NodeAppVersion,
    OaxRows<OaxAppParameterTextContract> Parameters);

public sealed record OaxAppParameterTextContract(
    string Name,
    string DisplayText,
    string Description,
    string SubDescription,
    List<OaxValueListItemContract> ValueListItems);
