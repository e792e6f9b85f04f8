using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;

namespace TelraDor.Providers;

/// <summary>
/// Writes one set of conditions, checked against the project before this is called, into the object the
/// parameter dialog edits. The settings are chosen from the column's data type rather than supplied by the
/// model.
/// </summary>
internal static class FilterAssignmentApply
{
    /// <summary>Returns the number of lanes that were written.</summary>
    public static int Apply(
        Project project,
        ColumnMappingDataObject mapping,
        IReadOnlyList<OaxCheckedCondition> accepted)
    {
        // Checked before the backup is taken, so a null argument throws without touching mapping.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(mapping);
        ArgumentNullException.ThrowIfNull(accepted);

        // ColumnLanes is replaced below; on a failure after that point the in-memory object would be left
        // holding the requested lanes while the file on disk still holds the old ones.
        var backup = mapping.ColumnLanes;
        try
        {
            var lanes = BuildLanes(project, accepted);
            mapping.ColumnLanes = lanes;

            // Evaluated before returning: if a setter is lazy, a failure here would otherwise surface
            // after this method had already said the conditions were written.
            _ = mapping.ColumnNames;

            return lanes.Count;
        }
        catch (Exception)
        {
            // The lanes are restored before the rethrow. A bare "throw" keeps the original
            // exception and its stack trace for the caller.
            Restore(mapping, backup);
            throw;
        }
    }

    /// <summary>Restores the lanes as they were. Must not mask the error that the caller is about to rethrow.</summary>
    private static void Restore(
        ColumnMappingDataObject mapping,
        List<List<ColumnMappingSettings>> previous)
    {
        try
        {
            // previous may be null. The lanes are set back to null in that case, and ColumnNames
            // is then not read.
            mapping.ColumnLanes = previous;
            if (previous != null)
            {
                _ = mapping.ColumnNames;
            }
        }
        catch (Exception)
        {
            // Best effort: the caller rethrows the original failure, which names the real cause.
        }
    }

    /// <summary>
    /// Writes the lanes of a target: the conditions of other columns are copied unchanged, the changed one
    /// is built from its checked condition. Returns the number of lanes that were written.
    /// </summary>
    public static int Apply(Project project, ColumnMappingDataObject mapping,
        IReadOnlyList<OaxTargetCondition> target)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(mapping);
        ArgumentNullException.ThrowIfNull(target);

