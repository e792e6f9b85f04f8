/*
 * Every project edit runs one at a time behind the project gate: MutateProjectAsync hands the
 * caller's callback a bundle of delegates bound to this context, then clears the node id hashes so
 * later reads see the changed tree. Before a change, AskForApprovalAsync asks the auto-approve
 * bookkeeping in RunThrough for a verdict and falls back to a confirmation prompt; QuestionFor
 * turns the approval subject into the text the user reads. RunNodeAsync and
 * AskAndComputeColumnStatisticsAsync do their work on background tasks and wait only a bounded
 * time, reporting StillRunning when that time runs out. The app-source methods keep a per-session
 * budget of source stretches and group nodes whose signature is invalid into findings that can be
 * marked as reviewed.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Licensing;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using dorvitec.SylaNo.Hosting;

namespace TelraDor.Host;

/// <summary>The changing half of the context: edits, approvals, runs, statistics and app source.</summary>
public sealed partial class OaxMcpContext
{
    /// <summary>
    /// Set by ShowNode, together with _selectionFromTool, to the node it last selected.
    /// </summary>
    private BaseNodeHandler? _selectedNode;
    private bool _selectionFromTool;
    /// <summary>
    /// Read without a lock by RunNodeAsync, which refuses to start a second run while this task has
    /// not completed.
    /// </summary>
    private volatile Task? _runningTask;
    /// <summary>
    /// One source-reading budget per session id, with a null id stored as the empty string; every
    /// access locks this dictionary.
    /// </summary>
    private readonly Dictionary<string, SourceRead> _sourceReads = new(StringComparer.Ordinal);

    /// <summary>
    /// Budget for one session: the content hash it applies to, the number of new stretches still
    /// allowed, and the (file, offset) pairs already granted, which may be read again at no cost.
    /// </summary>
    private sealed class SourceRead(string hash, int left)
    {
        public string Hash { get; } = hash;
        public int Left { get; set; } = left;
        public HashSet<(string File, int Offset)> Taken { get; } = new();
    }

    // ----- edits -----

    public async Task<T> MutateProjectAsync<T>(Func<OaxProjectMutation, T> mutate, CancellationToken ct)
    {
        // The wait comes before the try, so a wait cancelled through ct never reaches Release and
        // the semaphore count stays correct.
        await _projectGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The callback reaches the project only through these delegates, and it calls them
            // while the gate is still held.
            var mutation = new OaxProjectMutation
            {
                Access = CreateAccess(),
                InsertAppNode = InsertAppNode,
                InsertBranch = InsertBranch,
                FindApp = FindInstalledApp,
                AfterParametersChanged = AfterParametersChanged,
                AfterNodeRenamed = node =>
                {
                    // A rename only raises a change notice for DisplayName and always reports
                    // success.
                    node.UpdateProperty(nameof(BaseNodeHandler.DisplayName));
                    return true;
                },
                MoveNode = MoveNode,
                CopyNode = CopyNode,
                ShowNode = ShowNode,
            };
            // The inner finally runs even when mutate throws, so edits that were only partly
            // applied are read again as well.
            try
            {
                return mutate(mutation);
            }
            finally
            {
                // The next access reads the tree anew, names and places included.
                IdHashes.InvalidateNodes();
            }
        }
        finally
        {
            // Released only after the hashes are cleared, so the next caller in the queue starts
            // from a fresh reading of the tree.
            _projectGate.Release();
        }
    }

    /// <summary>
    /// An index outside 0..Count-1 appends the node. Example: with 3 children, index 1 puts the
    /// node second, while index 3 or -1 makes it the last child.
    /// </summary>
    private static void Place(BaseNodeHandler node, BaseNodeHandler parent, int index)
    {
        if (index < 0 || index >= parent.Children.Count)
            parent.AddChild(node);
        else
            parent.AddChildAt(node, index);
    }

    /// <summary>
    /// The name is overridden only when the request gives one that is not blank; the node is
    /// placed, then registered, then updated.
    /// </summary>
    private AppNodeHandler InsertAppNode(OaxInsertAppNodeRequest request)
    {
        var node = AppNodeHandler.Create(request.App, _project);
        if (!string.IsNullOrWhiteSpace(request.DisplayName))
            node.DisplayName = request.DisplayName;
        Place(node, request.Parent, request.Index);
        node.RegisterNode();
        node.UpdateAll();
        return node;
    }

    /// <summary>
    /// Descriptions are handled in order, and each ParentIndex points at an earlier entry of
    /// created. Roots go under request.Parent at consecutive places from request.Index, so with
    /// Index 2 two roots land at 2 and 3; with a negative Index they are appended. Group nodes are
    /// not registered, and the parent is updated once at the end.
    /// </summary>
    private IReadOnlyList<BaseNodeHandler> InsertBranch(OaxInsertBranchRequest request)
    {
        var created = new List<BaseNodeHandler>();
        int rootIndex = request.Index;
        foreach (var described in request.Nodes)
        {
            BaseNodeHandler node;
            if (described.IsGroup)
            {
                node = new GroupNodeHandler(_project) { DisplayName = described.DisplayName ?? string.Empty };
            }
            else
            {
                var app = FindInstalledApp(described.GlobalId ?? string.Empty);
                // An app that is not installed ends the loop and returns what was built so far.
                // Stopping, rather than skipping, keeps created[i] the node of description i,
                // which the ParentIndex lookups depend on.
                if (app == null)
                    break;
                var appNode = AppNodeHandler.Create(app, _project);
                if (!string.IsNullOrWhiteSpace(described.DisplayName))
                    appNode.DisplayName = described.DisplayName;
                node = appNode;
            }

            if (described.ParentIndex < 0)
            {
                Place(node, request.Parent, rootIndex);
                if (rootIndex >= 0)
                    rootIndex++;
            }
            else
            {
                // A ParentIndex that is not smaller than the node's own position is out of range
                // for the list indexer and throws.
                created[described.ParentIndex].AddChild(node);
            }

            (node as AppNodeHandler)?.RegisterNode();
            created.Add(node);
        }

        request.Parent.UpdateAll();
        return created;
    }

    /// <summary>
    /// Returns false and logs a warning when the refresh throws, instead of passing the exception
    /// to the tool.
    /// </summary>
    private bool AfterParametersChanged(AppNodeHandler node)
    {
        try
        {
            // What the node and the nodes below it computed no longer matches its parameters.
            node.ClearResults();
            node.UpdateAll();
            return true;
        }
        catch (Exception exception)
        {
            _log.Warn("MCP: the node could not be refreshed after its parameters changed.", exception);
            return false;
        }
    }

    /// <summary>
    /// Inside, or a destination that has no parent, makes the node the last child of the
    /// destination. Otherwise it goes into the destination's parent: with the destination at index
    /// 2, Before inserts at 2 (shifting the destination to 3) and After inserts at 3.
    /// </summary>
    private static void PlaceRelative(BaseNodeHandler node, BaseNodeHandler destination, NodeMovePosition position)
    {
        if (position == NodeMovePosition.Inside || destination.ParentHandler == null)
        {
            destination.AddChild(node);
            return;
        }

        int index = destination.GetChildIndex();
        destination.ParentHandler.AddChildAt(node, position == NodeMovePosition.Before ? index : index + 1);
    }

    private void MoveNode(OaxMoveNodeRequest request)
    {
        // Removal comes first, so PlaceRelative reads the destination's index without the moved
        // node in the list. Example: moving the node at index 1 to After its sibling at index 3
        // finds that sibling at 2 and inserts at 3.
        request.Node.ParentHandler?.Children.Remove(request.Node);
        PlaceRelative(request.Node, request.Destination, request.Position);
        // At its new place the node's inputs are others, so what it computed is gone.
        (request.Node as ExecutableNodeHandler)?.ClearResults();
        // Reports the changed node structure to the project before the moved node is updated.
        _project.MarkNodeSetChanged();
        request.Node.UpdateAll();
    }

    private BaseNodeHandler? CopyNode(OaxCopyNodeRequest request)
    {
        // The clone is made with or without its subtree, as the request asks, and is placed like a
        // moved node.
        var copy = request.Node.Clone(request.IncludeSubtree, true, true);
        PlaceRelative(copy, request.Destination, request.Position);
        // The clone registers only itself; the app nodes below it get their new ids registered here.
        foreach (var below in Descendants(copy).OfType<AppNodeHandler>())
        {
            // Only app nodes whose LocalID is not yet in the project's AppNodes are registered, so
            // none is registered twice.
            if (!_project.AppNodes.ContainsKey(below.LocalID))
                below.RegisterNode();
        }

        _project.MarkNodeSetChanged();
        copy.UpdateAll();
        return copy;
    }

    /// <summary>
    /// Expands every ancestor so the node can be reached in the tree, and with IncludeSubtree also
    /// expands the node and everything below it. The selection is only recorded here, and the
    /// outcome always reports the node as brought into view and selected.
    /// </summary>
    private OaxShowNodeOutcome ShowNode(OaxShowNodeRequest request)
    {
        for (var parent = request.Node.ParentHandler; parent != null; parent = parent.ParentHandler)
            parent.Expanded = true;
        if (request.IncludeSubtree)
        {
            request.Node.Expanded = true;
            foreach (var below in Descendants(request.Node))
                below.Expanded = true;
        }

        _selectedNode = request.Node;
        _selectionFromTool = true;
        return new OaxShowNodeOutcome(true, true, request.IncludeSubtree);
    }

    /// <summary>
    /// Depth-first and pre-order, with a null Children treated as empty. Example: A with children B
    /// (which holds C) and D yields B, C, D.
    /// </summary>
    private static IEnumerable<BaseNodeHandler> Descendants(BaseNodeHandler node)
    {
        foreach (var child in node.Children ?? [])
        {
            yield return child;
            foreach (var below in Descendants(child))
                yield return below;
        }
    }

    // ----- approvals -----

    public async Task<OaxApprovalState> AskForApprovalAsync(string sessionId, OaxApprovalSubject subject,
        Func<OaxProjectAccess, BaseNodeHandler> resolveTarget, CancellationToken ct,
        Func<OaxProjectAccess, BaseNodeHandler>? resolveDestination = null)
    {
        // A resolver that is missing, or that returns null, gives an empty name; the names are
        // only used in the question text.
        var (target, destination) = await BuildFromProjectAsync(access =>
            (resolveTarget?.Invoke(access)?.DisplayName ?? string.Empty,
             resolveDestination?.Invoke(access)?.DisplayName ?? string.Empty), ct).ConfigureAwait(false);

        // Approve goes through without asking, and Ended throws before anything is done. Both
        // package verdicts ask the package question, and any other verdict falls through to an
        // ordinary confirmation.
        var decision = RunThrough.Decide(sessionId, subject.Kind, Levels);
        switch (decision.Verdict)
        {
            case OaxRunThroughVerdict.Approve:
                return OaxApprovalState.Approved;
            case OaxRunThroughVerdict.Ended:
                throw StoppedBy(decision.Reason);
            case OaxRunThroughVerdict.PackageUsedUp:
            case OaxRunThroughVerdict.AskPackageQuestion:
                var texts = Texts;
                // The first sentence of the package question: the package is used up, the client
                // closed it at a given step and size, or the user declined it.
                string state = decision.Verdict == OaxRunThroughVerdict.PackageUsedUp
                    ? texts.T_McpRunThroughPackageUsedUp
                    : decision.ClosedByClient
                        ? string.Format(texts.T2_McpRunThroughPackageClosed, decision.Step, decision.PackageSize)
                        : texts.T_McpRunThroughPackageDeclined;
                var answer = await ConfirmAsync(sessionId,
                    string.Format(texts.T3_McpRunThroughPackageQuestion, state, QuestionFor(subject, target, destination), decision.PackageSize), ct)
                    .ConfigureAwait(false);
                // A yes counts only if RunThrough still accepts the package for this generation
                // and kind, and otherwise reads as NotAsked. Any answer other than Approved or
                // Refused is passed on without touching the package.
                if (answer == OaxApprovalState.Approved)
                    return RunThrough.AcceptPackage(decision.Generation, subject.Kind, out _, out _) ? answer : OaxApprovalState.NotAsked;
                if (answer == OaxApprovalState.Refused)
                    RunThrough.DeclinePackage(decision.Generation);
                return answer;
        }

        // Reached by verdicts that the switch leaves out, which put this one step to the user.
        return await ConfirmAsync(sessionId, QuestionFor(subject, target, destination), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns NotAsked when no prompt is attached, without holding the call queue.
    /// </summary>
    private async Task<OaxApprovalState> ConfirmAsync(string sessionId, string message, CancellationToken ct)
    {
        var prompt = Prompt;
        if (prompt == null)
            return OaxApprovalState.NotAsked;

        McpPromptResult result;
        // Other calls wait while the user decides.
        using (CallQueue?.HoldForUserChoice())
            result = await prompt.AskForConfirmationAsync(sessionId, new McpConfirmationPrompt { Message = message }, ct).ConfigureAwait(false);

        // The line was given back while the question stood: no answer counts.
        if (OaxDataClasses.ServesUserContent(_policy) && !Pins.IsSessionUnlocked(sessionId))
            return OaxApprovalState.LineReleased;

        // Any outcome other than Answered or Declined is not taken as an answer.
        return result.Outcome switch
        {
            McpPromptOutcome.Answered => OaxApprovalState.Approved,
            McpPromptOutcome.Declined => OaxApprovalState.Refused,
            _ => OaxApprovalState.NotAsked,
        };
    }

    /// <summary>
    /// The localised information messages that hold every approval text used below.
    /// </summary>
    private static OAAppFrame.Handlers.LanguageHandler.C_AllText.C_AllMessages.C_Informations Texts =>
        ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations;

    /// <summary>The question the user reads for a subject, in the T_Mcp*Prompt texts.</summary>
    internal static string QuestionFor(OaxApprovalSubject s, string target, string destination)
    {
        // Builds each optional piece first, then picks a template by kind. A null SubnodesIncluded
        // leaves the subnode text empty, and an unknown or missing position reads as inside.
        // Assignments look like "Limit = 10, Mode", where a parameter without a value stands
        // alone.
        var t = Texts;
        string subnodes = s.SubnodesIncluded == false ? t.T_McpSubnodesExcluded : s.SubnodesIncluded == true ? t.T_McpSubnodesIncluded : string.Empty;
        string position = (s.NodePosition ?? string.Empty).ToLowerInvariant() switch
        {
            "before" => t.T_McpMovePositionBefore,
            "after" => t.T_McpMovePositionAfter,
            _ => t.T_McpMovePositionInside,
        };
        string dependencies = s.ExecuteRunsDependencies ? t.T_McpExecuteWithDependencies : string.Empty;
        string assignments = string.Join(", ", (s.Assignments ?? []).Select(a => a.Value == null ? a.Parameter : a.Parameter + " = " + a.Value));
        // "aggregate" is accepted as another spelling of "aggregation"; any other mode, including
        // none, reads as selection.
        string mode = (s.MappingMode ?? string.Empty).ToLowerInvariant() switch
        {
            "sort" => t.T_McpColumnMappingModeSort,
            "aggregation" or "aggregate" => t.T_McpColumnMappingModeAggregation,
            _ => t.T_McpColumnMappingModeSelection,
        };
        // Example: 2 changed values plus a reorder gives the formatted count, a space, then the
        // reorder text; the leftover spaces are trimmed when the SetColumnMapping text is built.
        string mappingChanges = (s.MappingValuesChanged > 0 ? string.Format(t.T1_McpSetColumnMappingValuesChanged, s.MappingValuesChanged) + " " : string.Empty)
            + (s.MappingReordered ? t.T1_McpSetColumnMappingReordered : string.Empty);
        string columns = s.ColumnNames is { Count: > 0 } ? string.Format(t.T1_McpReadStatisticsColumns, string.Join(", ", s.ColumnNames)) : string.Empty;
        // Where the subject reports affected nodes, the prompt variant that warns about lost
        // results is chosen.
        bool losing = s.AffectedNodeCount > 0;

        // ExecuteBranch chooses between three templates: discarding results, keeping results with
        // some nodes skipped, or a plain run. An unknown kind falls back to the bare target name.
        return s.Kind switch
        {
            OaxApprovalKind.InsertNode => string.Format(t.T_McpInsertNodePrompt, s.AppName, target),
            OaxApprovalKind.InsertBranch => string.Format(t.T_McpInsertBranchPrompt, s.BranchNodeCount, target),
            OaxApprovalKind.SetParameters => string.Format(losing ? t.T_McpSetParametersPrompt : t.T_McpSetParametersPromptNoResults,
                target, s.ParameterCount, s.AffectedNodeCount, assignments),
            OaxApprovalKind.SetFilter => string.Format(s.MappingSourceReplaced
                    ? (losing ? t.T_McpSetFilterReplacePrompt : t.T_McpSetFilterReplacePromptNoResults)
                    : (losing ? t.T_McpSetFilterPrompt : t.T_McpSetFilterPromptNoResults),
                target, s.ConditionCount, s.LaneCount, s.AffectedNodeCount,
                s.RowsDropped > 0 ? string.Format(t.T1_McpSetFilterRowsDropped, s.RowsDropped) : string.Empty),
            OaxApprovalKind.SetImportMapping => string.Format(losing ? t.T_McpSetImportMappingPrompt : t.T_McpSetImportMappingPromptNoResults,
                target, s.ImportColumnsChanged, s.ImportColumnCount, s.ImportColumnsRemoved, s.AffectedNodeCount,
                s.ImportSchemaChanged ? t.T_McpSetImportMappingSchema : string.Empty),
            OaxApprovalKind.SetColumnMapping => string.Format(s.MappingSourceReplaced
                    ? (losing ? t.T_McpSetColumnMappingReplacePrompt : t.T_McpSetColumnMappingReplacePromptNoResults)
                    : (losing ? t.T_McpSetColumnMappingModePrompt : t.T_McpSetColumnMappingModePromptNoResults),
                mode, target, s.MappingSourceReplaced ? s.ColumnCount : s.MappingColumnsAdded, s.MappingColumnsRemoved,
                s.AffectedNodeCount, (mappingChanges + " " + (string.IsNullOrEmpty(s.MappingParameterName) ? string.Empty
                    : string.Format(t.T1_McpSetColumnMappingStep, s.MappingParameterName))).Trim()),
            OaxApprovalKind.RenameNode => string.Format(t.T_McpRenameNodePrompt, s.NewName),
            OaxApprovalKind.MoveNode => string.Format(s.MoveDiscardsResults ? t.T_McpMoveNodePrompt : t.T_McpMoveNodePromptNoResults,
                subnodes, position, destination),
            OaxApprovalKind.CopyNode => string.Format(t.T_McpCopyNodePrompt, subnodes, position, destination),
            OaxApprovalKind.ShowNode => string.Format(s.ShowSubtree ? t.T_McpShowNodeSubtreePrompt : t.T_McpShowNodePrompt, target),
            OaxApprovalKind.ExecuteNode => string.Format(s.ExecuteNodesLosingResults > 0 ? t.T_McpExecuteNodePrompt : t.T_McpExecuteNodePromptNoResults,
                target, s.ExecuteNodesLosingResults, dependencies),
            OaxApprovalKind.ExecuteBranch => s.ExecuteDiscardsResults
                ? string.Format(t.T_McpExecuteBranchPrompt, target, s.ExecuteNodesToRun, dependencies)
                : s.ExecuteNodesSkipped > 0
                    ? string.Format(t.T_McpExecuteBranchPromptKeep, target, s.ExecuteNodesToRun, s.ExecuteNodesSkipped, dependencies)
                    : string.Format(t.T_McpExecuteBranchPromptPlain, target, s.ExecuteNodesToRun, dependencies),
            OaxApprovalKind.ReadColumnStatistics => s.StatisticsColumnsToCompute > 0
                ? string.Format(t.T_McpReadStatisticsPromptCompute, target, s.ResultName, s.ColumnCount, s.StatisticsColumnsToCompute,
                    s.StatisticsRowCountText, columns)
                : string.Format(t.T_McpReadStatisticsPrompt, target, s.ResultName, s.ColumnCount, columns),
            OaxApprovalKind.ReadAppSource => string.Format(t.T_McpReadAppSourcePrompt, target, s.SourceScriptCount, s.SourceLength),
            OaxApprovalKind.MarkCustomApp => string.Format(t.T_McpMarkCustomAppPrompt, s.AppName ?? target, s.MarkNodeCount),
            _ => target,
        };
    }

    // ----- run-through notices -----

    private static string Why(OaxRunThroughEndReason reason) => reason switch
    {
        OaxRunThroughEndReason.SwitchedOff => "the user switched it off",
        OaxRunThroughEndReason.LevelsChanged => "the user changed the release levels",
        OaxRunThroughEndReason.PackageQuestionUnanswered => "the package question went unanswered",
        OaxRunThroughEndReason.CouplingEnded => "the connection of the session that held it ended",
        OaxRunThroughEndReason.ReleaseWithdrawn => "the user withdrew the release",
        OaxRunThroughEndReason.ProjectChanged => "another project was opened",
        OaxRunThroughEndReason.SnapshotRestored => "the project was restored from its snapshot",
        OaxRunThroughEndReason.RunAborted => "a run was aborted",
        _ => "a run failed",
    };

    /// <summary>
    /// Carries the message and a second text telling the client what to do next; every reason Why
    /// does not list, RunFailed included, reads as "a run failed".
    /// </summary>
    private static OaxRunThroughStoppedException StoppedBy(OaxRunThroughEndReason reason) =>
        new("The auto-approve mode has ended - " + Why(reason) + ". Nothing of this call was done.",
            "Tell the user; from now on every step that needs an approval is put to them as a question of its own. Repeat the call if they still want it.");

    /// <summary>
    /// Null when RunThrough has no end notice for the session.
    /// </summary>
    public OaxRunThroughStoppedException? TakeRunThroughEndNotice(string sessionId) =>
        RunThrough.TryTakeNotice(sessionId, out var reason) ? StoppedBy(reason) : null;

    /// <summary>
    /// Only an end caused by an aborted or failed run produces this text; other reasons give null
    /// here.
    /// </summary>
    public string? TakeRunThroughRunEndNotice(string sessionId) =>
        RunThrough.TryTakeNotice(sessionId, reason => reason is OaxRunThroughEndReason.RunAborted or OaxRunThroughEndReason.RunFailed,
            out var why, out _)
            ? "The auto-approve mode has ended: " + Why(why) + "."
            : null;

    /// <summary>
    /// When the session is no longer in the mode, the pending end reason, if there is one, comes
    /// back through endNotice.
    /// </summary>
    public OaxRunThroughCloseResult CloseRunThroughPackage(string sessionId, out string? endNotice)
    {
        endNotice = null;
        var result = RunThrough.ClosePackage(sessionId);
        if (result == OaxRunThroughCloseResult.NotInMode && RunThrough.TryTakeNotice(sessionId, out var reason))
            endNotice = Why(reason);
        return result;
    }

    // ----- runs and statistics -----

    public async Task<OaxRunState> RunNodeAsync(OaxRunRequest request, CancellationToken ct)
    {
        // Only one run at a time in this context; a call made while a run is still going starts
        // nothing.
        if (_runningTask is { IsCompleted: false })
            return OaxRunState.NotStarted;
        var (node, missing) = await BuildFromProjectAsync(access =>
        {
            var target = request.ResolveTarget(access) as ExecutableNodeHandler;
            // The steps above it whose results it reads and that have none, top first.
            var above = new List<AppNodeHandler>();
            // Only ancestors are collected, and each one is inserted at the front, so the topmost
            // comes first. Example: R (not run) > A (executed) > B (not run) > target yields [R,
            // B].
            for (var parent = target?.ParentHandler; parent != null; parent = parent.ParentHandler)
            {
                if (parent is AppNodeHandler app && app.App != null && app.App.ExecutionStatus != BaseApp.Status.Executed)
                    above.Insert(0, app);
            }

            return (target, above);
        }, ct).ConfigureAwait(false);
        // Null when nothing resolves or the target cannot be executed.
        if (node == null)
            return OaxRunState.NotStarted;
        // Without RunDependencies, missing predecessors stop the call before any task is created.
        if (missing.Count > 0 && !request.RunDependencies)
            return OaxRunState.PredecessorsMissing;

        ExecuteAppTask task;
        if (request.Branch)
        {
            var branch = node.GetBranchExecuteTask();
            // With KeepResults, the branch run skips apps that are already executed.
            branch.SkipExecutedApps = request.KeepResults;
            task = branch;
        }
        else
        {
            task = node.GetExecuteTask();
        }

        // Predecessors run top first, on a pool thread. The first one that fails, is cancelled or
        // ends with status Failed stops the run, and the target is never started.
        var run = Task.Run(() =>
        {
            foreach (var predecessor in missing)
            {
                if (!RunTask(predecessor.GetExecuteTask(), predecessor) || predecessor.App.ExecutionStatus == BaseApp.Status.Failed)
                    return OaxRunState.PredecessorsFailed;
            }

            return RunTask(task, node) ? OaxRunState.Completed : OaxRunState.Aborted;
        });
        _runningTask = run;
        // Started is called only if the run has not already finished by this point.
        if (!run.IsCompleted)
            request.Started?.Invoke();
        // A negative WaitSeconds waits 0 s. If ct is cancelled, the delay finishes cancelled and
        // wins WhenAny, so the call reports StillRunning while the run goes on in the background.
        var delay = Task.Delay(TimeSpan.FromSeconds(Math.Max(0, request.WaitSeconds)), ct);
        if (await Task.WhenAny(run, delay).ConfigureAwait(false) != run)
            return OaxRunState.StillRunning;

        OaxRunState state;
        try
        {
            // An exception from the run is logged and counted as Aborted, and the node hashes are
            // cleared because results have changed.
            state = await run.ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _log.Warn("MCP: the run of '" + node.DisplayName + "' ended with an error.", exception);
            state = OaxRunState.Aborted;
        }
        finally
        {
            IdHashes.InvalidateNodes();
        }

        // A failed run, or a failed predecessor, ends the auto-approve mode for every session.
        if (state is OaxRunState.Aborted or OaxRunState.PredecessorsFailed)
            RunThrough.End(OaxRunThroughEndReason.RunFailed);
        return state;
    }

    /// <summary>Runs one execute task on this thread; false when it failed or was cancelled.</summary>
    private bool RunTask(ExecuteAppTask task, BaseNodeHandler node)
    {
        // The handlers are attached before Run, which finishes on this thread, so the flag is
        // final once Run returns.
        bool failed = false;
        task.Failed += (_, e) =>
        {
            failed = true;
            _log.Warn("MCP: the run of '" + node.DisplayName + "' failed.", e.Exception);
        };
        task.Canceled += (_, _) => failed = true;
        task.Run();
        return !failed;
    }

    public async Task<OaxStatisticsReadOutcome> AskAndComputeColumnStatisticsAsync(OaxStatisticsReadRequest request, CancellationToken ct)
    {
        // Keeps only requested columns that exist and have no stored statistics yet. With no table
        // found, the list is empty and the row count is 0.
        var (table, missing, rows) = await BuildFromProjectAsync(access =>
        {
            var found = TableOf(request.ResolveResult(access));
            var names = found == null ? new List<string>() : request.ColumnNames
                .Where(name => found.ColumnExists(name) && !_project.Database.HasColumnStatistics(found, name)).ToList();
            return (found, names, found?.GetRowCount() ?? 0);
        }, ct).ConfigureAwait(false);

        // The row count is formatted with group separators in the current culture, e.g. 1234567 as
        // "1,234,567" in English.
        var subject = new OaxApprovalSubject(OaxApprovalKind.ReadColumnStatistics, ResultName: request.ResultName,
            ColumnNames: request.ColumnNames, ColumnCount: request.ColumnNames.Count,
            StatisticsColumnsToCompute: missing.Count, StatisticsRowCountText: rows.ToString("N0"));
        var approval = await AskForApprovalAsync(request.SessionId, subject, request.ResolveTarget, ct).ConfigureAwait(false);
        // The approval is returned in every case, so the caller can tell a refusal apart from
        // having nothing to compute.
        if (approval != OaxApprovalState.Approved || table == null || missing.Count == 0)
            return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.None);

        // ct only keeps the task from starting if it is already cancelled; the loop itself does
        // not check it.
        var compute = Task.Run(() =>
        {
            foreach (var name in missing)
                _project.Database.GetColumnStatistics(table, name);
        }, ct);
        request.Started?.Invoke();
        // Waits at least 1 s. On timeout the statistics keep being computed in the background.
        var delay = Task.Delay(TimeSpan.FromSeconds(Math.Max(1, request.WaitSeconds)), ct);
        if (await Task.WhenAny(compute, delay).ConfigureAwait(false) != compute)
            return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.StillRunning);
        try
        {
            await compute.ConfigureAwait(false);
            return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.Completed);
        }
        catch (OperationCanceledException)
        {
            // Cancellation reads as Aborted; any other error is logged and reads as Failed.
            return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.Aborted);
        }
        catch (Exception exception)
        {
            _log.Warn("MCP: column statistics could not be computed.", exception);
            return new OaxStatisticsReadOutcome(approval, OaxStatisticsComputation.Failed);
        }
    }

    // ----- app source (developer mode with a vendor key) -----

    public OaxAppSourceState GetAppSourceState()
    {
        // Developer mode is required first; then both licence objects must be present and the
        // developer must hold a key.
        if (!_application.IsInDeveloperMode)
            return OaxAppSourceState.NotDeveloperMode;
        bool withKey = _application.TemplateLicenses != null && _application.ApplicationLicense != null
            && _application.IsDeveloperWithKey();
        return withKey ? OaxAppSourceState.Available : OaxAppSourceState.NoVendorKey;
    }

    public bool IsAppSourceOffered() => GetAppSourceState() == OaxAppSourceState.Available;

    /// <summary>
    /// False for a null app or one without vendor information, and whenever app source is not
    /// offered.
    /// </summary>
    public bool MayReadAppSource(BaseApp app) =>
        // The loaded vendor key's own apps and those of its predecessor keys, as the licence handler
        // grants editing and taking over.
        app?.VendorInfo != null && IsAppSourceOffered()
        && (_application.TemplateLicenses.HasEditRights(app, true) || _application.TemplateLicenses.HasTakeOverRights(app, true));

    /// <summary>
    /// Replaces any earlier read of the session, resetting its budget and its set of granted
    /// stretches.
    /// </summary>
    public void BeginAppSourceRead(string sessionId, string contentHash, int stretches)
    {
        lock (_sourceReads)
            _sourceReads[sessionId ?? string.Empty] = new SourceRead(contentHash, stretches);
    }

    /// <summary>
    /// False when the session has no read or the hash differs. A stretch already granted costs
    /// nothing; a new one uses up one unit. Example with 2: (a,0) leaves 1, (a,0) again still 1,
    /// (b,0) leaves 0, and (c,0) is refused.
    /// </summary>
    public bool TryTakeAppSourceStretch(string sessionId, string contentHash, string file, int offset)
    {
        lock (_sourceReads)
        {
            if (!_sourceReads.TryGetValue(sessionId ?? string.Empty, out var read)
                || !string.Equals(read.Hash, contentHash, StringComparison.Ordinal))
                return false;
            if (read.Taken.Contains((file, offset)))
                return true;
            if (read.Left <= 0)
                return false;
            read.Left--;
            read.Taken.Add((file, offset));
            return true;
        }
    }

    /// <summary>
    /// Nodes with an invalid signature are grouped by signature hash, and unsigned ones by app id
    /// and version, ordinally. Each finding takes its app and error code from the group's first
    /// node. Example: two nodes sharing hash H plus one unsigned node give two findings.
    /// </summary>
    public IReadOnlyList<OaxCustomAppFinding> FindCustomApps()
    {
        // One finding per signed content: the nodes whose app carries the same signature hash.
        return _project.AppNodes.Values
            .Where(node => node?.App != null && node.HasInvalidSignature)
            .GroupBy(node => node.SignatureHash ?? ("unsigned|" + node.App.GlobalID + "|" + node.App.VersionString), StringComparer.Ordinal)
            .Select(group => new OaxCustomAppFinding(group.First().App, group.ToList(), group.First().SignatureErrorCode,
                group.First().App.VendorInfo != null && !string.IsNullOrEmpty(group.First().SignatureHash)))
            .ToList();
    }

    /// <summary>
    /// Needs an invalid signature, a non-empty hash that the mark can be keyed by, and source the
    /// vendor key may read.
    /// </summary>
    public bool IsReviewableCustomApp(AppNodeHandler node) =>
        node?.App != null && node.HasInvalidSignature && !string.IsNullOrEmpty(node.SignatureHash) && MayReadAppSource(node.App);

    public void MarkCustomAppReviewed(AppNodeHandler node, string via)
    {
        // The tool has checked IsReviewableCustomApp and asked the user; the mark belongs to the signature.
        if (node?.App == null || string.IsNullOrEmpty(node.SignatureHash))
            return;
        // Records the hash, app id, version, OS user name, UTC time and channel, then updates the
        // node and the nodes below it.
        CustomAppReviews.Mark(new CustomAppReview(node.SignatureHash, node.App.GlobalID, node.App.VersionString,
            Environment.UserName, DateTime.UtcNow, via));
        node.UpdateAll();
    }
}
