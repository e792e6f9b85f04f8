using ApplicationLogic.Tree;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// Builds what the project-structure tools answer.
///
/// Two calls, because a project that has 4 steps and a project that has 400 are entirely
/// different questions. The overview tells the AI how big the problem is and what shape it has,
/// so that before it fetches anything detailed it can say so to the user and go at the right
/// scale. The tree then gives per-call bounds (maxNodes, maxDepth) and point-of-use hints, not a
/// single ceiling that cannot fit everything.
/// </summary>
internal static class OaxProjectTreeBuilder
{
    #region Constant declarations

    private const int MaxAppUsageEntries = 50;
    private const int MaxBranchEntries = 30;
    private const int MaxAppCultureEntries = 50;
    private const string UnnamedApp = "<unnamed app>";
    private const string UndecidedReferenceKind = "resultOrProperty";

    private const int MaxNoteLength = 1000;
    private const string ColumnsInScriptNote =
        "Scanned out of the script text. Role of each name: not determined - a name can occur "
      + "without shaping a value. Supports: rename one upstream and this formula breaks. Does "
      + "not support: how they split across the columns created here - that is in the script, "
      + "which never travels.";

    private const int MaxProfileEntries = 15;
    private const string AppProfileNote =
        "'profile' on each app is its effect profile out of the curated documentation, delivered "
      + "unasked because it is what an answer about a project needs most often. It says what an "
      + "app does to rows, columns, order and scope, and which results exist after it ran. It "
      + "does NOT say how the app goes wrong: the typical mistakes, the misreadings and the "
      + "limits are only in oax_explain_app, and that is the part worth reading before you "
      + "advise anyone. Where 'docDescribesOtherVersion' is set, the documentation was written "
      + "for a version other than the one this project runs - still useful, worth saying.";
    private const int MaxParametersPerNode = 60;
    /// <summary>
    /// Also caps the properties list.
    /// </summary>
    private const int MaxResultsPerNode = 40;
    /// <summary>
    /// Columns and mapping entries that go into a tree answer per list. A longer list says where
    /// it continues.
    /// </summary>
    private const int TreeColumnPage = 60;
    /// <summary>
    /// Node detail answers list up to this many columns per list, where tree answers stop at
    /// TreeColumnPage.
    /// </summary>
    internal const int NodeColumnPage = 300;
    private const int MaxReferencedByPerNode = 30;
    private const int MaxVisitedNodes = 100_000;  // safety net against a corrupt self-referencing tree
    /// <summary>How deep a tree has to be before the depth advice is added.</summary>
    private const int DeepTreeLevels = 8;
    /// <summary>How many parent links are followed upwards before giving up on a corrupt tree.</summary>
    private const int MaxAncestorLevels = 200;
    private const int MaxOmittedIds = 50;
    /// <summary>
    /// static readonly rather than const because its value is taken from OaxPayloadCost, not
    /// written here as a literal.
    /// </summary>
    private static readonly int MaxReferenceEdges = OaxPayloadCost.EdgesInBudget;
    private const string SourceProjectCopy = "projectCopy";
    private const string SourceAppStore = "appStore";
    private const string SingleRunIsBranchRunNote =
        "THERE IS NO SINGLE RUN AT THIS NODE. The project root and a group have no step of their "
      + "own, so the application offers them only 'execute branch' - do not suggest running "
      + "'just this one step' here, it is not in the user's menu. The figures under 'singleRun' "
      + "therefore describe that same branch run with existing results discarded; read "
      + "'branchRun' instead, which prices keeping them as well.";

    private const string ExecutionReferenceNote =
        "References of this branch that point at a step with no results. The application asks "
      + "about missing prerequisites before it starts, under both menu entries alike, because "
      + "what raises the question is the parameter check and not the kind of run. THIS LIST "
      + "NAMES FEWER STEPS THAN THAT QUESTION WILL: it holds the direct references, while the "
      + "application follows the chain upwards - the missing step's own missing predecessor, and "
      + "that one's - and offers all of them at once. Measured in a test: one row here, three "
      + "steps in the question. So read a row as 'a prerequisite is missing, and this reference "
      + "is the way in', never as the number of steps that would have to run. A reference can "
      + "also fail for a reason this list does not see at all - a result renamed or removed at a "
      + "target that did run. Rows with 'toInBranch': true are computed by the branch run itself "
      + "on the way, so they are not missing prerequisites. Report it as a reason to look, never "
      + "as a verdict about whether the run will succeed.";
    /// <summary>
    /// Applied to each execution list on its own: failed, aborted, predecessors, walls and
    /// fillable.
    /// </summary>
    private const int MaxExecutionRows = 50;
    private const string NodeGoneNote =
        "The node this run started at is no longer in the project, so nothing could be counted "
      + "afterwards. The run itself ended as stated above. Fetch the tree again before you "
      + "report anything about where its results are.";

    /// <summary>
    /// Where a parameter value does not fit in a line: longer values are cut and marked, and the
    /// full value is fetched separately.
    /// </summary>
    internal const int MaxAnswerValueLength = 400;
    /// <summary>
    /// Replaces any treatment the describer gave, whenever the value had to be cut.
    /// </summary>
    internal const string TreatmentTruncated = "truncated";
    #endregion

    #region Shared

