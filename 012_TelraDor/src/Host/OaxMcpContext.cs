using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Logging;

namespace TelraDor.Host;

/// <summary>
/// The tools' way into the running instance: an <see cref="IOaxMcpContext"/> over the application
/// and the project open in it. Without a window, the user is asked through the MCP client
/// (elicitation) by <see cref="Prompt"/>, and the other calls are held meanwhile by
/// <see cref="CallQueue"/>; both are the server host, set once it exists.
/// </summary>
public sealed partial class OaxMcpContext : IOaxMcpContext
{
    /// <summary>
    /// The application and project are fixed at construction and never replaced, so every call on
    /// this context works on the same project object; the constructor rejects a null for either.
    /// </summary>
    private readonly Application _application;
    private readonly Project _project;
    /// <summary>
    /// The policy decides which data classes this installation serves at all. It is separate from
    /// Levels, which the user sets for the open project, and both are checked before user content
    /// goes out.
    /// </summary>
    private readonly IOaxEgressPolicy _policy;
    private readonly IMcpLog _log;
    /// <summary>
    /// Called afresh on every use instead of being cached, so snapshots, instance info and lookups
    /// by id see the store as it is at that moment; without a store the list is empty.
    /// </summary>
    private readonly Func<IReadOnlyList<BaseApp>> _appStore;

    // One caller at a time reads or changes the project.
    private readonly SemaphoreSlim _projectGate = new(1, 1);
    /// <summary>
    /// Both libraries load on first use through Lazy, so the documentation folders are read once
    /// per context and only if a tool asks. A loader may yield null, which the callers below pass
    /// on through null-conditional access.
    /// </summary>
    private readonly Lazy<OaxConceptLibrary?> _concepts;
    private readonly Lazy<OaxAppDocLibrary?> _appDocs;
    /// <summary>
    /// Counts the PIN questions in flight and changes only through Interlocked. Between calls it is
    /// 0 or 1, because a second increment is undone at once.
    /// </summary>
    private int _pinQuestionsOpen;

    public OaxMcpContext(Application application, Project project, IOaxEgressPolicy policy, IMcpLog log,
        Func<IReadOnlyList<BaseApp>>? appStore = null)
    {
        _application = application ?? throw new ArgumentNullException(nameof(application));
        _project = project ?? throw new ArgumentNullException(nameof(project));
        _policy = policy ?? throw new ArgumentNullException(nameof(policy));
        // A missing log falls back to the null log, so the rest of the class never checks it for
        // null.
        _log = log ?? NullMcpLog.Instance;
        _appStore = appStore ?? (() => Array.Empty<BaseApp>());
        // The settings, language and version are read inside the lambda, so they take their values
        // when a tool first needs concepts, not at construction.
        _concepts = new(() => OaxMcpDocLibraries.LoadConcepts(application.SystemSettings?.ResolvedConceptDocsDir,
            Application.LanguageHandler?.LoadedLanguage, Application.ApplicationVersion));
        _appDocs = new(() => OaxMcpDocLibraries.LoadAppDocs(application.SystemSettings?.ResolvedAppDocsDir));
        // Registers the installed apps' ids before any tool call arrives; the returned list is not
        // needed here.
        RefreshApps();
    }

    /// <summary>Asks the user behind a session; null until the server host exists.</summary>
    public IMcpUserPrompt? Prompt { get; set; }

    /// <summary>Holds the waiting calls while the user answers; null until the server host exists.</summary>
    public IMcpCallQueue? CallQueue { get; set; }

    /// <summary>The id under which the service offers this instance; null without the service.</summary>
    public Func<string?>? InstanceId { get; set; }

    /// <summary>What the user has released of the open project. Starts with every level.</summary>
    public OaxReleaseLevel Levels { get; set; } = Enum.GetValues<OaxReleaseLevel>().Aggregate(OaxReleaseLevel.None, (all, level) => all | level);

