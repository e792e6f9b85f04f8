using System;
using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// The outcome of a column-statistics read together with the columns it
/// delivered. <see cref="Delivered"/> carries the statistics that were read;
/// <see cref="Nothing"/> carries an outcome with no columns at all.
/// </summary>
public sealed record OaxColumnStatisticsResult(
    OaxColumnStatisticsOutcome Outcome,
    IReadOnlyList<OaxColumnStatistics> Columns)
{
    /// <summary>A read that delivered statistics; a missing list becomes
    /// an empty one.</summary>
    public static OaxColumnStatisticsResult Delivered(
        IReadOnlyList<OaxColumnStatistics> columns) =>
        new(OaxColumnStatisticsOutcome.Delivered,
            columns ?? (IReadOnlyList<OaxColumnStatistics>)Array.Empty<OaxColumnStatistics>());

    /// <summary>
    /// Builds a result with no columns whatever outcome is passed; Columns is always an empty list
    /// rather than null, so callers can enumerate it without checking the outcome first.
    /// </summary>
    public static OaxColumnStatisticsResult Nothing(OaxColumnStatisticsOutcome outcome) =>
        new(outcome,
            (IReadOnlyList<OaxColumnStatistics>)Array.Empty<OaxColumnStatistics>());
}
