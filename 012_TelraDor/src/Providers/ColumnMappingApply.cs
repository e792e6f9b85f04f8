using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.ParameterSignatures;

namespace TelraDor.Providers;

/// <summary>
/// Applies the checked columns onto the parameter signature's
/// <see cref="ColumnMappingDataObject"/> and its
/// <see cref="ColumnMappingSettings"/> lanes.  Pure object-model write; does
/// NOT save.
/// </summary>
internal static class ColumnMappingApply
{
    #region ----- Convenience: signature-owned mapping + transaction helpers -----

    /// <summary>
    /// Create a <see cref="ColumnMappingDataObject"/> for the given source and
    /// register it on the parameter signature through a standard
    /// <see cref="ValueAssignment"/>.  Nothing is persisted.
    /// </summary>
    public static ColumnMappingDataObject Create(
        BaseParameterSignature signature, Project project, OaxTableSource source)
    {
        ArgumentNullException.ThrowIfNull(signature);
        ArgumentNullException.ThrowIfNull(source);

        ColumnMappingDataObject mapping = new ColumnMappingDataObject(
            project,
            new PropertyReference(source.NodeLocalId, source.ResultName)) { TableName = source.TableName };

        // Back the mapping with a standard value assignment on the signature.
        signature.AddAssignment(
            new ValueAssignment(mapping, project));
        return mapping;
    }