    /// <summary>Where the start program shows the pin, in the words the refusals quote.</summary>
    public string PinLocation { get; set; } = "The pin is printed in the console window of the openAnalyzerX MCP start program, on the line 'PIN:'.";

    /// <summary>
    /// Holds the pairing state the pairing methods below read and forward to: which session is
    /// unlocked, which session holds the instance, the lock and the attempts left.
    /// </summary>
    public OaxMcpPinGate Pins { get; } = new();

    /// <summary>
    /// ForgetSession ends this mode with CouplingEnded when the closing session is the one it is on
    /// for.
    /// </summary>
    public OaxRunThroughMode RunThrough { get; } = new();

    /// <summary>
    /// Keeps the registers of app ids and project node ids under which tools see them; CreateAccess
    /// rebuilds the node register when the project's node set changes.
    /// </summary>
    public OaxIdHashHandler IdHashes { get; } = new();

    public Application Application => _application;

    public Project Project => _project;

    // ----- app store, instance, pool -----

    private IReadOnlyList<BaseApp> RefreshApps()
    {
        // A null store result counts as empty. Apps with a null or empty global id are left out of
        // the id register but are still returned and counted, so AppCount can be larger than the
        // number of registered ids.
        var apps = _appStore() ?? Array.Empty<BaseApp>();
        IdHashes.SetApps(apps.Where(app => !string.IsNullOrEmpty(app?.GlobalID)).Select(app => app.GlobalID));
        return apps;
    }

