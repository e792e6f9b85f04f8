using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;

namespace TelraDor.Providers;

/// <summary>
/// One actively changed condition, already checked against the project. Nothing below this type still reads
/// the arguments object, so a value is always written exactly as it was checked.
/// </summary>
internal sealed class OaxCheckedCondition
{
    /// <summary>Conditions in one lane are ANDed, lanes are ORed - the same shape as the parameter dialog.</summary>
    public required int Lane { get; init; }

    /// <summary>
    /// Passed to the ColumnMappingSettings constructor as the column that the filter applies to.
    /// </summary>
    public required string Column { get; init; }

    /// <summary>The catalog data type of <see cref="Column"/>, which decides the filter settings written for it.</summary>
    public required string ColumnDataType { get; init; }

    /// <summary>The criterion name exactly as the dialog writes it, for example "Between" or "Contains".</summary>
    public required string Criteria { get; init; }

    /// <summary>
    /// Number switches a text condition to CompareLength and a date condition to CompareNumber.
    /// </summary>
    public required OaxFilterValueKind ValueKind { get; init; }

    /// <summary>The typed value, or null.</summary>
    public required object? Value { get; init; }

    /// <summary>
    /// Null for a literal; otherwise the local id the referenced column is read from.
    /// </summary>
    public required string? TargetLocalId { get; init; }

    /// <summary>
    /// Read only for a reference, together with TargetLocalId.
    /// </summary>
    public required string? TargetItem { get; init; }

    /// <summary>
    /// Set when the referenced column is a result, so it is referenced as a <c>PropertyReference</c>;
    /// otherwise it is a parameter reference.
    /// </summary>
    public required bool ToResult { get; init; }

    /// <summary>
    /// Depends only on TargetLocalId; TargetItem is not consulted.
    /// </summary>
    public bool IsReference => TargetLocalId is not null;

    /// <summary>Only used on a text column.</summary>
    public bool? CaseSensitive { get; init; }

    /// <summary>
    /// Only the text builder reads this. Null is written as false.
    /// </summary>
    public bool? TrimText { get; init; }

    /// <summary>
    /// Settings whose assignment is copied onto the regenerated settings, or null.
    /// </summary>
    public required BaseFilterSettings? KeepAssignmentOf { get; init; }
}
