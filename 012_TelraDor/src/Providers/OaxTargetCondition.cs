using ApplicationLogic.DataObjects.ColumnMappingSettings;

namespace TelraDor.Providers;

/// <summary>
/// One condition of a target. Lanes are ORed, the conditions inside one lane are ANDed - the same shape the
/// parameter dialog stores.
/// </summary>
internal sealed class OaxTargetCondition
{
    /// <summary>Conditions that share a lane are ANDed, lanes are ORed.</summary>
    public required int Lane { get; init; }

    /// <summary>
    /// Null for the column that is changed; otherwise the conditions of another column on this target,
    /// copied unchanged.
    /// </summary>
    public ColumnMappingSettings? Existing { get; init; }

    /// <summary>The actively changed condition of this target.</summary>
    public OaxCheckedCondition? Checked { get; init; }

    /// <summary>Optional 1-based place inside the lane.</summary>
    public int? Position { get; init; }
}
