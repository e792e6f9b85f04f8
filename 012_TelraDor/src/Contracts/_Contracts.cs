/*
 * Declares immutable positional records that carry column statistics, a note per data type, and
 * the outcome of moving a node; they hold values only.
 */
namespace TelraDor.Contracts;

/// <summary>
/// Record equality compares every positional field, including each nullable statistic.
/// </summary>
public sealed record OaxColumnStatisticsContract(
    string Name,
    string DataType,
    string State,
    int? RowCount,
    int? CountNull,
    int? CountDistinct,
    decimal? MinNumber,
    decimal? MaxNumber,
    decimal? SumNumber,
    decimal? AvgNumber,
    double? VariancePopulation,
    double? StdDevPopulation,
    double? VarianceSample,
    double? StdDevSample,
    string MinDate,
    string MaxDate,
    string MinTime,
    string MaxTime,
    int? MinTextLength,
    int? MaxTextLength,
    int? CountFalse,
    int? CountTrue);

public sealed record OaxColumnStatisticsTypeNoteContract(
    string DataType,
    string Meaning);

/// <summary>
/// Counts and Applied are stored as given, and nothing here checks that they agree.
/// </summary>
public sealed record OaxMovedNodeContract(
    OaxNodeId NodeId,
    string NodeType,
    string DisplayName,
    OaxNodeId DestinationId,
    string DestinationName,
    string Position,
    int ChildIndex,
    int MovedNodeCount,
    int ResultsDiscardedNodeCount,
    bool Applied,
    string Next);
