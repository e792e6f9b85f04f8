/*
 * Declares plain data shapes: a per-parameter assignment summary, a holder of delegates that carry
 * out project edits, a read-only column descriptor, and a column statistics record.
 * OaxProjectMutation holds no logic of its own; each operation is whatever function its creator
 * supplies. OaxColumnStatistics is built either with computed figures or through one of its three
 * factory methods, which record a State and leave every figure empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using ApplicationLogic.Apps;
using ApplicationLogic.Tree;
namespace TelraDor
{
// ------------------------------
// OaxAnalyzeTable: PARAMETER ASSIGNMENT SUMMARY
// ------------------------------
public sealed record OaxAssignmentSummary(
	string Parameter,
	OaxAssignmentDisplay Kind,
	string? Value = null,
	int Count = 0,
	int AddedCount = 0,
	int RemovedCount = 0);

// ------------------------------
// OaxAnalyzeTable: PROJECT MUTATION OPERATIONS
// ------------------------------
public sealed class OaxProjectMutation
{
	public required OaxProjectAccess Access { get; init; }
	/// <summary>
	/// Every member is required, so an object initializer must supply all nine before the instance
	/// exists. InsertAppNode, FindApp and CopyNode may return null, so callers must handle that
	/// case.
	/// </summary>
	public required Func<OaxInsertAppNodeRequest, AppNodeHandler?> InsertAppNode { get; init; }
	public required Func<OaxInsertBranchRequest, IReadOnlyList<BaseNodeHandler>> InsertBranch { get; init; }
	public required Func<string, BaseApp?> FindApp { get; init; }
	/// <summary>
	/// Both After callbacks return a bool to their caller; what that result means is decided by the
	/// supplied function, not here.
	/// </summary>
	public required Func<AppNodeHandler, bool> AfterParametersChanged { get; init; }
	public required Func<BaseNodeHandler, bool> AfterNodeRenamed { get; init; }
	public required Action<OaxMoveNodeRequest> MoveNode { get; init; }
	public required Func<OaxCopyNodeRequest, BaseNodeHandler?> CopyNode { get; init; }
	public required Func<OaxShowNodeRequest, OaxShowNodeOutcome> ShowNode { get; init; }
}

// ------------------------------
// OaxAnalyzeTable: READ-ONLY COLUMN DESCRIPTOR
// ------------------------------
public readonly record struct OaxTableColumn(
	string Name,
	string DisplayName,
	string DataType);

// ------------------------------
// OaxAnalyzeTable: COLUMN SUMMARY
// ------------------------------
public sealed record OaxColumnStatistics
{
	public string Name { get; init; }
	public string DataType { get; init; }
	public OaxColumnStatisticsState State { get; init; }

	/// <summary>
	/// Every figure is nullable so that a record can carry a State without any of them. Counts are
	/// int, numeric aggregates are decimal, and the variance and deviation measures are double.
	/// </summary>
	public int? RowCount { get; init; }
	public int? CountNull { get; init; }
	public int? CountDistinct { get; init; }

	public decimal? MinNumber { get; init; }
	public decimal? MaxNumber { get; init; }
	public decimal? SumNumber { get; init; }
	public decimal? AvgNumber { get; init; }
	public double? VariancePopulation { get; init; }
	public double? StdDevPopulation { get; init; }
	public double? VarianceSample { get; init; }
	public double? StdDevSample { get; init; }

	public DateTime? MinDate { get; init; }
	public DateTime? MaxDate { get; init; }
	public TimeSpan? MinTime { get; init; }
	public TimeSpan? MaxTime { get; init; }
	public int? MinTextLength { get; init; }
	public int? MaxTextLength { get; init; }

	public int? CountFalse { get; init; }
	public int? CountTrue { get; init; }

	/// <summary>
	/// Each factory sets Name and State, and also DataType except in UnknownColumn. All figures are
	/// left null, so callers should check State before reading them.
	/// </summary>
	public static OaxColumnStatistics NotComputed(string name, string dataType)
	{
		return new OaxColumnStatistics { Name = name, DataType = dataType, State = OaxColumnStatisticsState.NotComputed };
	}

	public static OaxColumnStatistics Aborted(string name, string dataType)
	{
		return new OaxColumnStatistics { Name = name, DataType = dataType, State = OaxColumnStatisticsState.Aborted };
	}

	public static OaxColumnStatistics UnknownColumn(string name)
	{
		return new OaxColumnStatistics { Name = name, State = OaxColumnStatisticsState.UnknownColumn };
	}
}
}
