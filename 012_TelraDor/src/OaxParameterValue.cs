using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// A parameter's resolved value. Every field is optional: a parameter may
/// carry a value, a display value, a column mapping, a formula reading,
/// the source of its value, or its individual <c>Entries</c>.
/// </summary>
public sealed record OaxParameterValue(
    string? Value,
    string? DisplayValue,
    bool? IsSensible,
    string? WithheldReason,
    string? Treatment,
    OaxColumnMapping? ColumnMapping,
    bool? ValueListIsDynamic,
    OaxFormula? Formula = null,
    string? ValueSource = null,
    IReadOnlyList<OaxParameterEntry>? Entries = null);
