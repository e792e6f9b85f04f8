#region Using directives

using System.Collections.Generic;

#endregion

namespace TelraDor.Contracts;

/// <summary>
/// One project node: identity, lifecycle flags, optional app details, and reference rows
/// for parameters, results, properties, and incoming dependencies.
/// </summary>
public sealed record OaxProjectNodeContract(
  OaxNodeId LocalId,
  OaxNodeId ParentLocalId,
  int Depth,
  int ChildIndex,
  int ChildCount,
  [property: OaxOmitWhenAllFalse] bool ChildrenOmitted,
  OaxSubtreeAggregateContract Subtree,
  string? NodeType,
  string? DisplayName,
  OaxAppId GlobalId,
  string? ExecutionStatus,
  [property: OaxOmitWhenAllFalse] bool IsFrozen,
  bool? IsExpanded,
  [property: OaxOmitWhenAllFalse] bool? HiddenByCollapsedParent,
  List<OaxNodeId> AncestorLocalIds,
  string? AppName,
  string? Category,
  string? Role,
  string? Version,
  bool? DiffersFromInstalledApp,
  bool? DocDescribesOtherVersion,
  [property: OaxOmitWhenAllFalse] bool HasNote,
  string? NoteCategory,
  string? Note,
  bool? NoteTruncated,
  bool? ParametersComplete,
  int ParameterCount,
  int AssignedParameterCount,
  int UnassignedRequiredParameterCount,
  [property: OaxOmitWhenAllFalse] bool ParametersOmitted,
  int ResultCount,
  [property: OaxOmitWhenAllFalse] bool ResultsOmitted,
  [property: OaxOmitWhenAllFalse] bool PropertiesOmitted,
  double? LastRuntimeSeconds,
  string? RuntimeNotAvailable,
  long? DiskUsageBytes,
  string? DiskUsageNote,
  OaxRows<OaxProjectParameterInfoContract> Parameters,
  OaxRows<OaxProjectResultInfoContract> Results,
  OaxRows<OaxProjectPropertyInfoContract> Properties,
  List<OaxNodeId> ReferencedBy);
