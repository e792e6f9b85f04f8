/*
 * Publishes two tools that answer questions about the running instance rather than about a
 * project: a one-off description of the instance and a report on whether it is busy, with progress
 * figures. Each tool is an OaxToolDefinition carrying its name, guidance text, JSON input schema
 * and an async handler, and every handler reads its answer from the one injected context at call
 * time. Both handlers look at the calling session through args.SessionId, and what they hand out
 * depends on whether that session is unlocked. The activity handler can hold its call open until
 * the instance is free, and it gives up its call slot and pauses its timeout before it does.
 */
using System.Text.Json;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// The self-description tools of openAnalyzerX: which instance is this, what is it busy with, and who may speak with it.
/// </summary>
public sealed class InstanceInfoToolProvider : IOaxSubToolProvider
{
    /// <summary>
    /// The single source for everything both handlers answer: instance facts, session pairing,
    /// consent states, activity and run figures. It is set once in the constructor and shared by
    /// both tools.
    /// </summary>
    private readonly IOaxMcpContext _context;

    /// <summary>
    /// Fixed value: this provider reports the InstanceInfo data class whatever the session or
    /// state.
    /// </summary>
    public OaxDataClass DataClass => OaxDataClass.InstanceInfo;

    /// <summary>
    /// Fails fast on a null context, so the handlers never have to check _context themselves.
    /// </summary>
    public InstanceInfoToolProvider(IOaxMcpContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// An iterator: each enumeration builds the two definitions anew, and their handler lambdas
    /// capture this instance and therefore its _context.
    /// </summary>
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        // Takes no arguments (EmptyObjectSchema). Every field except the project title is returned
        // as the context reports it, so only the title depends on the session.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_instance_info",
            Title = "Information about the running openAnalyzerX instance",
            Description =
                "Returns version, operating mode, UI language, the display name of the open project and the number of " +
                "installed apps. Call it once at the start of a session to know which instance you are connected to and in " +
                "which language its content is written.\n\n" +
                "'version' is the version of this running instance, not a requirement of anything. Whether a particular app " +
                "runs here is decided by its 'minRequiredOaxVersion' from oax_get_app, compared against this value.\n\n" +
                "'instanceId' names this instance among several that may run side by side: it is what the user reads off the " +
                "ribbon and what a client is configured with as --instance. Null means this installation is not reachable " +
                "through the dorvitec MCP service, so there is nothing to pick between - say the name of the open project instead " +
                "when you have to tell the user which instance answered.\n\n" +
                "'structureAccess' says whether you may ask about the project itself: 'released' means the project tools " +
                "answer - start with oax_get_project_overview, which stays small even for a very large project. 'notReleased' " +
                "means the user has to switch it on in the ribbon (ask them, and say what you need it for), 'notConfigured' " +
                "means this installation does not offer that at all - then do NOT send the user looking for a switch, it is " +
                "not licensed here. 'emptyUnnamedProject' means the open project is new and empty - what the user calls no " +
                "project open - and 'emptyNamedProject' that the open project is empty although it has a name: in both there " +
                "is nothing to release, so ask the user to open their project instead of sending them to the switch.\n\n" +
                "'pairing' answers the other half of the same question - not WHAT may be answered but WHETHER THIS SESSION " +
                "may ask at all: 'required' means this session is not paired yet. Do NOT ask the user for the pin: call the " +
                "tool you need, for example oax_get_project_overview, and the server asks them for the " +
                "5 digit pin itself, in an input field of your client. Only " +
                "when your client cannot show that field does the refusal tell you to call oax_pair_session. 'locked' means " +
                "5 wrong attempts have " +
                "closed the gate and only the user reopens it with a new pin, 'notRequired' means nothing behind the pin is " +
                "served here - there is no pin to ask for then, and 'projectTitle' does not come at all. 'instanceBusy' means " +
                "this instance is already talking to another client - one instance speaks with one client at a time, so do not " +
                "ask for the pin: it would not help. Say that the instance is taken and let the user decide whether to free " +
                "it; another instance that is free can be reached as usual. Both can be open at once, so read both fields " +
                "before you tell the user what to do.\n\n" +
                "'projectTitle' arrives only once this session is paired, and its absence is not a sign that no project is " +
                "open - it is the one field here that is a name the user typed rather than a fact about the installation. Do " +
                "not guess at it and do not ask them to type it out: pair first, then ask again. 'appCount' comes either way; " +
                "a count says how big something is, never whose it is.",
            InputSchema = EmptyObjectSchema,
            Handler = async (args, ct) =>
            {
                // Fetched fresh on each call. The pairing check that follows runs on the same
                // session id that DescribePairingState receives further down, so the title and the
                // reported pairing state refer to the same session.
                var info = await _context.GetInstanceInfoAsync(ct).ConfigureAwait(false);
                // The project title is a name the user typed, so only a paired session gets it.
                string? projectTitle = _context.IsSessionUnlocked(args.SessionId)
                    ? OaxRedactor.Sanitize(info.ProjectTitle, 200)
                    : null;

                // Positional construction: the order here must match the contract's parameter
                // order. Pairing state and app source state are computed at this moment and are
                // not taken from the info snapshot.
                return new OaxInstanceInfoContract(
                    info.Application,
                    info.InstanceId,
                    info.Version,
                    info.Mode,
                    info.Language,
                    projectTitle,
                    info.AppCount,
                    info.StructureAccess,
                    info.StructureHint,
                    _context.DescribePairingState(args.SessionId),
                    AppSourceToolProvider.DescribeState(_context));
            }
        };

