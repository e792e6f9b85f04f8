namespace TelraDor;

/// <summary>
/// One entry of a parameter's value. An entry is either a typed value,
/// a Result/Parameter link to another node, or withheld with only a
/// WithheldReason; the factories below build each of these shapes.
/// </summary>
public sealed record OaxParameterEntry(
    int Index,
    string? Value,
    string? DisplayValue,
    string? Treatment,
    string? WithheldReason,
    string? FromNodeLocalId,
    string? FromResult,
    string? FromParameter)
{
    /// <summary>A typed value.</summary>
    public static OaxParameterEntry Typed(
        int index, string? value, string? displayValue, string? treatment) =>
        new(index, value, displayValue, treatment, null, null, null, null);

    /// <summary>A Result/Parameter link — value resolved elsewhere, not carried here.</summary>
    public static OaxParameterEntry Link(
        int index, string? nodeLocalId, string? result, string? parameter) =>
        new(index, null, null, null, null, nodeLocalId, result, parameter);

    /// <summary>A withheld entry — carries the reason instead of a value.</summary>
    public static OaxParameterEntry Withheld(int index, string? reason) =>
        new(index, null, null, null, reason, null, null, null);
}
