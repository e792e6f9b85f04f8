/*
 * Declares immutable positional records for serializing a project node's parameter with
 * System.Text.Json, where a parameter can nest an optional formula record. Property-targeted
 * attributes on some members shape what gets written.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;
/// <summary>
/// Parameter state, references, value fields, an optional row list of entries with its own nullable
/// index, and optional column-mapping and formula details travel together in one record.
/// </summary>
public sealed record OaxProjectParameterInfoContract(
    string Name,
    string DisplayText,
    string Type,
    bool IsOptional,
    [property: OaxOmitWhenAllFalse] bool IsHidden,
    bool IsArray,
    int MaxAssignments,
    int AssignmentCount,
    bool IsAssigned,
    string ValidationCode,
    List<OaxNodeId> ReferencesNodeLocalIds,
    List<string> ReferenceItemNames,
    string? Value,
    string? DisplayValue,
    bool? IsSensible,
    string? ValueWithheldReason,
    string? ValueTreatment,
    [property: OaxOmitWhenAllFalse] bool ValueMasked,
    OaxRows<OaxParameterEntryContract>? Values,
    int? ValuesContinueAt,
    string? ValueSource,
    bool? ValueListIsDynamic,
    bool? ValueListIsBinding,
    OaxNodeColumnMappingContract? ColumnMapping,
    OaxNodeFormulaContract? Formula
);

/// <summary>
/// Only the three nullable index properties carry JsonIgnore with WhenWritingNull, so the
/// serializer drops each of them from the output when it is null. NewColumnCount and the other
/// members have no such attribute here.
/// </summary>
public sealed record OaxNodeFormulaContract(
    int NewColumnCount,
    List<OaxFormulaColumnContract>? NewColumns,
    List<string>? OverwrittenColumns,
    List<string>? ColumnsInScript,
    string? Note,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? NewColumnsContinueAt,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? OverwrittenColumnsContinueAt,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] int? ColumnsInScriptContinueAt
);
