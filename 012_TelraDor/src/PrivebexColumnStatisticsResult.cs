using System;
using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// The outcome of a column-statistics read together with the columns it
/// delivered. <see cref="Delivered"/> carries the statistics that were read;
/// <see cref="Nothing"/> carries an outcome with no columns at all.
/// </summary>
public sealed record PrivebexColumnStatisticsResult(
    PrivebexColumnStatisticsOutcome Outcome,
    IReadOnlyList<PrivebexColumnStatistics> Columns)
{
    /// <summary>A read that delivered statistics; a missing list becomes
    /// an empty one.</summary>
    public static PrivebexColumnStatisticsResult Delivered(
        IReadOnlyList<PrivebexColumnStatistics> columns) =>
        new(PrivebexColumnStatisticsOutcome.Delivered,
            columns ?? (IReadOnlyList<PrivebexColumnStatistics>)Array.Empty<PrivebexColumnStatistics>());

    /// <summary>
    /// Builds a result with no columns whatever outcome is passed; Columns is always an empty list
    /// rather than null, so callers can enumerate it without checking the outcome first.
    /// </summary>
    public static PrivebexColumnStatisticsResult Nothing(PrivebexColumnStatisticsOutcome outcome) =>
        new(outcome,
            (IReadOnlyList<PrivebexColumnStatistics>)Array.Empty<PrivebexColumnStatistics>());
}