    /// <summary>
    /// Matches ids ignoring case. When two apps share an id, the first in store order wins; a null
    /// store gives null.
    /// </summary>
    private BaseApp? FindInstalledApp(string globalId) =>
        _appStore()?.FirstOrDefault(app => string.Equals(app?.GlobalID, globalId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each snapshot also registers the apps' ids again, so ids taken from this list resolve in
    /// later calls.
    /// </summary>
    public Task<IReadOnlyList<BaseApp>> GetAppStoreSnapshotAsync(CancellationToken ct) => Task.FromResult(RefreshApps());

    public Task<OaxInstanceInfo> GetInstanceInfoAsync(CancellationToken ct)
    {
        // When GetConsentState returns null for a class without a release gate, StructureAccess
        // and StructureHint stay null. Mode reports "run" for any activity, result restoring
        // included.
        var structure = GetConsentState(OaxDataClass.ProjectStructure);
        return Task.FromResult(new OaxInstanceInfo
        {
            Application = Application.ApplicationName,
            InstanceId = InstanceId?.Invoke(),
            Version = Application.ApplicationVersion,
            Mode = IsBusy(out _) ? "run" : "edit",
            Language = Application.LanguageHandler?.LoadedLanguage,
            ProjectTitle = _project.ProjectName,
            AppCount = RefreshApps().Count,
            StructureAccess = structure?.State,
            StructureHint = structure?.Hint,
        });
    }

    /// <summary>
    /// A root counts as shipped when it is read-only or its path equals the test data folder after
    /// trailing slashes are trimmed, ignoring case: "C:\Data\Test\" and "c:\data\test" match. The
    /// user's own roots are skipped unless the resource pool level is set, and withheld records
    /// that at least one was skipped.
    /// </summary>
    public Task<OaxResourcePoolSnapshot> GetResourcePoolAsync(CancellationToken ct)
    {
        // The user's own folders come only with the resource pool level; the test data always.
        bool full = (Levels & OaxReleaseLevel.ResourcePool) == OaxReleaseLevel.ResourcePool;
        string testData = _application.SystemSettings?.ResolvedTestDataDir;
        var baseFolders = new List<OaxResourceBaseFolder>();
        var rows = new List<OaxResourcePoolRow>();
        bool withheld = false;
        // Without a pool handler there are no roots, so the snapshot has no folders and its scope
        // depends on Levels alone.
        foreach (var root in _application.PoolHandler?.Pools ?? [])
        {
            bool shipped = root is ApplicationLogic.ResourcePools.Entries.ReadonlyRootFolder
                || string.Equals(root.ResourcePath?.TrimEnd('/', '\\'), testData?.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase);
            if (!shipped && !full)
            {
                withheld = true;
                continue;
            }

            // Read from disk as the pool window does when it shows the folder.
            if (root.IsAvailable())
                root.ReloadEntries();
            // Taken before the Add, so it is this root's position in baseFolders; every row below
            // refers back to its folder by this number.
            int index = baseFolders.Count;
            baseFolders.Add(new OaxResourceBaseFolder(root.Name, shipped, root.IsOnNetwork(), shipped, root.IsAvailable()));
            foreach (var (path, entry) in ApplicationLogic.ResourcePools.ResourcePoolHandler.EnumerateInDisplayOrder(root))
            {
                // An entry that is not a resource file gives true in the third argument and nulls
                // for extension, size and insert kind.
                var file = entry as ApplicationLogic.ResourcePools.Entries.BaseResourceFile;
                rows.Add(new OaxResourcePoolRow(index, path, file == null, entry.Name, file?.ExtensionDisplay, file?.SizeBytes, file?.InsertKind));
            }
        }

        // The two flags after withheld say whether the policy serves the pool at all and whether
        // the user released any level; the three strings are fixed labels passed through
        // unchanged.
        return Task.FromResult(new OaxResourcePoolSnapshot(
            full ? OaxResourcePoolScope.Full : OaxResourcePoolScope.TestDataOnly,
            withheld, IsServed(OaxDataClass.ResourcePool), Levels != OaxReleaseLevel.None,
            "AI release", "Release levels", "Resource pool", baseFolders, rows));
    }

    // ----- busy state and run signs -----

    public bool IsBusy(out string? reason)
    {
        // A yes/no view of GetActivity. The reason is the activity's hint, or null when nothing is
        // going on.
        var activity = GetActivity(out var hint);
        reason = activity == OaxActivity.None ? null : hint;
        return activity != OaxActivity.None;
    }

    /// <summary>
    /// Checks run in order, so while a run this context started is still going and results are also
    /// restoring, only LongOperation is reported. A completed or absent run task counts as idle.
    /// </summary>
    public OaxActivity GetActivity(out string? hint)
    {
        // The runs of this instance are the ones the tools start; no window starts others.
        if (_runningTask is { IsCompleted: false })
        {
            hint = "A run of the open project is under way.";
            return OaxActivity.LongOperation;
        }

        if (_project.ResultRestore?.IsBusy == true)
        {
            hint = "Results of the open project are being restored.";
            return OaxActivity.ResultsRestoring;
        }

        hint = null;
        return OaxActivity.None;
    }

    public OaxRunSigns GetRunSigns()
    {
        // The heartbeat's node id becomes a short step id only if the node exists in the open
        // project and the current node register knows it. Otherwise CurrentStepId is null, while
        // the name (when the node exists) and the timings still come through.
        string nodeId = ExecutionHeartbeat.CurrentNodeId;
        var node = string.IsNullOrEmpty(nodeId) ? null : _project.GetAppNode(nodeId);
        var register = IdHashes.Nodes;
        TelraDor.Contracts.OaxNodeId? stepId = null;
        if (node != null && register != null && register.TryDescribe(nodeId, out var shortId, out _))
            stepId = shortId;
        return new OaxRunSigns
        {
            UiIdleMs = ExecutionHeartbeat.UiIdleMs,
            RunIdleMs = ExecutionHeartbeat.RunIdleMs,
            IsExecuting = ExecutionHeartbeat.IsExecuting,
            StepsRemaining = ExecutionHeartbeat.StepsRemaining,
            CurrentStepId = stepId,
            CurrentStepName = node?.DisplayName,
            CurrentStepRunningMs = ExecutionHeartbeat.CurrentStepRunningMs,
        };
    }

    // ----- documentation -----

    public OaxAppDocumentation? TryGetCuratedDocumentation(string globalId, string version)
    {
        // The text is looked up in the loaded language, or under an empty language when none is
        // loaded. A text without a documented version counts as matching; any other version must
        // be equal ordinally, so "1.2" and "1.2.0" do not match.
        var library = _appDocs.Value;
        string? text = library?.TryGetText(globalId, Application.LanguageHandler?.LoadedLanguage ?? string.Empty);
        if (string.IsNullOrWhiteSpace(text))
            return null;
        string? documented = OaxMcpDocLibraries.DocumentedVersion(text);
        return new OaxAppDocumentation
        {
            Text = text,
            Version = documented,
            VersionMatches = documented == null || string.Equals(documented, version, StringComparison.Ordinal),
        };
    }

    public OaxConceptLibrary GetConceptLibrary() => _concepts.Value!;

    public OaxAppDocLibrary GetAppDocLibrary() => _appDocs.Value!;

    // ----- project access -----

    public async Task<T> BuildFromProjectAsync<T>(Func<OaxProjectAccess, T> build, CancellationToken ct)
    {
        // The wait uses the caller's token, so a cancelled wait throws before build runs and
        // nothing is released. build runs under the gate, but anything it keeps from the access
        // and uses later is outside it.
        await _projectGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return build(CreateAccess());
        }
        finally
        {
            _projectGate.Release();
        }
    }

    private OaxProjectAccess CreateAccess()
    {
        // Rebuilds the node register only when its version differs from NodeSetVersion. With a
        // register built at 7 and the project at 8, it is rebuilt and stored; at 7 it is reused,
        // so short ids stay stable between calls that leave the node set alone.
        int version = _project.NodeSetVersion;
        var register = IdHashes.Nodes;
        if (register == null || register.Version != version)
        {
            register = IdHashes.BuildNodeRegister(_project, version);
            IdHashes.SetNodes(register);
        }

        // Levels and StatisticsServed are copied when the access is created.
        // DescribeParameterValue and ColumnStatisticsOf read Levels again on each call, so a
        // change the user makes meanwhile takes effect in them at once.
        var library = _appDocs.Value;
        return new OaxProjectAccess
        {
            Project = _project,
            Ids = IdHashes.CreateScope(register),
            Levels = Levels,
            StatisticsServed = IsServed(OaxDataClass.ResultStatistics),
            SelectedNode = _selectedNode,
            SelectionCameFromTool = _selectionFromTool,
            TryGetTableShape = TableShapeOf,
            TryGetTableColumns = TableColumnsOf,
            TryGetColumnStatistics = ColumnStatisticsOf,
            TryGetExpanded = node => node?.Expanded,
            DescribeParameterValue = DescribeParameterValue,
            TryGetInstalledAppName = id => FindInstalledApp(id)?.Name,
            TryGetInstalledAppVersion = id => FindInstalledApp(id)?.VersionString,
            TryGetInstalledAppDocumentation = (id, language) => FindInstalledApp(id)?.GetDocumentation(language),
            TryGetDocumentedAppVersion = id => OaxMcpDocLibraries.DocumentedVersion(library?.TryGetText(id, string.Empty)),
            TryGetAppProfile = id => library?.Profiles.FirstOrDefault(p => string.Equals(p.GlobalId, id, StringComparison.OrdinalIgnoreCase)),
            TryGetAppProfileDocVersion = () => library?.DocVersion,
        };
    }

    /// <summary>
    /// What a parameter is set to, as far as the user released parameter values: a confidential
    /// parameter is withheld, a reference is named by its node, a list comes as its entries.
    /// </summary>
    private OaxParameterValue? DescribeParameterValue(ApplicationLogic.ParameterSignatures.BaseParameterSignature parameter)
    {
        // Nothing at all is given without the parameter values level. A confidential parameter
        // gives only its withheld flag and the "confidential" treatment, never its assignments.
        if ((Levels & OaxReleaseLevel.ParameterValues) != OaxReleaseLevel.ParameterValues || parameter == null)
            return null;
        if (parameter.IsSensible)
            return new OaxParameterValue(null, null, true, "confidential", null, null, null);

        // Each assignment becomes an entry at its position. A reference gives a link by node id,
        // plus the item id for an item reference; any other assignment gives its value's ToString
        // and its display value as PlainValue.
        var entries = (parameter.Assignments ?? []).Select((assignment, index) => assignment switch
        {
            ApplicationLogic.Assignments.ReferenceAssignment reference =>
                OaxParameterEntry.Link(index, reference.Reference?.NodeID, (reference.Reference as ApplicationLogic.ItemReference)?.ItemID, null),
            _ => OaxParameterEntry.Typed(index, assignment.DataObject?.Value?.ToString(), assignment.DataObject?.DisplayValue, "PlainValue"),
        }).ToList();
        // An array parameter always gets the list form, even with one or no entries. A plain
        // parameter without assignments gives a value whose fields are all null.
        if (entries.Count > 1 || parameter.IsArray)
            return new OaxParameterValue(null, null, false, null, null, null, null, Entries: entries);
        var single = entries.FirstOrDefault();
        return new OaxParameterValue(single?.Value, single?.DisplayValue, false, null, single?.Treatment, null, null,
            ValueSource: single?.FromNodeLocalId);
    }

    private ApplicationLogic.DatabaseWrapper.Table? TableOf(BaseResult result)
    {
        var database = _project.Database;
        // Only a table reference result whose named table exists in the project database resolves.
        // Any other result, a missing database or a table that is gone gives null, which the
        // callers turn into their no-table forms.
        if (result is not TableReferenceResult table || string.IsNullOrEmpty(table.TableName) || database == null
            || !database.TableExists(table.TableName))
            return null;
        return database.GetTable(table.TableName);
    }

    private OaxTableShape? TableShapeOf(BaseResult result)
    {
        var table = TableOf(result);
        return table == null ? null : new OaxTableShape(table.GetRowCount(), table.GetColumnCount());
    }

    private IReadOnlyList<OaxTableColumn>? TableColumnsOf(BaseApp app, BaseResult result, int offset, int limit)
    {
        var table = TableOf(result);
        // Offset and limit are clamped at zero, so a negative limit gives an empty list. Offset 10
        // with limit 5 on 12 columns gives the columns at indexes 10 and 11; the column name fills
        // both name fields.
        return table?.GetAllColumns().Skip(Math.Max(0, offset)).Take(Math.Max(0, limit))
            .Select(column => new OaxTableColumn(column.GetName(), column.GetName(), OaxColumnTypeName.Of(column)))
            .ToList();
    }

    private OaxColumnStatisticsResult ColumnStatisticsOf(BaseResult result, IReadOnlyList<string> names)
    {
        // The level, the result type and the table are checked in that order, and the first
        // failure returns no columns with its outcome.
        if ((Levels & OaxReleaseLevel.StatisticValues) != OaxReleaseLevel.StatisticValues)
            return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.LevelNotReleased);
        if (result is not TableReferenceResult)
            return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.NotATableResult);
        var table = TableOf(result);
        if (table == null)
            return OaxColumnStatisticsResult.Nothing(OaxColumnStatisticsOutcome.TableUnavailable);

