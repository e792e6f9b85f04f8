using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraDor.Providers;

/// <summary>
/// The filter criteria <c>ColumnMapping.SetFilter</c> accepts, by the column's
/// concrete data type. The catalogue is strings: the criterion names as they are
/// stored with a mapping.
///
/// The families mirror the OAX Framework's own criteria catalogue — a criterion is
/// legal exactly for its own family: a text column holds a text family, a
/// number column a number family, a date a date family, bool has the five reachable.
///
/// Each criterion carries the kind of value it takes: none, a column value, a
/// number or a reference.
/// </summary>
internal static class FilterCriteriaCatalogue
{
    /// <summary>Whether a column's concrete data type has a criteria family.
    /// Types outside the catalogue hold no filter criteria.</summary>
    public static bool KnowsColumnType(string columnDataType) =>
        columnDataType is not null && Families.ContainsKey(columnDataType);

    /// <summary>Looks up the value kind for a criterion name in its column's type
    /// family. Returns false when the name is not in the column type's family.</summary>
    public static bool TryGetValueKind(string? columnDataType, string? criteria, out OaxFilterValueKind kind)
    {
        // The out value is set before any return, so it is None on every false path. None is also
        // the real kind of criteria such as "Null", so callers must read the return value, not the
        // kind.
        kind = OaxFilterValueKind.None;
        if (columnDataType is null || criteria is null)
        {
            return false;
        }

        // Keys are concrete type names compared ordinally, so a family label like "text", or
        // "TEXT", finds nothing and yields false.
        if (!Families.TryGetValue(columnDataType, out var family))
        {
            return false;
        }

        // Names are unique within each family, so the first ordinal match is the only one. The
        // longest scan is the 23 text criteria.
        foreach ((string name, OaxFilterValueKind valueKind) in family.Criteria)
        {
            if (string.Equals(name, criteria, StringComparison.Ordinal))
            {
                kind = valueKind;
                return true;
            }
        }
        // A criterion from another family ends here, e.g. "Greater" on a Text column, since the
        // text family holds no "Greater".
        return false;
    }

    /// <summary>The criteria a column type's family holds, in catalogue order.</summary>
    public static IReadOnlyList<string> CriteriaFor(string? columnDataType) =>
        columnDataType is not null && Families.TryGetValue(columnDataType, out var family)
            ? family.Criteria.Select(c => c.Name).ToList()
            : new List<string>();

    /// <summary>The family name a column's concrete data type belongs to
    /// ("text"/"number"/"date"/"time"/"bool"), or null where it holds none. Used by
    /// the contract to teach the same-family rule in its own words.</summary>
    public static string? FamilyOf(string? columnDataType) =>
        columnDataType is not null && Families.TryGetValue(columnDataType, out var family)
            ? family.Family
            : null;

    /// <summary>Every criterion of every column type, as column type, criterion
    /// name and value kind.</summary>
    public static IEnumerable<(string ColumnType, string Criteria, OaxFilterValueKind Kind)> All()
    {
        // A shared family is yielded once per column type. Text and Guid each give 23 rows and
        // WholeNumber and RealNumber 8 each, so 87 rows in all.
        foreach (var (columnType, family) in Families)
        {
            foreach ((string name, OaxFilterValueKind valueKind) in family.Criteria)
            {
                yield return (columnType, name, valueKind);
            }
        }
    }

    /// <summary>
    /// Shared by Text and Guid. The length criteria take a number rather than a column value; the
    /// null, numeric and date checks take none.
    /// </summary>
    private static readonly (string Name, OaxFilterValueKind Kind)[] TextFamily =
    {
        ("Equal", OaxFilterValueKind.ColumnValue),
        ("NotEqual", OaxFilterValueKind.ColumnValue),
        ("Contains", OaxFilterValueKind.ColumnValue),
        ("ContainsNot", OaxFilterValueKind.ColumnValue),
        ("StartsWith", OaxFilterValueKind.ColumnValue),
        ("NotStartsWith", OaxFilterValueKind.ColumnValue),
        ("EndsWith", OaxFilterValueKind.ColumnValue),
        ("NotEndsWith", OaxFilterValueKind.ColumnValue),
        ("SoundsLike", OaxFilterValueKind.ColumnValue),
        ("ContainsTextThatSoundsLike", OaxFilterValueKind.ColumnValue),
        ("SoundsNotLike", OaxFilterValueKind.ColumnValue),
        ("DoesNotContainTextThatSoundsLike", OaxFilterValueKind.ColumnValue),
        ("Regex", OaxFilterValueKind.ColumnValue),
        ("LengthEquals", OaxFilterValueKind.Number),
        ("LengthEqualsNot", OaxFilterValueKind.Number),
        ("LongerThan", OaxFilterValueKind.Number),
        ("ShorterThan", OaxFilterValueKind.Number),
        ("Null", OaxFilterValueKind.None),
        ("NotNull", OaxFilterValueKind.None),
        ("IsNumeric", OaxFilterValueKind.None),
        ("IsNotNumeric", OaxFilterValueKind.None),
        ("IsDate", OaxFilterValueKind.None),
        ("IsNotDate", OaxFilterValueKind.None)
    };

