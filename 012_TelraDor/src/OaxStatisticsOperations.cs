using System;
using System.Collections.Generic;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to run scripted statistics against one project result.</summary>
/// <param name="SessionId">The workspace whose project the run reads and whose control
/// script it stages.</param>
/// <param name="ResolveTarget">Finds the node that generated the result.</param>
/// <param name="ResolveResult">Finds the result.</param>
/// <param name="ResultName">The name this call chose for the statistics session.</param>
/// <param name="ColumnNames">The statistics columns the scripts refer to.</param>
/// <param name="Started">Notes that the longer wait has begun, for the progress
/// messages the wait announces.</param>
/// <param name="WaitSeconds">How many seconds the wait allows in all; <c>0</c>
/// for none.</param>
public sealed record OaxStatisticsReadRequest(
   string SessionId,
   Func<OaxProjectAccess, BaseNodeHandler> ResolveTarget,
   Func<OaxProjectAccess, BaseResult> ResolveResult,
   string ResultName,
   IReadOnlyList<string> ColumnNames,
   Action Started,
   int WaitSeconds);

/// <summary>What a statistics read found once the run and the notifications are done.</summary>
/// <param name="Approval">The outcome of the unattended-execution approval, which decides
/// whether the control scripts run at all.</param>
/// <param name="Computation">The result notification the run itself produced.</param>
public sealed record OaxStatisticsReadOutcome(OaxApprovalState Approval,
   OaxStatisticsComputation Computation);
