namespace TelraDor.Contracts
{
    /// <summary>One result-column entry. Items that have output columns populate
    /// <see cref="TableAvailable"/>/<see cref="RowCount"/>/<see cref="ColumnCount"/>/<see cref="Columns"/>;
    /// an item without a table leaves those null and carries the reason in <see cref="TableUnavailableReason"/>.
    /// <see cref="Type"/> carries the item's type.</summary>
    public sealed record OaxProjectResultInfoContract(
        string Name,
        string DisplayName,
        string Type,
        [property: OaxOmitWhenAllFalse] bool IsProjectResult,
        [property: OaxOmitWhenAllFalse] bool IsExportResult,
        [property: OaxOmitWhenAllFalse] bool HasError,
        string? SourceParameter,
        bool? TableAvailable,
        string? TableUnavailableReason,
        long? RowCount,
        int? ColumnCount,
        OaxRows<OaxTableColumnContract>? Columns,
        int? ColumnsContinueAt);
}