    private static readonly (string Name, OaxFilterValueKind Kind)[] NumberFamily =
    {
        ("Equal", OaxFilterValueKind.ColumnValue),
        ("NotEqual", OaxFilterValueKind.ColumnValue),
        ("Greater", OaxFilterValueKind.ColumnValue),
        ("GreaterOrEqual", OaxFilterValueKind.ColumnValue),
        ("Lesser", OaxFilterValueKind.ColumnValue),
        ("LesserOrEqual", OaxFilterValueKind.ColumnValue),
        ("Null", OaxFilterValueKind.None),
        ("NotNull", OaxFilterValueKind.None)
    };

    /// <summary>
    /// Only the calendar-part criteria take a number; EndOfMonth takes none. The time family is
    /// this list without those four, in the same order.
    /// </summary>
    private static readonly (string Name, OaxFilterValueKind Kind)[] DateFamily =
    {
        ("Equal", OaxFilterValueKind.ColumnValue),
        ("NotEqual", OaxFilterValueKind.ColumnValue),
        ("BeforeExclusive", OaxFilterValueKind.ColumnValue),
        ("BeforeIncusive", OaxFilterValueKind.ColumnValue),
        ("AfterExclusive", OaxFilterValueKind.ColumnValue),
        ("AfterInclusive", OaxFilterValueKind.ColumnValue),
        ("DayOfWeek", OaxFilterValueKind.Number),
        ("DayOfMonth", OaxFilterValueKind.Number),
        ("Month", OaxFilterValueKind.Number),
        ("EndOfMonth", OaxFilterValueKind.None),
        ("Null", OaxFilterValueKind.None),
        ("NotNull", OaxFilterValueKind.None)
    };

    private static readonly (string Name, OaxFilterValueKind Kind)[] TimeFamily =
    {
        ("Equal", OaxFilterValueKind.ColumnValue),
        ("NotEqual", OaxFilterValueKind.ColumnValue),
        ("BeforeExclusive", OaxFilterValueKind.ColumnValue),
        ("BeforeIncusive", OaxFilterValueKind.ColumnValue),
        ("AfterExclusive", OaxFilterValueKind.ColumnValue),
        ("AfterInclusive", OaxFilterValueKind.ColumnValue),
        ("Null", OaxFilterValueKind.None),
        ("NotNull", OaxFilterValueKind.None)
    };

    /// <summary>
    /// Reference is the only bool criterion that takes a value.
    /// </summary>
    private static readonly (string Name, OaxFilterValueKind Kind)[] BoolFamily =
    {
        ("True", OaxFilterValueKind.None),
        ("False", OaxFilterValueKind.None),
        ("Null", OaxFilterValueKind.None),
        ("NotNull", OaxFilterValueKind.None),
        ("Reference", OaxFilterValueKind.Reference)
    };

    /// <summary>
    /// One array instance backs every type that shares a family, so editing a family changes it for
    /// each of them. A type string with no key here has no criteria: CriteriaFor returns an empty
    /// list and FamilyOf returns null.
    /// </summary>
    private static readonly Dictionary<string, (string Family, (string Name, OaxFilterValueKind Kind)[] Criteria)> Families =
        new(StringComparer.Ordinal)
        {
            ["Text"] = ("text", TextFamily),
            ["Guid"] = ("text", TextFamily),
            ["WholeNumber"] = ("number", NumberFamily),
            ["RealNumber"] = ("number", NumberFamily),
            ["Date"] = ("date", DateFamily),
            ["Time"] = ("time", TimeFamily),
            ["Bool"] = ("bool", BoolFamily)
        };
}
