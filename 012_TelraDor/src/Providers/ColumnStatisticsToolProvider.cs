/*
 * Serves a single tool that returns the statistics of named columns of one table result of a
 * project step, once the user has approved the question. A call first validates its arguments. It
 * then runs Check against the project, so that an unreadable request is refused before any
 * question is shown. Next it hands the context a request that carries resolver delegates, and the
 * context asks the user and computes any missing figures. The approval outcome then leads to one
 * of three things: an exception, an empty stillRunning answer, or a second project read in Build.
 * Build resolves the same step and result again and turns the per-column figures into positional
 * rows, together with state names, ISO dates and times, one note per distinct type and a next-step
 * text built from the column states.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tree;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// Statistics of columns of one table result, without asking for the whole table.
/// </summary>
public sealed class ColumnStatisticsToolProvider : IOaxSubToolProvider
{
    /// <summary>
    /// Caps one call at 20 column names. The same constant feeds the tool description, the schema's
    /// maxItems and the argument read in GetColumnStatisticsAsync, so all three stay in step.
    /// </summary>
    internal const int MaxColumns = 20;

    /// <summary>
    /// Shared by WholeNumber and RealNumber in TypeMeanings, so both number types hand out the same
    /// text.
    /// </summary>
    private const string NumberMeaning = "minNumber, maxNumber, sumNumber and avgNumber are what their names say. " +
        "The spread travels in both denominators: variancePopulation and stdDevPopulation over all rows (n), " +
        "varianceSample and stdDevSample treating them as a sample (n-1). A spread field that is absent could not " +
        "be computed - for a column holding a single value the sample pair is undefined.";

    // What the figures of a column mean, per column type. The note travels with the answer, so an
    // absent field is never mistaken for a missing computation. Keyed by the name openAnalyzerX gives the type.
    private static readonly IReadOnlyDictionary<string, string> TypeMeanings =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Text"] = "minTextLength and maxTextLength are the lengths of the shortest and the longest " +
                "text in this column, not values out of it. A text column has no minimum and no maximum.",
            ["WholeNumber"] = NumberMeaning,
            ["RealNumber"] = NumberMeaning,
            ["Date"] = "minDate and maxDate are the earliest and the latest date in this column, ISO 8601.",
            ["Time"] = "minTime and maxTime are the earliest and the latest time of day, ISO 8601. No date " +
                "travels with them: a time column has none.",
            ["Bool"] = "countFalse and countTrue are how often the column holds each of them. A bool column " +
                "has no minimum and no maximum.",
            ["Guid"] = "A guid column carries counts and nothing else - rowCount, countNull and " +
                "countDistinct. It has no minimum, no maximum and no total.",
        };

    /// <summary>
    /// Length caps for the step id and the result name. MaxIdLength also bounds each column name in
    /// the arguments and each sanitized column name in the answer.
    /// </summary>
    private const int MaxIdLength = 200;
    private const int MaxNameLength = 200;

    /// <summary>
    /// Next text of the stillRunning answer only. An answer with figures gets its text from NextFor
    /// instead.
    /// </summary>
    const string StillRunningNext = "The figures are being computed in openAnalyzerX and " +
        "this call has returned so that you can say something to the user. Nothing is missing - " +
        "there are no rows because nothing has been read yet. IF YOU CAN CALL TOOLS AGAIN " +
        "WITHOUT A NEW MESSAGE FROM THE USER, call oax_get_instance_activity with 'waitSeconds' - " +
        "it answers the moment the instance is free - and then this tool again with the same " +
        "columns. IF YOU CANNOT, tell them it will take a moment and ask them to say when the " +
        "progress window is gone. The second call is put to the user again, as every call is; the " +
        "figures are there by then and nothing is computed twice. If they stopped the computation " +
        "meanwhile, that call tells you which columns it caught.";

    /// <summary>
    /// The one channel to the project and to the user: both project reads and the question go
    /// through it.
    /// </summary>
    private readonly IOaxMcpContext _context;

    public ColumnStatisticsToolProvider(IOaxMcpContext context)
    {
        // A null context is refused at construction, so every later use can rely on it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public OaxDataClass DataClass => OaxDataClass.ResultStatistics;

    /// <summary>
    /// Yields exactly one tool, whose handler is GetColumnStatisticsAsync. Its schema is parsed by
    /// Schema each time the sequence is enumerated.
    /// </summary>
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        // The input schema is a $$ raw string, so {{...}} marks interpolation and single braces
        // stay literal JSON. The limits written into it are the constants the handler enforces,
        // except for waitSeconds, whose bounds the handler takes from OaxWaitSeconds.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_column_statistics",
            Title = "Statistics of columns of one table result",
            Description = "Statistics of named columns of one table result: minimum, maximum, total, average, " +
                "spread and the counts beside them.\n\n" +
                "WHAT IS MISSING IS COMPUTED, ONCE THE USER AGREES. Figures the user has already had computed are read as they " +
                "are. Where a requested column has none, the question tells the user how many columns are to be computed and " +
                "over how many rows, and if they agree, openAnalyzerX computes them behind its ordinary progress window, which they " +
                "can stop. There is nothing to ask for separately and no other way to have it done - you simply ask for the columns " +
                "you need. On a large table this takes a while and the instance is busy meanwhile.\n\n" +
                "THIS CALL CAN WAIT FOR THE COMPUTATION. Pass 'waitSeconds': a computation that ends sooner is answered at once, " +
                "with the figures. One that runs longer comes back with 'computation': 'stillRunning' and no rows - the figures are " +
                "on their way, not missing. Then wait with oax_get_instance_activity, which takes the same 'waitSeconds' and answers " +
                "the moment the instance is free, and call this tool again with the same columns. That call is put to the user again, " +
                "as every call is; nothing is computed twice.\n\n" +
                "A column the user stopped comes back as 'aborted'. That is their decision: report it and do not ask for " +
                "that column again unless they say so. 'notComputed' after a computation means it ended with an error before that " +
                "column, and the user has seen the message in openAnalyzerX - ask them what it said rather than calling again.\n\n" +
                "Which fields a row carries follows from the column type, and a field that is absent is an answer rather than a gap: a " +
                "text column reports lengths, a bool column two counters, a guid column only counts. The 'typeNotes' of the answer say " +
                "what the figures of each type mean - read them before reporting a number, and pass the meaning on with it.\n\n" +
                $"EVERY CALL IS PUT TO THE USER as a question they have to answer, so ask for the columns you actually " +
                $"need in one call rather than looping over a table - up to {MaxColumns} per call. If they decline, that is an answer: report it and do not ask " +
                "for the same figures again. While such a question is on the user's screen this instance answers nothing else - it " +
                "serves one call at a time, and everything else waits until they have decided. So never fire calls in parallel with " +
                "one, and read a slow answer as a person thinking rather than as a hung tool. The figures carry the state of the " +
                "last computation run, not of the last change to the data.\n\n" +
                "SAY WHICH COLUMNS YOU WANT AND WHAT FOR BEFORE YOU CALL. The question reaches the user as a single short " +
                "line and cannot hold much more than the step, the result and the number of columns; beyond the first few it " +
                "says 'and 13 more' instead of naming them. So the names it drops the user can only have read from you - put " +
                "them in the conversation first. They should be deciding about something they have already seen, not from a " +
                "fragment.\n\n" +
                "'localId' is the id of the step, from oax_get_project_tree or oax_get_selected_node. 'resultName' is the " +
                "'name' of one of its results as oax_get_project_node lists them - the name its app gave it; the " +
                "'displayName' the user gave a renamed result is accepted too. Column names come " +
                "from the same result where the user released column names; without that release you can still name a column " +
                "the user told you about. A name that is not a column of this table comes back as 'unknownColumn', which is a " +
                "different answer from 'notComputed' - check the spelling instead of asking the user about something that cannot " +
                "appear.\n\n" +
                "The 'columns' and 'typeNotes' lists come positionally as {\"schema\":[…],\"rows\":[[…]]} - match values to column names by " +
                "position, and read the schema of the answer you got, because a figure that no requested column carries is left out of it.",
            InputSchema = Schema(
                $$"""
                {
                  "type": "object",
                  "properties": {
                    "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                                 "description": "Id of the step, as returned by the tree or the selected node." },
                    "resultName": { "type": "string", "maxLength": {{MaxNameLength}},
                                    "description": "The 'name' of one table result of that step, as oax_get_project_node lists it." },
                    "columns": { "type": "array", "minItems": 1, "maxItems": {{MaxColumns}},
                                 "items": { "type": "string", "maxLength": {{MaxIdLength}} },
                                 "description": "The columns you want the figures of - the ones the question needs, in one call. Up to {{MaxColumns}}." },
                    "waitSeconds": { "type": "integer", "minimum": 1, "maximum": 240, "default": 60,
                                     "description": "How long this call waits for a computation of missing figures to end before it answers 'stillRunning'. A computation that ends sooner is answered at once; it goes on either way. Choose it below the time your client allows for one tool call." }
                  },
                  "required": ["localId", "resultName", "columns"],
                  "additionalProperties": false
                }
                """),
            Handler = GetColumnStatisticsAsync,
        };
    }

    // Each call is a question to the user. Every column the call is missing figures of is computed
    // in one pass - computing them one call each would ask again each time.
    private async Task<object?> GetColumnStatisticsAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Read with required set, which is why the value is taken as non-null here.
        string localId = args.GetString("localId", MaxIdLength, required: true)!;
        string resultName = args.GetString("resultName", MaxNameLength, required: true)!;
        // Bounded by the same MaxColumns and MaxIdLength limits that the schema advertises.
        IReadOnlyList<string> columns = args.GetStringList("columns", MaxColumns, MaxIdLength);
        // An empty list is refused, so no call can read a whole table by naming nothing.
        if (columns.Count == 0)
        {
            throw new OaxArgumentException(
                "Argument 'columns' is required and must name at least one column. No call fetches a whole " +
                "table's statistics - name the columns the question needs.");
        }

        // Duplicates are compared ordinally. 'Sales' twice is refused, but 'Sales' and 'sales'
        // pass as two names and are looked up separately.
        if (columns.Distinct(StringComparer.Ordinal).Count() != columns.Count)
        {
            throw new OaxArgumentException("Argument 'columns' names the same column more than once.");
        }

        // Uses OaxWaitSeconds.Default when the argument is absent. The bounds 1 and
        // OaxWaitSeconds.Maximum come from that type, not from the schema text.
        int waitSeconds = args.GetInt("waitSeconds", OaxWaitSeconds.Default, 1, OaxWaitSeconds.Maximum);

        // Checked before the question, so the user is never asked about a result that cannot be read.
        OaxNodeId shortId = await _context.BuildFromProjectAsync(
            access => Check(access, localId, resultName,
                runServed: OaxRunOffer.IsServed(_context)), ct).ConfigureAwait(false);

        OaxStatisticsReadOutcome outcome;
        // Whatever PauseTimeout returns is disposed once the question and any waiting have ended.
        // With no delegate set, the using holds null, which C# allows.
        using (args.PauseTimeout?.Invoke())
        {
            // The request carries resolver delegates rather than resolved objects, so the context
            // decides when the step and the result are looked up. The second delegate takes the
            // Result element of ResolveResult's tuple and therefore throws the same argument and
            // availability errors.
            outcome = await _context.AskAndComputeColumnStatisticsAsync(new OaxStatisticsReadRequest(
                args.SessionId,
                access => OaxProjectTreeBuilder.ResolveNodeHandler(access, localId),
                access => ResolveResult(access, localId, resultName,
                    runServed: OaxRunOffer.IsServed(_context)).Result,
                resultName,
                columns,
                args.ReleaseCallSlot,
                waitSeconds), ct).ConfigureAwait(false);
        }

        // The approval outcomes are tested in this order: LineReleased, then Refused, then every
        // other state except Approved. Only Approved goes on to the figures.
        if (outcome.Approval == OaxApprovalState.LineReleased)
        {
            throw new OaxUnavailableException(
                "The user took this instance back while the question stood, so no figures were read.",
                "This is not a refusal of the figures - the connection was ended in openAnalyzerX. Stop here " +
                "and say so; nothing about their project is answered to you until they couple a client again. The approval dialog " +
                "is probably still on their screen: it has no effect any more, an answer there changes nothing, and they can simply " +
                "close it. Say that too - they are looking at a question that no longer exists.");
        }

        if (outcome.Approval == OaxApprovalState.Refused)
        {
            throw new OaxUnavailableException(
                "The user declined to hand out these figures. Nothing about their project was read.",
                "Respect the decision: report it and do not ask for the same figures again. If the answer " +
                "needs them, say which columns you would need and what for, and let them decide when to allow it.");
        }

        // Catches every state left after the two above, except Approved.
        if (outcome.Approval != OaxApprovalState.Approved)
        {
            throw new OaxUnavailableException(
                "Nobody could be asked to approve reading these figures, so none were read. The client may " +
                "not be able to show such a dialog, or no answer arrived in time.",
                "Tell the user which columns you wanted the figures of; they can read them off the status bar of their own result view.");
        }

        // The figures are on their way: the answer says so, and a second call reads them.
        if (outcome.Computation == OaxStatisticsComputation.StillRunning)
        {
            // No second project read happens here. Rows and notes are empty lists, and the id is
            // the one Check shortened before the question.
            return new OaxColumnStatisticsListContract(
                LocalId: shortId,
                ResultName: OaxRedactor.Sanitize(resultName, MaxNameLength),
                Computation: ComputationName(outcome.Computation),
                Columns: new OaxRows<OaxColumnStatisticsContract>([]),
                TypeNotes: new OaxRows<OaxColumnStatisticsTypeNoteContract>([]),
                Next: StillRunningNext);
        }

        // A second project read after the question. Build resolves the step and the result again
        // rather than reusing what Check found, and it throws the same refusals.
        return await _context.BuildFromProjectAsync(
            access => Build(access, localId, resultName, columns, outcome.Computation,
                runServed: OaxRunOffer.IsServed(_context)), ct).ConfigureAwait(false);
    }

    // The same refusals Build gives, over the same table, without reading the statistics. A column
    // the project has no figures for is no refusal: it is what the question is for.
    private static OaxNodeId Check(OaxProjectAccess access, string localId, string resultName, bool runServed)
    {
        (AppNodeHandler app, BaseResult result) = ResolveResult(access, localId, resultName, runServed);
        // A null delegate means the instance has no statistics reader at all.
        if (access.TryGetColumnStatistics is null) ThrowNotServed();
        // Every bit of StatisticValues must be set in Levels. A level holding only some of them
        // counts as not released.
        if ((access.Levels & OaxReleaseLevel.StatisticValues) != OaxReleaseLevel.StatisticValues) ThrowLevelNotReleased();
        if (result is not TableReferenceResult) ThrowNotATableResult();
        // The shape test runs only where the instance offers one. A null shape means the step
        // lists the table but its data is absent, and running the step again is the remedy
        // offered.
        if (access.TryGetTableShape is not null && access.TryGetTableShape(result) is null)
        {
            ThrowTableUnavailable(OaxRunOffer.IsOpen(runServed, access));
        }
        // Returned to the handler for the stillRunning answer.
        return access.Ids.ShortenNode(app.LocalID);
    }

    // The step and one of its results - a step with nothing executed says so rather than answering
    // with an empty list. The name match and its duplicate refusal live in FindResult.
    private static (AppNodeHandler App, BaseResult Result) ResolveResult(OaxProjectAccess access, string localId, string resultName, bool runServed)
    {
        // The as cast yields null for a group or the project node, and a handler without an App is
        // refused in the same way.
        AppNodeHandler? app = OaxProjectTreeBuilder.ResolveNodeHandler(access, localId) as AppNodeHandler;
        if (app?.App is null)
        {
            throw new OaxArgumentException(
                "This id names a group or the project itself, and those have no results. Name the node of " +
                "the step whose result you mean - oax_get_project_tree reports one id per step.");
        }

        // SafeResults supplies both the list FindResult searches and the count quoted in the name
        // error below.
        List<BaseResult> results = OaxProjectTreeBuilder.SafeResults(app.App);
        // FindResult throws on its own when a name fits several results, so that case never
        // reaches the branches below.
        BaseResult? match = FindResult(access, results, resultName);
        if (match is not null) return (app, match);

        // The "not executed" answer is given only for a step with no results at all whose status
        // reads NotExecuted. A step that has results, but none of this name, gets the name error
        // instead.
        if (results.Count == 0 && ExecutionStatusOf(app.App) == BaseApp.Status.NotExecuted)
        {
            throw new OaxUnavailableException(
                "This step has not been executed, so it has no results and no statistics yet.",
                RunFirst(OaxRunOffer.IsOpen(runServed, access), againIfPossible: false));
        }

        // Reached when results exist but none fits, and also when there are none and the status
        // reads anything but NotExecuted. For example, three results and a wrong name give "It has
        // 3 result(s)".
        throw new OaxArgumentException(
            $"This step has no result of that name. It has {results.Count} result(s); " +
            "oax_get_project_node lists them under 'results' with their 'name' - pass one of those.");
    }

    /// <summary>
    /// DoesNotReturn tells nullable flow analysis that nothing after a call to this helper runs,
    /// and the guard clauses in Check and Build rely on that.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowNotServed() => throw new OaxUnavailableException(
        "This instance does not serve column statistics.",
        "Nothing the user can switch changes that; say so instead of sending them to a menu.");

    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowLevelNotReleased() => throw new OaxUnavailableException(
        "The user has not released statistic values for this project.",
        "Ask them to switch on \"Spaltenstatistiken\" under \"adjust release levels\" in the AI release menu of " +
        "openAnalyzerX, and tell them which columns you want the figures of and what for. It is not part of the " +
        "release itself, is off by default, and is switched off again whenever the release is withdrawn or another " +
        "project is opened.");

    /// <summary>
    /// Thrown both for a result of another type in Check and for the matching outcome of the
    /// statistics read in Build.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowNotATableResult() => throw new OaxArgumentException(
        "This result is not a table, so it has no columns to have statistics of. In the result list of " +
        "oax_get_project_node the table results carry 'type': 'TableReference'.");

    /// <summary>
    /// againIfPossible is true because the step has run once: its table is listed, but its data is
    /// gone.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void ThrowTableUnavailable(bool runOpen) => throw new OaxUnavailableException(
        "The table behind this result cannot be read: the step lists it, but its data is not there.",
        RunFirst(runOpen, againIfPossible: true));

    // One sentence for both places that wish the user had executed the step, so the wording of the
    // next action does not drift apart.
    private static string RunFirst(bool runOpen, bool againIfPossible) => runOpen
        ? "Ask the user whether to run it " + (againIfPossible ? "again " : "") +
        "- they can in openAnalyzerX, or you can with oax_execute_node once they ask you to - and call this tool again once it has run."
        : "Only the user can run a step. Ask them to execute it " + (againIfPossible ? "again " : "") +
        "in openAnalyzerX, then call this tool again.";

    /// <summary>
    /// Runs only after an approved question that has finished waiting. It resolves the step and the
    /// result again, reads all requested columns in one call, and shapes the answer.
    /// </summary>
    private static OaxColumnStatisticsListContract Build(
        OaxProjectAccess access,
        string localId,
        string resultName,
        IReadOnlyList<string> columns,
        OaxStatisticsComputation computation,
        bool runServed)
    {
        (AppNodeHandler app, BaseResult result) = ResolveResult(access, localId, resultName, runServed);

        // Checked again because this is a separate project read from the one in Check.
        if (access.TryGetColumnStatistics is null) ThrowNotServed();

        // The reader returns an outcome for the table, together with the list of columns it
        // answered.
        OaxColumnStatisticsResult result2 = access.TryGetColumnStatistics!(result, columns);
        // Any outcome not named here falls through to building rows. Each named one throws the
        // refusal Check would have given.
        switch (result2.Outcome)
        {
            case OaxColumnStatisticsOutcome.LevelNotReleased: ThrowLevelNotReleased(); break;
            case OaxColumnStatisticsOutcome.NotATableResult: ThrowNotATableResult(); break;
            case OaxColumnStatisticsOutcome.TableUnavailable: ThrowTableUnavailable(OaxRunOffer.IsOpen(runServed, access)); break;
        }

        // After a stopped computation, a column computed before the stop keeps its figures, and a
        // column without figures is reported as aborted.
        IReadOnlyList<OaxColumnStatistics> answered = computation == OaxStatisticsComputation.Aborted
            ? result2.Columns.Select(column => column.State == OaxColumnStatisticsState.NotComputed
                ? OaxColumnStatistics.Aborted(column.Name, column.DataType)
                : column).ToList()
            : result2.Columns;

        // One row per answered column, in the order the reader returned them.
        List<OaxColumnStatisticsContract> rows = [.. answered.Select(ToContract)];

        // The short id comes from this read's own resolution, not from Check.
        return new OaxColumnStatisticsListContract(
            LocalId: access.Ids.ShortenNode(app.LocalID),
            ResultName: OaxRedactor.Sanitize(resultName, MaxNameLength),
            Computation: ComputationName(computation),
            Columns: new OaxRows<OaxColumnStatisticsContract>(rows),
            TypeNotes: new OaxRows<OaxColumnStatisticsTypeNoteContract>(TypeNotesFor(answered)),
            Next: NextFor(answered, computation));
    }

    // What the call did with the computation beyond the columns themselves: it ran clean, the user
    // stopped it, it failed, or it is still running. Any other value is simply absent.
    private static string? ComputationName(OaxStatisticsComputation computation) => computation switch
    {
        OaxStatisticsComputation.Completed => "completed",
        OaxStatisticsComputation.Aborted => "aborted",
        OaxStatisticsComputation.Failed => "failed",
        OaxStatisticsComputation.StillRunning => "stillRunning",
        _ => null,
    };

    // Matches the result against the name the step gave it, and then against the user's display name.
    // An exact match wins over one that ignores case.
    internal static BaseResult? FindResult(OaxProjectAccess access,
        List<BaseResult> results, string resultName)
    {
        // Two passes, exact first and then ignoring case. Within each pass the step's own names
        // are tried first, and display names only when no own name fits. For example, with results
        // named Orders and orders, asking for orders gives one exact match, while asking for
        // ORDERS finds nothing exact and then two case-insensitive fits, which is refused. So a
        // display name that fits exactly beats an own name that fits only when case is ignored.
        foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
        {
            List<BaseResult> matches = [.. results.Where(result =>
                string.Equals(SafeName(result), resultName, comparison))];
            if (matches.Count == 0)
            {
                matches = [.. results.Where(result =>
                    string.Equals(OaxProjectTreeBuilder.CustomResultName(access.Project, result), resultName, comparison))];
            }
            if (matches.Count == 1) return matches[0];
            // Two or more fits in a pass are refused rather than guessed at, and in the ordinal
            // pass the ignore-case pass is then never reached.
            if (matches.Count > 1)
            {
                throw new OaxArgumentException(
                    $"Several results of this step carry that name ({matches.Count}), so the name does " +
                    "not say which one you mean. Ask the user which of them holds the table in question - they see the " +
                    "results side by side under the step.");
            }
        }
        // Null lets ResolveResult choose between the not-executed answer and the unknown-name
        // answer.
        return null;
    }

    // A result whose name cannot be read is treated as unnamed rather than allowed to break the whole read.
    private static string? SafeName(BaseResult result)
    {
        try { return result?.Name; }
        catch (Exception) { return null; }
    }

    private static BaseApp.Status ExecutionStatusOf(BaseApp app)
    {
        // A null app or a status getter that throws counts as NotExecuted. So an unreadable
        // status leads to the "not executed" answer when the step has no results.
        try { return app?.ExecutionStatus ?? BaseApp.Status.NotExecuted; }
        catch (Exception) { return BaseApp.Status.NotExecuted; }
    }

    /// <summary>
    /// Counts and numbers pass through unchanged. Only names, dates and times are reshaped, and
    /// names go through OaxRedactor.Sanitize with the MaxIdLength limit.
    /// </summary>
    private static OaxColumnStatisticsContract ToContract(OaxColumnStatistics column) => new(
        Name: OaxRedactor.Sanitize(column.Name, MaxIdLength),
        DataType: column.DataType,
        State: StateName(column.State),
        RowCount: column.RowCount,
        CountNull: column.CountNull,
        CountDistinct: column.CountDistinct,
        MinNumber: column.MinNumber,
        MaxNumber: column.MaxNumber,
        SumNumber: column.SumNumber,
        AvgNumber: column.AvgNumber,
        VariancePopulation: column.VariancePopulation,
        StdDevPopulation: column.StdDevPopulation,
        VarianceSample: column.VarianceSample,
        StdDevSample: column.StdDevSample,
        MinDate: IsoDate(column.MinDate),
        MaxDate: IsoDate(column.MaxDate),
        MinTime: IsoTime(column.MinTime),
        MaxTime: IsoTime(column.MaxTime),
        MinTextLength: column.MinTextLength,
        MaxTextLength: column.MaxTextLength,
        CountFalse: column.CountFalse,
        CountTrue: column.CountTrue);

    /// <summary>
    /// Any state not named here maps to unknownColumn, so the answer never carries a state word
    /// outside these four.
    /// </summary>
    private static string StateName(OaxColumnStatisticsState state) => state switch
    {
        OaxColumnStatisticsState.Available => "available",
        OaxColumnStatisticsState.NotComputed => "notComputed",
        OaxColumnStatisticsState.UnknownColumn => "unknownColumn",
        OaxColumnStatisticsState.Aborted => "aborted",
        _ => "unknownColumn",
    };

    /// <summary>
    /// Invariant culture keeps digits and separators the same on every machine. A null value stays
    /// null, so the field is absent from the answer.
    /// </summary>
    private static string? IsoDate(DateTime? value) =>
        value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Only the hours, minutes and seconds parts of the span are printed. A days part or fractions
    /// of a second do not appear.
    /// </summary>
    private static string? IsoTime(TimeSpan? value) =>
        value?.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

    // The note of every distinct type that came out, not of every column. A column the read left
    // without figures names no note, and a type without a known meaning names none either.
    private static List<OaxColumnStatisticsTypeNoteContract> TypeNotesFor(IReadOnlyList<OaxColumnStatistics> columns)
    {
        List<OaxColumnStatisticsTypeNoteContract> notes = [];
        HashSet<string> seen = new(StringComparer.Ordinal);
        foreach (OaxColumnStatistics column in columns)
        {
            // The Available test comes before seen.Add, so a type is recorded only from a column
            // that has figures. A type with no entry in TypeMeanings is still recorded but gives
            // no note. For example, two RealNumber columns, one Text column and one Guid column
            // that was not computed give notes for RealNumber and Text, in the order first seen.
            if (column.State == OaxColumnStatisticsState.Available &&
                column.DataType is not null &&
                seen.Add(column.DataType) &&
                TypeMeanings.TryGetValue(column.DataType, out string? meaning))
            {
                notes.Add(new OaxColumnStatisticsTypeNoteContract(column.DataType, meaning));
            }
        }
        return notes;
    }

    private static string NextFor(IReadOnlyList<OaxColumnStatistics> columns, OaxStatisticsComputation computation)
    {
        // Three independent flags. Each adds its own sentence, so one answer can carry all three.
        bool missing = columns.Any(static column => column.State == OaxColumnStatisticsState.NotComputed);
        bool stopped = columns.Any(static column => column.State == OaxColumnStatisticsState.Aborted);
        bool unknown = columns.Any(static column => column.State == OaxColumnStatisticsState.UnknownColumn);

        string next = "Report each figure with the meaning 'typeNotes' gives it - a length is not a " +
            "minimum, a count is not a value. The figures carry the state of the last computation run.";

        if (stopped)
        {
            next += " The user stopped the computation, and the columns marked 'aborted' were not finished by then. " +
                "That is a decision: tell them which columns you have and which you do not, and do not ask for the " +
                "stopped ones again unless they say so.";
        }

        // After an aborted computation, Build has already turned every notComputed column into
        // aborted, so in that case this branch never runs.
        if (missing)
        {
            // None means this call computed nothing, so figures that are absent now were lost
            // while the question stood. Every other computation value takes the error text.
            next += computation == OaxStatisticsComputation.None
                ? " The columns marked 'notComputed' lost their figures while the question stood. Say so and ask the " +
                    "user whether to try again, rather than calling again at once."
                : " For the columns marked 'notComputed' the computation ended with an error before it got there, " +
                    "and openAnalyzerX has shown the user the message. Ask them what it said rather than calling again.";
        }

        if (unknown)
        {
            next += " The names marked 'unknownColumn' are not columns of this table. Check them against the " +
                "result's column list before concluding anything - a column that does not exist has no figures to compute.";
        }

        return next;
    }

    /// <summary>
    /// Clone copies the root element out of the document, which is disposed when this method
    /// returns. Without the copy, the returned element would refer to a disposed document.
    /// </summary>
    private static JsonElement Schema(string json)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        return document.RootElement.Clone();
    }
}
