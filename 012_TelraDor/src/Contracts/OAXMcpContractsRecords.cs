
namespace TelraDor.Contracts
{
    /// <summary>
    /// One scalar entry of an import node's columns mapping. Nullable scalars
    /// (<c>importTargetType</c>, <c>importFormat</c>, <c>changed</c>, <c>previousName</c>) may be
    /// <c>null</c>.
    /// </summary>
    /// <param name="Position">One-based ordinal position of this mapping row.</param>
    /// <param name="Column">Source column name.</param>
    /// <param name="ImportTargetName">Import target name, or null.</param>
    /// <param name="ImportTargetType">Import target type name, or null.</param>
    /// <param name="ImportFormat">Import format name, or null.</param>
    /// <param name="Changed">Change kind, or null.</param>
    /// <param name="PreviousName">Previous target name, or null.</param>
    /// <param name="FormatWithoutEffect">Print attribute; <see langword="true"/> when the format is set but has no effect.</param>
    /// <param name="FormatFromCulture">Print attribute; <see langword="true"/> when the format is derived from the culture.</param>
    public sealed record OaxImportMappingRowContract(
        int Position,
        string Column,
        string? ImportTargetName,
        string? ImportTargetType,
        string? ImportFormat,
        string? Changed,
        string? PreviousName,
        [property: OaxOmitWhenAllFalse] bool FormatWithoutEffect,
        [property: OaxOmitWhenAllFalse] bool FormatFromCulture);

    /// <summary>One column row of a column-mapping snapshot.</summary>
    /// <param name="Position">1-based ordinal position of this mapping row.</param>
    /// <param name="Column">Source column name.</param>
    /// <param name="Sort">Sort expression.</param>
    /// <param name="Aggregate">Aggregate function name, or null.</param>
    /// <param name="Changed">Change kind, or null for an unchanged row.</param>
    /// <param name="IsNew">Print attribute; true when the row is new.</param>
    public sealed record OaxColumnMappingRowContract(
        int Position,
        string Column,
        string Sort,
        string? Aggregate,
        string? Changed,
        [property: OaxOmitWhenAllFalse] bool IsNew);

    /// <summary>
    /// Result record of a column-mapping parameter write: a snapshot of the node's current column
    /// mapping after the write. Rows are <c>[Position, Column, Sort, Aggregate, Changed, IsNew]</c>.
    /// </summary>
    /// <param name="NodeId">The node the mapping was written to.</param>
    /// <param name="Parameter">Name of the written parameter.</param>
    /// <param name="Mode">Mode of the stored mapping.</param>
    /// <param name="Columns">Current column count.</param>
    /// <param name="Rows">Row-sequence envelope with one column entry per mapping row.</param>
    /// <param name="ColumnsAdded">Number of added columns.</param>
    /// <param name="ColumnsRemoved">Number of removed columns.</param>
    /// <param name="ColumnsChanged">Number of modified columns.</param>
    /// <param name="ColumnsReordered">True when the column order changed.</param>
    /// <param name="NodesLosingResults">Number of downstream nodes whose results are discarded.</param>
    /// <param name="MinColumns">
    /// Minimum number of columns required by a downstream column mapping, or null when none.
    /// </param>
    /// <param name="DuplicateColumns">Duplicate column names, or null.</param>
    /// <param name="ForeignSettings">Settings discarded by the write, or null.</param>
    /// <param name="Applied">True when the mapping was applied to the node.</param>
    /// <param name="SourceNode">The node the mapping copies from.</param>
    /// <param name="SourceResult">How <paramref name="SourceNode"/> is read.</param>
    /// <param name="SourceReplaced">True when the upstream source was replaced since this node's mapping was stored.</param>
    /// <param name="NotChecked">Reasons this response cannot establish some field's completeness.</param>
    /// <param name="Next">Suggested next tool call.</param>
    public sealed record OaxColumnMappingSetContract(
        OaxNodeId NodeId,
        string Parameter,
        string Mode,
        int Columns,
        OaxRows<OaxColumnMappingRowContract> Rows,
        int ColumnsAdded,
        int ColumnsRemoved,
        int ColumnsChanged,
        bool ColumnsReordered,
        int NodesLosingResults,
        int? MinColumns,
        string? DuplicateColumns,
        string? ForeignSettings,
        bool Applied,
        OaxNodeId SourceNode,
        string SourceResult,
        bool SourceReplaced,
        string? NotChecked,
        string Next);
}
