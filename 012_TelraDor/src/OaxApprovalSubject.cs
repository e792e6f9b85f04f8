/*
 * Holds the details of one approval request as an immutable record: a required kind plus optional
 * counts, names, flags and two lists, each defaulting to zero, false or null.
 */
using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// Only Kind is required, so callers set the rest by name, and a with-expression copies a subject
/// while changing chosen fields. SubnodesIncluded is nullable, which keeps "not stated" apart from
/// false. The generated equality compares Assignments and ColumnNames through their own Equals,
/// which for List instances is reference equality.
/// </summary>
public sealed record OaxApprovalSubject(
    OaxApprovalKind Kind,
    string? AppName = null,
    int ParameterCount = 0,
    int AffectedNodeCount = 0,
    IReadOnlyList<OaxAssignmentSummary>? Assignments = null,
    int ConditionCount = 0,
    int LaneCount = 0,
    string? Formula = null,
    int RowsDropped = 0,
    string? ResultName = null,
    IReadOnlyList<string>? ColumnNames = null,
    int ColumnCount = 0,
    int ImportColumnCount = 0,
    int ImportColumnsChanged = 0,
    int ImportColumnsRemoved = 0,
    bool ImportSchemaChanged = false,
    int MappingColumnsAdded = 0,
    int MappingColumnsRemoved = 0,
    bool MappingReordered = false,
    int MappingValuesChanged = 0,
    string? MappingParameterName = null,
    string? MappingMode = null,
    bool MappingSourceReplaced = false,
    int BranchNodeCount = 0,
    bool ShowSubtree = false,
    string? NodePosition = null,
    bool? SubnodesIncluded = null,
    bool MoveDiscardsResults = false,
    string? NewName = null,
    int ExecuteNodesToRun = 0,
    int ExecuteNodesLosingResults = 0,
    int ExecuteNodesSkipped = 0,
    bool ExecuteDiscardsResults = false,
    bool ExecuteRunsDependencies = false,
    int StatisticsColumnsToCompute = 0,
    string? StatisticsRowCountText = null,
    int SourceScriptCount = 0,
    int SourceLength = 0,
    int MarkNodeCount = 0);
