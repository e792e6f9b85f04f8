using System;
using System.Collections.Generic;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;

namespace TelraDor.Providers;

/// <summary>
/// Applies an accepted import plan to a mapping's import surface — <c>ColumnNames</c>
/// and its one element of <c>ColumnLanes</c> — wholesale.
///
/// A file column the mapping does not know (a new source column the user added) is
/// a rebuild case: its lane entry is built whole, SourceColumnPosition and
/// DestColumnPosition taken as given, no stored settings to reuse.
/// </summary>
internal static class ImportMappingApply
{
    /// <summary>Rollback around <see cref="ApplyCore"/> — the framework setters
    /// validate as they pass through, so a rejected plan can leave a half-rewritten
    /// mapping behind; restore it before rethrowing.</summary>
    public static int Apply(ColumnMappingDataObject mapping, IReadOnlyList<OaxCheckedImportColumn> accepted)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        ArgumentNullException.ThrowIfNull(accepted);

        // ApplyCore assigns a new outer list and never alters this one, so the reference still
        // holds the earlier lanes for Restore.
        var previous = mapping.ColumnLanes;
        try
        {
            return ApplyCore(mapping, accepted);
        }
        catch
        {
            Restore(mapping, previous);
            throw;
        }
    }

    private static int ApplyCore(ColumnMappingDataObject mapping, IReadOnlyList<OaxCheckedImportColumn> accepted)
    {
        // The whole lane is built before the mapping is touched, so a failure here leaves the
        // mapping as it was.
        List<ColumnMappingSettings> lane = BuildLane(accepted);

        // An empty plan clears the lanes rather than storing one empty lane, and the count
        // returned is then 0.
        mapping.ColumnLanes = lane.Count > 0 ? [lane] : [];
        // The result is discarded. The read runs the getter inside the try, so anything it throws
        // also rolls back.
        _ = mapping.ColumnNames;
        return lane.Count;
    }

    private static List<ColumnMappingSettings> BuildLane(IReadOnlyList<OaxCheckedImportColumn> accepted)
    {
        var lane = new List<ColumnMappingSettings>(accepted.Count);
        for (var i = 0; i < accepted.Count; i++)
        {
            OaxCheckedImportColumn column = accepted[i];
            var setting = new ColumnMappingSettings(column.Column);
            // DestColumnPosition is the plan index, so three accepted columns get 0, 1 and 2
            // whatever their source positions.
            setting.ImportMappingSettings = new ImportMappingSettings(column.TargetName, column.TargetType)
            {
                SourceColumnPosition = column.SourceColumnPosition,
                DestColumnPosition = i,
                DataFormat = column.DataFormat
            };
            // A matched stored send reuses its filter, aggregate and sort settings;
            // a new column has none.
            setting.FilterSettings = column.Stored?.FilterSettings;
            setting.AggregateSettings = column.Stored?.AggregateSettings;
            setting.SortSettings = column.Stored?.SortSettings;
            lane.Add(setting);
        }
        return lane;
    }

    private static void Restore(ColumnMappingDataObject mapping, List<List<ColumnMappingSettings>> previous)
    {
        // Restore errors are swallowed so that Apply rethrows the original failure.
        try
        {
            mapping.ColumnLanes = previous;
            if (previous is not null)
            {
                _ = mapping.ColumnNames;
            }
        }
        catch
        {
        }
    }
}
