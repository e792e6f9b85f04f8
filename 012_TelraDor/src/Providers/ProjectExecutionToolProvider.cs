/*
 * Exposes one mutating tool that runs a single step or a whole branch of the open project, and
 * only after the user has approved that exact run. The handler validates its arguments first.
 * Then, in one build from the project, Check resolves the node, confirms the Execution release
 * level, and either derives the counts shown in the approval question or produces a refusal. A
 * refusal comes back either as a notStarted contract returned as the tool result, or as an
 * argument or unavailable exception carrying text and advice. After approval the run goes to the
 * context with a wait bound, and the answer is rebuilt from the project with a hint for the
 * resulting state.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Tree;
using TelraDor.Contracts;

namespace TelraDor.Providers
{
    /// <summary>
    /// Runs steps of the project. oax_execute_node asks the user for every
    /// single run.
    ///
    /// It offers, it does not reach for it. What a run costs is the user's
    /// time, not their data, so the asking is what it is in place for - what
    /// it would spend is laid out in oax_get_execution_preview, which says
    /// the same figures and touches nothing.
    /// </summary>
    public sealed class ProjectExecutionToolProvider : IOaxSubToolProvider
    {
        /// <summary>
        /// Caps the length of the 'nodeId' argument. The same constant feeds both the schema's
        /// maxLength and the GetString limit in the handler, so the advertised limit and the
        /// enforced one stay equal.
        /// </summary>
        private const int MaxIdLength = 200;

        /// <summary>
        /// What the client may do with the two lists of a blocked step.
        /// </summary>
        private const string BlockedHereHint =
            "This step cannot run as it stands, so nothing was started and the " +
            "user was NOT asked - there was nothing to decide. Two lists say why. " +
            "'needsUser' names the kinds of parameter only they can fill, in the " +
            "parameter dialog of that step; where it names this step, stop and ask " +
            "them, and do not call again until they say it is done. 'canFill' names " +
            "parameters YOU may set: offer that, and once they agree write them with " +
            "oax_set_parameters and run again. THOSE NAMES ARE THE APP'S OWN, NOT " +
            "WHAT THE USER READS - their dialog shows a label instead, so naming one " +
            "to them as it stands here sends them looking for a word that is nowhere " +
            "on their screen. Read the step with oax_get_project_node first: it " +
            "carries the label beside the name, and it also says what the parameter " +
            "is and what it expects - which is what keeps an offer from turning into " +
            "a guess. Where the step is in BOTH lists, filling your half does not " +
            "make it run - so put both in ONE sentence: what you can set, and what " +
            "only they can clear. They decide once, and what you set is one thing " +
            "less to do at the dialog they have to open anyway. Never invent a " +
            "value: 'canFill' says which parameter is blocking, never what belongs in " +
            "it - where you do not know, say the parameter is missing and ask what it " +
            "should be.";

        /// <summary>
        /// Hint attached to a notStarted verdict when the requested step is itself in order but an
        /// upstream step without results is blocked. CheckCanRun hands that upstream step to the
        /// outcome builder, so the lists name it rather than the step asked for.
        /// </summary>
        private const string BlockedChainHint =
            "The step you named is in order, but it needs results from a step " +
            "further up that cannot run itself - so nothing was started and the " +
            "user was not asked. The lists name that other step, not yours: " +
            "'needsUser' where only they can fill it, 'canFill' where you may - and " +
            "those names are the app's own, not the labels the user reads, so look " +
            "the step up with oax_get_project_node before you name one to them. " +
            "Say which step is actually in the way; reporting the one you called " +
            "would send them looking in the wrong place.";

        /// <summary>
        /// Hint returned with a 'stillRunning' answer, the only outcome built without reading the
        /// project tree. It steers the client to the activity tool rather than a second execute
        /// call, which would be turned away as busy and would report no progress.
        /// </summary>
        private const string StillRunningHint =
            "The run is still going and this call has returned so that you can say " +
            "something to the user. THIS answer counts nothing: what the run has " +
            "done so far is a moving target, and it is read where it moves. " +
            "CALL oax_get_instance_activity NOW, before you write to them: it " +
            "answers while the instance is busy and tells you whether a node " +
            "execution is still under way, how many steps are left, how long the " +
            "step being computed has been going, and how long ago the run and the " +
            "progress window last stirred. One call turns 'it is running' into " +
            "something they can act on, and it is the difference between waiting " +
            "for them and telling them what you see.\n" +
            "\n" +
            "How to go on depends on your client, so decide honestly which you are. " +
            "IF YOU CAN CALL TOOLS AGAIN WITHOUT A NEW MESSAGE FROM THE USER, wait " +
            "for the run yourself: call oax_get_instance_activity with 'waitSeconds' " +
            "- it answers the moment the run ends - and call it again after every " +
            "answer that is not 'none'; tell them you are watching it. IF YOU " +
            "CANNOT, because between two messages you do not run, tell them it will " +
            "take a while and ASK THEM TO SAY WHEN THE PROGRESS WINDOW IS GONE - " +
            "'I will check back' would then be a promise that is never kept. When " +
            "they say so, call oax_get_instance_activity. Either way, once it " +
            "answers 'none', read the state off the tree: oax_get_project_tree with " +
            "select 'failed', with select 'aborted' and with select 'notExecuted' - " +
            "THREE states, not two. The middle one is the step the user stopped, and " +
            "it is the only one that may hold a half result, so do not leave it out " +
            "of the pair. Do NOT call oax_execute_node again for this node: while a " +
            "run is under way it is refused as 'busy' straight away, so the user is " +
            "not asked a second time - but you learn nothing either, and the refusal " +
            "alone cannot tell you how far the run has got.";

        /// <summary>
        /// Takes the context through which every project read, approval question and run goes;
        /// apart from it the provider holds only constants and a static list.
        /// </summary>
        public ProjectExecutionToolProvider(IOaxMcpContext context)
        {
            // A null context is rejected here, so no handler has to guard against it later.
            _context = context ?? throw new System.ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        private readonly IOaxMcpContext _context;

        /// <summary>
        /// Classifies every tool this provider yields as project execution.
        /// </summary>
        public OaxDataClass DataClass => OaxDataClass.ProjectExecution;

        /// <summary>
        /// Yields exactly one tool definition. The iterator body runs lazily, so the schema text is
        /// parsed again each time the sequence is enumerated.
        /// </summary>
        public IEnumerable<OaxToolDefinition> GetTools()
        {
            // IsMutating is set because an approved run changes which steps hold results. The
            // description, the schema and the handler's argument checks state the same rules, for
            // example that 'mode' has no default and that 'keepResults' is refused outside a
            // branch run.
            yield return new OaxToolDefinition
            {
                Name = "oax_execute_node",
                Title = "Run one step of the project, or a step and everything below it",
                Description =
                    "Runs a step of the open project. THE USER IS ASKED EVERY TIME - " +
                    "or agrees beforehand, as one step of a package in the auto-approve " +
                    "mode they switch on themselves - and their answer is what starts " +
                    "it: no run happens without their consent.\n" +
                    "\n" +
                    "OFFER IT, DO NOT REACH FOR IT. What a run costs is the user's TIME " +
                    "- on a large branch half an hour - and their instance is occupied " +
                    "while it goes on. It is not about losing data: results in " +
                    "openAnalyzerX are recomputable and do not survive closing the " +
                    "project anyway. Call it when they asked for a run, or after you " +
                    "offered one and they said yes. Read oax_get_execution_preview " +
                    "first where you are unsure what it would cost - it counts the same " +
                    "figures without starting anything.\n" +
                    "\n" +
                    "'mode' decides how far it reaches and has no default, because the " +
                    "default would be the decision itself. 'node' runs that one step: " +
                    "everything below it loses its results and NOTHING recomputes them, " +
                    "which is the expensive half of this tool. 'branch' runs the step " +
                    "and everything under it.\n" +
                    "\n" +
                    "THE PROJECT ROOT AND A GROUP HAVE NO SINGLE RUN. They have no step " +
                    "of their own, so the application offers them only 'execute " +
                    "branch' - 'node' is refused there rather than quietly turned into " +
                    "a branch run, which would be the expensive operation under the " +
                    "cheaper name. Use 'branch', which at the root is the way to run a " +
                    "whole project.\n" +
                    "\n" +
                    "'keepResults' belongs to a branch run and is required as soon as " +
                    "the branch holds any: true skips the steps that already have a " +
                    "result, false computes every one of them again. The application " +
                    "asks the user this in a dialog; here it is answered in the call, " +
                    "and the question they get to see says which of the two you chose.\n" +
                    "\n" +
                    "'runDependencies' is the one thing they agree to blind. A step " +
                    "whose reference points at another step that has no results " +
                    "cannot run, and the application then offers to run those first - " +
                    "naming them on screen, which a call answered beforehand cannot. " +
                    "It defaults to false, and then such a run comes back as " +
                    "'predecessorsMissing' with nothing changed: report that and let " +
                    "the user decide whether the predecessors may run too. THAT REFUSAL " +
                    "ALSO TELLS YOU WHETHER TRUE WOULD HELP - it says so when the chain " +
                    "is in order, and where a step in it is blocked in its own right " +
                    "you get 'notStarted' naming that step instead. So you never have " +
                    "to ask the user for permission only to run into a stop " +
                    "afterwards. And when predecessors DID run, the answer lists them " +
                    "in 'predecessorsRun': tell the user, because their question could " +
                    "not name them.\n" +
                    "\n" +
                    "WHAT THE ANSWER SAYS, AND WHAT IT NEVER SAYS. 'outcome' is " +
                    "'completed', 'aborted', 'stillRunning' or 'notStarted' - not " +
                    "success or failure. A run in which a step failed has still run, " +
                    "and the counts say how far it got. WHY a step failed is never in " +
                    "here: those messages are built out of the data the step was " +
                    "reading and stay in the instance. Report WHICH step ('frontline') " +
                    "and ask the user to open its error result - never guess at a " +
                    "cause, and never say the run 'worked' because no exception " +
                    "reached you.\n" +
                    "\n" +
                    "'stillRunning' IS THE NORMAL CASE for anything large, not a fault. " +
                    "The call waits as long as 'waitSeconds' says and then returns so " +
                    "that you can say something; the run carries on. Then, if you can " +
                    "call tools again without a new message from the user, wait for it " +
                    "yourself: oax_get_instance_activity takes the same 'waitSeconds' " +
                    "and answers the moment the run ends. If you cannot - between two " +
                    "messages you do not run - ask the user to say when the progress " +
                    "window is gone instead of promising to check back. Either way, " +
                    "once oax_get_instance_activity answers 'none', read the result off " +
                    "the tree: oax_get_project_tree with select 'failed', with " +
                    "'aborted' and with 'notExecuted' - three states, and the middle " +
                    "one is the step they stopped, which no other filter shows. Do NOT " +
                    "call this tool again meanwhile: while a run is under way it is " +
                    "refused as 'busy' straight away, so the user is spared a second " +
                    "question - but you learn nothing from it either.\n" +
                    "\n" +
                    "A CALL THAT ENDS WITHOUT AN ANSWER SAYS NOTHING ABOUT THE RUN. If " +
                    "your client cuts this call short, or the user interrupts it, the " +
                    "run was started the moment they approved it and carries on in " +
                    "their instance - and how your client reports that interruption to " +
                    "you is its business, not this tool's, so it may well read like a " +
                    "refusal. Call oax_get_instance_activity before you tell them " +
                    "nothing happened. Reporting 'I did not start anything' leaves them " +
                    "with an instance that is occupied for the next half hour and no " +
                    "idea why every later call is 'busy'.\n" +
                    "\n" +
                    "'aborted' means the user pressed stop, which is a decision and not " +
                    "a fault. 'abortedAt' names the step that was working at that " +
                    "moment - counted and named apart from the rest because the " +
                    "application keeps it apart too, with a mark of its own in the " +
                    "tree. WHAT IT LEFT BEHIND IS UP TO THE APP: a partial table, a " +
                    "file closed where it stood, or nothing. Name that step and let the " +
                    "user look; do not describe what is in it, and above all do not " +
                    "assume it is empty - a stopped step often holds something that " +
                    "looks finished. Never pass such a result on as a result.\n" +
                    "\n" +
                    "'needsUser' names steps waiting on a parameter no client can set - " +
                    "a password, a path, something the app's author marked " +
                    "confidential. Those steps stop every run until the user fills " +
                    "them in their parameter dialog, so read that list before you " +
                    "offer to try again.",
                InputSchema = Schema($@"{{
  ""type"": ""object"",
  ""properties"": {{
    ""nodeId"": {{ ""type"": ""string"", ""maxLength"": {MaxIdLength},
                ""description"": ""The step to run, as oax_get_project_tree or oax_get_selected_node names it."" }},
    ""mode"": {{ ""type"": ""string"", ""enum"": [""node"", ""branch""],
              ""description"": ""'node' runs this step alone and leaves everything below it without results; 'branch' runs it and everything below it. No default - say which you mean. At the project root and at a group only 'branch' exists."" }},
    ""keepResults"": {{ ""type"": ""boolean"",
                     ""description"": ""Branch run only, and required as soon as the branch holds results: true skips the steps that already have one, false computes them all again."" }},
    ""runDependencies"": {{ ""type"": ""boolean"",
                         ""description"": ""Whether steps outside this branch that a reference needs may run first. Default false, because the user agrees to this one without seeing which steps they are."" }},
    ""waitSeconds"": {{ ""type"": ""integer"", ""minimum"": 1, ""maximum"": 240, ""default"": 60,
                                         ""description"": ""How long this call waits for the run to end before it answers 'stillRunning'. A run that ends sooner is answered at once; the run itself goes on either way. Choose it below the time your client allows for one tool call."" }}
  }},
  ""required"": [""nodeId"", ""mode""],
  ""additionalProperties"": false
}}"),
                IsMutating = true,
                Handler = ExecuteNodeAsync
            };
        }

        /// <summary>
        /// Carries the call through a fixed order: validate the arguments, check the node against
        /// the tree, ask the user, run, then read the outcome back from the tree. Anything refused
        /// before the question is returned or thrown without the user ever seeing a dialog. The
        /// node is resolved again by id inside each project access rather than carried over from
        /// the check.
        /// </summary>
        private async Task<object> ExecuteNodeAsync(OaxToolArguments args, CancellationToken ct)
        {
            // Required and limited to MaxIdLength characters. The null-forgiving operator assumes
            // GetString does not hand back null for a required argument.
            var nodeId = args.GetString("nodeId", MaxIdLength, required: true)!;
            // Accepts only the values listed in Modes. Whatever comes back for an absent argument
            // is caught by the empty check below instead of being defaulted.
            var mode = args.GetEnumValue("mode", Modes);
            if (string.IsNullOrEmpty(mode))
            {
                // No default on purpose: which of the two this is is the whole
                // decision, and inventing one would be making it for the user.
                throw new OaxArgumentException(
                    "Argument 'mode' is required: 'node' runs this step alone " +
                    "and leaves everything below it without results, 'branch' " +
                    "runs it and everything below it. There is no default, " +
                    "because choosing one for you would be making the decision.");
            }

            // Anything other than 'branch' is treated as a single-step run from here on.
            var branch = string.Equals(mode, "branch", System.StringComparison.Ordinal);

            // Kept nullable, because null means the client gave no answer. That matters twice: a
            // single-step run refuses any value, and a branch that already holds results refuses
            // the absence.
            var keepResultsArg = args.GetOptionalBool("keepResults");
            // Used only as true or false. False refuses a run whose predecessors lack results;
            // true lets those predecessors run first.
            var runDependencies = args.GetBool("runDependencies");
            // Falls back to OaxWaitSeconds.Default and is bounded between 1 and
            // OaxWaitSeconds.Maximum. It only limits how long this call waits before answering
            // 'stillRunning', never how long the run itself lasts.
            var waitSeconds = args.GetInt("waitSeconds", OaxWaitSeconds.Default, 1, OaxWaitSeconds.Maximum);
            // Checked before the project is touched, so a misplaced 'keepResults' costs no tree
            // build.
            if (!branch && keepResultsArg != null)
            {
                // Not a decision the user made and not something this mode
                // could honour - refused rather than quietly ignored.
                throw new OaxArgumentException(
                    "'keepResults' belongs to a branch run. A single step has no " +
                    "results below it to keep - it discards them all and " +
                    "recomputes only itself. Send 'mode': 'branch' if that is " +
                    "what you meant.");
            }

            // The count and the refusal come out of the same build.
            var selected = await _context.BuildFromProjectAsync(access =>
                    Check(access, nodeId, mode, branch, keepResultsArg, runDependencies), ct)
                .ConfigureAwait(false);
            var verdict = selected;
            // A notStarted refusal is returned as an ordinary tool result, with its outcome
            // contract already built inside Check. Errors the client must correct are thrown from
            // Check instead, and they leave this method through the awaited build.
            if (verdict.Refusal is not null)
            {
                // A refusal the client can act on, delivered as the tool result.
                return verdict.Refusal;
            }

            // PauseTimeout stops the client's clock while a person decides inside
            // this call. The pause is released when the call ends either way.
            OaxRunState state;
            // The pause covers only the question and the run. When there is no PauseTimeout
            // delegate the expression is null, which a using statement accepts and simply does not
            // dispose.
            using (args.PauseTimeout?.Invoke())
            {
                // The question carries the counts from the verdict, so the user approves the
                // figures Check derived. For a single-step run NodesSkipped is 0; for a branch run
                // NodesLosingResults is 0. The node is passed as a resolver, so it is looked up
                // inside the context's own access to the project.
                var approval = await _context.AskForApprovalAsync(
                    args.SessionId,
                    new OaxApprovalSubject(
                        branch ? OaxApprovalKind.ExecuteBranch : OaxApprovalKind.ExecuteNode,
                        ExecuteNodesToRun: verdict.NodesToRun,
                        ExecuteNodesLosingResults: verdict.NodesLosingResults,
                        ExecuteNodesSkipped: verdict.NodesSkipped,
                        ExecuteDiscardsResults: verdict.DiscardsResults,
                        ExecuteRunsDependencies: runDependencies),
                    access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                    ct).ConfigureAwait(false);
                // Any answer but Approved throws here, so RunNodeAsync is reached only after
                // consent.
                RefuseUnlessApproved(approval);

                // keepResultsArg ?? false turns an unanswered keepResults into a full recompute.
                // That is only reachable for a single-step run or for a branch with no results,
                // where Check did not demand an answer. ReleaseCallSlot, waitSeconds and
                // HasFailedStep are passed through untouched for the context to use during the
                // run.
                state = await _context.RunNodeAsync(new OaxRunRequest(
                    access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                    branch,
                    keepResultsArg ?? false,
                    runDependencies,
                    args.ReleaseCallSlot,
                    waitSeconds,
                    OaxProjectTreeBuilder.HasFailedStep), ct).ConfigureAwait(false);
            }

            // Both predecessor states become exceptions before any outcome is built, because in
            // neither did the requested step run. Every other state falls through.
            RefuseWhereNothingRan(state, runDependencies);

            // Returned without reading the tree. Every count is null or false, and only the short
            // id, the mode and the hint are filled.
            if (state == OaxRunState.StillRunning)
            {
                // Still running - the one answer that says nothing about what the
                // run produced, because there is nothing yet to count.
                return new OaxExecutionResultContract(
                    verdict.ShortId, mode, "stillRunning", null, null, null, null,
                    null, false, null, false, null, false, null, false, null, false,
                    StillRunningHint);
            }

            // Aborted and NotStarted get their own outcome. Every other state that reaches this
            // point is reported as 'completed', since StillRunning and the two predecessor states
            // have already left the method.
            var outcome = state switch
            {
                OaxRunState.Aborted => "aborted",
                OaxRunState.NotStarted => "notStarted",
                _ => "completed"
            };

            // The answer is built from a fresh project access after the run, so its counts reflect
            // the tree as the run left it. verdict.PredecessorIds, filled only when
            // runDependencies let missing predecessors go first, is handed to the builder along
            // with the hint for the state. The null argument names no blocked steps.
            return await _context.BuildFromProjectAsync(access =>
                OaxProjectTreeBuilder.BuildExecutionOutcome(
                    access, nodeId, mode, outcome, HintFor(state),
                    null, verdict.PredecessorIds), ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Every check that can be answered from the tree, in the order the
        /// answer demands: a step that will not run refuses before anyone is
        /// asked about two figures it never produces, and the user is asked only
        /// about a run that actually exists.
        /// </summary>
        private static RunVerdict Check(
            OaxProjectAccess access,
            string nodeId,
            string mode,
            bool branch,
            bool? keepResults,
            bool runDependencies)
        {
            // Resolves the id within this access; what an unknown id does is decided by
            // ResolveNodeHandler.
            var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
            // Only an ExecutableNodeHandler can run. Parameters and results are rejected with an
            // argument error, which the client must correct before calling again.
            if (node is not ExecutableNodeHandler executable)
            {
                throw new OaxArgumentException(
                    "This node is not something that runs - a parameter or a " +
                    "result cannot be executed. Pick a node whose nodeType is " +
                    "'app', 'switch', 'group' or 'root'.");
            }

            // Passes only when every bit of Execution is present in Levels, whatever other release
            // levels are set alongside it.
            if ((access.Levels & OaxReleaseLevel.Execution) != OaxReleaseLevel.Execution)
            {
                throw new OaxUnavailableException(
                    "The user has not released running anything in this project.",
                    "Ask them to switch on \"Ausführen\" under \"adjust release " +
                    "levels\" in the AI release menu of openAnalyzerX, and tell " +
                    "them what you would run and what for. It is not part of the " +
                    "release itself, is off by default, and is switched off again " +
                    "whenever the release is withdrawn or another project is " +
                    "opened. Switching it on starts nothing: every single run is " +
                    "still put to them as a question.");
            }

            // One preview object supplies the counts for both modes. Which of them reach the
            // approval depends on mode and keepResults below.
            var preview = executable.GetExecutionPreview();
            // At the root or at a group the preview marks a single run as really a branch run. A
            // 'node' request there is refused rather than quietly run as the costlier branch.
            if (!branch && preview.SingleRunIsBranchRun)
            {
                throw new OaxArgumentException(
                    "THERE IS NO SINGLE RUN AT THIS NODE. The project root and " +
                    "a group have no step of their own, so the application " +
                    "offers them only 'execute branch' - it is not in the " +
                    "user's menu. Call again with 'mode': 'branch', and answer " +
                    "'keepResults' with it.");
            }

            // Computed only for a branch run. The && skips the tree walk for a single step, where
            // the value is always false.
            var branchHasExecutedApps = branch && executable.HasBranchExecutedAppsWithResults();
            // The requirement is conditional: a branch with no existing results runs the same
            // either way, so keepResults may stay null there.
            if (branchHasExecutedApps && keepResults is null)
            {
                throw new OaxArgumentException(
                    "'keepResults' is required for this branch: it already " +
                    "holds results. Send true to skip the steps that have one, " +
                    "false to compute them all again. " +
                    "oax_get_execution_preview prices both - 'branchRun' " +
                    "carries the two figures side by side.");
            }

            // The blockage checks come after the argument checks, so a malformed call is corrected
            // before the client hears about parameters. predecessorIds is set only on the path
            // where missing predecessors may run first.
            var refusal = CheckCanRun(access, node, nodeId, mode, runDependencies,
                out var predecessorIds);
            if (refusal is not null)
            {
                return refusal;
            }

            // The short id of the resolved node, echoed in every answer of this run. A refusal
            // carries the default id instead, because its contract is already built.
            var shortId = OaxProjectTreeBuilder.ShortIdOf(access.Ids, node);
            // Single-step figures: the steps that run, plus the steps below that lose their
            // results. Nothing is skipped, and DiscardsResults stays false for this mode.
            if (!branch)
            {
                return new RunVerdict(
                    shortId,
                    preview.SingleRunNodesToRun,
                    preview.SingleRunNodesLeftWithoutResults,
                    0,
                    false,
                    PredecessorIds: predecessorIds);
            }

            // keepResults is non-null whenever the branch holds results. Null is possible only
            // when there is nothing to keep, so treating it as false changes nothing.
            var keep = keepResults ?? false;
            // Example: in a branch where some steps hold results and keepResults is false, the
            // verdict carries BranchNodesToRun, 0 skipped and DiscardsResults true. With true it
            // carries the keeping count, BranchNodesSkipped, and DiscardsResults false.
            return new RunVerdict(
                shortId,
                keep ? preview.BranchNodesToRunKeepingResults : preview.BranchNodesToRun,
                0,
                keep ? preview.BranchNodesSkipped : 0,
                !keep && branchHasExecutedApps,
                PredecessorIds: predecessorIds);
        }

        /// <summary>
        /// Has three outcomes. It returns a verdict wrapping a ready notStarted contract when the
        /// run cannot start, returns null when it can, and throws when only the runDependencies
        /// argument stands in the way.
        /// </summary>
        private static RunVerdict? CheckCanRun(
            OaxProjectAccess access,
            BaseNodeHandler node,
            string nodeId,
            string mode,
            bool runDependencies,
            out List<string>? predecessorIds)
        {
            // Cleared first, so every early return leaves the out parameter null; only the final
            // path fills it.
            predecessorIds = null;

            // None of this changes anything: the application would refuse to
            // start such a run too, and what it says about why belongs to the
            // step - the parameter it did not expect, or the step just upstream
            // that cannot run.
            var blockage = OaxProjectTreeBuilder.BlockageOf(node);
            // A step blocked in its own right is reported before any predecessor question. The
            // null list of blocked steps tells the builder that the step itself is named.
            if (blockage.IsBlocked)
            {
                return new RunVerdict(OaxProjectTreeBuilder.BuildExecutionOutcome(
                    access, nodeId, mode, "notStarted", BlockedHereHint, null, null));
            }

            // With no dependency on missing results, the run may start as asked.
            if (!blockage.NeedsPredecessors)
            {
                return null;
            }

            // Listed once and then used twice: first to look for blocked predecessors, then, if
            // none are blocked, to name the steps that may run first.
            var missing = OaxProjectTreeBuilder.PredecessorsWithoutResults(node, access.Project);

            // A predecessor whose own parameters are missing is the usual reason
            // for the chain being missing too, so those are named as the
            // blockage instead of the step the client asked about.
            var blockedPredecessors = missing
                .Where(predecessor => OaxProjectTreeBuilder.BlockageOf(predecessor).IsBlocked)
                .Cast<BaseNodeHandler>()
                .ToList();

            // Checked ahead of runDependencies, so a blocked chain comes back as notStarted
            // whatever that flag says, since permission would not help. The refusal text for
            // runDependencies false relies on this order.
            if (blockedPredecessors.Count > 0)
            {
                return new RunVerdict(OaxProjectTreeBuilder.BuildExecutionOutcome(
                    access, nodeId, mode, "notStarted", BlockedChainHint,
                    blockedPredecessors, null));
            }
            // Reached only when no missing predecessor is blocked, which is what lets the
            // exception say those steps can run.
            if (!runDependencies)
            {
                // The one refusal the client can act on by itself: the answer is
                // an argument of this call it has not given yet.
                throw PredecessorsMissing(false);
            }

            // Predecessors whose short id is empty are dropped, so this list can be shorter than
            // the set of missing predecessors.
            predecessorIds = missing
                .Select(predecessor => OaxProjectTreeBuilder.ShortIdOf(access.Ids, predecessor).Value)
                .Where(value => !string.IsNullOrEmpty(value))
                .ToList();

            // Null with predecessorIds set means the run may go ahead, with those predecessors
            // allowed to run first.
            return null;
        }

        /// <summary>
        /// Throws unless the user approved the run. Says nothing about what
        /// happened to a node.
        /// </summary>
        private static void RefuseUnlessApproved(OaxApprovalState approval)
        {
            // Only an explicit approval lets the run proceed. The checks below sort the other
            // answers by how the client should report them.
            if (approval == OaxApprovalState.Approved)
            {
                return;
            }

            // The connection ended rather than the run being declined, so this answer gets its own
            // text telling the client to stop rather than ask again.
            if (approval == OaxApprovalState.LineReleased)
            {
                // The instance was released while the question stood: the dialog
                // was silenced rather than answered.
                throw new OaxUnavailableException(
                    "The user took this instance back while the question stood, " +
                    "so nothing was run.",
                    "This is not a refusal of the run - the connection was ended in " +
                    "openAnalyzerX. Stop here and say so; nothing about their project " +
                    "is answered to you until they couple a client again. The approval " +
                    "dialog is probably still on their screen: it has no effect any " +
                    "more, an answer there changes nothing, and they can simply close " +
                    "it.");
            }

            if (approval == OaxApprovalState.Refused)
            {
                // Respect the decision - do not recover around it and do not ask
                // again.
                throw new OaxUnavailableException(
                    "The user declined this run. Nothing was started and " +
                    "nothing in the project changed.",
                    "Respect the decision: report it and do not ask for the " +
                    "same run again. If the answer needs it, say what you would " +
                    "run and what it would tell them, and let them start it when " +
                    "they want to.");
            }

            // Any other answer, including any not named above, ends here, so nothing but Approved
            // reaches the run.
            throw new OaxUnavailableException(
                "Nobody could be asked to approve this run, so nothing was " +
                "started. The client may not be able to show such a dialog, or " +
                "no answer arrived in time.",
                "Tell the user which step you wanted to run and how far - one " +
                "step or the whole branch below it - and let them run it from " +
                "the context menu of that node themselves.");
        }

        /// <summary>
        /// Turns the two predecessor refusals back into the exception a client
        /// should see - both can occur after the user has already been asked.
        /// </summary>
        private static void RefuseWhereNothingRan(OaxRunState state, bool runDependencies)
        {
            // The run can still find predecessors missing after approval. The call's flag picks
            // the message: with true, the text says the predecessors did run and the project
            // changed.
            if (state == OaxRunState.PredecessorsMissing)
            {
                throw PredecessorsMissing(runDependencies);
            }

            // Unlike the check made before the question, this state means the project did change:
            // the predecessors ran and one of them failed.
            if (state == OaxRunState.PredecessorsFailed)
            {
                throw new OaxUnavailableException(
                    "A predecessor was run first, as this call allowed, and it " +
                    "failed - so the step you asked for never ran. The project " +
                    "HAS changed: that predecessor and everything below it went " +
                    "through the run.",
                    "Do not repeat the call. Read the tree with select 'failed' " +
                    "to see where it stopped, and ask the user to open the error " +
                    "result of that step - why it failed stays in openAnalyzerX.");
            }
        }

        /// <summary>
        /// Builds the missing-predecessor refusal in two forms. With false, nothing ran and the
        /// client may retry with true. With true, the predecessors ran and the client is told not
        /// to repeat the call. CheckCanRun always passes false; RefuseWhereNothingRan passes the
        /// call's own flag.
        /// </summary>
        private static OaxUnavailableException PredecessorsMissing(bool runDependencies) =>
            new(
                runDependencies
                    ? "This step needs a result from another step that has none. The " +
                      "predecessors were run first, as this call allowed, and " +
                      "afterwards the step still had nothing to build on - so it " +
                      "never ran. The project HAS changed: those predecessors went " +
                      "through the run."
                    : "This step needs a result from another step that has none, so " +
                      "it did not run. Nothing in the project was changed, and the " +
                      "user was not asked anything - this was decided before the " +
                      "question would have been put to them. THOSE STEPS THEMSELVES " +
                      "CAN RUN: their parameters are in order, so permission is the " +
                      "only thing missing. Had one of them been blocked in its own " +
                      "right, this call would have come back as 'notStarted' naming " +
                      "it, not as this.",
                runDependencies
                    ? "Do not repeat the call: the same thing would happen again. " +
                      "A predecessor that runs and still leaves no result was " +
                      "stopped by the user, is frozen, or produces no table at all. " +
                      "Read oax_get_execution_preview for this node - its reference " +
                      "list names where the chain breaks - and ask the user to look " +
                      "at those steps."
                    : "oax_get_execution_preview for this node names the " +
                      "references that point at steps without results. Either ask " +
                      "the user to run those first, or call again with " +
                      "'runDependencies': true - and say what that means before " +
                      "you do, because the question they get to see cannot name the " +
                      "steps it would take along.");

        /// <summary>
        /// What the client should say and do with each way a run can come out,
        /// delivered with the answer so that no client has to hard-code the advice.
        /// </summary>
        private static string? HintFor(OaxRunState state) =>
            state switch
            {
                OaxRunState.Aborted =>
                    "The user stopped this run at the progress window. That is a " +
                    "decision, not a fault - do not offer to start it again unless " +
                    "they ask. 'abortedAt' names the step that was working when " +
                    "they stopped it, and WHAT IT LEFT BEHIND DEPENDS ON THE APP: " +
                    "a partial table, a file finished at the point it had reached, " +
                    "or nothing at all. Nothing outside the instance can tell " +
                    "which, so name that step and let them look instead of " +
                    "describing what is in it - and do not assume it is empty, a " +
                    "stopped step often holds something that looks finished. The " +
                    "steps in 'notExecuted' never ran and hold nothing. Nothing " +
                    "from this branch may be passed on as a result or read for " +
                    "figures until it has been run through.",
                OaxRunState.NotStarted =>
                    "The run never started, and the reason is at this step itself " +
                    "- nothing in the project was changed. Read 'needsUser' and " +
                    "'canFill': the first names the kinds of parameter only the " +
                    "user can fill, the second the ones you may set yourself. " +
                    "Where both are empty, the step reports something that is " +
                    "only visible in openAnalyzerX - ask them to select it and " +
                    "look at its parameters. Do not repeat the call before " +
                    "something has changed there.",
                _ =>
                    "The run is over. Where 'predecessorsRun' is not empty, those " +
                    "steps ran too - they sit ABOVE the branch and are in none of " +
                    "the counts. TELL THE USER ABOUT THEM: the question they " +
                    "answered said missing predecessors would run along and could " +
                    "not name them, so this is the only place they can learn what " +
                    "that meant. 'failed' and 'frontline' say whether every step " +
                    "got through: a run that ended is not the same as a run that " +
                    "worked. WHY a step failed is not in here and cannot be - ask " +
                    "the user to open the error result of the steps named in " +
                    "'frontline'. A failure stops its own branch and its neighbours " +
                    "run on, so the front line can be several steps wide. Where " +
                    "'notExecuted' is above zero, those steps hold no result to " +
                    "build on."
            };

        /// <summary>
        /// Turns the interpolated schema text into the JsonElement the tool definition holds.
        /// </summary>
        private static JsonElement Schema(string json)
        {
            // The document is disposed when the method returns, which releases its pooled buffers.
            using var doc = JsonDocument.Parse(json);
            // Clone copies the root into an element that does not depend on the disposed document.
            // Without it, reading the returned element after the using ends would fail.
            return doc.RootElement.Clone();
        }

        /// <summary>
        /// The values accepted for 'mode', the same two the schema's enum lists.
        /// </summary>
        private static readonly IReadOnlyList<string> Modes = new[] { "node", "branch" };

        /// <summary>
        /// What <see cref="Check"/> concluded. Either a refusal delivered in the
        /// tool result, or the figures and parameters of a run the approval is
        /// asked about.
        /// </summary>
        private sealed record RunVerdict(
            TelraDor.Contracts.OaxNodeId ShortId,
            int NodesToRun,
            int NodesLosingResults,
            int NodesSkipped,
            bool DiscardsResults,
            OaxExecutionResultContract? Refusal = null,
            IReadOnlyList<string>? PredecessorIds = null)
        {
            /// <summary>
            /// Refusal form: the short id is left at its default and every count at zero, because
            /// the refusal contract already carries the answer. ExecuteNodeAsync returns that
            /// contract before any of these fields is read.
            /// </summary>
            internal RunVerdict(OaxExecutionResultContract refusal)
                : this(default, 0, 0, 0, false, Refusal: refusal)
            {
            }
        }
    }
}