        var columns = new List<OaxColumnStatistics>();
        // Gives one entry per requested name in request order, so unknown names and duplicates
        // keep their place; a null name list gives an empty delivery.
        foreach (var name in names ?? [])
        {
            var column = table.ColumnExists(name) ? table.GetColumn(name) : null;
            if (column == null)
            {
                columns.Add(OaxColumnStatistics.UnknownColumn(name));
                continue;
            }

            string type = OaxColumnTypeName.Of(column);
            // Statistics the database cannot give, or gives as null, are reported as not computed,
            // with the column type still filled in.
            if (!_project.Database.TryGetColumnStatistics(table, column, out var stats) || stats == null)
            {
                columns.Add(OaxColumnStatistics.NotComputed(name, type));
                continue;
            }

            columns.Add(new OaxColumnStatistics
            {
                Name = name, DataType = type, State = OaxColumnStatisticsState.Available,
                RowCount = stats.Count, CountNull = stats.CountNullValue, CountDistinct = stats.CountDistinctValue,
                MinNumber = stats.MinNumber, MaxNumber = stats.MaxNumber, SumNumber = stats.SumNumber, AvgNumber = stats.AvgNumber,
                VariancePopulation = stats.VariancePopulation, StdDevPopulation = stats.StdDevPopulation,
                VarianceSample = stats.VarianceSample, StdDevSample = stats.StdDevSample,
                MinDate = stats.MinDate, MaxDate = stats.MaxDate, MinTime = stats.MinTime, MaxTime = stats.MaxTime,
                MinTextLength = stats.MinTextLength, MaxTextLength = stats.MaxTextLength,
                CountFalse = stats.CountFalse, CountTrue = stats.CountTrue,
            });
        }