        // The same backup-and-restore rule as the other overload. Everything that can throw runs
        // after the backup is taken.
        var backup = mapping.ColumnLanes;
        try
        {
            var lanes = BuildLanes(project, target);
            mapping.ColumnLanes = lanes;
            _ = mapping.ColumnNames;
            return lanes.Count;
        }
        catch (Exception)
        {
            Restore(mapping, backup);
            throw;
        }
    }

    /// <summary>
    /// Writes the lanes of a target: the conditions of other columns are copied unchanged, the changed one
    /// is built from its checked condition.
    /// </summary>
    private static List<List<ColumnMappingSettings>> BuildLanes(
        Project project, IReadOnlyList<OaxTargetCondition> target)
    {
        var lanes = new List<List<ColumnMappingSettings>>();
        // Lanes are ordered by lane number, and gaps collapse. For example, lanes 0, 2 and 5
        // become three lanes at indexes 0, 1 and 2. Inside a lane, input order is kept because
        // GroupBy preserves element order.
        foreach (var group in target.GroupBy(entry => entry.Lane).OrderBy(group => group.Key))
        {
            var lane = new List<ColumnMappingSettings>();
            foreach (var condition in group)
            {
                // The existing settings instance of another column is added as it is, not rebuilt.
                if (condition.Existing is not null)
                {
                    lane.Add(condition.Existing);
                    continue;
                }

                // The settings are the same shape the parameter dialog writes for a column of this type,
                // so a filter chosen here loads back into that editor unchanged.
                var settings = new ColumnMappingSettings(condition.Checked.Column)
                {
                    FilterSettings = BuildFilter(project, condition.Checked)
                };
                lane.Add(settings);
            }

            lanes.Add(lane);
        }

        return lanes;
    }

    /// <summary>The text the parameter dialog shows for these lanes, or <c>null</c> when it cannot be shown.</summary>
    public static string? Preview(Project project, ColumnMappingDataObject mapping,
        IReadOnlyList<OaxCheckedCondition> accepted)
    {
        return Preview(project, mapping, () => BuildLanes(project, accepted), accepted == null || accepted.Count == 0);
    }

    public static string? Preview(Project project, ColumnMappingDataObject mapping,
        IReadOnlyList<OaxTargetCondition> target)
    {
        return Preview(project, mapping, () => BuildLanes(project, target), target == null || target.Count == 0);
    }

    private static string? Preview(Project project, ColumnMappingDataObject mapping,
        Func<List<List<ColumnMappingSettings>>> build, bool empty)
    {
        if (project == null || mapping == null || empty)
        {
            return null;
        }

        try
        {
            // Built on a separate object with the same Reference, so reading the display text
            // never touches the lanes of mapping.
            var preview = new ColumnMappingDataObject(project, mapping.Reference)
            {
                ColumnLanes = build()
            };
            var text = preview.CriteriumDisplayString;
            // Whitespace-only text is reported as null, the same as text that cannot be shown.
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
        catch (Exception)
        {
            // Informational only: a lane shape the dialog cannot draw must not fail the whole call after
            // the lanes were already written.
            return null;
        }
    }

    private static List<List<ColumnMappingSettings>> BuildLanes(
        Project project, IReadOnlyList<OaxCheckedCondition> accepted)
    {
        var lanes = new List<List<ColumnMappingSettings>>();
        // The same grouping as the target overload: sorted by lane number, gaps collapsed, and
        // input order kept inside a lane.
        foreach (var group in accepted.GroupBy(condition => condition.Lane).OrderBy(group => group.Key))
        {
            var lane = new List<ColumnMappingSettings>();
            foreach (var condition in group)
            {
                var settings = new ColumnMappingSettings(condition.Column)
                {
                    FilterSettings = BuildFilter(project, condition)
                };
                lane.Add(settings);
            }
            lanes.Add(lane);
        }

        return lanes;
    }

    private static BaseFilterSettings BuildFilter(Project project, OaxCheckedCondition condition)
    {
        // BuildForType may already have set a reference assignment. A kept assignment overwrites
        // it, so KeepAssignmentOf wins.
        var settings = BuildForType(project, condition);
        // Only assigned when the condition keeps the assignment of existing settings.
        if (condition.KeepAssignmentOf?.Assignment is { } assignment)
        {
            settings.Assignment = assignment;
        }

        return settings;
    }

    private static BaseFilterSettings BuildForType(Project project, OaxCheckedCondition condition)
    {
        // Type names are matched exactly and case-sensitively. Guid is filtered as text. Time goes
        // through BuildDate because TimeFilterSettings is passed where a DateFilterSettings is
        // expected.
        return condition.ColumnDataType switch
        {
            "Text" or "Guid" => BuildText(project, condition),
            "WholeNumber" => BuildLong(project, condition),
            "RealNumber" => BuildDecimal(project, condition),
            "Date" => BuildDate(project, condition, new DateFilterSettings()),
            "Time" => BuildDate(project, condition, new TimeFilterSettings()),
            "Bool" => BuildBool(project, condition),
            _ => throw new OaxUnavailableException(
                $"A {condition.ColumnDataType} column cannot be filtered on this instance.",
                "Ask the user to set this condition in the parameter dialog.")
        };
    }

    private static BaseFilterSettings BuildText(Project project, OaxCheckedCondition condition)
    {
        // Null flags default to false, meaning case-insensitive and untrimmed.
        var settings = new TextFilterSettings
        {
            Criteria = Criterion<TextFilterSettings.FilterCriteria>(condition),
            CaseSensitive = condition.CaseSensitive ?? false,
            TrimText = condition.TrimText ?? false
        };

        // A reference leaves CompareValue and CompareLength at their defaults.
        if (condition.IsReference)
        {
            settings.Assignment = ReferenceFor(project, condition);
            return settings;
        }

        // The two comparison criteria take a number (the text length) rather than a string.
        if (condition.ValueKind == OaxFilterValueKind.Number)
        {
            // Convert.ToInt32 turns a null value into 0.
            settings.CompareLength = Convert.ToInt32(condition.Value);
            return settings;
        }

        // A non-string value is written as an empty string.
        settings.CompareValue = condition.Value as string ?? string.Empty;
        return settings;
    }

    private static BaseFilterSettings BuildLong(Project project, OaxCheckedCondition condition)
    {
        var settings = new LongFilterSettings
        {
            Criteria = Criterion<NumberFilterSettings.FilterCriteria>(condition)
        };

        if (condition.IsReference)
        {
            settings.Assignment = ReferenceFor(project, condition);
            return settings;
        }

        // A null value is written as 0.
        settings.CompareValue = condition.Value == null ? 0L : Convert.ToInt64(condition.Value);
        return settings;
    }

    private static BaseFilterSettings BuildDecimal(Project project, OaxCheckedCondition condition)
    {
        var settings = new DecimalFilterSettings
        {
            Criteria = Criterion<NumberFilterSettings.FilterCriteria>(condition)
        };

        if (condition.IsReference)
        {
            settings.Assignment = ReferenceFor(project, condition);
            return settings;
        }

        settings.CompareValue = condition.Value == null ? 0M : Convert.ToDecimal(condition.Value);
        return settings;
    }

    private static BaseFilterSettings BuildDate(
        Project project,
        OaxCheckedCondition condition,
        DateFilterSettings settings)
    {
        settings.Criteria = Criterion<DateFilterSettings.FilterCriteria>(condition);

        if (condition.IsReference)
        {
            settings.Assignment = ReferenceFor(project, condition);
            return settings;
        }

        if (condition.ValueKind == OaxFilterValueKind.Number)
        {
            settings.CompareNumber = Convert.ToInt32(condition.Value);
            return settings;
        }

        // A value that is not a DateTime leaves CompareValue at the default of the settings
        // object.
        if (condition.Value is DateTime moment)
        {
            settings.CompareValue = moment;
        }

        return settings;
    }

    private static BaseFilterSettings BuildBool(Project project, OaxCheckedCondition condition)
    {
        var settings = new BoolFilterSettings
        {
            Criteria = Criterion<BoolFilterSettings.FilterCriteria>(condition)
        };

        if (condition.IsReference)
        {
            settings.Assignment = ReferenceFor(project, condition);
            return settings;
        }

        // Only a boxed true gives true. Null, false and the string "true" all give false.
        settings.CompareValue = condition.Value is true;
        return settings;
    }

    /// <summary>Reads the criterion name of a dialog settings object, or <c>null</c> for an unknown settings type.</summary>
    public static string? CriteriaOf(BaseFilterSettings settings)
    {
        // A TimeFilterSettings matches the Date arm, because it is a DateFilterSettings.
        return settings switch
        {
            TextFilterSettings text => text.Criteria.ToString(),
            NumberFilterSettings number => number.Criteria.ToString(),
            DateFilterSettings date => date.Criteria.ToString(),
            BoolFilterSettings flag => flag.Criteria.ToString(),
            _ => null
        };
    }

    private static TCriteria Criterion<TCriteria>(OaxCheckedCondition condition) where TCriteria : struct, Enum
    {
        // Case-sensitive: "contains" does not parse where the enum has "Contains".
        if (Enum.TryParse<TCriteria>(condition.Criteria, ignoreCase: false, out var criterion))
        {
            return criterion;
        }

        // A criterion this instance does not have; the user sets it instead.
        throw new OaxUnavailableException(
            $"The criterion '{condition.Criteria}' is not one this instance can write.",
            "Ask the user to set this condition in the parameter dialog.");
    }

    /// <summary>
    /// A result column is referenced as a property reference; any other column stays a parameter reference.
    /// </summary>
    private static ReferenceAssignment ReferenceFor(Project project, OaxCheckedCondition condition)
    {
        // Only reached when IsReference is true, so TargetLocalId is not null here.
        AppNodeReference reference = condition.ToResult
            ? new PropertyReference(condition.TargetLocalId!, condition.TargetItem!)
            : new ParameterReference(condition.TargetLocalId!, condition.TargetItem!);

        return new ReferenceAssignment(reference, project);
    }
}