    /// <summary>
    /// Remove only the signature-owned mapping assignment created by
    /// <see cref="Create"/>, leaving unrelated standard assignments intact.
    /// </summary>
    public static void Discard(
        BaseParameterSignature signature, ColumnMappingDataObject mapping)
    {
        if (signature?.Assignments == null
            || mapping == null) return;
        try
        {
            // Matching is by reference, so only the assignment wrapping this exact mapping object
            // is removed, and at most one of them. Errors are swallowed.
            BaseAssignment? bridge = signature.Assignments
                .OfType<ValueAssignment>()
                .FirstOrDefault(a => ReferenceEquals(a.DataObject, mapping));
            if (bridge != null)
                signature.RemoveAssignment(bridge);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Replace all of the signature's assignments with a single fresh
    /// <see cref="ValueAssignment"/> bound to a new mapping for the given
    /// source.  Returns the new mapping together with a copy of the previous
    /// assignments so the caller can restore them with <see cref="PutBack"/>.
    /// </summary>
    public static (ColumnMappingDataObject Mapping, List<BaseAssignment> Previous)
        Replace(BaseParameterSignature signature,
                Project project, OaxTableSource source)
    {
        ArgumentNullException.ThrowIfNull(signature);
        ArgumentNullException.ThrowIfNull(source);

        ColumnMappingDataObject fresh = new ColumnMappingDataObject(
            project, new PropertyReference(source.NodeLocalId, source.ResultName)) { TableName = source.TableName };
        ValueAssignment freshAssignment = new ValueAssignment(fresh, project);
        // The list is copied before RemoveAllAssignments runs, so clearing the signature cannot
        // empty the snapshot. Null assignments give an empty snapshot. The assignment objects
        // themselves are reused, not cloned.
        List<BaseAssignment> previous = new List<BaseAssignment>(
            signature.Assignments ?? new List<BaseAssignment>());

        // Clearing comes before adding, so the fresh assignment ends up as the only one.
        signature.RemoveAllAssignments();
        signature.AddAssignment(freshAssignment);
        return (fresh, previous);
    }

    /// <summary>Restore the pre-<see cref="Replace"/> standard assignment set.</summary>
    public static void PutBack(
        BaseParameterSignature? signature, List<BaseAssignment>? previous)
    {
        if (signature == null || previous == null) return;
        try
        {
            // Clearing first drops the assignment added by Replace. The previous assignments are
            // then re-added in their original order. Any failure is swallowed.
            signature.RemoveAllAssignments();
            foreach (BaseAssignment assignment in previous)
                signature.AddAssignment(assignment);
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region ----- Set application -----

    /// <summary>
    /// Write the accepted columns into the mapping's single-lane projection
    /// and return how many columns were applied.  On failure the previous
    /// lanes are restored and the exception is rethrown.
    /// </summary>
    public static int Apply(
        ColumnMappingDataObject mapping,
        IReadOnlyList<OaxCheckedMappingColumn> accepted, OaxColumnMappingMode mode)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        ArgumentNullException.ThrowIfNull(accepted);

        // The previous lanes are kept so that a failure while building or assigning the new lane
        // can be rolled back before the exception is rethrown.
        List<List<ColumnMappingSettings>> priorLanes = mapping.ColumnLanes;
        try
        {
            List<ColumnMappingSettings> lane = BuildLane(accepted, mode);

            // Build the complete replacement lane first; the lane mutation
            // then carries the complete batch.
            mapping.ColumnLanes = lane.Count > 0
                ? new List<List<ColumnMappingSettings>> { lane }
                : new List<List<ColumnMappingSettings>>();

            // Read ColumnNames only once ColumnLanes hold the complete set.
            _ = mapping.ColumnNames;
            return lane.Count;
        }
        catch (Exception)
        {
            // Restore swallows its own errors, so the exception that reaches the caller is always
            // the original one.
            Restore(mapping, priorLanes);
            throw;
        }
    }

    /// <summary>
    /// The lane keeps the order of the accepted list. For each column only the setting of the
    /// current mode is rebuilt; the other comes from Stored and is null when Stored is null.
    /// </summary>
    private static List<ColumnMappingSettings> BuildLane(
        IReadOnlyList<OaxCheckedMappingColumn> accepted, OaxColumnMappingMode mode)
    {
        List<ColumnMappingSettings> lane = new List<ColumnMappingSettings>(accepted.Count);
        foreach (OaxCheckedMappingColumn checkedColumn in accepted)
        {
            ColumnMappingSettings settings = new ColumnMappingSettings(checkedColumn.Column)
            {
                // Filter and import settings are carried over from the stored
                // column unchanged; only the lane of the current mode is rebuilt.
                FilterSettings = checkedColumn.Stored?.FilterSettings,
                ImportMappingSettings = checkedColumn.Stored?.ImportMappingSettings,
                SortSettings = mode == OaxColumnMappingMode.Sort
                    ? ColumnMappingAggregates.BuildSort(checkedColumn.Sort)
                    : checkedColumn.Stored?.SortSettings,
                AggregateSettings = mode == OaxColumnMappingMode.Aggregation
                    ? ColumnMappingAggregates.Build(checkedColumn.AggregateSettingsType,
                                                    checkedColumn.Aggregate)
                    : checkedColumn.Stored?.AggregateSettings,
            };
            lane.Add(settings);
        }
        return lane;
    }

    private static void Restore(ColumnMappingDataObject mapping,
                                List<List<ColumnMappingSettings>>? previous)
    {
        try
        {
            mapping.ColumnLanes = previous;
            // ColumnNames is read only when there are lanes to derive it from; a null set of lanes
            // is assigned as is.
            if (previous != null)
                _ = mapping.ColumnNames;
        }
        catch (Exception)
        {
        }
    }

    #endregion
}

/// <summary>One ACCEPTED column for the (single-lane) projection.</summary>
internal sealed class OaxCheckedMappingColumn
{
    public int? Position { get; init; }            // null ⇒ add (append)
    public string Column { get; init; }
    public string? Sort { get; init; }
    public string? Aggregate { get; init; }
    public OaxAggregateFamily? Family { get; init; }
    public Type? AggregateSettingsType { get; init; }
    public ColumnMappingSettings? Stored { get; init; }
    public string? PreviousSort { get; init; }
    public string? PreviousAggregate { get; init; }

    /// <summary>
    /// A column with no Position is appended, and it always counts as Changed.
    /// </summary>
    public bool IsNew => Position == null;
    /// <summary>
    /// A null Sort counts as unchanged. The comparison is ordinal, so "Asc" and "asc" differ.
    /// </summary>
    public bool SortChanged => !IsNew && Sort != null
                            && !string.Equals(Sort, PreviousSort, StringComparison.Ordinal);
    public bool AggregateChanged => !IsNew && Aggregate != null
                                 && !string.Equals(Aggregate, PreviousAggregate,
                                                   StringComparison.Ordinal);
    public bool Changed => IsNew || SortChanged || AggregateChanged;
}