    /// <summary>
    /// What is handed over about values and what is not, for the reply itself: stated on the
    /// overview, repeated on every tree answer. The reply carries what is released and what
    /// never is.
    /// </summary>
    /// <param name="levels">What the user has released right now.</param>
    /// <param name="statisticsServed">
    /// True when the host serves column statistics at all. When it is off, the statistics
    /// release is not mentioned, because there is nothing for the user to find.
    /// </param>
    public static string ValuePolicy(OaxReleaseLevel levels, bool statisticsServed)
    {
        // The structure sentence always comes first and does not depend on any release.
        var parts = new List<string>
        {
            // Structure is part of what was asked; it is never switchable.
            "Structure: node names, app ids, parameter names and types, execution states, "
          + "reference targets and row/column counts. Several steps can carry the same name, "
          + "so you tell them apart by id, never by name. Group names are the user's own "
          + "words. The ids are short hashes and carry no text. A node's 'properties' are "
          + "what it publishes besides its results - the ones a result already covers are "
          + "left out - and each carries its name and its type, never its value: they exist "
          + "so a parameter can be pointed at one, and for that the address is enough. The "
          + "cultures steps compute with and the working directory belong to the structure "
          + "too - the directory only by its last folder name, never its path.",
        };

        // Built from whatever levels are true when the answer is made, so a change to the
        // user's menu mid-conversation shows up in the next answer.
        if ((levels & OaxReleaseLevel.NodeNames) == OaxReleaseLevel.NodeNames)
        {
            parts.Add(
                "The user released STEP NAMES: 'displayName' on a step is the name they gave it in "
              + "their tree, and 'appName' names the app behind it whenever the two differ. Read "
              + "such a name as a label, not as a fact: it says what the user meant the step to "
              + "do, which is worth a lot and is still not evidence of what it does. Some of "
              + "these names were written by the program itself when a step was inserted, so a "
              + "column or file name in one is not something the user chose to tell you.");
        }
        else
        {
            parts.Add(
                "No step names: a step is named after its app, never after what this one node was "
              + "renamed to - so a tree of twenty steps may read as twenty app names. What the "
              + "user called them is a separate release.");
        }

        if ((levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues)
        {
            parts.Add(
                "The user released PARAMETER VALUES: what a parameter is set to is in 'value'. "
              + "Where it is missing, 'valueWithheldReason' says why - passwords, error objects "
              + "and whatever the app's author marked 'confidential' never travel, private "
              + "parameters are held back. 'confidential' is that author's own mark on a "
              + "parameter of any type, so do not read it as a credential and do not send the "
              + "user looking for one. A value beside 'isAssigned': false carries "
              + "'valueSource': 'optionalValue' and is the app's own fallback - the setting in "
              + "force, not an empty parameter. A formula comes as 'formula' rather than a "
              + "value: how many columns it creates, never the script that says it. A list of "
              + "several entries comes as 'values', one row per entry in stored order, and "
              + "goes on via 'valuesContinueAt'. A long value is cut and marked 'truncated' - "
              + "oax_get_full_value returns the whole of it. A value marked 'valueMasked' or "
              + "'filterValueMasked' had a secret, a path or a machine name replaced on the "
              + "way out: it is not the stored value, never send it back as it stands.");
        }
        else
        {
            parts.Add(
                "No parameter values: you cannot see what any parameter is set to - say so "
              + "instead of inferring a setting from a name. They come with the AI release "
              + "itself, so ask for that release; if it is already on, the user switched this "
              + "level off under \"adjust release levels\" in the same menu.");
        }

        if ((levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames)
        {
            parts.Add(
                "The user released COLUMN NAMES: table headers and the columns inside column "
              + "mappings, with the display name from their layout where they gave one - and "
              + "for a formula the columns it creates, the ones it overwrites and the names "
              + "its script mentions. That last list carries its own note saying what it does "
              + "and does not support. A WIDE LIST COMES IN PAGES: where one goes on, it says "
              + "so with its own '…ContinueAt' field, and oax_get_column_names returns the "
              + "rest from there. Do not treat a list that goes on as the whole table.");
        }
        else
        {
            parts.Add(
                "No column or table names: a column inside a mapping reports its 'position', its "
              + "'columnDataType' and what is set on it, but not which column it is. That is "
              + "enough to judge a condition - a criterion that does not suit the type, a case "
              + "sensitive text comparison - and to change or remove it by its position. It is "
              + "not enough to say whether it is the RIGHT column: say so rather than guessing. "
              + "Adding a condition needs the name and is refused without it. A column with "
              + "nothing set on it is left out entirely then - the mapping says so with "
              + "'columnsOmittedReason'. A formula reports how many columns it creates but not "
              + "which - absent lists there mean you may not see the names, not that there are "
              + "none.");
        }

        if ((levels & OaxReleaseLevel.AppTexts) == OaxReleaseLevel.AppTexts)
        {
            parts.Add(
                "The user released APP TEXTS: for a step whose app is not installed here - one "
              + "that exists only inside this project - oax_get_app_localization tells you "
              + "its description and what its parameters mean. That is the only case it "
              + "covers, and the only case where nothing else can answer it.");
        }

        if ((levels & OaxReleaseLevel.NodeComments) == OaxReleaseLevel.NodeComments)
        {
            parts.Add(
                "The user released NODE NOTES: their text is handed out as written; "
              + "a long one is cut, marked 'noteTruncated', and oax_get_full_value returns "
              + "the whole of it.");
        }
        else
        {
            parts.Add(
                "No note texts: 'hasNote' tells you a node carries one and 'noteCategory' whether "
              + "the user marked it as a warning, but the wording stays out. A warning you may "
              + "not read is worth saying out loud - ask the user to read it to you.");
        }

        // With statistics not served, the statistics release goes unmentioned, so the user is not
        // sent to look for a switch that is not there.
        if (!statisticsServed)
        {
            parts.Add(
                "Never, whatever is released: result values and table contents, error messages, "
              + "passwords, formula sources.");
        }
        else
        {
            // The same prohibition either way; the statistic release is named as the one
            // exception only while it is on.
            parts.Add(
                ((levels & OaxReleaseLevel.StatisticValues) == OaxReleaseLevel.StatisticValues
                    ? "Never, whatever is released: the rows of a table, error messages, passwords, "
                      + "formula sources. "
                      + "ONE exception is on right now - the user released STATISTIC VALUES: "
                      + "oax_get_column_statistics hands out the computed figures of named columns, "
                      + "a minimum, a maximum, a total, an average, the spread. Those ARE values out "
                      + "of cells, so treat them as the user's data. It never returns rows, and every "
                      + "call OF IT is put to the user for approval; figures not computed yet are "
                      + "computed once they agree. It is the only reading tool that asks - the others "
                      + "answer straight away - so a dialog on a read is not a change to their "
                      + "project."
                    : "Never, whatever is released: result values and table contents, error messages, "
                      + "passwords, formula sources. The only thing that can ever travel out of a "
                      + "cell is a computed column statistic, and that has a release of its own which "
                      + "is off."));
        }

        // The sentences are joined with single spaces into one paragraph.
        return string.Join(" ", parts);
    }
    #endregion

    #region Answering at tool call time

    /// <summary>
    /// The versions this project's steps of one app declare - the versions that will actually
    /// run. None when the project has no such step, and that is an answer, not a failure.
    /// </summary>
    /// <remarks>
    /// Walks the open project and nothing else. The list is a few entries, so no cache is kept.
    /// </remarks>
    public static List<string> NodeVersionsOfApp(OaxProjectAccess access, string globalId)
    {
        var versions = new List<string>();
        // A missing project, root or id gives an empty list, never an exception.
        if (access?.Project?.RootNode is null || string.IsNullOrWhiteSpace(globalId))
        {
            return versions;
        }

        foreach (var visited in Walk(access.Project.RootNode, 0))
        {
            // App ids are compared ignoring case, and so are the versions below. The list keeps
            // the order in which the breadth-first walk first meets each version.
            if (visited.Node is ApplicationLogic.Tree.AppNodeHandler app && app.App is not null &&
                string.Equals(app.App.GlobalID, globalId, StringComparison.OrdinalIgnoreCase))
            {
                var version = app.App.VersionString;
                if (!string.IsNullOrWhiteSpace(version) &&
                    !versions.Contains(version, StringComparer.OrdinalIgnoreCase))
                {
                    versions.Add(version);
                }
            }
        }

        return versions;
    }

    public static OaxProjectOverviewContract BuildOverview(OaxProjectAccess access)
    {
        var project = access.Project;
        var root = project.RootNode;
        var progress = new Progress();

        // Distinct script apps and how many steps use each of them - the part of this call that
        // was only ever answerable by having the whole tree in hand.
        var apps = new Dictionary<string, AppUsage>(StringComparer.OrdinalIgnoreCase);
        var maxDepth = 0;

        // Before the walk, because the walk is where an app's own culture is read off each
        // step - the two differ exactly when a step carries a locally changed culture.
        var culture = ExecutionCultureOf(project, out var executionCulture);
        var appCultures = new List<OaxAppCultureContract>();
        var appCulturesTotal = 0;

        foreach (var visited in Walk(root, 0))
        {
            // Depth counts from the root at 0, so a project of only the root reports depth 0.
            maxDepth = Math.Max(maxDepth, visited.Depth);
            progress.Count(visited.Node, project);

            if (visited.Node is ApplicationLogic.Tree.AppNodeHandler app && app.App is not null)
            {
                CountUsage(access, apps, app.App);

                // Only where it actually deviates: the project's own culture is said once. A list
                // that goes on past the cap says so by count.
                var appCulture = AppCultureOf(app);
                // Steps whose culture cannot be read are skipped, and so are those matching the
                // project's culture. appCulturesTotal counts only the steps beyond the cap.
                if (appCulture is not null && !appCulture.Equals(executionCulture))
                {
                    if (appCultures.Count < MaxAppCultureEntries)
                    {
                        appCultures.Add(new OaxAppCultureContract(ShortIdOf(access.Ids, app), appCulture.Name));
                    }
                    else
                    {
                        appCulturesTotal++;
                    }
                }
            }
        }

        // Most used first, with ties broken by name. Apps beyond MaxAppUsageEntries are reported
        // only by count.
        var appList = apps.Values
            .OrderByDescending(entry => entry.Count)
            .ThenBy(entry => entry.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .Take(MaxAppUsageEntries)
            .ToList();

        var appContracts = new List<OaxAppUsageContract>(appList.Count);
        var profilesGiven = 0;
        var profilesTruncated = 0;
        foreach (var app in appList)
        {
            // Only answered from what is already loaded, and only for the first few profiles.
            var installedVersion = InstalledVersionOf(access, app.GlobalId);
            var knownProfile = ProfileOf(access, app.GlobalId);
            OaxAppEffectProfileContract profile = null;
            if (knownProfile is not null)
            {
                // Profiles past MaxProfileEntries are only counted, so a project using many
                // documented apps still gets a bounded answer.
                if (profilesGiven < MaxProfileEntries)
                {
                    profile = EffectProfileOf(knownProfile, app.Version);
                    profilesGiven++;
                }
                else
                {
                    profilesTruncated++;
                }
            }

            appContracts.Add(new OaxAppUsageContract(
                // The short app id that profiles, documentation and the working set answer by.
                access.Ids.ShortenApp(app.GlobalId),
                OaxRedactor.Sanitize(app.DisplayName, 200),
                app.Version,
                app.Role,
                app.Category,
                app.Count,
                installedVersion,
                installedVersion is not null,
                profile));
        }

        // Direct children only: each names what branch it is by id AND by name, and the id is
        // the one a branch can be asked about with - the same name can stand twice.
        var branches = new List<OaxProjectBranchContract>();
        var branchCount = 0;
        // All direct executable children are counted, while only the first MaxBranchEntries are
        // listed, each with its own subtree aggregate.
        foreach (var child in ChildrenOf(root))
        {
            // Children that are not executable, such as parameters or results, are not branches.
            if (child is not ApplicationLogic.Tree.ExecutableNodeHandler executableChild)
            {
                continue;
            }

            branchCount++;
            if (branches.Count < MaxBranchEntries)
            {
                branches.Add(new OaxProjectBranchContract(
                    ShortIdOf(access.Ids, executableChild),
                    OaxRedactor.Sanitize(SafeDisplayName(access, executableChild), 200),
                    NodeTypeOf(executableChild),
                    Aggregate(executableChild, project)));
            }
        }

        var (size, hint) = DescribeSize(progress.Total, maxDepth, branchCount, progress.ReferenceEdges, access.Levels);

        return new OaxProjectOverviewContract(
            OaxRedactor.Sanitize(project.ProjectName, 200),
            ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
            ValuePolicy(access.Levels, access.StatisticsServed),
            progress.Total,
            maxDepth,
            size,
            hint,
            TokenBudgetOf(progress.Total, progress.ReferenceEdges, access.Levels),
            progress.AppNodes,
            progress.GroupNodes,
            progress.SwitchNodes,
            progress.ToContract(),
            apps.Count,
            Math.Max(0, apps.Count - appContracts.Count),
            appContracts,
            profilesTruncated,
            // Sent only while something is inside - for a project whose steps carry no effect
            // profile the sentence is bloat.
            profilesGiven > 0 ? AppProfileNote : null,
            // The documentation's release, sent only when a profile was given.
            profilesGiven > 0 ? ProfileDocVersionOf(access) : null,
            branchCount,
            Math.Max(0, branchCount - branches.Count),
            branches,
            DiskUsageOfProject(project),
            culture,
            appCultures,
            appCulturesTotal,
            WorkingDirectoryOf(project, out _));
    }

    /// <summary>
    /// The project's execution culture. Where the project carries its own, the application
    /// computes with that and not with the system one.
    /// </summary>
    private static OaxCultureContract ExecutionCultureOf(ApplicationLogic.Project project, out System.Globalization.CultureInfo culture)
    {
        culture = null;
        try
        {
            culture = project.GetCultureForExecution();
        }
        catch (Exception)
        {
            // A culture name the runtime rejects (a remote project, a damaged one). The block
            // then reports nothing for it.
        }

        // The source says where the culture comes from even when reading it failed. CultureOf then
        // drops the block, because the culture is null.
        var source = string.IsNullOrWhiteSpace(project.ProjectCultureInfoName) ? "system" : "project";
        return CultureOf(culture, source);
    }

    /// <summary>
    /// One app step's culture, or null when reading it fails.
    /// </summary>
    private static System.Globalization.CultureInfo AppCultureOf(ApplicationLogic.Tree.AppNodeHandler appNode)
    {
        try
        {
            return appNode.GetCultureInfoForRuntime();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The culture as the three things an agent actually acts on: where a decimal point and a
    /// thousands separator stand, and how a date is spelled. Shared by the project block and the
    /// per-app-step lines, so both say the same thing in the same words.
    /// </summary>
    private static OaxCultureContract CultureOf(System.Globalization.CultureInfo culture, string source)
    {
        // An invariant culture has an empty name and gives no block, the same as an unreadable
        // one.
        if (culture is null || string.IsNullOrEmpty(culture.Name))
        {
            return null;
        }

        return new OaxCultureContract(
            culture.Name,
            source,
            culture.NumberFormat.NumberDecimalSeparator,
            culture.NumberFormat.NumberGroupSeparator,
            culture.DateTimeFormat.ShortDatePattern);
    }

    /// <summary>
    /// Where step files live: the project's own working directory where it has one, otherwise
    /// the folder next to the saved project file. Only the last folder name leaves this library.
    /// </summary>
    /// <remarks>
    /// The full path would leak the user name, the machine layout and the project name into
    /// every reply. <paramref name="path"/> keeps the full path for callers that need it.
    /// </remarks>
    public static OaxWorkingDirectoryContract WorkingDirectoryOf(ApplicationLogic.Project project, out string path)
    {
        path = null;
        try
        {
            string source;
            if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory))
            {
                source = "project";
                // A relative directory is resolved against the process's current directory by
                // GetFullPath.
                path = System.IO.Path.GetFullPath(project.ProjectWorkingDirectory.Trim());
            }
            else if (!string.IsNullOrWhiteSpace(project.ProjectSaveFilePath))
            {
                source = "projectFile";
                // The folder holding the saved file, not the file itself.
                path = System.IO.Path.GetDirectoryName(project.ProjectSaveFilePath);
            }
            else
            {
                // No directory and no saved file: "none", with no folder name.
                return new OaxWorkingDirectoryContract("none", null, null);
            }

            // The last folder name, if there is one - and never what is above it.
            var lastFolder = string.IsNullOrWhiteSpace(path)
                ? null
                : OaxRedactor.Sanitize(
                    OaxRedactor.FileNameOnly(path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)),
                    200);

            return new OaxWorkingDirectoryContract(source, lastFolder, null);
        }
        catch (Exception)
        {
            // A failure clears the path as well, so callers never get a path without a contract or
            // the other way round.
            path = null;
            return null;
        }
    }

    /// <summary>The full working directory path - never a field of a tree or node answer.</summary>
    public static string WorkingDirectoryPathOf(ApplicationLogic.Project project)
    {
        WorkingDirectoryOf(project, out var path);

        return path;
    }

    private static long? DiskUsageOfProject(ApplicationLogic.Project project)
    {
        try
        {
            // Null where the project has no database or the size cannot be read.
            return project.Database?.GetPhysicalSizeInByte();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// What a full read of this project costs, and what one call costs. The per-item rates are
    /// only given for what is released.
    /// </summary>
    private static OaxTokenBudgetContract TokenBudgetOf(int nodeCount, int edgeCount, OaxReleaseLevel levels)
    {
        var outline = OaxPayloadCost.Outline(nodeCount, edgeCount);
        var detail = OaxPayloadCost.Detail(nodeCount, edgeCount, levels);
        var perOutlineNode = 61;
        var perDetailNode = OaxPayloadCost.DetailNodeRate(levels);
        var perEdge = 34;

        // The fixed part of every outline reply.
        var outlineFraming = 600;

        // Rates for unreleased content are null rather than 0, so they cannot be mistaken for
        // free.
        int? perColumnName = (levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames ? 8 : null;
        int? perParameterValue = (levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues ? 14 : null;
        int? perNote = (levels & OaxReleaseLevel.NodeComments) == OaxReleaseLevel.NodeComments ? 110 : null;

        return new OaxTokenBudgetContract(
            outline,
            detail,
            perOutlineNode,
            perDetailNode,
            perEdge,
            outlineFraming,
            perColumnName,
            perParameterValue,
            perNote,
            "Rough estimate, measured on real projects - treat it as an order of magnitude. To price a "
          + "partial plan, multiply the rates by the nodeCount a branch or a subtree aggregate "
          + "reports; count the edges too, they are a third of a reference heavy answer. The per node "
          + "rate is built from what is released, allowing for a typical node - eight parameters, one "
          + "result of average width, a note on every second one. Where a project differs, the rates "
          + "below it are the exact ones: multiply by parameterCount, by the columnCount of each "
          + "result, and by the number of nodes with hasNote. Say it is approximate when you quote it.");
    }

    /// <summary>
    /// The size class of a project and the advice on how to read one of that size. Only counts
    /// go into it, never node names.
    /// </summary>
    private static (string size, string hint) DescribeSize(int nodeCount, int maxDepth, int branchCount, int edgeCount, OaxReleaseLevel levels)
    {
        // The root always counts, so 1 means an empty project. 0 covers the case where no root was
        // walked.
        if (nodeCount <= 1)
        {
            // A new project holds nothing but its root, so the walk above returns nothing but
            // that root. Saying "small project" here would send an agent through several tool
            // calls to conclude the obvious.
            return ("empty",
                "This project is empty - it holds nothing but its root node. Either a new project was "
              + "just started, or none has been loaded. There is no structure to read here, so ask the "
              + "user what they are trying to build instead of describing what you were given. The "
              + "catalogue tools still work: oax_find_apps takes a task in their own words and names "
              + "the apps for it.");
        }

        // Where detail stops paying for itself: past this many nodes, one detail call answers the
        // whole-tree question worse than the outline does.
        var detailNodesInBudget = Math.Min(
            ProjectStructureToolProvider.MaxDetailNodes,
            OaxPayloadCost.DetailNodesInBudgetFor(levels));
        var outlineLimit = ProjectStructureToolProvider.DefaultOutlineNodes;

        // The depth check matches the advice text: one call with maxDepth 64 has to reach every
        // level.
        if (nodeCount <= detailNodesInBudget && maxDepth <= 64)
        {
            return ("small",
                "Small project: one call to oax_get_project_tree with maxDepth 64 returns the whole tree, "
              + "and it fits in one 'detail' call as well - you can have everything at once.");
        }

        if (nodeCount <= outlineLimit)
        {
            return ("medium",
                $"Medium project ({nodeCount} nodes): the outline fits in one call with maxDepth 64. "
              + $"Ask for 'detail' per branch rather than for the whole tree - one detail call carries "
              + $"{detailNodesInBudget} nodes. Before fetching detail broadly, ask the user which step or "
              + "branch their question is about; they can point at it in one sentence."
              + SelectionAdvice() + CostAdvice(nodeCount, edgeCount, levels) + DepthAdvice(maxDepth));
        }

        if (nodeCount <= ProjectStructureToolProvider.MaxOutlineNodes)
        {
            return ("large",
                $"Large project ({nodeCount} nodes): the outline still fits in one call if you raise "
              + "maxNodes, but it is cheaper to go branch by branch - the " + branchCount + " branches "
              + "listed here are the entry points, then maxDepth 2 or 3 per branch, and 'detail' only "
              + "for the nodes a question is really about. Every cut branch carries a subtree "
              + "aggregate saying what is below it, so you can tell where descending is worth it, and "
              + "continueFrom takes you there. Do not walk it blindly: ask the user which branch is "
              + "currently of interest, or go through the branches with them one at a time. They are "
              + "looking at the tree and know where their question sits - that beats guessing from "
              + "names, and it is the intended way to work here."
              + SelectionAdvice() + CostAdvice(nodeCount, edgeCount, levels) + DepthAdvice(maxDepth));
        }

        return ("veryLarge",
            $"Very large project ({nodeCount} nodes, depth {maxDepth}): walking it completely is not "
          + "worthwhile and will not fit. Start by asking the user which part of the project they mean - "
          + "with a project this size that question saves more than any traversal strategy. Then work "
          + "from this overview and answer specific questions with select ('failed', 'notExecuted', "
          + "'unparameterized', 'frozen'), which returns just the matching nodes wherever they sit. Use "
          + "the tree for the single branch a question is about, and follow continueFrom instead of "
          + "raising the limits."
          + SelectionAdvice() + CostAdvice(nodeCount, edgeCount, levels) + DepthAdvice(maxDepth));
    }

    private static string SelectionAdvice()
    {
        return " The way to ask is concrete: have the user click the node the interesting part starts at and "
            + "call oax_get_selected_node, then pass its localId as rootLocalId. That avoids naming nodes "
            + "altogether - names repeat in a project, so a name is not an address.";
    }

    /// <summary>
    /// Only said where the numbers call for it: a small project answers a full read in one call,
    /// and warning about it would cost more than the read.
    /// </summary>
    private static string CostAdvice(int nodeCount, int edgeCount, OaxReleaseLevel levels)
    {
        var everything = OaxPayloadCost.Detail(nodeCount, edgeCount, levels);
        // Below this many tokens for a full detail read, no cost warning is added.
        if (everything <= 90000)
        {
            return string.Empty;
        }

        return $" Cost, so you can warn instead of surprising them: reading every node with detail is "
             + $"roughly {everything} tokens, the outline about "
             + $"{OaxPayloadCost.Outline(nodeCount, edgeCount)}. If the user asks for a full analysis, "
             + "say what it would take and offer one branch first. Rates for pricing a smaller plan are "
             + "in tokenBudget.";
    }

    /// <summary>Only said where the cut would otherwise look like a small project.</summary>
    private static string DepthAdvice(int maxDepth)
    {
        // Beyond DeepTreeLevels, even a modest node count comes back cut under the default depth.
        return maxDepth > DeepTreeLevels
            ? $" This tree is also deep ({maxDepth} levels) while the default reaches 3, so a "
              + "branch will come back cut even when the node count looks harmless - descend in stages "
              + "via continueFrom and say to the user which part you are looking at."
            : string.Empty;
    }

    /// <summary>
    /// What lies beneath one node, added up: how many steps, how deep, their execution states,
    /// their size on disk and their stored runtimes. The node itself is not counted.
    /// </summary>
    public static OaxSubtreeAggregateContract Aggregate(ApplicationLogic.Tree.BaseNodeHandler node, ApplicationLogic.Project project)
    {
        var nodeCount = 0;
        var maxDepth = 0;
        var notExecuted = 0;
        var completed = 0;
        var aborted = 0;
        var failed = 0;
        var frozen = 0;
        long sizeOnDiskBytes = 0;
        double runtimeSeconds = 0;
        var runtimeCounted = 0;

        foreach (var visited in Walk(node, 0))
        {
            // Depth 0 is the node itself, so only what lies below it is added up.
            if (visited.Depth == 0)
            {
                continue;
            }

            nodeCount++;
            maxDepth = Math.Max(maxDepth, visited.Depth);

            if (visited.Node is ApplicationLogic.Tree.AppNodeHandler app && app.App is not null)
            {
                if (app.App.IsFrozen)
                {
                    frozen++;
                }

                switch (ExecutionStatusOf(app))
                {
                    case ApplicationLogic.Apps.BaseApp.Status.Executed:
                        completed++;
                        break;
                    case ApplicationLogic.Apps.BaseApp.Status.Aborted:
                        aborted++;
                        break;
                    case ApplicationLogic.Apps.BaseApp.Status.Failed:
                        failed++;
                        break;
                    default:
                        notExecuted++;
                        break;
                }

                // Steps with missing data count as 0 bytes, so the sum stays a number.
                sizeOnDiskBytes += CountedDiskUsage(app.App);

                // Summed over the steps that stored a runtime.
                var (ownRuntime, _) = RuntimeOf(app);
                if (ownRuntime.HasValue)
                {
                    runtimeSeconds += ownRuntime.Value;
                    runtimeCounted++;
                }
            }
        }

        // Runtime is null when no step stored one, so "unknown" differs from 0 seconds. The
        // counter says how many steps the sum covers.
        return new OaxSubtreeAggregateContract(
            nodeCount,
            maxDepth,
            notExecuted,
            completed,
            aborted,
            failed,
            frozen,
            sizeOnDiskBytes,
            runtimeCounted > 0 ? Math.Round(runtimeSeconds, 2) : null,
            runtimeCounted);
    }
    #endregion

    #region Tree

    public static OaxProjectTreeContract BuildTree(
        OaxProjectAccess access,
        string rootLocalId,
        string detail,
        string select,
        IReadOnlyList<string> localIds,
        int maxDepth,
        int maxNodes,
        bool includeHiddenParameters)
    {
        var project = access.Project;
        var wantDetail = string.Equals(detail, "detail", StringComparison.Ordinal);

        // An explicit selection cannot narrow further: it IS the question the user answered by
        // clicking. It also replaces the walk rather than using it - see the comment in the loop.
        var hasSelection = localIds is { Count: > 0 };
        var filtering = hasSelection || !string.Equals(select, "all", StringComparison.Ordinal);

        // Every id the user asked for as it was asked, in the order given - beside what each
        // one resolves to, so a node that is no longer there can be named under the id the user
        // actually saw.
        List<(string Requested, string Resolved)> asked = null;
        HashSet<string> askedResolved = null;
        HashSet<string> found = null;  // which of them the walk actually met
        if (hasSelection)
        {
            asked = new List<(string, string)>(localIds.Count);
            askedResolved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Each distinct id once: asking with a stale id must still answer.
            foreach (var requested in localIds)
            {
                // Deduplicated by the id as typed, ignoring case. Two different spellings that
                // resolve to the same node each keep their own entry, so both are named if that
                // node is missing.
                if (!asked.Exists(entry => string.Equals(entry.Requested, requested, StringComparison.OrdinalIgnoreCase)))
                {
                    // An id the register cannot resolve is kept as typed (trimmed). It still gets
                    // an entry and is reported unresolved instead of throwing.
                    var resolved = ResolveNodeSoftly(access, requested) ?? requested.Trim();
                    asked.Add((requested, resolved));
                    askedResolved.Add(resolved);
                }
            }
        }

        // A selection always walks from the project root and ignores rootLocalId, so an asked-for
        // node is found wherever it sits.
        var start = hasSelection ? project.RootNode : ResolveStart(access, rootLocalId);
        // Counts only the ancestors that carry an id, so a link without one adds nothing. That is
        // the same depth the walk gives a node, because the walk only descends through executable
        // nodes. A start two id-bearing levels below the root therefore begins at depth 2.
        var startDepth = AncestorsOf(start).Count;

        // Depths in the walk count from the project root, so the limit is shifted by where the
        // chosen start sits.
        var effectiveDepth = maxDepth >= int.MaxValue - startDepth
            ? int.MaxValue
            : startDepth + maxDepth;

        var overview = new Progress();
        foreach (var visited in Walk(project.RootNode, 0))
        {
            overview.Count(visited.Node, project);
        }

        var referencedBy = wantDetail ? BuildReferencedByIndex(project) : null;

        var nodes = new List<OaxProjectNodeContract>();
        var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var totalMatching = 0;
        var deepest = 0;
        string omittedReason = null;
        var omittedIds = new List<OaxNodeId>();

        var outcome = new WalkOutcome();

        foreach (var visited in Walk(start, startDepth, outcome))
        {
            // Past the depth limit, nodes are skipped rather than ending the walk: an explicit
            // selection must be allowed to sit anywhere.
            if (!filtering && visited.Depth > effectiveDepth)
            {
                omittedReason ??= "maxDepth";
                totalMatching++;
                continue;
            }

            var localId = LocalIdOf(visited.Node);
            if (hasSelection)
            {
                if (string.IsNullOrEmpty(localId) || !askedResolved.Contains(localId))
                {
                    continue;
                }

                // The id of every node that WAS visited - anything not in here among the
                // asked-for ids did not answer.
                found.Add(localId);
            }
            else if (filtering && !Matches(visited.Node, select))
            {
                continue;
            }

            totalMatching++;
            // Matches are counted before this check, so maxNodes 0 returns no rows but still
            // reports how many there were. Only the first MaxOmittedIds of the cut nodes are named
            // by id.
            if (nodes.Count >= maxNodes)
            {
                omittedReason ??= "maxNodes";
                if (omittedIds.Count < MaxOmittedIds)
                {
                    var omittedId = ShortIdOf(access.Ids, visited.Node);
                    if (omittedId.HasValue)
                    {
                        omittedIds.Add(omittedId);
                    }
                }

                // No early exit here: counting every match is what lets the answer say how much
                // was left out.
                continue;
            }

            deepest = Math.Max(deepest, visited.Depth);

            if (!string.IsNullOrEmpty(localId))
            {
                emitted.Add(localId);
            }

            var node = BuildNode(access, visited, wantDetail, filtering, effectiveDepth, includeHiddenParameters, null, referencedBy, TreeColumnPage);
            nodes.Add(node);

            // A node whose children were cut is named on the row as well as at the top, so the
            // caller can continue from it.
            if (node.ChildrenOmitted && node.LocalId.HasValue && omittedIds.Count < MaxOmittedIds)
            {
                omittedReason ??= "maxDepth";
                omittedIds.Add(node.LocalId);
            }
        }

        // A walk that stopped on its ceiling says so, and reports nothing as unfound: a node the
        // walk never got to may be the one the user asked for.
        if (outcome.HitCeiling)
        {
            // Overrides any earlier reason. Once the ceiling is reached, the walk's picture is
            // incomplete, and maxDepth or maxNodes would no longer be the full story.
            omittedReason = "walkLimit";
        }

        // A partial answer names what it left out.
        List<string> unresolved = null;
        if (hasSelection)
        {
            unresolved = new List<string>();
            // With the ceiling hit, the list stays empty rather than null. The caller then sees
            // "none unresolved" instead of false "not found" claims for nodes the walk never
            // reached.
            foreach (var entry in outcome.HitCeiling ? new List<(string, string)>() : asked)
            {
                var (requested, resolved) = entry;
                if (!found.Contains(resolved))
                {
                    unresolved.Add(OaxRedactor.Sanitize(requested, 200));
                }
            }
        }

        // Only the references that actually touch what was returned: a full edge list for a
        // large project is the single biggest token cost in this answer.
        var edges = BuildTouchingEdges(access, emitted, out var referenceEdgesOmitted);

        // Precedence: a selection wins over a filter, and a filter over a start node. Only a null
        // rootLocalId reads as the whole project.
        var scope = hasSelection ? "selection" : filtering ? "filter" : rootLocalId is null ? "project" : "subtree";

        return new OaxProjectTreeContract(
            OaxRedactor.Sanitize(project.ProjectName, 200),
            ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
            scope,
            hasSelection ? default : ShortIdOf(access.Ids, start),
            detail,
            select,
            nodes.Count,
            totalMatching,
            Math.Max(0, totalMatching - nodes.Count),
            deepest,
            omittedReason is not null,
            omittedReason,
            omittedIds,
            unresolved,
            ValuePolicy(access.Levels, access.StatisticsServed),
            overview.ToContract(),
            Rows(nodes),
            Rows(edges),
            referenceEdgesOmitted);
    }
    #endregion

    #region App localization

    /// <summary>
    /// The texts of one step's app. Asked for one node at a time on purpose: the strings
    /// dominate the answer, and every step of a project shares apps.
    /// </summary>
    /// <remarks>
    /// The project keeps its own copy of every app it uses, with the wording of the version its
    /// parameters were saved for; an installed app may offer newer texts than that. So the
    /// project's copy answers first, and 'source' says which one it was.
    /// </remarks>
    public static OaxAppLocalizationContract BuildAppLocalization(
        OaxProjectAccess access,
        string localId,
        string language)
    {
        var project = access.Project;
        var normalised = ResolveNodeArgument(access, localId);
        var node = FindInTree(project, normalised)
                   ?? throw new OaxArgumentException(
                       "No node with this localId exists in the open project. Get valid ids from "
                       + "oax_get_project_overview or oax_get_project_tree.");

        var script = (node as ApplicationLogic.Tree.AppNodeHandler)?.App;
        if (script is null)
        {
            throw new OaxArgumentException(
                "This node is not a step built from an app - a group or the project root has no "
                + "app texts. Pick a node whose nodeType is 'app'.");
        }

        // With no language given, the "dev" texts are asked for. The answer flags that case
        // separately.
        var cultureName = string.IsNullOrWhiteSpace(language) ? "dev" : language;

        ApplicationLogic.Apps.AppDocumentationDto documentation = null;
        var source = SourceProjectCopy;

        // The project's own copy only while the user has released these texts.
        if ((access.Levels & OaxReleaseLevel.AppTexts) == OaxReleaseLevel.AppTexts)
        {
            documentation = script.GetDocumentation(cultureName);
        }

        if (documentation is null)
        {
            // Otherwise the installed app answers, where there is one.
            documentation = access.TryGetInstalledAppDocumentation?.Invoke(script.GlobalID, cultureName);
            // The source is set before it is known whether the installed app answers. A null there
            // throws just below, so the label never goes out wrong.
            source = SourceAppStore;
        }

        if (documentation is null)
        {
            throw new OaxUnavailableException(
                "This step is built from an app that is not installed on this machine, so its "
                + "texts exist only inside the project - and the user has not released them.",
                "Ask the user to switch on the AI release (\"KI-Freigabe\") in the ribbon, which "
                + "carries these texts with it - and if it is on already, this one level is "
                + "switched off under \"adjust release levels\" in the same menu. Say what you "
                + "need it for: without it you cannot tell what this app's parameters mean. "
                + "Everything else about the node - its parameters, types and assignment state - "
                + "is there without it.");
        }

        var parameters = (documentation.Parameters ?? new List<ApplicationLogic.Apps.AppParameterDto>())
            .Where(parameter => parameter is not null && !parameter.IsHidden)
            .Select(parameter => new OaxAppParameterTextContract(
                parameter.Name,
                OaxRedactor.Sanitize(parameter.DisplayText, 200),
                OaxRedactor.Sanitize(parameter.Description, 4000),
                OaxRedactor.Sanitize(parameter.SubDescription, 4000),
                (parameter.ValueListItems ?? new List<ApplicationLogic.Apps.AppValueListItemDto>())
                    .Select(item => new OaxValueListItemContract(
                        OaxRedactor.Sanitize(item.Value, 200),
                        OaxRedactor.Sanitize(item.DisplayValue, 200)))
                    .ToList()))
            .ToList();

        // Asked from the application rather than read out of the document.
        var installedVersion = access.TryGetInstalledAppVersion?.Invoke(script.GlobalID);

        return new OaxAppLocalizationContract(
            ShortIdOf(access.Ids, node),
            access.Ids.ShortenApp(documentation.GlobalId),
            OaxRedactor.Sanitize(documentation.Name, 200),
            string.IsNullOrWhiteSpace(installedVersion) ? null : installedVersion,
            OaxRedactor.Sanitize(documentation.Description, 4000),
            (documentation.Keywords ?? new List<string>())
                .Select(word => OaxRedactor.Sanitize(word, 100))
                .ToList(),
            cultureName,
            string.Equals(cultureName, "dev", StringComparison.OrdinalIgnoreCase),
            source,
            string.IsNullOrWhiteSpace(script.VersionString) ? null : script.VersionString,
            Rows(parameters));
    }
    #endregion

    #region Node resolution

    /// <summary>
    /// The handler a tool-issued id denotes, for query tools beyond the tree builder - or the
    /// actionable error, with the same wording, so every tool fails the same way.
    /// </summary>
    public static ApplicationLogic.Tree.BaseNodeHandler ResolveNodeHandler(OaxProjectAccess access, string incoming)
    {
        ArgumentNullException.ThrowIfNull(access);

        return FindInTree(access.Project, ResolveNodeArgument(access, incoming))
               ?? throw new OaxArgumentException(
                   "No node with this localId exists in the open project. Get valid ids from "
                   + "oax_get_project_overview or oax_get_project_tree.");
    }

    public static OaxProjectNodeDetailContract BuildNodeDetail(OaxProjectAccess access, string localId)
    {
        var project = access.Project;
        var normalised = ResolveNodeArgument(access, localId);

        var node = FindInTree(project, normalised)
                   ?? throw new OaxArgumentException(
                       "No node with this localId exists in the open project. Get valid ids from "
                       + "oax_get_project_overview or oax_get_project_tree.");

        var ancestors = AncestorIdsOf(access.Ids, node);
        // Depth here is the count of id-bearing ancestors, matching what the walk would give this
        // node.
        var visited = new Visited(node, AncestorsOf(node).Count, IdentifiableParentOf(node), node.GetChildIndex());
        // Detail with no depth limit and no filter means children are never cut. Hidden parameters
        // are left out, and the column page is the larger NodeColumnPage.
        var detail = BuildNode(
            access,
            visited,
            true,
            false,
            int.MaxValue,
            false,
            CheckParameters(node),
            BuildReferencedByIndex(project),
            NodeColumnPage);

        // The references are read in a full pass over the project, separate from the referenced-by
        // index above.
        var (references, referencedBy) = BuildNodeEdges(access, normalised);

        return new OaxProjectNodeDetailContract(
            OaxRedactor.Sanitize(project.ProjectName, 200),
            ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
            ValuePolicy(access.Levels, access.StatisticsServed),
            detail,
            ancestors,
            ChildrenOf(node).Select(child => ShortIdOf(access.Ids, child)).Where(id => id.HasValue).ToList(),
            Rows(references),
            Rows(referencedBy),
            null,
            // Branch totals for anything that runs; null for everything else.
            node is ApplicationLogic.Tree.ExecutableNodeHandler ? BranchTotalsOf(node) : null,
            node is ApplicationLogic.Tree.AppNodeHandler basedOnApp
                ? CultureOf(AppCultureOf(basedOnApp), "app")
                : null);
    }

    /// <summary>
    /// The whole subtree's direct cost, summed in one place instead of left for an agent to
    /// add up. What is here is only ever added up, never estimated.
    /// </summary>
    private static OaxBranchTotalsContract BranchTotalsOf(ApplicationLogic.Tree.BaseNodeHandler start)
    {
        var stepCount = 0;
        long sizeOnDiskBytes = 0;
        double runtimeSeconds = 0;
        var runtimeCounted = 0;

        foreach (var visited in Walk(start, 0))
        {
            if (visited.Node is not ApplicationLogic.Tree.AppNodeHandler app || app.App is null)
            {
                continue;
            }

            // Unlike Aggregate, the start node counts here if it is a step itself.
            stepCount++;
            sizeOnDiskBytes += CountedDiskUsage(app.App);

            // Summed over the steps that stored a runtime.
            var (ownRuntime, _) = RuntimeOf(app);
            if (ownRuntime.HasValue)
            {
                runtimeSeconds += ownRuntime.Value;
                runtimeCounted++;
            }
        }

        return new OaxBranchTotalsContract(
            stepCount,
            sizeOnDiskBytes,
            runtimeCounted > 0 ? Math.Round(runtimeSeconds, 2) : null,
            runtimeCounted);
    }

    /// <summary>
    /// What running the node means, from the application rather than from the flags: whether a
    /// single run hops over children with results, how much is left unrun, what it costs, and
    /// which references of the branch point at a step without results.
    /// </summary>
    public static OaxExecutionPreviewContract BuildExecutionPreview(OaxProjectAccess access, string localId)
    {
        var project = access.Project;
        var normalised = ResolveNodeArgument(access, localId);

        var node = FindInTree(project, normalised)
                   ?? throw new OaxArgumentException(
                       "No node with this localId exists in the open project. Get valid ids from "
                       + "oax_get_project_overview or oax_get_project_tree.");

        if (node is not ApplicationLogic.Tree.ExecutableNodeHandler executable)
        {
            throw new OaxArgumentException(
                "This node is not something that runs - a parameter or a result cannot be executed. "
                + "Pick a node whose nodeType is 'app', 'switch', 'group' or 'root'.");
        }

        var preview = executable.GetExecutionPreview();

        // Every node of the branch, so references can be told apart by whether they stay inside it.
        var inBranch = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The branch includes the start node itself at depth 0.
        foreach (var visited in Walk(executable, 0))
        {
            var visitedId = LocalIdOf(visited.Node);
            if (!string.IsNullOrEmpty(visitedId))
            {
                inBranch.Add(visitedId);
            }
        }

        var rows = new List<OaxExecutionReferenceContract>();
        var references = false;
        foreach (var edge in WalkEdges(project))
        {
            // Only references leaving a node of this branch matter. References into the branch
            // from outside are ignored.
            if (!inBranch.Contains(edge.FromLocalId))
            {
                continue;
            }

            var target = SafeReferencedApp(edge.ToLocalId, project);
            // A target that can no longer be found gives no row, although the reference is still
            // broken.
            if (target is null)
            {
                // A target that is gone has no status to report.
                continue;
            }

            var targetStatus = target.ExecutionStatus;
            // Only not-executed and failed targets are listed. Targets aborted by error are not.
            if (targetStatus == ApplicationLogic.Apps.BaseApp.Status.NotExecuted ||
                targetStatus == ApplicationLogic.Apps.BaseApp.Status.Failed)
            {
                // Stops at the cap. The flag only says that more rows exist, not how many.
                if (rows.Count >= MaxReferenceEdges)
                {
                    // The flag is the answer: counting on would walk a whole reference-heavy
                    // project for nothing.
                    references = true;
                    break;
                }

                rows.Add(new OaxExecutionReferenceContract(
                    ShortTargetId(access.Ids, edge.FromLocalId),
                    edge.ParameterName,
                    ShortTargetId(access.Ids, edge.ToLocalId),
                    edge.ToItemName,
                    targetStatus.ToString(),
                    inBranch.Contains(edge.ToLocalId)));
            }
        }

        return new OaxExecutionPreviewContract(
            OaxRedactor.Sanitize(project.ProjectName, 200),
            ShortIdOf(access.Ids, node),
            NodeTypeOf(node),
            node is ApplicationLogic.Tree.AppNodeHandler nodeApp && nodeApp.App is not null && nodeApp.App.IsFrozen,
            new OaxSingleRunPreviewContract(
                preview.SingleRunNodesToRun,
                preview.SingleRunNodesLeftWithoutResults,
                preview.SingleRunIsBranchRun,
                RoundSeconds(preview.SingleRunRuntimeSeconds),
                preview.SingleRunNodesWithRuntime,
                preview.SingleRunIsBranchRun ? SingleRunIsBranchRunNote : null),
            new OaxBranchRunPreviewContract(
                preview.BranchNodesToRun,
                preview.BranchNodesToRunKeepingResults,
                preview.BranchNodesSkipped,
                RoundSeconds(preview.BranchRuntimeSeconds),
                preview.BranchNodesWithRuntime,
                RoundSeconds(preview.BranchRuntimeSecondsKeepingResults),
                preview.BranchNodesWithRuntimeKeepingResults),
            preview.FrozenNodesKept,
            Rows(rows),
            ExecutionReferenceNote,
            references);
    }

    private static double? RoundSeconds(double? seconds)
    {
        return seconds is null ? null : Math.Round(seconds.Value, 2);
    }

    /// <summary>
    /// What one branch found after it ran, counted from the application's own per-node status,
    /// so a clean run can be told from one that failed part-way.
    /// </summary>
    public static OaxExecutionResultContract BuildExecutionOutcome(
        OaxProjectAccess access,
        string localId,
        string mode,
        string outcome,
        string hint,
        IReadOnlyList<ApplicationLogic.Tree.BaseNodeHandler> alsoBlocked = null,
        IReadOnlyList<string> predecessorIds = null)
    {
        var project = access.Project;

        // The id may have been issued before the tree was renumbered, so it is resolved first.
        var resolved = ResolveNodeSoftly(access, localId);
        var normalised = resolved ?? localId?.Trim();
        var node = FindInTree(project, normalised);
        if (node is null)
        {
            // The branch that just ran is not addressable any more: say so instead of leaving
            // the hint dangling.
            return new OaxExecutionResultContract(
                default, mode, outcome, null, null, null, null,
                null, false, null, false, null, false, null, false, null, false,
                hint + " " + NodeGoneNote);
        }

        var executed = 0;
        var failed = 0;
        var aborted = 0;
        var notExecuted = 0;
        var failedTruncated = false;
        var abortedTruncated = false;
        var walls = new List<OaxExecutionWallContract>();
        var fillable = new List<OaxExecutionFillableContract>();
        var predecessors = new List<OaxExecutionPredecessorContract>();
        var predecessorsTruncated = false;
        var failedRows = new List<OaxExecutionFailureContract>();
        var abortedRows = new List<OaxExecutionAbortContract>();

        // The prerequisite steps the caller was asked about, with their display names. Ids that
        // no longer resolve are skipped without a row.
        foreach (var predecessorId in predecessorIds ?? [])
        {
            if (predecessors.Count >= MaxExecutionRows)
            {
                predecessorsTruncated = true;
                break;
            }

            ApplicationLogic.Tree.BaseNodeHandler predecessor;
            try
            {
                // ResolveNodeHandler throws for an unknown id. Any exception here only drops that
                // row.
                predecessor = ResolveNodeHandler(access, predecessorId);
            }
            catch (Exception)
            {
                continue;
            }

            predecessors.Add(new OaxExecutionPredecessorContract(
                ShortIdOf(access.Ids, predecessor),
                SafeDisplayName(access, predecessor)));
        }

        // The nodes handed in go first, so the row cap hits only the rows the walk discovers.
        var wallsOmitted = false;
        var fillableOmitted = false;
        // alsoBlocked rows are added before the walk's rows. A node that is both handed in and
        // inside the branch gets a row from each pass.
        foreach (var subject in alsoBlocked ?? [])
        {
            AddBlockage(access, subject, walls, fillable, ref wallsOmitted, ref fillableOmitted);
        }

        foreach (var visited in Walk(node, 0))
        {
            if (visited.Node is ApplicationLogic.Tree.AppNodeHandler app && app.App is not null)
            {
                switch (ExecutionStatusOf(app))
                {
                    case ApplicationLogic.Apps.BaseApp.Status.Executed:
                        executed++;
                        break;
                    case ApplicationLogic.Apps.BaseApp.Status.Failed:
                        failed++;
                        if (failedRows.Count >= MaxExecutionRows)
                        {
                            failedTruncated = true;
                        }
                        else
                        {
                            failedRows.Add(new OaxExecutionFailureContract(ShortIdOf(access.Ids, app), SafeDisplayName(access, app)));
                        }

                        break;
                    case ApplicationLogic.Apps.BaseApp.Status.Aborted:
                        aborted++;
                        if (abortedRows.Count >= MaxExecutionRows)
                        {
                            abortedTruncated = true;
                        }
                        else
                        {
                            abortedRows.Add(new OaxExecutionAbortContract(ShortIdOf(access.Ids, app), SafeDisplayName(access, app)));
                        }

                        break;
                    default:
                        notExecuted++;
                        break;
                }

                AddBlockage(access, app, walls, fillable, ref wallsOmitted, ref fillableOmitted);
            }
        }

        return new OaxExecutionResultContract(
            ShortIdOf(access.Ids, node),
            mode,
            outcome,
            executed,
            failed,
            aborted,
            notExecuted,
            Rows(failedRows),
            failedTruncated,
            Rows(abortedRows),
            abortedTruncated,
            Rows(predecessors),
            predecessorsTruncated,
            Rows(walls),
            wallsOmitted,
            Rows(fillable),
            fillableOmitted,
            hint);
    }

    /// <summary>
    /// One step's blockage, as rows: what the person has to do, and which parameters could be
    /// filled in.
    /// </summary>
    private static void AddBlockage(
        OaxProjectAccess access,
        ApplicationLogic.Tree.BaseNodeHandler node,
        List<OaxExecutionWallContract> needsUser,
        List<OaxExecutionFillableContract> canFill,
        ref bool needsUserOmitted,
        ref bool canFillOmitted)
    {
        var blockage = BlockageOf(node);
        // Walls and fillable names have separate caps, so one list can be cut while the other is
        // still complete.
        if (blockage.Walls.Count > 0)
        {
            if (needsUser.Count >= MaxExecutionRows)
            {
                needsUserOmitted = true;
            }
            else
            {
                needsUser.Add(new OaxExecutionWallContract(
                    ShortIdOf(access.Ids, node),
                    SafeDisplayName(access, node),
                    blockage.Walls));
            }
        }

        if (blockage.Fillable.Count == 0)
        {
            return;
        }

        if (canFill.Count >= MaxExecutionRows)
        {
            canFillOmitted = true;
        }
        else
        {
            canFill.Add(new OaxExecutionFillableContract(
                ShortIdOf(access.Ids, node),
                SafeDisplayName(access, node),
                blockage.Fillable));
        }
    }
    #endregion

    #region Blockage
    /// <summary>
    /// What keeps one node from running: <see cref="Walls"/> the person has to resolve,
    /// <see cref="Fillable"/> parameters that could be filled in, and
    /// <see cref="NeedsPredecessors"/> where a reference points at a step that holds no results
    /// yet, so only running the steps before it helps.
    /// </summary>
    internal sealed record NodeBlockage(List<string> Walls, List<string> Fillable, bool NeedsPredecessors)
    {
        /// <summary>Both empty means the node carries no blockage at all.</summary>
        public bool IsBlocked => Walls.Count > 0 || Fillable.Count > 0;
    }

    /// <summary>
    /// What keeps one node from running. Frozen steps and nodes without an app carry none.
    /// </summary>
    internal static NodeBlockage BlockageOf(ApplicationLogic.Tree.BaseNodeHandler node)
    {
        var needsUser = new List<string>();
        var canFill = new List<string>();
        var needsPredecessors = false;

        // Frozen steps and nodes without an app return empty lists and no predecessor need.
        if (node is not ApplicationLogic.Tree.AppNodeHandler appNode || appNode.App is null ||
            IsFrozen(appNode))
        {
            return new NodeBlockage(needsUser, canFill, false);
        }

        foreach (var signature in SafeSignatures(appNode.App))
        {
            try
            {
                var assigned = signature.IsAssigned;
                // An unassigned optional parameter does not block: the app falls back on its own
                // value.
                if (!assigned && signature.IsOptional)
                {
                    continue;
                }

                if (assigned)
                {
                    var code = signature.ValidateAssignments().Code;
                    // Valid, or valid through a default, counts as no blockage.
                    if (code is ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.OK
                        or ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.HasDefaultValueUsed)
                    {
                        continue;
                    }

                    // A reference whose target holds no results is not for the user to fix:
                    // running the steps before it is.
                    if (code == ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.DefinedResourceEmpty)
                    {
                        needsPredecessors = true;
                        continue;
                    }
                }

                // Reached by an unassigned required parameter or an assigned one that is invalid
                // in any other way. A wall kind goes to the user, and anything else is offered as
                // fillable by name.
                var wall = ParameterAssignmentCheck.WallKindOf(signature);
                if (wall is not null)
                {
                    // Each wall kind is listed once per node, however many parameters share it.
                    if (!needsUser.Contains(wall, StringComparer.Ordinal))
                    {
                        needsUser.Add(wall);
                    }

                    continue;
                }

                var name = SafeParameterName(signature);
                if (name is not null && !canFill.Contains(name, StringComparer.Ordinal))
                {
                    canFill.Add(name);
                }
            }
            catch (Exception)
            {
                // A signature the application cannot read here is left out, not invented.
            }
        }

        return new NodeBlockage(needsUser, canFill, needsPredecessors);
    }

    /// <summary>
    /// The steps whose results a reference of this node needs and which hold none, as handler
    /// objects the host can hand to a run - deepest dependency first.
    /// </summary>
    internal static List<ApplicationLogic.Tree.AppNodeHandler> PredecessorsWithoutResults(
        ApplicationLogic.Tree.BaseNodeHandler node,
        ApplicationLogic.Project project)
    {
        var found = new List<(int Call, ApplicationLogic.Tree.AppNodeHandler Node)>();

        if (node is ApplicationLogic.Tree.AppNodeHandler appNode && appNode.App is not null)
        {
            foreach (var signature in SafeSignatures(appNode.App))
            {
                try
                {
                    // Only a reference to an empty result has predecessors worth running.
                    if (signature.ValidateAssignments().Code
                        != ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode.DefinedResourceEmpty)
                    {
                        continue;
                    }

                    // The same list is passed by ref for every signature, so the dependencies of
                    // all empty-result references pile up in one list before the sort.
                    signature.FindDependencies(project, ref found, 0);
                }
                catch (Exception)
                {
                    // The signature is left out - FindDependencies reports nothing for it anyway.
                }
            }
        }

        // Larger Call values sort first; the summary calls this deepest dependency first.
        // List.Sort is not stable, so entries with equal Call values can come out in any order.
        found.Sort((left, right) => right.Call.CompareTo(left.Call));

        // Entries without a handler are dropped after sorting.
        return found
            .Select(entry => entry.Node)
            .Where(handler => handler is not null)
            .ToList();
    }

    // A frozen step keeps its results and is skipped by a run, so it carries no blockage.
    private static bool IsFrozen(ApplicationLogic.Tree.AppNodeHandler node)
    {
        try
        {
            return node.App?.IsFrozen ?? false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Sanitised and capped, the way every other name leaves.</summary>
    private static string SafeParameterName(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        try
        {
            // Unnamed parameters give null and are not offered as fillable.
            return string.IsNullOrWhiteSpace(signature.Name)
                ? null
                : OaxRedactor.Sanitize(signature.Name, 100);
        }
        catch (Exception)
        {
            return null;
        }
    }
    #endregion

    #region References

    /// <summary>
    /// Resolves a node id, or null for an id that cannot be resolved.
    /// </summary>
    private static string ResolveNodeSoftly(OaxProjectAccess access, string incoming)
    {
        var resolution = access.Ids.ResolveNode(incoming);
        // Null instead of the register's failure reason, for callers that deal with a missing node
        // themselves.
        return resolution.Resolved ? resolution.FullId : null;
    }

    /// <summary>
    /// Resolves a node id a tool was called with. An id that is still in the tree as given
    /// resolves too. On an unresolvable id the error says why where it can tell - a group id
    /// from before the tree was rearranged, an app id passed where a node belongs, an id too
    /// short to be unique - and never echoes the id back.
    /// </summary>
    private static string ResolveNodeArgument(OaxProjectAccess access, string incoming)
    {
        var resolution = access.Ids.ResolveNode(incoming);
        if (resolution.Resolved)
        {
            return resolution.FullId;
        }

        // The fallback lets an id still present in the tree as given pass even where the register
        // did not know it.
        var raw = incoming?.Trim();
        if (!string.IsNullOrEmpty(raw) && FindInTree(access.Project, raw) is not null)
        {
            return raw;
        }

        // Checked before the register's failure reason, because a stale group id would otherwise
        // read as an unknown node.
        if (LooksLikeGroupId(raw))
        {
            throw new OaxArgumentException(
                "This group id no longer matches the project. The tree has been rearranged since you got it - "
                + "node ids of app steps are still valid, but group ids are not. Fetch them again from "
                + "oax_get_project_overview or oax_get_project_tree.");
        }

        var message = resolution.Failure switch
        {
            OaxIdFailure.NotUnique =>
                "This id is too short to be unique in this project. Use the id exactly as it was returned.",
            OaxIdFailure.WrongNamespace =>
                "This is an app id, not a node id. Node ids start with 'n' (or are 'root' / a 'g…' group id) "
                + "and come from oax_get_project_overview or oax_get_project_tree.",
            _ => "No node with this localId exists in the open project. The tree may have changed - "
                 + "fetch current ids from oax_get_project_overview or oax_get_project_tree.",
        };

        throw new OaxArgumentException(message);
    }

    /// <summary>
    /// The node the user just selected in the project tree. Throws with what to do when nothing
    /// is selected or the node is gone - "No node with this localId" would tell the user nothing
    /// about what to click.
    /// </summary>
    public static OaxProjectNodeDetailContract BuildSelectedNodeDetail(OaxProjectAccess access)
    {
        var asked = LocalIdOf(access.SelectedNode);
        if (string.IsNullOrEmpty(asked))
        {
            throw new OaxUnavailableException(
                "No node is selected in the project tree of this openAnalyzerX instance.",
                "Ask the user to click the node in the project tree they have a question about, then call again.");
        }

        // The selected node is checked against the current tree, so a node deleted since it was
        // clicked gets the "click again" message.
        if (FindInTree(access.Project, asked) is null)
        {
            // Addressed to the user: the right recipient of "select again" is the person the
            // agent is asking a question for.
            throw new OaxUnavailableException(
                "The node that was selected no longer exists in the project.",
                "Ask the user to click the node they mean in the project tree, then call again.");
        }

        var detail = BuildNodeDetail(access, asked);
        // Only the origin differs from a plain node detail answer.
        return detail with
        {
            SelectionOrigin = access.SelectionCameFromTool ? "tool" : "user",
        };
    }
    #endregion

    #region Node conversion

    /// <summary>
    /// Whether stored values satisfy the requirements of a node's signatures, per the
    /// application. Null where the question cannot be asked - no app, or a failure inside the
    /// application - so "cannot be asked" stays distinguishable from "yes".
    /// </summary>
    private static bool? CheckParameters(ApplicationLogic.Tree.BaseNodeHandler node)
    {
        if (node is not ApplicationLogic.Tree.AppNodeHandler appNode || appNode.App is null)
        {
            return null;
        }

        try
        {
            // A ValidationException is taken as a "no". Any other failure stays "unknown" as null.
            return appNode.App.CheckParameterStatus;
        }
        catch (ApplicationLogic.Exceptions.ValidationException)
        {
            // A parameter that is not valid gets a definite answer, not a shrug.
            return false;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static OaxProjectNodeContract BuildNode(
        OaxProjectAccess access,
        Visited visited,
        bool wantDetail,
        bool isFilter,
        int depthLimit,
        bool includeHiddenParameters,
        bool? parametersComplete,
        Dictionary<string, List<string>> referencedByIndex,
        int columnPage)
    {
        var node = visited.Node;
        var appNode = node as ApplicationLogic.Tree.AppNodeHandler;
        var app = appNode?.App;

        // Only executable children count, matching what the walk descends into.
        var childCount = ChildrenOf(node).Count(child => child is ApplicationLogic.Tree.ExecutableNodeHandler);

        // Children are omitted below the depth limit unless a selection is active - a filter
        // match below the limit must still be answerable.
        var childrenOmitted = childCount > 0 && !isFilter && visited.Depth >= depthLimit;

        // The step's own note. Its category travels regardless; the text only in detail and
        // only while notes are released.
        string note = null;
        string noteCategory = null;
        var hasNote = false;
        bool? noteTruncated = null;
        try
        {
            // The presence and category of a note travel at every release level. Only its text
            // depends on detail and the NodeComments release.
            hasNote = node.Note is not null;
            if (hasNote)
            {
                noteCategory = node.Note.Category.ToString();
            }

            if (hasNote && wantDetail && (access.Levels & OaxReleaseLevel.NodeComments) == OaxReleaseLevel.NodeComments)
            {
                note = OaxRedactor.Sanitize(node.GetNotePlainText(), MaxNoteLength);
                // Set only when the text coming back from Sanitize is longer than MaxNoteLength.
                // Otherwise it stays null rather than false.
                noteTruncated = note is not null && note.Length > MaxNoteLength ? true : null;
            }
        }
        catch (Exception)
        {
            // Only the text is cleared on failure. hasNote and noteCategory keep whatever was read
            // before the exception.
            note = null;
        }

        // Parameters, results and properties are listed only in detail; the counts always.
        List<OaxProjectParameterInfoContract> parameters = null;
        List<OaxProjectResultInfoContract> results = null;
        List<OaxProjectPropertyInfoContract> properties = null;
        List<OaxNodeId> referencedBy = null;

        var parameterCount = 0;
        var assignedParameters = 0;
        var unassignedRequiredParameters = 0;
        var parametersOmitted = false;
        var resultsOmitted = false;
        var propertiesOmitted = false;
        var resultCount = 0;

        if (app is not null)
        {
            var (total, assigned, required) = CountParameters(app);
            parameterCount = total;
            assignedParameters = assigned;
            unassignedRequiredParameters = required;
            // The counts are filled for every step, detail or not, so an outline still shows how
            // much each node holds.
            resultCount = SafeResults(app).Count;

            if (wantDetail)
            {
                var sourceParameters = BuildParameters(access, app, includeHiddenParameters, columnPage, out parametersOmitted);
                parameters = sourceParameters;

                var sourceResults = BuildResults(access, app, columnPage, out resultsOmitted);
                results = sourceResults;

                var sourceProperties = BuildProperties(app, out propertiesOmitted);
                properties = sourceProperties;
                referencedBy = ReferencedBy(access.Ids, referencedByIndex, LocalIdOf(node));
            }
        }

        var displayName = OaxRedactor.Sanitize(SafeDisplayName(access, node), 200);

        var appName = wantDetail && app is not null ? OaxRedactor.Sanitize(SafeAppName(access, app), 200) : null;
        bool? basedOnOtherVersion = null;
        bool? docDescribesOtherVersion = null;
        if (wantDetail && app is not null && !string.IsNullOrWhiteSpace(app.VersionString))
        {
            // The installed version, where the host can tell, against the one the project runs.
            var installed = InstalledVersionOf(access, app.GlobalID);
            if (installed is not null &&
                !string.Equals(installed, app.VersionString, StringComparison.OrdinalIgnoreCase))
            {
                basedOnOtherVersion = true;
            }

            // Independent of which copy runs: the documentation may describe another version.
            var documented = DocumentedVersionOf(access, app.GlobalID);
            if (documented is not null &&
                !string.Equals(documented, app.VersionString, StringComparison.OrdinalIgnoreCase))
            {
                docDescribesOtherVersion = true;
            }
        }

        // Runtime and size on disk only in detail.
        var runtime = wantDetail && app is not null ? RuntimeOf(appNode) : (RuntimeSeconds: null, RuntimeSource: null);
        var disk = wantDetail && app is not null ? DiskUsageOf(app, results) : (Bytes: null, Source: null);

        return new OaxProjectNodeContract(
            ShortIdOf(access.Ids, node),
            ShortIdOf(access.Ids, visited.ParentNode),
            visited.Depth,
            visited.ChildIndex,
            childCount,
            childrenOmitted,
            childrenOmitted ? Aggregate(node, access.Project) : null,
            NodeTypeOf(node),
            displayName,
            access.Ids.ShortenApp(app?.GlobalID),
            app is null ? null : ExecutionStatusOf(appNode).ToString(),
            app?.IsFrozen ?? false,
            childCount > 0 ? ExpandedStateOf(access, node) : null,
            HiddenByCollapsedParentOf(access, node),
            isFilter ? AncestorIdsOf(access.Ids, node) : null,
            string.Equals(appName, displayName, StringComparison.Ordinal) ? null : appName,
            wantDetail && app is not null ? app.Category.ToString() : null,
            wantDetail && app is not null ? SafeRole(app) : null,
            wantDetail && app is not null ? app.VersionString : null,
            basedOnOtherVersion,
            docDescribesOtherVersion,
            hasNote,
            noteCategory,
            note,
            noteTruncated,
            parametersComplete,
            parameterCount,
            assignedParameters,
            unassignedRequiredParameters,
            parametersOmitted,
            resultCount,
            resultsOmitted,
            propertiesOmitted,
            runtime.RuntimeSeconds,
            runtime.RuntimeSource,
            disk.Bytes,
            disk.Source,
            Rows(parameters),
            Rows(results),
            properties is { Count: > 0 } ? Rows(properties) : null,
            referencedBy);
    }

    /// <summary>
    /// Seconds the step took when it last ran - stored by the application, not an estimate.
    /// Where there is no figure, the second value says why: the step failed, was aborted, or
    /// has not run. Both null where the status cannot be read.
    /// </summary>
    private static (double? RuntimeSeconds, string RuntimeSource) RuntimeOf(ApplicationLogic.Tree.AppNodeHandler node)
    {
        try
        {
            // A stored runtime wins over the status, whatever the status is.
            if (node.OwnRuntime is { } seconds)
            {
                return (Math.Round(seconds, 2), null);
            }

            var status = ExecutionStatusOf(node);
            // Any status other than aborted or failed maps to "notExecuted" when no runtime is
            // stored.
            var code = status switch
            {
                ApplicationLogic.Apps.BaseApp.Status.Aborted => "aborted",
                ApplicationLogic.Apps.BaseApp.Status.Failed => "failed",
                _ => "notExecuted",
            };

            return (null, code);
        }
        catch (Exception)
        {
            // Nothing is known about whether it ran.
            return (null, null);
        }
    }

    /// <summary>
    /// Bytes the step owns in the project copy, as the application keeps them. Null where the
    /// data is missing or a table of the step cannot be read.
    /// </summary>
    private static (long? Bytes, string Source) DiskUsageOf(
        ApplicationLogic.Apps.BaseApp app, List<OaxProjectResultInfoContract> results)
    {
        // Any result whose table is reported unavailable makes the whole step's byte count
        // unknown, not partial. results is null outside detail, so only DataMissing applies there.
        if (app.DataMissing || (results is not null &&
                                results.Exists(result => result.TableAvailable == false)))
        {
            return (null, "tableUnavailable");
        }

        var bytes = app.SizeOnDiskBytes ?? 0;
        var anyReadable = results is not null && results.Exists(result => result.TableAvailable == true);

        // 0 bytes next to readable results means the step stores no data of its own.
        var storedWithoutBytes = bytes == 0 && anyReadable ? "noOwnData" : null;
        // A byte count of 0 with no readable table gets no source. A count of 0 next to a readable
        // table is marked "noOwnData".
        return (bytes, storedWithoutBytes);
    }

    /// <summary>
    /// Always answered, 0 included, so branch totals can be summed.
    /// </summary>
    private static long CountedDiskUsage(ApplicationLogic.Apps.BaseApp app)
    {
        // DataMissing and an unknown size both count as 0. Summed totals therefore never go null
        // on one unreadable step.
        return app.DataMissing ? 0 : app.SizeOnDiskBytes ?? 0;
    }

    private static (int Total, int Assigned, int Required) CountParameters(ApplicationLogic.Apps.BaseApp app)
    {
        var total = 0;
        var assigned = 0;
        var required = 0;

        foreach (var signature in SafeSignatures(app))
        {
            // Hidden parameters count toward the total as well.
            total++;
            if (signature.IsAssigned)
            {
                assigned++;
            }
            else if (!signature.IsOptional)
            {
                required++;
            }
        }

        return (total, assigned, required);
    }

    private static List<OaxProjectParameterInfoContract> BuildParameters(
        OaxProjectAccess access,
        ApplicationLogic.Apps.BaseApp app,
        bool includeHidden,
        int columnPage,
        out bool omitted)
    {
        var ids = access.Ids;
        var parameters = new List<OaxProjectParameterInfoContract>();
        omitted = false;

        foreach (var signature in SafeSignatures(app))
        {
            // Hidden parameters set the same omitted flag as the cap, so "omitted" can mean either
            // hidden ones or too many.
            if (signature.IsHidden && !includeHidden)
            {
                omitted = true;
                continue;
            }

            // Only listed parameters count toward the cap. Hidden ones skipped above do not use up
            // a slot.
            if (parameters.Count >= MaxParametersPerNode)
            {
                omitted = true;
                continue;
            }

            // Where the assignment points at is where the structure is - "uses results of
            // step …" is the relationship a tree dump otherwise cannot answer.
            var targets = new List<string>();
            var foundResources = new List<string>();

            CollectReferenceTargets(signature, targets, foundResources);
            var value = DescribeValue(access, signature);
            var prepared = PrepareValue(value?.Value);

            parameters.Add(new OaxProjectParameterInfoContract(
                signature.Name,
                OaxRedactor.Sanitize(SafeParameterText(signature), 200),
                TypeNameOf(signature),
                signature.IsOptional,
                signature.IsHidden,
                signature.IsArray,
                signature.MaxAssignments,
                signature.Assignments?.Count ?? 0,
                signature.IsAssigned,
                ValidationCodeOf(signature),
                targets.Select(target => ShortTargetId(ids, target)).ToList(),
                foundResources,
                prepared.Text,
                value?.DisplayValue,
                value?.IsSensible,
                value?.WithheldReason,
                prepared.Truncated ? TreatmentTruncated : value?.Treatment,
                prepared.Masked,
                // One page of the entries, and where the rest continues.
                EntriesOf(ids, value?.Entries, 0, columnPage),
                ContinueAt(value?.Entries?.Count, columnPage),
                value?.ValueSource,
                value?.ValueListIsDynamic,
                BindingListOf(signature),
                MappingOf(ids, value?.ColumnMapping),
                FormulaOf(value?.Formula, columnPage)));
        }

        return parameters;
    }

    /// <summary>
    /// True where the parameter accepts only values from its value list; null otherwise.
    /// </summary>
    private static bool? BindingListOf(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        return signature is ApplicationLogic.ParameterSignatures.ValueListParameterSignature valueList &&
               valueList.OnlyAllowValuesFromValueList
            ? true
            : null;
    }

    /// <summary>
    /// Whatever the answering class could not answer, instead of breaking the enumeration of a
    /// node's parameters over it - one signature that cannot be described leaves a line
    /// without a value, it does not take the node with it.
    /// </summary>
    private static OaxParameterValue DescribeValue(
        OaxProjectAccess access,
        ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        // Without a describer no value fields are filled at all. The structural fields still go
        // out.
        if (access.DescribeParameterValue is null)
        {
            return null;
        }

        try
        {
            return access.DescribeParameterValue(signature);
        }
        catch (Exception)
        {
            // An answer still goes out, marked as not readable, and with whether the value
            // would have been sensitive.
            return new OaxParameterValue(
                null,
                null,
                signature is ApplicationLogic.ParameterSignatures.PasswordParameterSignature || signature?.IsSensible == true,
                "notReadable",
                null,
                null,
                null,
                null,
                null,
                null);
        }
    }

    private static OaxNodeColumnMappingContract MappingOf(OaxIdScope ids, OaxColumnMapping mapping)
    {
        if (mapping is null)
        {
            return null;
        }

        var columns = (mapping.Columns ?? Array.Empty<OaxMappedColumn>())
            .Select(column =>
            {
                var prepared = PrepareValue(column.FilterValue);
                return new OaxMappedColumnContract(
                    column.Lane,
                    column.Position,
                    column.Column,
                    column.ColumnDisplayName,
                    column.ColumnDataType,
                    column.ColumnMissing,
                    column.FilterCriteria,
                    prepared.Text,
                    prepared.Truncated ? TreatmentTruncated : column.FilterValueTreatment,
                    prepared.Masked,
                    ShortTargetId(ids, column.FilterValueFromNodeLocalId),
                    column.FilterOptions,
                    column.Aggregate,
                    column.Sort,
                    column.ImportSourcePosition,
                    column.ImportTargetName,
                    column.ImportTargetType,
                    column.ImportFormat);
            })
            .ToList();

        return new OaxNodeColumnMappingContract(
            mapping.Mode,
            new OaxColumnMappingContract(
                mapping.AllowedColumnType,
                mapping.MinColumns,
                mapping.MaxColumns,
                mapping.CanFilter,
                mapping.CanAggregate,
                mapping.CanSort,
                mapping.IsImportMapping),
            mapping.ColumnCount,
            Rows(columns),
            MissingColumnsOf(columns),
            mapping.ColumnsOmittedReason);
    }

    /// <summary>
    /// The distinct named columns that no longer exist, joined with a comma. Null when every
    /// named column resolves, including a mapping with no names at all.
    /// </summary>
    private static string MissingColumnsOf(List<OaxMappedColumnContract> columns)
    {
        var missing = columns
            .Where(column => column.ColumnMissing && !string.IsNullOrEmpty(column.Column))
            .Select(column => column.Column)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        return missing.Count > 0 ? string.Join(",", missing) : null;
    }

    private static OaxNodeFormulaContract FormulaOf(OaxFormula formula, int page)
    {
        if (formula is null)
        {
            return null;
        }

        // Each list is cut to one page here, while ContinueAt below is given the full counts. So a
        // "continue at" appears exactly when the list was longer than the page.
        var columnsInScript = formula.ColumnsInScript?.Take(page)
            .Select(name => OaxRedactor.Sanitize(name, 200))
            .ToList();

        return new OaxNodeFormulaContract(
            formula.NewColumnCount,
            formula.NewColumns?.Take(page)
                .Select(column => new OaxFormulaColumnContract(OaxRedactor.Sanitize(column.Name, 200), column.DataType))
                .ToList(),
            formula.OverwrittenColumns?.Take(page).Select(name => OaxRedactor.Sanitize(name, 200)).ToList(),
            columnsInScript,
            columnsInScript is null ? null : ColumnsInScriptNote,
            ContinueAt(formula.NewColumns?.Count, page),
            ContinueAt(formula.OverwrittenColumns?.Count, page),
            ContinueAt(formula.ColumnsInScript?.Count, page));
    }

    /// <summary>Caps and redacts one raw parameter value - identically wherever it is written out.</summary>
    internal static AnswerValue PrepareValue(string value, int maxLength = MaxAnswerValueLength)
    {
        // Null and empty come back unchanged and unflagged, so "nothing set" is never marked
        // truncated or masked.
        if (string.IsNullOrEmpty(value))
        {
            return new AnswerValue(value, false, false);
        }

        var redacted = OaxRedactor.MaskIdentifiers(value, true);
        // Masked is true whenever masking changed even one character. The caller then marks the
        // value as not the stored one.
        var masked = !string.Equals(redacted, value, StringComparison.Ordinal);

        // Masking runs first, so the length is measured on the masked text. Example: a
        // 450-character value with the default limit becomes 400 characters plus "…", 401 in all,
        // with Truncated true.
        return redacted.Length <= maxLength
            ? new AnswerValue(redacted, false, masked)
            : new AnswerValue(redacted[..maxLength] + "…", true, masked);
    }

    /// <summary>Projects a raw value list onto the wire rows - one page from the offset.</summary>
    internal static OaxRows<OaxParameterEntryContract> EntriesOf(
        OaxIdScope ids,
        IReadOnlyList<OaxParameterEntry> entries,
        int offset,
        int page)
    {
        if (entries is null)
        {
            return null;
        }

        var rows = entries
            .Skip(offset)
            .Take(page)
            .Select(entry =>
            {
                var prepared = PrepareValue(entry.Value);
                return new OaxParameterEntryContract(
                    entry.Index,
                    prepared.Text,
                    entry.DisplayValue,
                    prepared.Truncated ? TreatmentTruncated : entry.Treatment,
                    prepared.Masked,
                    entry.WithheldReason,
                    ShortTargetId(ids, entry.FromNodeLocalId),
                    entry.FromResult,
                    entry.FromParameter);
            })
            .ToList();

        return new OaxRows<OaxParameterEntryContract>(rows);
    }

    /// <summary>The 'next from' a truncatable section shows - null where there is nothing above the budget.</summary>
    internal static int? ContinueAt(int? total, int page)
    {
        // A null total compares false and yields null. Example with page 60: a total of 75 gives
        // 60, and a total of exactly 60 gives null.
        return total > page ? page : null;
    }

    private static List<OaxProjectPropertyInfoContract> BuildProperties(ApplicationLogic.Apps.BaseApp app, out bool omitted)
    {
        var properties = new List<OaxProjectPropertyInfoContract>();
        omitted = false;

        var resultNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var result in SafeResults(app))
        {
            if (!string.IsNullOrEmpty(result?.Name))
            {
                resultNames.Add(result.Name);
            }
        }

        foreach (var property in SafeProperties(app))
        {
            // Keys that name a result are dropped, along with layout objects and empty keys.
            // Properties share MaxResultsPerNode with the results list.
            if (string.IsNullOrEmpty(property.Key) || resultNames.Contains(property.Key) || IsLayout(property.Value))
            {
                continue;
            }

            if (properties.Count >= MaxResultsPerNode)
            {
                omitted = true;
                continue;
            }

            properties.Add(new OaxProjectPropertyInfoContract(
                OaxRedactor.Sanitize(property.Key, 200),
                TypeNameOf(property.Value)));
        }

        return properties;
    }

    /// <summary>
    /// Layout configurations are display settings with no address anyone could use.
    /// </summary>
    private static bool IsLayout(ApplicationLogic.DataObjects.BaseDataObject dataObject)
    {
        if (dataObject is null)
        {
            return false;
        }

        var type = dataObject.GetType();
        // Exact type comparison: a subclass of either layout type is not treated as a layout and
        // stays listed.
        return type == typeof(ApplicationLogic.DataObjects.TableLayoutDataObject) ||
               type == typeof(ApplicationLogic.DataObjects.ChartLayoutDataObject);
    }

    // A copy of the properties, empty where they cannot be read, so one node cannot break
    // the whole answer.
    private static List<KeyValuePair<string, ApplicationLogic.DataObjects.BaseDataObject>> SafeProperties(ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            return app?.Properties is null
                ? []
                : new List<KeyValuePair<string, ApplicationLogic.DataObjects.BaseDataObject>>(app.Properties);
        }
        catch (Exception)
        {
            return [];
        }
    }

    private static string TypeNameOf(ApplicationLogic.DataObjects.BaseDataObject dataObject)
    {
        // Example: "TableDataObject" becomes "Table". Replace removes every occurrence, not only
        // the suffix.
        return dataObject?.GetType().Name.Replace("DataObject", string.Empty);
    }

    private static List<OaxProjectResultInfoContract> BuildResults(OaxProjectAccess access, ApplicationLogic.Apps.BaseApp app, int columnPage, out bool omitted)
    {
        var results = new List<OaxProjectResultInfoContract>();
        omitted = false;

        foreach (var result in SafeResults(app))
        {
            if (result is null)
            {
                continue;
            }

            if (results.Count >= MaxResultsPerNode)
            {
                omitted = true;
                continue;
            }

            var projected = false;
            var export = false;
            try
            {
                projected = result.IsProjectResult;
                export = result.IsExportResult;
            }
            catch (Exception)
            {
                // An unreadable flag means "say nothing".
            }

            var isTable = result is ApplicationLogic.DataObjects.Results.TableReferenceResult;
            var tableShape = isTable ? access.TryGetTableShape(result) : null;

            // Columns are asked for only when the table's shape could be read. The page starts at
            // column 0.
            IReadOnlyList<OaxTableColumn> columns = tableShape is not null && access.TryGetTableColumns is not null
                ? access.TryGetTableColumns(app, result, 0, columnPage) ?? Array.Empty<OaxTableColumn>()
                : Array.Empty<OaxTableColumn>();

            results.Add(new OaxProjectResultInfoContract(
                result.Name,
                CustomResultName(access.Project, result),
                TypeNameOf(result),
                projected,
                export,
                result is ApplicationLogic.DataObjects.Results.ExceptionResult,
                (result as ApplicationLogic.DataObjects.Results.TableReferenceResult)?.SourceParameter,
                isTable ? tableShape is not null : null,
                isTable && tableShape is null ? "tableUnavailable" : null,
                tableShape?.RowCount,
                tableShape?.ColumnCount,
                columns.Count > 0
                    ? Rows(columns.Select(column => new OaxTableColumnContract(
                        column.Name,
                        column.DisplayName,
                        column.DataType)).ToList())
                    : null,
                // Where the page holds fewer columns than the table, this says where the rest continues.
                columns.Count > 0 && tableShape?.ColumnCount > columns.Count ? columns.Count : null));
        }

        return results;
    }

    /// <summary>
    /// The layout's display name for a result, if the project stores one.
    /// </summary>
    internal static string CustomResultName(ApplicationLogic.Project project, ApplicationLogic.DataObjects.Results.BaseResult result)
    {
        try
        {
            // Only a result that claims a custom name and has a usable reference is looked up.
            if (!result.HasCustomDisplayName || result.PropRef is null || result.PropRef.IsNullReference)
            {
                return null;
            }

            var layoutName = project.GetResultLayout(result.PropRef)?.DisplayName;

            return string.IsNullOrWhiteSpace(layoutName) ? null : OaxRedactor.Sanitize(layoutName, 200);
        }
        catch (Exception)
        {
            // A layout that cannot be read is reported as none.
            return null;
        }
    }
    #endregion

    #region References

    /// <summary>
    /// Every reference declared by every signature of every node, freshly read - no cache, so
    /// a rename made a second ago is already reflected. One row per (signature, target): a
    /// signature can assign several values and point at several nodes.
    /// </summary>
    private static IEnumerable<Edge> WalkEdges(ApplicationLogic.Project project)
    {
        foreach (var visited in Walk(project.RootNode, 0))
        {
            if (visited.Node is not ApplicationLogic.Tree.AppNodeHandler node || node.App is null)
            {
                continue;
            }

            // The raw stored id; edges carry full ids, and they are shortened only when written
            // out.
            var fromId = node.LocalID;
            if (string.IsNullOrEmpty(fromId))
            {
                continue;
            }

            foreach (var signature in SafeSignatures(node.App))
            {
                var targets = new List<string>();
                var items = new List<string>();
                var referenceKinds = new List<string>();

                CollectReferenceTargets(signature, targets, items, referenceKinds, project);
                for (var index = 0; index < targets.Count; index++)
                {
                    var targetId = targets[index];
                    if (!string.IsNullOrEmpty(targetId))
                    {
                        // Kinds and item names run parallel to targets. The index guards keep an
                        // entry, with "node" and null as the fallbacks, even if one list came out
                        // shorter.
                        yield return new Edge(fromId, signature.Name, index < referenceKinds.Count ? referenceKinds[index] : "node", targetId, index < items.Count ? items[index] : null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The references with at least one end among the nodes in scope, cut at the edge budget.
    /// </summary>
    private static List<OaxProjectReferenceContract> BuildTouchingEdges(OaxProjectAccess access, HashSet<string> inScope, out bool omitted)
    {
        var project = access.Project;
        var edges = new List<OaxProjectReferenceContract>();
        omitted = false;

        // Cut at the cap, not enumerated past it.
        foreach (var edge in WalkEdges(project))
        {
            // inScope ignores case, so an edge end matches an emitted id whatever its casing.
            var fromInScope = inScope.Contains(edge.FromLocalId);
            var toInScope = inScope.Contains(edge.ToLocalId);

            if (!fromInScope && !toInScope)
            {
                continue;
            }

            // omitted is set only when a further touching edge actually exists beyond the cap. A
            // list that ends exactly at the cap is not flagged.
            if (edges.Count >= MaxReferenceEdges)
            {
                omitted = true;
                break;
            }

            edges.Add(ToContract(access, edge, fromInScope, toInScope));
        }

        return edges;
    }

    private static (List<OaxProjectReferenceContract> References, List<OaxProjectReferenceContract> ReferencedBy) BuildNodeEdges(OaxProjectAccess access, string localId)
    {
        var project = access.Project;
        var references = new List<OaxProjectReferenceContract>();
        var referencedBy = new List<OaxProjectReferenceContract>();

        foreach (var edge in WalkEdges(project))
        {
            var isSource = string.Equals(edge.FromLocalId, localId, StringComparison.OrdinalIgnoreCase);
            var isTarget = string.Equals(edge.ToLocalId, localId, StringComparison.OrdinalIgnoreCase);
            if (isSource)
            {
                references.Add(ToContract(access, edge, true, isTarget));
            }

            // A self-reference lands only in references, with both ends in scope. It is never
            // duplicated into referencedBy.
            if (isTarget && !isSource)
            {
                referencedBy.Add(ToContract(access, edge, false, true));
            }
        }

        return (references, referencedBy);
    }

    private static OaxProjectReferenceContract ToContract(OaxProjectAccess access, Edge edge, bool fromInScope, bool toInScope)
    {
        return new OaxProjectReferenceContract(
            ShortTargetId(access.Ids, edge.FromLocalId),
            edge.ParameterName,
            edge.Kind,
            ShortTargetId(access.Ids, edge.ToLocalId),
            edge.ToItemName,
            IsResolvable(access.Project, edge.ToLocalId),
            fromInScope,
            toInScope);
    }

    private static Dictionary<string, List<string>> BuildReferencedByIndex(ApplicationLogic.Project project)
    {
        var index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var visited in Walk(project.RootNode, 0))
        {
            if (visited.Node is not ApplicationLogic.Tree.AppNodeHandler node || node.App is null)
            {
                continue;
            }

            var sourceId = node.LocalID;
            if (string.IsNullOrEmpty(sourceId))
            {
                continue;
            }

            foreach (var signature in SafeSignatures(node.App))
            {
                var targets = new List<string>();
                CollectReferenceTargets(signature, targets, []);
                foreach (var targetId in targets)
                {
                    // Self-references are left out of the index. Each target keeps at most
                    // MaxReferencedByPerNode distinct sources, in walk order.
                    if (string.IsNullOrEmpty(targetId) || string.Equals(targetId, sourceId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (!index.TryGetValue(targetId, out var sources))
                    {
                        sources = new List<string>();
                        index[targetId] = sources;
                    }

                    if (sources.Count < MaxReferencedByPerNode && !sources.Contains(sourceId, StringComparer.OrdinalIgnoreCase))
                    {
                        sources.Add(sourceId);
                    }
                }
            }
        }

        return index;
    }

    private static List<OaxNodeId> ReferencedBy(OaxIdScope ids, Dictionary<string, List<string>> index, string localId)
    {
        if (string.IsNullOrEmpty(localId) || index is null || !index.TryGetValue(localId, out var sources))
        {
            return [];
        }

        return sources.Select(source => ShortTargetId(ids, source)).ToList();
    }

    /// <summary>
    /// What a property reference points at: a result where the application can resolve one, a
    /// property where the target app publishes one under that name, and otherwise undecided.
    /// Without a project the answer is undecided too - never a guess.
    /// </summary>
    private static string ReferenceKindOf(ApplicationLogic.PropertyReference reference, string nodeId, ApplicationLogic.Project project)
    {
        if (project is null)
        {
            return UndecidedReferenceKind;
        }

        // A resolvable result wins over a property of the same name. Only when neither is found
        // does the kind stay undecided.
        if (SafeCorrespondingResult(reference, project) is not null)
        {
            return "result";
        }

        var target = SafeReferencedApp(nodeId, project);
        if (target is null)
        {
            return UndecidedReferenceKind;
        }

        foreach (var property in SafeProperties(target))
        {
            // Property names are compared case-sensitively, unlike node ids.
            if (string.Equals(property.Key, reference.ItemID, StringComparison.Ordinal))
            {
                return "property";
            }
        }

        return UndecidedReferenceKind;
    }

    /// <summary>The app a node id names at this moment, or null when it is no longer there.</summary>
    private static ApplicationLogic.Apps.BaseApp SafeReferencedApp(string nodeId, ApplicationLogic.Project project)
    {
        try
        {
            return string.IsNullOrEmpty(nodeId) ? null : project.GetAppNode(nodeId)?.App;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The result a reference resolves to, or null where the application cannot resolve it.
    /// </summary>
    private static ApplicationLogic.DataObjects.Results.BaseResult SafeCorrespondingResult(ApplicationLogic.PropertyReference reference, ApplicationLogic.Project project)
    {
        try
        {
            return reference.GetCorrespondingResult(project);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Appends every node this signature's references point at, with the item each names.
    /// <paramref name="targetKinds"/>, when supplied, receives one parallel entry per target:
    /// the kind of a property reference (see <see cref="ReferenceKindOf"/>), 'parameter' for a
    /// parameter reference, and 'node' for anything else. Filter values of a column mapping
    /// that reference another node are collected too.
    /// </summary>
    private static void CollectReferenceTargets(
        ApplicationLogic.ParameterSignatures.BaseParameterSignature signature,
        List<string> targets,
        List<string> itemNames,
        List<string> targetKinds = null,
        ApplicationLogic.Project project = null)
    {
        if (signature?.Assignments is null)
        {
            return;
        }

        try
        {
            void Add(ApplicationLogic.BaseReference reference)
            {
                // Only app-node references with a target count. A null or empty reference adds
                // nothing to any of the lists.
                if (reference is not ApplicationLogic.AppNodeReference appReference ||
                    reference.IsNullReference)
                {
                    return;
                }

                // targets and itemNames always grow together. targetKinds grows too, but only when
                // a list was passed in.
                targets.Add(appReference.NodeID);
                if (reference is ApplicationLogic.PropertyReference propertyReference)
                {
                    itemNames.Add(propertyReference.ItemID);
                    targetKinds?.Add(ReferenceKindOf(propertyReference, appReference.NodeID, project));
                }
                else if (reference is ApplicationLogic.ParameterReference parameterReference)
                {
                    itemNames.Add(parameterReference.ItemID);
                    targetKinds?.Add("parameter");
                }
                else
                {
                    itemNames.Add(null);
                    targetKinds?.Add("node");
                }
            }

            // Snapshot: the assignment list can change while it is read.
            foreach (var assignment in signature.Assignments.ToList())
            {
                if (assignment is null)
                {
                    continue;
                }

                if (assignment is ApplicationLogic.Assignments.ReferenceAssignment referenceAnswer)
                {
                    Add(referenceAnswer.Reference);
                    continue;
                }

                // Assignments holding any other kind of data object carry no reference and add no
                // edge.
                if (assignment.DataObject is not ApplicationLogic.DataObjects.PropertyReferenceDataObject propertyObject)
                {
                    continue;
                }

                Add(propertyObject.Reference);

                // A column mapping's filter values can be references to another node's value.
                if (signature is ApplicationLogic.ParameterSignatures.ColumnMappingParameterSignature mappingSignature &&
                    mappingSignature.CanFilter &&
                    propertyObject is ApplicationLogic.DataObjects.ColumnMappingDataObject stored)
                {
                    // Filter values are read only where the signature allows filtering and the
                    // stored object is a column mapping.
                    foreach (var lane in stored.ColumnLanes)
                    {
                        foreach (var column in lane)
                        {
                            if (column?.FilterSettings?.Assignment is ApplicationLogic.Assignments.ReferenceAssignment valueReference)
                            {
                                Add(valueReference.Reference);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // What was found so far stays; a list changed underneath the walk is not worth a
            // faulted answer.
        }
    }

    /// <summary>
    /// Whether the node a reference points at is still there.
    /// </summary>
    private static bool IsResolvable(ApplicationLogic.Project project, string nodeId)
    {
        try
        {
            // An empty id counts as unresolvable, as does any id the project lookup throws on.
            return !string.IsNullOrEmpty(nodeId) && project.GetAppNode(nodeId) is not null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The nearest ancestor of <paramref name="node"/> that carries its own id. The immediate
    /// parent can be a link without one.
    /// </summary>
    private static BaseNodeHandler IdentifiableParentOf(BaseNodeHandler node)
    {
        var parent = node?.ParentHandler;
        var remainingLevels = MaxAncestorLevels;
        // Follows at most MaxAncestorLevels parents. A cyclic chain therefore ends after 200 steps
        // with no parent.
        while (parent is not null && remainingLevels-- > 0)
        {
            if (!string.IsNullOrEmpty(LocalIdOf(parent)))
            {
                return parent;
            }

            parent = parent.ParentHandler;
        }

        // A parentless node, or a corrupt cyclic tree: leave the link empty rather than guess.
        return null;
    }

    /// <summary>
    /// Whether <paramref name="candidate"/> comes before <paramref name="subject"/> in the
    /// tree's depth-first order - the order the application runs a branch in.
    /// </summary>
    internal static bool PrecedesInTree(OaxProjectAccess access, BaseNodeHandler candidate, BaseNodeHandler subject)
    {
        if (access?.Project?.RootNode is null || candidate is null || subject is null)
        {
            return false;
        }

        // A node never precedes itself.
        if (ReferenceEquals(candidate, subject))
        {
            return false;
        }

        var position = 0;
        var candidatePosition = -1;
        var subjectPosition = -1;
        foreach (var node in DepthFirst(access.Project.RootNode))
        {
            if (ReferenceEquals(node, candidate))
            {
                candidatePosition = position;
            }

            if (ReferenceEquals(node, subject))
            {
                subjectPosition = position;
            }

            if (candidatePosition >= 0 && subjectPosition >= 0)
            {
                break;
            }

            position++;
        }

        // False also when either node was not met, including past the walk ceiling.
        return candidatePosition >= 0 && subjectPosition >= 0 && candidatePosition < subjectPosition;
    }

    /// <summary>
    /// How many steps beneath and including <paramref name="start"/> hold results or
    /// properties that a run would replace. Frozen steps keep theirs and are not counted.
    /// </summary>
    internal static int CountNodesLosingResults(BaseNodeHandler start)
    {
        var count = 0;
        foreach (var node in DepthFirst(start))
        {
            // The start itself counts if it is an unfrozen step with results or properties.
            if (node is not ApplicationLogic.Tree.AppNodeHandler app || app.App is null ||
                app.App.IsFrozen)
            {
                continue;
            }

            // Properties count as well as results, since both are described as replaced by a run.
            if (SafeResults(app.App).Count > 0 || HasProperties(app.App))
            {
                count++;
            }
        }

        return count;
    }

    private static bool HasProperties(ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            var properties = app?.Properties;
            return properties is not null && properties.Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }
    #endregion

    #region Tree walking

    /// <summary>
    /// The tree in depth-first order, the order steps run in - the level-order walk used
    /// everywhere else is not it as soon as a group sits above a step.
    /// </summary>
    private static IEnumerable<BaseNodeHandler> DepthFirst(BaseNodeHandler start)
    {
        // Object identity, not id equality: two nodes can carry the same id, and each must be
        // walked.
        var seen = new HashSet<BaseNodeHandler>(NodeIdentity.Instance);
        var pending = new Stack<BaseNodeHandler>();
        pending.Push(start);

        var visited = 0;
        while (pending.Count > 0)
        {
            var current = pending.Pop();
            // Null children and nodes already met by identity are skipped. This ends cycles
            // without merging two distinct nodes that share an id.
            if (current is null || !seen.Add(current))
            {
                continue;
            }

            // Stops quietly at the ceiling. Unlike Walk, there is no outcome to report it, so
            // callers such as PrecedesInTree simply see the node as absent.
            if (++visited > MaxVisitedNodes)
            {
                yield break;
            }

            yield return current;

            var children = ChildrenOf(current);
            // Children are pushed in reverse so they pop in their stored order. For children A, B,
            // C the stack receives C, B, A, and A runs first, as the application orders them.
            for (var index = children.Count - 1; index >= 0; index--)
            {
                pending.Push(children[index]);
            }
        }
    }

    /// <summary>
    /// Breadth-first over the executable nodes, identity-guarded, and bounded by
    /// <see cref="MaxVisitedNodes"/>; <paramref name="outcome"/> learns when the walk stopped on
    /// that ceiling. A child's parent is the nearest ancestor that carries an id.
    /// </summary>
    private static IEnumerable<Visited> Walk(
        BaseNodeHandler start,
        int depthOffset = 0,
        WalkOutcome outcome = null)
    {
        if (start is null)
        {
            yield break;
        }

        var seen = new HashSet<BaseNodeHandler>(NodeIdentity.Instance);
        var queue = new Queue<Visited>();
        queue.Enqueue(new Visited(start, depthOffset, IdentifiableParentOf(start), start.GetChildIndex()));
        // The start is marked seen before the loop. A child list that points back at it then
        // cannot queue it a second time.
        seen.Add(start);

        var visitedCount = 0;
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();

            // The check runs on dequeue. At most MaxVisitedNodes nodes are yielded, and the next
            // one sets HitCeiling and ends the walk.
            if (++visitedCount > MaxVisitedNodes)
            {
                if (outcome is not null)
                {
                    outcome.HitCeiling = true;
                }

                yield break;
            }

            yield return current;

            // Children of a node without an id inherit that node's own parent. A child below an
            // id-less link therefore points at the nearest ancestor that can be addressed.
            var parent = string.IsNullOrEmpty(LocalIdOf(current.Node)) ? current.ParentNode : current.Node;
            var children = ChildrenOf(current.Node);
            var childIndex = 0;

            foreach (var child in children)
            {
                // Only executable children are queued, so parameter or result nodes are neither
                // walked nor counted. The sibling index counts executable siblings only. The start
                // node's index comes from GetChildIndex instead.
                if (child is not ApplicationLogic.Tree.ExecutableNodeHandler || !seen.Add(child))
                {
                    continue;
                }

                queue.Enqueue(new Visited(child, current.Depth + 1, parent, childIndex));
                childIndex++;
            }
        }
    }

    private static List<BaseNodeHandler> ChildrenOf(BaseNodeHandler node)
    {
        try
        {
            // The child list is copied, so later changes to the tree do not disturb an enumeration
            // that is already running.
            return node?.Children is null ? [] : new List<BaseNodeHandler>(node.Children);
        }
        catch (Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// A copy of the app's parameter signatures, empty where they cannot be read: one app that
    /// fails to load must cost its node's parameters, not the whole answer.
    /// </summary>
    internal static List<ApplicationLogic.ParameterSignatures.BaseParameterSignature> SafeSignatures(ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            return app?.ParameterSignatures is null ? [] : new List<ApplicationLogic.ParameterSignatures.BaseParameterSignature>(app.ParameterSignatures);
        }
        catch (Exception)
        {
            return [];
        }
    }

    internal static List<ApplicationLogic.DataObjects.Results.BaseResult> SafeResults(ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            return app?.Results is null ? [] : new List<ApplicationLogic.DataObjects.Results.BaseResult>(app.Results);
        }
        catch (Exception)
        {
            return [];
        }
    }

    private static BaseNodeHandler FindInTree(ApplicationLogic.Project project, string localId)
    {
        if (string.IsNullOrWhiteSpace(localId))
        {
            return null;
        }

        // Same structure as the walk, not a second hand-written loop that could drift.
        foreach (var visited in Walk(project.RootNode))
        {
            if (string.Equals(LocalIdOf(visited.Node), localId, StringComparison.OrdinalIgnoreCase))
            {
                return visited.Node;
            }
        }

        return null;
    }

    private static BaseNodeHandler ResolveStart(OaxProjectAccess access, string rootLocalId)
    {
        if (string.IsNullOrWhiteSpace(rootLocalId))
        {
            return access.Project.RootNode;
        }

        var normalised = ResolveNodeArgument(access, rootLocalId);

        return FindInTree(access.Project, normalised)
               ?? throw new OaxArgumentException(
                   "No node with this localId exists in the open project. Get valid ids from "
                   + "oax_get_project_overview or oax_get_project_tree.");
    }

    /// <summary>
    /// Three-valued on purpose: null means the host does not expose the question, not "no".
    /// </summary>
    private static bool? ExpandedStateOf(OaxProjectAccess access, BaseNodeHandler node)
    {
        // Null when the host gives no expander accessor. Otherwise the host's own answer, which
        // may itself be null.
        return access.TryGetExpanded is null || node is null ? null : access.TryGetExpanded(node);
    }

    /// <summary>
    /// True where a collapsed ancestor hides the node, false where none does, and null where
    /// the host does not expose the question or no ancestor could be asked.
    /// </summary>
    private static bool? HiddenByCollapsedParentOf(OaxProjectAccess access, BaseNodeHandler node)
    {
        if (access.TryGetExpanded is null || node is null)
        {
            return null;
        }

        var checkedParents = false;
        var remainingLevels = MaxAncestorLevels;
        var ancestor = node.ParentHandler;
        while (ancestor is not null && remainingLevels-- > 0)
        {
            var expanded = access.TryGetExpanded(ancestor);
            if (expanded.HasValue)
            {
                checkedParents = true;
                if (expanded == false)
                {
                    return true;
                }
            }

            ancestor = ancestor.ParentHandler;
        }

        // Null only when some parent exists but no ancestor gave an answer. A node with no parent
        // at all gets false, because nothing above it can hide it.
        return !checkedParents && node.ParentHandler is not null ? null : false;
    }

    /// <summary>
    /// Ids of a node's ancestors, outermost first.
    /// </summary>
    private static List<string> AncestorsOf(BaseNodeHandler node)
    {
        var ancestors = new List<string>();
        var ancestor = node?.ParentHandler;

        // Bounded against a corrupt, cyclic parent chain.
        var remainingLevels = MaxAncestorLevels;
        while (ancestor is not null && remainingLevels-- > 0)
        {
            var id = LocalIdOf(ancestor);
            if (!string.IsNullOrEmpty(id))
            {
                ancestors.Add(id);
            }

            ancestor = ancestor.ParentHandler;
        }

        // Collected from the node outward, then reversed so the outermost comes first.
        ancestors.Reverse();
        return ancestors;
    }

    private static bool Matches(BaseNodeHandler node, string select)
    {
        if (node is not ApplicationLogic.Tree.AppNodeHandler app || app.App is null)
        {
            return false;
        }

        // Any select value not listed here matches every app step. Groups and the root never match
        // a filter, whatever the select.
        return select switch
        {
            "failed" => ExecutionStatusOf(app) == ApplicationLogic.Apps.BaseApp.Status.Failed,
            "aborted" => ExecutionStatusOf(app) == ApplicationLogic.Apps.BaseApp.Status.Aborted,
            "notExecuted" => ExecutionStatusOf(app) == ApplicationLogic.Apps.BaseApp.Status.NotExecuted,
            "unparameterized" => CountParameters(app.App).Required > 0,
            "frozen" => app.App.IsFrozen,
            _ => true,
        };
    }

    /// <summary>
    /// The id a node is addressed by, or null where there is none - a group gets a synthetic
    /// one (see <see cref="SyntheticGroupId"/>).
    /// </summary>
    internal static string LocalIdOf(BaseNodeHandler node)
    {
        // The root always has the literal id "root". Any other node type has no id and is skipped
        // wherever ids are collected.
        return node switch
        {
            ApplicationLogic.Tree.AppNodeHandler app => app.LocalID,
            ApplicationLogic.Tree.RootNodeHandler => "root",
            ApplicationLogic.Tree.GroupNodeHandler group => SyntheticGroupId(group),
            _ => null,
        };
    }

    /// <summary>Builds the addressing register for this request from the app steps and every node their references point at.</summary>
    public static OaxNodeRegister BuildNodeRegister(OaxIdHashHandler handler, ApplicationLogic.Project project, int version)
    {
        // The prefix length comes from the handler, so the shortest unique prefix follows the
        // handler's minimum.
        var index = new OaxIdHashIndex('n', handler.MinPrefixLength);
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (project?.RootNode is null)
        {
            return new OaxNodeRegister(index, names, version);
        }

        // Every stored id that leaves this library as a reference, read in the same walk.
        var stored = new List<string>();
        foreach (var visited in Walk(project.RootNode))
        {
            if (visited.Node is not ApplicationLogic.Tree.AppNodeHandler node)
            {
                continue;
            }

            // Each step's own id goes in beside the reference targets. Only non-empty ids get a
            // name entry.
            stored.Add(node.LocalID);
            if (!string.IsNullOrEmpty(node.LocalID))
            {
                names[node.LocalID] = SafeDisplayName(node);
            }

            if (node.App is not null)
            {
                foreach (var signature in SafeSignatures(node.App))
                {
                    CollectReferenceTargets(signature, stored, []);
                }
            }
        }

        index.AddRange(stored);

        return new OaxNodeRegister(index, names, version);
    }

    /// <summary>
    /// The step's display name, or null where reading it fails.
    /// </summary>
    private static string SafeDisplayName(ApplicationLogic.Tree.AppNodeHandler node)
    {
        try
        {
            return node.DisplayName;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The node's own short id - not the reference resolution of
    /// <see cref="ShortTargetId(OaxIdScope, string)"/>, which is about someone holding a link.
    /// </summary>
    internal static OaxNodeId ShortIdOf(OaxIdScope ids, BaseNodeHandler node)
    {
        // Types other than app, root and group give default. Callers drop those via HasValue.
        return node switch
        {
            ApplicationLogic.Tree.AppNodeHandler app => ids.ShortenNode(app.LocalID),
            ApplicationLogic.Tree.RootNodeHandler => ids.Literal("root"),
            ApplicationLogic.Tree.GroupNodeHandler group => ids.Literal(SyntheticGroupId(group)),
            _ => default,
        };
    }

    private static OaxNodeId ShortTargetId(OaxIdScope ids, string nodeId)
    {
        return ids.ShortenNode(nodeId);
    }

    /// <summary>A missing list yields no section.</summary>
    private static OaxRows<T> Rows<T>(List<T> items) where T : class
    {
        return items is null ? null : new OaxRows<T>(items);
    }

    /// <summary>
    /// Short ids of a node's ancestors, outermost first. Ancestors without an id are skipped.
    /// </summary>
    private static List<OaxNodeId> AncestorIdsOf(OaxIdScope ids, BaseNodeHandler node)
    {
        var ancestors = new List<OaxNodeId>();
        var ancestor = node?.ParentHandler;

        var remainingLevels = MaxAncestorLevels;
        while (ancestor is not null && remainingLevels-- > 0)
        {
            var id = ShortIdOf(ids, ancestor);
            if (id.HasValue)
            {
                ancestors.Add(id);
            }

            ancestor = ancestor.ParentHandler;
        }

        ancestors.Reverse();
        return ancestors;
    }

    /// <summary>
    /// Deterministic from the group's position in the tree and the ids of its direct members,
    /// so the same group keeps the same id while neither changes.
    /// </summary>
    private static string SyntheticGroupId(ApplicationLogic.Tree.GroupNodeHandler group)
    {
        // Example: a group that is child 0 of the root's third child gets path "2.0", so its id is
        // "g2.0~" followed by the membership checksum. Moving the group or changing its direct
        // members changes the id, while app step ids stay as they are.
        return "g" + GroupPathOf(group) + "~" + OaxIdHashHandler.GroupChecksum(ChildLocalIdsOf(group));
    }

    private static bool LooksLikeGroupId(string value)
    {
        // Only the shape is checked: a leading 'g' and a '~'. This lets the stale-group error be
        // given without knowing what the id once meant.
        return !string.IsNullOrEmpty(value)
               && value[0] == 'g'
               && value.Contains('~');
    }

    /// <summary>
    /// The child indexes from below the root down to this node, joined with '.' - where the
    /// group sits, so two groups of the same shape get different ids.
    /// </summary>
    private static string GroupPathOf(BaseNodeHandler group)
    {
        var segments = new List<int>();
        var current = group;
        var remainingLevels = MaxAncestorLevels;

        // Stops at the root, so the root's own index never enters the path. It is bounded by
        // MaxAncestorLevels against a cyclic parent chain.
        while (current is not null and not ApplicationLogic.Tree.RootNodeHandler && remainingLevels-- > 0)
        {
            segments.Add(current.GetChildIndex());
            current = current.ParentHandler;
        }

        segments.Reverse();
        return string.Join('.', segments);
    }

    /// <summary>
    /// The group's direct executable members in order - app steps by their id, nested groups by
    /// their path. The membership checksum folds over this list.
    /// </summary>
    private static List<string> ChildLocalIdsOf(BaseNodeHandler group)
    {
        return ChildrenOf(group)
            .Where(child => child is ApplicationLogic.Tree.ExecutableNodeHandler)
            .Select(child => child is ApplicationLogic.Tree.AppNodeHandler app
                ? app.LocalID
                : "group:" + GroupPathOf(child))
            .ToList();
    }

    private static string ParentIdOf(BaseNodeHandler node)
    {
        return LocalIdOf(node?.ParentHandler);
    }

    internal static string NodeTypeOf(BaseNodeHandler node)
    {
        return node switch
        {
            ApplicationLogic.Tree.RootNodeHandler => "root",
            ApplicationLogic.Tree.GroupNodeHandler => "group",
            ApplicationLogic.Tree.AppNodeHandler app => app.IsSwitch ? "switch" : "app",
            _ => "other",
        };
    }

    /// <summary>True where the node's branch - itself plus every app step beneath - holds a step whose run failed.</summary>
    internal static bool HasFailedStep(BaseNodeHandler node)
    {
        if (node is null)
        {
            return false;
        }

        foreach (var visited in Walk(node))
        {
            if (visited.Node is ApplicationLogic.Tree.AppNodeHandler app && app.App is not null &&
                ExecutionStatusOf(app) == ApplicationLogic.Apps.BaseApp.Status.Failed)
            {
                return true;
            }
        }

        return false;
    }

    private static ApplicationLogic.Apps.BaseApp.Status ExecutionStatusOf(ApplicationLogic.Tree.AppNodeHandler node)
    {
        try
        {
            // A step without an app, or whose status throws, counts as not executed.
            return node.App?.ExecutionStatus ?? ApplicationLogic.Apps.BaseApp.Status.NotExecuted;
        }
        catch (Exception)
        {
            return ApplicationLogic.Apps.BaseApp.Status.NotExecuted;
        }
    }

    /// <summary>
    /// The signature's type name without its "ParameterSignature" suffix.
    /// </summary>
    private static string TypeNameOf(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        // Replace drops every occurrence of "ParameterSignature" in the type name, not only a
        // trailing one.
        return signature.GetType().Name.Replace("ParameterSignature", string.Empty);
    }

    private static string TypeNameOf(ApplicationLogic.DataObjects.Results.BaseResult result)
    {
        return result.GetType().Name.Replace("Result", string.Empty);
    }

    private static string ValidationCodeOf(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        // Verbatim, so codes added by the host later pass through as well.
        try
        {
            // The code's enum name goes out as it is, so a code unknown here still reaches the
            // caller.
            var status = signature.ValidateAssignments();
            return status.Code.ToString();
        }
        catch (Exception)
        {
            return "unknown";
        }
    }

    private static string SafeDisplayName(OaxProjectAccess access, BaseNodeHandler node)
    {
        try
        {
            if (node is ApplicationLogic.Tree.AppNodeHandler appNode && appNode.App is not null)
            {
                // The step's own name is the user's label and travels only behind its own
                // release; otherwise the step is named after its app.
                if ((access?.Levels ?? OaxReleaseLevel.None).HasFlag(OaxReleaseLevel.NodeNames))
                {
                    var custom = node.DisplayName;
                    if (!string.IsNullOrWhiteSpace(custom))
                    {
                        return custom.Trim();
                    }
                }

                return SafeAppName(access, appNode.App);
            }

            // Groups and the root fall back to an empty string rather than null.
            return node.DisplayName ?? string.Empty;
        }
        catch (Exception)
        {
            // A fixed placeholder, so a throwing name still yields a row.
            return "<unreadable>";
        }
    }

    /// <summary>The user-visible name of a node, sanitised the way names leave the library.</summary>
    internal static string DisplayNameOf(OaxProjectAccess access, BaseNodeHandler node)
    {
        return OaxRedactor.Sanitize(SafeDisplayName(access, node), 200);
    }

    /// <summary>
    /// The name of the app behind a step: the installed app's name where the host knows it,
    /// else the app's localized display name where it differs from its internal name, else its
    /// template name.
    /// </summary>
    private static string SafeAppName(OaxProjectAccess access, ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            // The host's installed name wins over anything read off the project's copy.
            var installed = access?.TryGetInstalledAppName?.Invoke(app.GlobalID);
            if (!string.IsNullOrWhiteSpace(installed))
            {
                return installed.Trim();
            }

            // The localized name is used only where it differs from the internal name. Otherwise
            // the template name is preferred.
            var localized = app.GetLocalizedAppDisplayName(true);
            if (!string.IsNullOrWhiteSpace(localized) &&
                !string.Equals(localized.Trim(), app.Name?.Trim(), StringComparison.Ordinal))
            {
                return localized.Trim();
            }

            if (!string.IsNullOrWhiteSpace(app.TemplateName))
            {
                return app.TemplateName.Trim();
            }

            return UnnamedApp;
        }
        catch (Exception)
        {
            return UnnamedApp;
        }
    }

    private static string SafeRole(ApplicationLogic.Apps.BaseApp app)
    {
        try
        {
            return app.GetAppRole();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The parameter's own display text - the name callers also pass as 'parameterName' - or
    /// its internal name where no display text exists.
    /// </summary>
    private static string SafeParameterText(ApplicationLogic.ParameterSignatures.BaseParameterSignature signature)
    {
        try
        {
            return signature.DisplayName ?? signature.Name;
        }
        catch (Exception)
        {
            return signature.Name;
        }
    }

    /// <summary>
    /// The installed copy's version, answered by the application when the host has one - or
    /// null where there is nothing to ask.
    /// </summary>
    private static string InstalledVersionOf(OaxProjectAccess access, string globalId)
    {
        if (access.TryGetInstalledAppVersion is null || string.IsNullOrWhiteSpace(globalId))
        {
            return null;
        }

        try
        {
            var version = access.TryGetInstalledAppVersion(globalId);
            return string.IsNullOrWhiteSpace(version) ? null : version;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Null where nothing is known - no accessor, or no text carries this version.</summary>
    private static string DocumentedVersionOf(OaxProjectAccess access, string globalId)
    {
        if (access.TryGetDocumentedAppVersion is null || string.IsNullOrWhiteSpace(globalId))
        {
            return null;
        }

        try
        {
            var version = access.TryGetDocumentedAppVersion(globalId);
            return string.IsNullOrWhiteSpace(version) ? null : version;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The app's effect profile from the documentation, or null where it is unavailable.
    /// </summary>
    private static OaxAppProfileInfo ProfileOf(OaxProjectAccess access, string globalId)
    {
        if (access.TryGetAppProfile is null || string.IsNullOrWhiteSpace(globalId))
        {
            return null;
        }

        try
        {
            return access.TryGetAppProfile(globalId);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The release of the documentation the profiles come from, or null where nothing is known.
    /// </summary>
    private static int? ProfileDocVersionOf(OaxProjectAccess access)
    {
        if (access.TryGetAppProfileDocVersion is null)
        {
            return null;
        }

        try
        {
            // Zero and negative releases count as unknown and give null.
            return access.TryGetAppProfileDocVersion() is > 0 and var level ? level : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static OaxAppEffectProfileContract EffectProfileOf(OaxAppProfileInfo profile, string projectVersion)
    {
        bool? docDescribesOtherVersion = null;
        // Only ever true or null: a match, or a missing version on either side, leaves the flag
        // out.
        if (!string.IsNullOrWhiteSpace(profile.AppVersion) && !string.IsNullOrWhiteSpace(projectVersion) &&
            !string.Equals(profile.AppVersion, projectVersion, StringComparison.OrdinalIgnoreCase))
        {
            docDescribesOtherVersion = true;
        }

        return new OaxAppEffectProfileContract(
            OaxRedactor.Sanitize(profile.Summary, 2000),
            (profile.Consumes ?? []).ToList(),
            profile.RowEffect,
            profile.ColumnEffect is null ? null : new OaxColumnEffectContract(
                profile.ColumnEffect.InputColumns,
                profile.ColumnEffect.AddsColumns,
                profile.ColumnEffect.ModifiesExistingValues,
                profile.ColumnEffect.DynamicColumnNames),
            profile.Scope,
            profile.OrderDependent,
            (profile.Operation ?? []).ToList(),
            (profile.Produces ?? []).Select(produced =>
                new OaxAppProducesContract(produced.Kind, OaxRedactor.Sanitize(produced.Name, 500))).ToList(),
            docDescribesOtherVersion);
    }

    private static void CountUsage(OaxProjectAccess access, Dictionary<string, AppUsage> usage, ApplicationLogic.Apps.BaseApp app)
    {
        // Apps without an id are counted together under the empty key.
        var key = app.GlobalID ?? string.Empty;

        if (usage.TryGetValue(key, out var existing))
        {
            existing.Count++;
        }
        else
        {
            // The first step met for an app fixes its name, version, role and category. Later
            // steps of the same app only raise Count, even if they run another version.
            usage[key] = new AppUsage
            {
                GlobalId = app.GlobalID,
                DisplayName = SafeAppName(access, app),
                Version = app.VersionString,
                Role = SafeRole(app),
                Category = app.Category.ToString(),
                Count = 1,
            };
        }
    }
    #endregion

    #region Inner types

    /// <summary>A capped and redacted value, with whether it was cut and whether anything was masked.</summary>
    internal readonly record struct AnswerValue(string Text, bool Truncated, bool Masked);

    /// <summary>
    /// One reference: which node's parameter points at which node, what kind of thing it points
    /// at, and the item it names there.
    /// </summary>
    private readonly record struct Edge(string FromLocalId, string ParameterName, string Kind, string ToLocalId, string ToItemName);

    /// <summary>One node met by the walk, with its depth, its identifiable parent and its position among its siblings.</summary>
    private readonly record struct Visited(BaseNodeHandler Node, int Depth, BaseNodeHandler ParentNode, int ChildIndex);

    /// <summary>
    /// Set by the walk when it stopped on <see cref="MaxVisitedNodes"/>, so a count of zero
    /// that otherwise means "no such node" can honestly stay silent instead of claiming it.
    /// </summary>
    private sealed class WalkOutcome
    {
        public bool HitCeiling { get; set; }
    }

    /// <summary>Compares nodes by object identity.</summary>
    private sealed class NodeIdentity : IEqualityComparer<BaseNodeHandler>
    {
        public static readonly NodeIdentity Instance = new NodeIdentity();

        public bool Equals(BaseNodeHandler x, BaseNodeHandler y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(BaseNodeHandler obj)
        {
            // Identity hash, which ignores any Equals or GetHashCode override on the node types.
            // It pairs with ReferenceEquals above.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>One app used in the project and how many steps use it.</summary>
    private sealed class AppUsage
    {
        public string GlobalId { get; init; }

        public string DisplayName { get; init; }

        public string Version { get; init; }

        public string Role { get; init; }

        public string Category { get; init; }

        public int Count { get; set; }
    }

    /// <summary>Counts node kinds, execution states and references over a walk.</summary>
    private sealed class Progress
    {
        private int _notExecuted;
        private int _executed;
        private int _aborted;
        private int _failed;
        private int _frozen;
        private int _withUnassignedRequired;
        private int _withResults;
        private int _referenceEdges;
        private int _brokenEdges;

        public int Total { get; private set; }

        public int GroupNodes { get; private set; }

        public int AppNodes { get; private set; }

        public int SwitchNodes { get; private set; }

        public int ReferenceEdges => _referenceEdges;

        public void Count(BaseNodeHandler node, ApplicationLogic.Project project)
        {
            Total++;
            switch (node)
            {
                // This case must stay above the plain AppNodeHandler case. Otherwise every switch
                // would be counted as an app.
                case ApplicationLogic.Tree.AppNodeHandler { IsSwitch: true }:
                    SwitchNodes++;
                    break;
                case ApplicationLogic.Tree.AppNodeHandler:
                    AppNodes++;
                    break;
                case ApplicationLogic.Tree.GroupNodeHandler:
                    GroupNodes++;
                    break;
            }

            if (node is not ApplicationLogic.Tree.AppNodeHandler app || app.App is null)
            {
                return;
            }

            if (app.App.IsFrozen)
            {
                _frozen++;
            }

            switch (ExecutionStatusOf(app))
            {
                case ApplicationLogic.Apps.BaseApp.Status.Executed:
                    _executed++;
                    break;
                case ApplicationLogic.Apps.BaseApp.Status.Aborted:
                    _aborted++;
                    break;
                case ApplicationLogic.Apps.BaseApp.Status.Failed:
                    _failed++;
                    break;
                default:
                    _notExecuted++;
                    break;
            }

            if (CountParameters(app.App).Required > 0)
            {
                _withUnassignedRequired++;
            }

            if (SafeResults(app.App).Count > 0)
            {
                _withResults++;
            }

            foreach (var signature in SafeSignatures(app.App))
            {
                var targets = new List<string>();
                CollectReferenceTargets(signature, targets, []);
                foreach (var target in targets)
                {
                    // Every target is counted, including repeats of the same target from one
                    // signature. A target whose node is gone also counts as broken.
                    _referenceEdges++;
                    if (!IsResolvable(project, target))
                    {
                        _brokenEdges++;
                    }
                }
            }
        }

        public OaxProjectProgressContract ToContract()
        {
            return new OaxProjectProgressContract(
                Total,
                GroupNodes,
                AppNodes,
                SwitchNodes,
                _notExecuted,
                _executed,
                _aborted,
                _failed,
                _frozen,
                _withUnassignedRequired,
                _withResults,
                _referenceEdges,
                _brokenEdges);
        }
    }
    #endregion
}
