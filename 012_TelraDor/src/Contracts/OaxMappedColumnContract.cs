namespace TelraDor.Contracts;

/// <summary>
/// Column mapping of one data-flow node: its mode, the edits it allows and its per-column rules.
/// ColumnCount is a field separate from Columns, so the count can be read without walking the rows.
/// MissingColumns is a non-nullable string, unlike ColumnsOmittedReason, which may be null.
/// </summary>
public sealed record OaxNodeColumnMappingContract(
    string Mode,
    OaxColumnMappingContract Allows,
    int ColumnCount,
    OaxRows<OaxMappedColumnContract> Columns,
    string MissingColumns,
    string? ColumnsOmittedReason);

/// <summary>
/// One column's full mapping rule, flattened from the backend's DocumentModel node column model.
/// <paramref name="Lane"/> is omitted outright for single-lane nodes (every node except
/// <c>field-set-transform</c>), where it carries no information beyond zero. Filter treatment/
/// options/masking, aggregate, sort, and import-mapping fields are each null/false when not
/// explicitly set on the underlying column — callers key off the engine's own defaults rather
/// than this tool synthesizing its own.
/// </summary>
public sealed record OaxMappedColumnContract(
    int? Lane,
    int Position,
    string Column,
    string? ColumnDisplayName,
    string? ColumnDataType,
    [property: OaxOmitWhenAllFalse] bool ColumnMissing,
    string? FilterCriteria,
    string? FilterValue,
    string? FilterValueTreatment,
    [property: OaxOmitWhenAllFalse] bool FilterValueMasked,
    OaxNodeId FilterValueFromNode,
    string? FilterOptions,
    string? Aggregate,
    string? Sort,
    int? ImportSourcePosition,
    string? ImportTargetName,
    string? ImportTargetType,
    string? ImportFormat);

/// <summary>Name and data type of one formula column.</summary>
public sealed record OaxFormulaColumnContract(string Name, string DataType);

/// <summary>Full, unsummarized name+data-type of a project variable/parameter.</summary>
public sealed record OaxProjectPropertyInfoContract(string Name, string DataType);
