using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// A parameter's resolved value. Every field is optional: a parameter may
/// carry a value, a display value, a column mapping, a formula reading,
/// the source of its value, or its individual <c>Entries</c>.
/// </summary>
public sealed record PrivebexParameterValue(
    string? Value,
    string? DisplayValue,
    bool? IsSensible,
    string? WithheldReason,
    string? Treatment,
    PrivebexColumnMapping? ColumnMapping,
    bool? ValueListIsDynamic,
    PrivebexFormula? Formula = null,
    string? ValueSource = null,
    IReadOnlyList<PrivebexParameterEntry>? Entries = null);
