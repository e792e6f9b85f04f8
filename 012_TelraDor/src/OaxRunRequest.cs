using System;
using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to run or resume a node of the open workflow.</summary>
/// <param name="ResolveTarget">Finds the node in the live project when the work runs.</param>
/// <param name="Branch">Runs every step down the node's subtree instead of only it.</param>
/// <param name="KeepResults">Resumes from the node's saved results instead of clearing.</param>
/// <param name="RunDependencies">Brings in the nodes whose results the run needs.</param>
/// <param name="Started">Notes that the longer wait has begun, for the progress messages
/// the wait announces.</param>
/// <param name="WaitSeconds">How many seconds the wait lasts, or <c>0</c> for none.</param>
/// <param name="HasFailedStep">Says whether a node has a failed step recorded; optional.</param>
public sealed record OaxRunRequest(
   Func<OaxProjectAccess, BaseNodeHandler> ResolveTarget,
   bool Branch,
   bool KeepResults,
   bool RunDependencies,
   Action Started,
   int WaitSeconds,
   Func<BaseNodeHandler, bool>? HasFailedStep = null);
