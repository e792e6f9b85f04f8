using System;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;

namespace TelraDor.Providers;

/// <summary>
/// One planned column of an import plan — the target-side shape
/// <c>ColumnMapping.plan_import</c> reports per source column, and exactly
/// the fields the header-editor actions take as labeled arguments.
///
/// Built by walking the mapping's <c>ColumnNames</c> — file columns in source
/// order — against the resolved file header. <see cref="Stored"/> is the
/// <c>ColumnMappingSettings</c> reused for a known column; an accepted batch
/// moves through <see cref="ImportMappingApply"/> whole.
/// </summary>
internal sealed class OaxCheckedImportColumn
{
    /// <summary>The column's position in file order.</summary>
    public int Position { get; init; }

    /// <summary>The file column's raw header text at the import position.</summary>
    public string Column { get; init; }

    /// <summary>The file column's own <c>SourceColumnPosition</c>, which is not
    /// always <see cref="Position"/>.</summary>
    public int SourceColumnPosition { get; init; }

    /// <summary>The target column name.</summary>
    public string TargetName { get; init; }

    public DataType TargetType { get; init; }

    /// <summary>
    /// Null and empty mean the same here: FormatChanged compares null as "", and both format flags
    /// test IsNullOrEmpty.
    /// </summary>
    public string DataFormat { get; init; }

    /// <summary>The stored send reused when <see cref="Column"/> matches
    /// one; null for a new column.</summary>
    public ColumnMappingSettings? Stored { get; init; }

    /// <summary>The current target name at the import position.</summary>
    public string PreviousName { get; init; }

    public DataType PreviousType { get; init; }

    public string PreviousFormat { get; init; }

    /// <summary>Ordinal comparison of the target and previous names.</summary>
    public bool NameChanged => !string.Equals(TargetName, PreviousName, StringComparison.Ordinal);

    public bool TypeChanged => TargetType != PreviousType;

    /// <summary>Ordinal, for the same reason as <see cref="NameChanged"/>; a missing
    /// format counts as empty.</summary>
    public bool FormatChanged =>
        !string.Equals(DataFormat ?? "", PreviousFormat ?? "", StringComparison.Ordinal);

    /// <summary>
    /// True when the name, type or format differs. A missing format against an empty previous one
    /// is no change.
    /// </summary>
    public bool Changed => NameChanged || TypeChanged || FormatChanged;

    /// <summary>A format on a column whose type holds no format code.</summary>
    public bool FormatWithoutEffect => !string.IsNullOrEmpty(DataFormat) && !ReadsFormat(TargetType);

    /// <summary>A type that reads a format, given none, so its values are read in
    /// the culture's own format.</summary>
    public bool FormatFromCulture => string.IsNullOrEmpty(DataFormat) && ReadsFormat(TargetType);

    /// <summary>
    /// Only these four types read a format. FormatWithoutEffect needs a non-empty format and
    /// FormatFromCulture an empty one, so the two are never both true. A Text column with a format
    /// sets the first, and a Date column with none sets the second.
    /// </summary>
    private static bool ReadsFormat(DataType type) => type is
        DataType.Date or DataType.Time or DataType.WholeNumber or DataType.RealNumber;
}
