/*
 * Mode and kind selectors for the providers. Only OaxAggregateFamily is public; the other three
 * enums are internal to the assembly.
 */
namespace TelraDor.Providers;

public enum OaxAggregateFamily
{
    Number,
    Text,
    Date,
    Time,
    Bool,
    Guid,
}

internal enum OaxAssignmentMode
{
    Undecided,
    Value,
    Values,
    Edit,
    Reference,
    Unassign,
}

internal enum OaxColumnMappingMode
{
    Selection,
    Sort,
    Aggregation,
}

internal enum OaxFilterValueKind
{
    None,
    ColumnValue,
    Number,
    Reference,
}