        return OaxColumnStatisticsResult.Delivered(columns);
    }

    // ----- consent, policy, pairing -----

    public bool IsServed(OaxDataClass dataClass) => _policy.IsAllowed(dataClass);

    /// <summary>
    /// Classes without user content get null. Otherwise the checks run in order: not served by the
    /// policy, then an empty project, then the release level. An empty project says whether it has
    /// a save path, except for the resource pool, which does not depend on the project's steps.
    /// </summary>
    public OaxConsentState GetConsentState(OaxDataClass dataClass)
    {
        // The descriptions of the instance and of the documentation have no release gate.
        if (!OaxDataClasses.CarriesUserContent(dataClass))
            return null!;
        if (!IsServed(dataClass))
            return new OaxConsentState { State = "notConfigured", Hint = "This installation does not offer it; there is no switch to ask the user for." };

        bool empty = _project.RootNode == null || !_project.RootNode.HasChildren;
        if (empty && dataClass != OaxDataClass.ResourcePool)
        {
            return string.IsNullOrEmpty(_project.ProjectSaveFilePath)
                ? new OaxConsentState { State = OaxConsentState.EmptyUnnamedProject, Hint = "Ask the user to open their project." }
                : new OaxConsentState { State = OaxConsentState.EmptyNamedProject, Hint = "The open project has no steps yet; ask the user to open the project they mean." };
        }

        // The pool and every unlisted class need None, so they are released as soon as any level
        // is set. With only Execution set, ProjectExecution is released and ResultStatistics is
        // not.
        OaxReleaseLevel needed = dataClass switch
        {
            OaxDataClass.ResultStatistics => OaxReleaseLevel.StatisticValues,
            OaxDataClass.ProjectExecution => OaxReleaseLevel.Execution,
            OaxDataClass.ResourcePool => OaxReleaseLevel.None,
            _ => OaxReleaseLevel.None,
        };
        bool released = Levels != OaxReleaseLevel.None && (Levels & needed) == needed;
        return released
            ? new OaxConsentState { State = "released" }
            : new OaxConsentState { State = "notReleased", Hint = "Ask the user to release it for the open project, and say what you need it for." };
    }

    public bool IsSessionUnlocked(string sessionId) => Pins.IsSessionUnlocked(sessionId);

    public OaxUnlockResult TryUnlockSession(string sessionId, string pin) => Pins.TryUnlock(sessionId, pin);

    public async Task<OaxPinPromptResult> TryPairSessionByPromptAsync(string sessionId, CancellationToken ct)
    {
        // Cheap checks come first, so a paired, locked or held instance never prompts; without a
        // prompt channel or a session id nothing is asked.
        if (Pins.IsSessionUnlocked(sessionId))
            return OaxPinPromptState.AlreadyPaired;
        if (Pins.IsLocked)
            return OaxPinPromptState.Locked;
        if (Pins.HolderSessionId != null)
            return OaxPinPromptState.InstanceBusy;
        var prompt = Prompt;
        if (prompt == null || string.IsNullOrEmpty(sessionId))
            return OaxPinPromptState.NotAsked;
        // One question at a time: a second call while the user types is told so.
        if (Interlocked.Increment(ref _pinQuestionsOpen) > 1)
        {
            // Undoes this call's own increment, so the count stays at the one question already
            // open.
            Interlocked.Decrement(ref _pinQuestionsOpen);
            return OaxPinPromptState.Asking;
        }

        McpPromptResult answer;
        try
        {
            // Minimum and maximum are both the PIN length, so the client accepts only a
            // full-length answer; the message falls back to "PIN" without language texts.
            answer = await prompt.AskForTextAsync(sessionId, new McpTextPrompt
            {
                Message = Application.LanguageHandler?.AllText.Messages.Informations.T_McpPinPrompt ?? "PIN",
                FieldName = "pin",
                FieldTitle = "PIN",
                FieldDescription = PinLocation,
                MinLength = OaxMcpPinGate.PinLength,
                MaxLength = OaxMcpPinGate.PinLength,
            }, ct).ConfigureAwait(false);
        }
        finally
        {
            // Runs in finally, so a cancelled or failed prompt frees the slot for the next call.
            Interlocked.Decrement(ref _pinQuestionsOpen);
        }

        // A decline, a cancel or any other outcome without an answer gives NotAsked and spends no
        // attempt.
        if (answer.Outcome != McpPromptOutcome.Answered)
            return OaxPinPromptState.NotAsked;

        // The answer goes through the same TryUnlock as a PIN sent directly, so the attempts count
        // the same way; a success reports AlreadyPaired.
        var result = Pins.TryUnlock(sessionId, answer.Value);
        return result.Status switch
        {
            OaxUnlockStatus.Unlocked => OaxPinPromptState.AlreadyPaired,
            OaxUnlockStatus.WrongPin => new OaxPinPromptResult(OaxPinPromptState.WrongPin, result.AttemptsLeft),
            OaxUnlockStatus.Locked => OaxPinPromptState.Locked,
            OaxUnlockStatus.InstanceBusy => OaxPinPromptState.InstanceBusy,
            _ => OaxPinPromptState.NotAsked,
        };
    }

    /// <summary>
    /// No pairing is needed when the policy serves no user content. Otherwise the order matches
    /// TryPairSessionByPromptAsync: paired, locked, held by another session, then required.
    /// </summary>
    public string DescribePairingState(string sessionId)
    {
        if (!OaxDataClasses.ServesUserContent(_policy))
            return "notRequired";
        if (Pins.IsSessionUnlocked(sessionId))
            return "paired";
        if (Pins.IsLocked)
            return "locked";
        return Pins.HolderSessionId != null ? "instanceBusy" : "required";
    }

    public string DescribePinLocation() => PinLocation;

    /// <summary>Drops what a closed session held: its pairing, its notices and its source reads.</summary>
    public void ForgetSession(string sessionId)
    {
        // Run-through mode ends only when the session id matches exactly, case included. A null
        // session id removes the source reads kept under the empty string, inside the same lock
        // the reads are kept under.
        Pins.ForgetSession(sessionId);
        if (RunThrough.Describe() is { IsOn: true } mode && string.Equals(mode.SessionId, sessionId, StringComparison.Ordinal))
            RunThrough.End(OaxRunThroughEndReason.CouplingEnded);
        lock (_sourceReads)
            _sourceReads.Remove(sessionId ?? string.Empty);
    }
}