        // Marked RequiresPairing and AnswersWhileBusy. Its one optional argument, waitSeconds,
        // bounds how long the handler may hold the call open before it answers.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_instance_activity",
            Title = "Whether openAnalyzerX is busy with something right now",
            Description =
                "Answers one question: is the instance occupied with something you would have to wait for? 'activity' is " +
                "'none' when nothing long running is under way, and otherwise 'longOperation', 'appStoreReloading' or " +
                "'resultsRestoring'.\n\n" +
                "This is the ONLY tool that answers while the instance is busy. Every other tool is refused with the error " +
                "'busy' meanwhile, and that refusal alone cannot tell you whether to wait or whether something is broken - " +
                "this one can. Use it when a call was refused that way, and use it before you tell the user that something " +
                "failed.\n\n" +
                "A long operation can end between two calls. So 'none' right after a 'busy' does NOT mean the refusal was " +
                "wrong or that something is broken - it means that operation has finished. Repeat the call that was refused. " +
                "Telling the user something failed at that point reports the normal case as a fault.\n\n" +
                "Pair BEFORE you need this, not while an operation runs. It works either way - pairing is checked before the " +
                "busy state, so the pin question still reaches you during an operation and this call answers once it is " +
                "entered. It is in fact the only tool that does: any other one would ask for the pin as well and then refuse " +
                "with 'busy', so the user would have looked it up and typed it for nothing. But the pin is shown in the " +
                "openAnalyzerX ribbon, and the ribbon is not usable while a long operation holds the screen - a user who does " +
                "not already know it cannot look it up until the operation ends. So a session paired early can wait out an " +
                "operation; one that is not may have to wait for the very thing it wanted to ask about. Where " +
                "oax_get_instance_info reports 'pairing' as 'notRequired', none of this applies: this answers without a pin, " +
                "but with 'activity' and its hint only - the progress figures below come to a paired session alone.\n\n" +
                "'longOperation' does NOT say whose operation it is. It counts every long job in the instance - executing a " +
                "node, a branch or the whole project, but also an export, a search or an archive run, whether it was started " +
                "by you or by the user at their screen. Never report its end as the result of something YOU asked for unless " +
                "you started that operation yourself and know of no other.\n\n" +
                "CALL IT WHENEVER A RUN YOU STARTED HAS NOT COME BACK AS FINISHED - oax_execute_node answered 'stillRunning', " +
                "or your call was cut off - and you are about to say something about it. One call is enough to say something " +
                "concrete instead of 'it is still running'. The moment to make it is right after a 'stillRunning', so your " +
                "first sentence has substance, and again the next time you speak about that run.\n\n" +
                "'isExecuting' answers what this tool never could before: whether what is running is a node execution at all. " +
                "False during a long operation means an export, an archive run or a search is under way and YOUR run is not - " +
                "so stop waiting and read the result off the tree.\n\n" +
                "'uiIdleMs' and 'runIdleMs' are ages in milliseconds, not counters: each can be read from a single call, " +
                "which matters because a single call is usually all you get. 'uiIdleMs' says how long ago the progress window " +
                "last refreshed - its timer runs at 100 ms, so this is normally small, and it says the INTERFACE is reacting, " +
                "nothing about the work. 'runIdleMs' says how long ago the running execution last reported anything; reports " +
                "are counted, never their content, because an app can report any number in any unit from any loop.\n\n" +
                "'stepsRemaining', 'currentStepId', 'currentStepName' and 'currentStepRunningMs' describe the run itself. " +
                "'stepsRemaining' is an UPPER BOUND, not a promise: a switch that comes out false cuts everything below it and " +
                "a failing step cuts its own branch, so a run can be over while a number above zero stood here - that a run " +
                "has ENDED you read off 'activity', never off this. It counts steps and not time; the last one can take longer " +
                "than the first three together. 'currentStepRunningMs' is how long the step being computed has been going, and " +
                "it is what tells you whether the count is standing still - without you having to remember an earlier answer. " +
                "The three ages are measured one after another, so they are close together but not of one instant.\n\n" +
                "SAY THE NAME TO THE USER, NEVER THE ID. 'currentStepName' is what stands in their tree and in the progress " +
                "window in front of them; 'currentStepId' appears nowhere on their screen and means nothing to them. The id is " +
                "for you: it is the same short form the tree tools use, so pass it back to one of those and you get that step. " +
                "The name does NOT identify - several steps often carry one name, and where it matters which one, only the id " +
                "decides.\n\n" +
                "THE STEP FIELDS ARE ABSENT BETWEEN TWO STEPS and after the last one, while the run goes on. Their absence " +
                "never means finished. And id and name are absent together unless the project structure is released - then " +
                "say 'a step has been computing for four minutes', not 'this step', because two calls cannot be pinned to the " +
                "same step with certainty.\n\n" +
                "NONE OF THESE VALUES SAYS A RUN IS STUCK, and there is no value at which one does. They are hints about a " +
                "possible state, never a finding. An app may compute for twenty minutes without reporting, and the line " +
                "between here and you can break on its own. What they are for is to notice that something is worth raising " +
                "with the user, and to raise it so they can answer: say what you see and hand them the decision - 'the step " +
                "they call \"Export\" has been computing for six minutes and the application is responding normally, so it " +
                "looks like it will take a while; what does the progress window say?'. Ask them what they see rather than " +
                "concluding it: they have the window in front of them, with a progress text you never get, and are the better " +
                "source - not the fallback when these numbers run out.\n\n" +
                "THIS CALL CAN WAIT FOR YOU. Pass 'waitSeconds' and it answers the moment the operation ends, or when that " +
                "time is up with the state as it stands then - it never waits longer than it has to. The wait is the pause " +
                "between two looks, so waiting calls need no spacing of their own. Choose the time below what your client " +
                "allows for one tool call; if your client cuts a call short, nothing is lost and nothing is held - call " +
                "again.\n\n" +
                "WHETHER YOU CAN WAIT DEPENDS ON YOUR CLIENT, so decide honestly which you are. If you can call tools again " +
                "without a new message from the user, wait for a run this way - call again after every answer that is not " +
                "'none', then read the result off the tree - and tell them you are watching it. If you cannot, because " +
                "between two messages you do not run, then 'I will check back' is a promise that is never kept, leaving both " +
                "sides waiting for each other. Say so plainly instead - 'I cannot look on my own between messages, tell me " +
                "when the progress window is gone' - so they know why you are asking rather than watching.\n\n" +
                "A run cannot be shortened, paused or cancelled from here. The user has a cancel button; asking them to close " +
                "the progress dialog means aborting the run, which leaves a partial result behind - so do not suggest it.",
            InputSchema = ParseSchema(
                """
                {
                  "type": "object",
                  "properties": {
                    "waitSeconds": {
                      "type": "integer", "minimum": 0, "maximum": 240, "default": 60,
                      "description": "How long this call may wait for the instance to become free. It answers AT ONCE when nothing is running, and the moment a running operation ends - this is only the longest it waits. Choose it below the time your client allows for one tool call; 0 answers immediately without waiting." }
                  },
                  "additionalProperties": false
                }
                """),
            RequiresPairing = true,
            AnswersWhileBusy = true,
            Handler = async (args, ct) =>
            {
                // The handler enforces the range 0 to OaxWaitSeconds.Maximum, with
                // OaxWaitSeconds.Default passed as the default. The schema above writes its 60 and
                // 240 separately, so changing one without the other makes the description disagree
                // with the behaviour.
                int waitSeconds = args.GetInt("waitSeconds", OaxWaitSeconds.Default, 0, OaxWaitSeconds.Maximum);
                // The handler waits only when a wait was asked for and something is running. With
                // waitSeconds 0, or with an idle instance, it answers at once. The activity title
                // is discarded here because it is read again after the wait.
                if (waitSeconds > 0 && _context.GetActivity(out _) != OaxActivity.None)
                {
                    // Free the call slot first: this call may have to wait as long as the operation needs.
                    args.ReleaseCallSlot?.Invoke();
                    // Both hooks are optional, which is why they are invoked with ?. calls. The
                    // using is scoped to this if block, so the pause is disposed as soon as the
                    // wait returns or throws, before the answer is built.
                    using var pause = args.PauseTimeout?.Invoke();

                    // Returns once the predicate sees no activity or waitSeconds have passed,
                    // whichever comes first. Cancelling ct ends the wait early.
                    await OaxWaitSeconds.WaitUntilAsync(
                        () => _context.GetActivity(out _) == OaxActivity.None, waitSeconds, ct).ConfigureAwait(false);
                }

                // Read again after any wait, because the state may have changed during it.
                // Activity and run signs come from two separate calls and are not one snapshot.
                var activity = _context.GetActivity(out string title);
                var signs = _context.GetRunSigns();

                // The default hint for an idle instance. It steers a caller that was just refused
                // as busy towards retrying.
                const string idleText = "Nothing is running now. If a call was just refused as \"busy\", that operation has " +
                    "since ended: repeat the refused call instead of reporting a failure.";
                // When idle, a run-end notice for this session takes the place of the hint if
                // TakeRunThroughRunEndNotice returns one. A null return falls back to idleText.
                if (activity == OaxActivity.None)
                    title = _context.TakeRunThroughRunEndNotice(args.SessionId) ?? idleText;

                // Progress figures go only to a paired session, and only while a long operation runs.
                bool withSigns = activity == OaxActivity.LongOperation && _context.IsSessionUnlocked(args.SessionId);
                // executing narrows withSigns to a node execution. For example, a paired session
                // during 'appStoreReloading' gets withSigns false, so every figure below is null.
                // During an export that runs as a long operation, withSigns is true but executing
                // is false.
                bool executing = withSigns && signs.IsExecuting;

                // The step's id and name only while a node execution runs and the project structure is released.
                bool release = executing &&
                               signs.CurrentStepId?.HasValue == true && _context
                                   .GetConsentState(OaxDataClass.ProjectStructure)?.IsReleased == true;
                // Id and name are gated by the same flag, so they are always present or absent
                // together. A null consent state counts as not released, because the ?. comparison
                // with true yields false.
                OaxNodeId? stepId = release ? signs.CurrentStepId : null;
                // The step name is passed through OaxRedactor.Sanitize with 200 as its second
                // argument, like the other names this provider returns.
                string? stepName = release ? OaxRedactor.Sanitize(signs.CurrentStepName, 200) : null;

                // There are three tiers of gating. UiIdleMs and IsExecuting need withSigns;
                // RunIdleMs, CurrentStepRunningMs and StepsRemaining need executing; id and name
                // need release. For example, a paired session during an archive run gets
                // IsExecuting false and UiIdleMs set, and every other figure null.
                return new OaxInstanceActivityContract(
                    Activity: OaxActivityNames.Of(activity),
                    Hint: title,
                    UiIdleMs: withSigns ? signs.UiIdleMs : null,
                    RunIdleMs: executing ? signs.RunIdleMs : null,
                    CurrentStepRunningMs: executing ? signs.CurrentStepRunningMs : null,
                    StepsRemaining: executing ? signs.StepsRemaining : null,
                    CurrentStepId: stepId,
                    CurrentStepName: stepName,
                    IsExecuting: withSigns ? signs.IsExecuting : null);
            }
        };
    }

    /// <summary>
    /// Parsed once when the type initialises and shared by every definition that accepts no
    /// arguments. additionalProperties false rejects any argument that is passed.
    /// </summary>
    private static readonly JsonElement EmptyObjectSchema =
        ParseSchema("{\"type\":\"object\",\"properties\":{},\"additionalProperties\":false}");

    /// <summary>
    /// Turns schema text into a JsonElement that can be kept after the parse. Malformed JSON throws
    /// here, which for the static field surfaces when the type initialises.
    /// </summary>
    private static JsonElement ParseSchema(string json)
    {
        using var document = JsonDocument.Parse(json);
        // Clone is required: the using disposes the document, and an element still tied to a
        // disposed JsonDocument can no longer be read. The clone stands on its own.
        return document.RootElement.Clone();
    }
}
