/*
 * Publishes the tools that describe the open project: its overview, its nodes as a tree or a list,
 * one node or the selected node in full, a table's column names, a value in full, what a run would
 * cost, and an app's texts as a node runs them. GetTools yields each tool's name, guidance text,
 * literal JSON input schema and handler. Each handler reads and checks its arguments first. Only
 * then does it pass a builder delegate to the shared context's BuildFromProjectAsync, so a bad
 * argument is rejected before the project is touched. The overview handler adds one step after the
 * build: a time-limited check of whether the working directory exists.
 */
using System.Text.Json;
using TelraDor.Contracts;
using TelraDor.Providers;

namespace TelraDor.Providers;

/// <summary>
/// Tool surface of the <see cref="OaxDataClass.ProjectStructure"/> area: the structure of the
/// user's project.
/// </summary>
public sealed class ProjectStructureToolProvider : IOaxSubToolProvider
{
    /// <summary>
    /// Read from the payload cost budget when the type initializes, so it cannot be a const. Static
    /// field initializers run in the order they are written, which is why this line comes before
    /// MaxOutlineNodes. If the two were swapped, MaxOutlineNodes would read this field while it
    /// still held 0, and the ceiling would become 0. The value is the default maxNodes for an
    /// outline tree, and it is also written into the tree tool's description.
    /// </summary>
    internal static readonly int DefaultOutlineNodes = OaxPayloadCost.OutlineNodesInBudget;
    /// <summary>
    /// The schema's upper bound for maxNodes at both detail levels, and the bound GetTreeAsync
    /// passes to GetInt. A detail request is then cut further, down to MaxDetailNodes. Example:
    /// with an outline budget of 50 this ceiling is 200, so an outline request may ask for up to
    /// 200 nodes in one answer.
    /// </summary>
    internal static readonly int MaxOutlineNodes = DefaultOutlineNodes * 4;
    /// <summary>
    /// Serves as both the default and the hard ceiling of maxNodes at the 'detail' level. Whatever
    /// a caller asks for between 1 and MaxOutlineNodes, a detail answer never carries more nodes
    /// than this.
    /// </summary>
    internal static readonly int MaxDetailNodes = OaxPayloadCost.DetailNodesInBudget;
    /// <summary>
    /// The largest number of ids 'localIds' may name, in the schema's maxItems and in
    /// GetStringList. It is tied to the detail ceiling, so a list of named nodes is never longer
    /// than what one detail answer holds.
    /// </summary>
    internal static readonly int MaxSelectedNodes = MaxDetailNodes;
    /// <summary>
    /// Used as the default levels below the start node, both in GetTreeAsync and in the texts of
    /// the tree tool. The range 1 to 64 is written out separately, once in the schema and once in
    /// the GetInt call, so the two must change together.
    /// </summary>
    internal const int DefaultMaxDepth = 3;
    /// <summary>
    /// The length limit for node ids. It also bounds the free-text names 'resultName' and
    /// 'parameterName', both in the schemas and in the GetString calls of the handlers.
    /// </summary>
    private const int MaxIdLength = 200;
    /// <summary>
    /// The length limit for the 'language' argument. GetAppLocalizationAsync adds a character check
    /// on top of it, so a language id must both be short and use only the allowed characters.
    /// </summary>
    private const int MaxLanguageLength = 16;
    private const int MaxNameLength = 200;
    /// <summary>
    /// The page size for column names serves as both the default and the maximum of 'limit'. A call
    /// without 'limit' therefore gets a full page of 1000 names, and asking for more than 1000 is
    /// refused by GetInt's range.
    /// </summary>
    private const int MaxColumnPage = 1000;
    /// <summary>
    /// The number of characters oax_get_full_value returns per stretch when 'limit' is left out. A
    /// caller reading a long value uses 'continueAt' to go on in stretches of this size.
    /// </summary>
    private const int DefaultValueStretch = 4000;
    /// <summary>
    /// The largest stretch a single call may ask for, four times the default. The same constant is
    /// written into the schema's maximum and passed to GetInt, so the schema and the handler check
    /// agree.
    /// </summary>
    private const int MaxValueStretch = 16000;
    /// <summary>
    /// The allowed values of 'detail', checked by GetEnumValue. The schema spells the same enum out
    /// as literal text, so a new level has to be added in both places.
    /// </summary>
    private static readonly string[] DetailLevels = ["outline", "detail"];
    /// <summary>
    /// The allowed values of 'select'. 'all' is the default and means no filtering by state;
    /// GetTreeAsync compares against it to decide whether 'select' clashes with 'localIds'. As with
    /// DetailLevels, the schema repeats these values literally.
    /// </summary>
    private static readonly string[] SelectValues =
        ["all", "failed", "aborted", "notExecuted", "unparameterized", "frozen"];

    /// <summary>
    /// How long GetOverviewAsync waits for the working-directory probe. After two seconds
    /// DirectoryExistsAsync gives up and reports null instead of a yes or no.
    /// </summary>
    private static readonly TimeSpan DirectoryCheckTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The only instance state of the provider. Every handler reaches the project through it, and
    /// GetTools also reads it to decide the wording of the execution preview.
    /// </summary>
    private readonly IOaxMcpContext _context;

    public ProjectStructureToolProvider(IOaxMcpContext context)
    {
        // The constructor rejects a null context at once, so the handlers and GetTools can use
        // _context without checking it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// The data class this provider answers for. It is the same area the class summary names, and
    /// the tools below all read from it.
    /// </summary>
    public OaxDataClass DataClass => OaxDataClass.ProjectStructure;

    /// <summary>
    /// Added word for word to the descriptions of the tree, node and selected-node tools. Because
    /// it is a const built only from literals, the concatenation happens at compile time. It ends
    /// in a blank line so that the text appended after it starts a new paragraph.
    /// </summary>
    private const string ValueBlockNote =
        "WHAT A MISSING VALUE MEANS. How much of the settings you get is the user's decision and "
        + "can change between calls; the answer's 'valuePolicy' states it. Where a parameter has no "
        + "'value', 'valueWithheldReason' says why: 'password', 'confidential' and 'exception' never "
        + "travel - 'confidential' is the app author's own mark on a parameter of any type, so do not "
        + "send the user looking for a credential - 'formula' and 'hiddenParameter' are held back, "
        + "'reference' means it points at another node and shows up in the references block, "
        + "'columnMapping' that it is described there. A LIST that holds several entries comes as "
        + "'values' instead of 'value': one row per entry in stored order, each a value or a link "
        + "('fromNode'), each with the 'index' oax_set_parameters adds and removes by; where it goes "
        + "on, 'valuesContinueAt' says so and oax_get_full_value returns the rest. 'formula' withholds "
        + "the script, not the fact: a 'formula' block takes the value's place and says HOW MANY "
        + "columns the formula creates - and where the user released column names, which ones it "
        + "creates, which it overwrites, and which column names occur in its script "
        + "('columnsInScript'). That last one reports where a name was found, not what it does, and "
        + "the block's own 'note' spells out what it supports and what it does not - read it there "
        + "instead of assuming the formula computes over those columns. Report the lists, they are "
        + "yours to use; only the script itself never travels, so say that instead of describing what "
        + "it computes. 'isAssigned': true with no value means the setting IS there and you may not "
        + "see it - never report that as an empty parameter. The other way round too: a value with "
        + "'isAssigned': false and 'valueSource': 'optionalValue' is the app's own fallback for a "
        + "parameter nobody filled in - that value is what the step runs with, so it is the setting "
        + "in force; report it as such, and where it matters say that the user did not set it "
        + "themselves. 'displayValue' is what the user reads on screen where the app offers a list of "
        + "values; its absence is not a defect, because they may be allowed to type one of their own. "
        + "Column names follow their own release: without it a mapping still reports each condition "
        + "with its 'position', the data type of its column and its setting, but not which column it "
        + "sits on - enough to judge the condition, not enough to say whether it is the right column. "
        + "A COLUMN THAT IS GONE IS WORTH SAYING OUT LOUD: a mapping row with 'columnMissing' names a "
        + "column its source table no longer has, and the mapping gathers those names in "
        + "'missingColumns'. Such a step DOES NOT FAIL - measured on a sort step, which ran, kept the "
        + "vanished column in its settings and quietly sorted by one key fewer. Its parameters "
        + "validate, the tree shows no broken reference, the result looks finished. You are the only "
        + "one who can notice, so report it. IT IS WORTH REPORTING WITHOUT THE NAME TOO, and the flag "
        + "travels even where names do not: the user CAN see the name and you cannot. So say what you "
        + "see and leave them the two ways on: they can look in the step's parameter dialog, or they "
        + "can release column names and you will say which column it is. That is an offer with a "
        + "reason, not a request to be shown data - make it once and let them decide. But mind what "
        + "the ABSENCE of it means: the check needs the source table, so where no row of the mapping "
        + "resolves a 'columnDataType' the answer is 'cannot see', not 'nothing missing'. And a node's "
        + "note text follows a third one: 'hasNote' tells you a note exists even when its wording is "
        + "not released, and 'noteCategory' says whether the user marked it 'Info' or 'Warning' - both "
        + "without any release, because that is what kind of note it is and not what it says.\n\n"
        + "KEEP THE TWO KINDS OF ABSENCE APART when you judge whether an answer was complete. A "
        + "missing VALUE was held back and names its reason in 'valueWithheldReason'. A missing COLUMN "
        + "was not held back at all: a list leaves out a column that no entry has set, so its absence "
        + "states 'none of them' and is itself an answer. Never count an absent column among the "
        + "things you could not see - what is kept from you always says so.\n\n";

    /// <summary>
    /// Shared by the same three tool descriptions and placed right after ValueBlockNote. Like that
    /// note, it ends in a blank line so the next note begins a paragraph of its own.
    /// </summary>
    private const string VersionDriftNote =
        "VERSIONS OF A STEP. An app node reports the version it runs. Two derived fields flag drift, "
        + "and both are absent unless there is any. 'differsFromInstalledApp': this node runs "
        + "something other than the app installed here - normal, usually deliberate, so never report "
        + "it as a defect and never push for an update. 'docDescribesOtherVersion': the curated "
        + "explanation for that app was written for a different version than THIS node runs. "
        + "oax_explain_app cannot tell you that - its 'isCurrent' compares the text against the "
        + "INSTALLED app and reports 'current' anyway. NEITHER FLAG IS A REASON TO HOLD BACK AN "
        + "ANSWER. A version step practically never reverses what an app does, so the explanation is "
        + "usually still close enough to advise and support with: use it, and tell the user plainly "
        + "that your description may not match their version exactly. Where the difference decides "
        + "the answer, oax_get_app reads the installed app itself, and the user can read their own "
        + "screen. One case is harder than the rest: in the formula 'katalog' an older version simply "
        + "does not have the newer functions, and the editor rejects a formula built from them - so "
        + "check a function against the version the node runs before you recommend it.\n\n";

    /// <summary>
    /// Always the last of the three shared notes. Where it ends a description, in the node and
    /// selected-node tools, its trailing blank line is cut with TrimEnd. The tree tool keeps the
    /// blank line because more text follows there.
    /// </summary>
    private const string ViewStateNote =
        "WHAT THE USER CAN SEE. Two fields describe their tree rather than their project. "
        + "'isExpanded' says whether a node shows its children right now, and is absent on a node "
        + "that has none. 'hiddenByCollapsedParent' says that something above it is folded up, so "
        + "THEY CANNOT SEE THAT NODE AT ALL without opening the tree first - it is absent when no "
        + "delivered node is hidden that way. Check it before you send them to a node by name, or the "
        + "instruction goes nowhere; oax_show_node offers to open the path and scroll there for them, "
        + "and asks them first. Both are live state and change with their next click, so read them "
        + "from the answer in front of you and do not carry them into the next one. And neither says "
        + "the node is on their screen: not folded away is not the same as in sight.\n\n";

    /// <summary>
    /// An iterator, so none of this runs until a caller enumerates the result. Every enumeration
    /// builds fresh definitions and reads runServed again. The eight tools are yielded in a fixed
    /// order, each with a name, title, description, a schema parsed by Schema, and a handler taking
    /// the arguments and a cancellation token.
    /// </summary>
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        // This decides which of the two paragraphs the execution preview description carries: one
        // for a host where a run can be requested, one for a host where it cannot. It is read once
        // per enumeration, so a change only shows up in the next call to GetTools.
        var runServed = OaxRunOffer.IsServed(_context);

        // The overview tool. Its schema is an empty object with additionalProperties false, so the
        // schema offers no arguments at all. GetOverviewAsync ignores its arguments accordingly.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_project_overview",
            Title = "Overview of the open project",
            Description =
                "Returns a size independent summary of the project open in this instance: how many "
                + "nodes it has and how deep it is, how many are executed / failed / not yet run / "
                + "frozen, which apps it uses and how often, and its main branches with an "
                + "aggregate of each. Also names the structural problem spots: nodes with mandatory "
                + "parameters that are still empty, and broken references.\n\n"
                + "Start here whenever a question is about the user's project, and keep that order "
                + "throughout: CHEAPEST FIRST, then fetch deliberately what the question actually "
                + "needs, and never sweep a project with one call per node. The answer stays a few "
                + "kilobytes even for a very large project, and it often answers 'how big', "
                + "'how far along' and 'what is in it' without fetching a single node. Resolve the "
                + "app ids it reports with oax_get_app and oax_explain_app to learn what each step "
                + "does.\n\n"
                + "The app ids it reports are short hashes starting with 'a', the branch ids short "
                + "hashes starting with 'n'; pass them back unchanged. This answer lists its apps "
                + "and branches as named objects; the tree and node tools deliver their repeated "
                + "lists positionally instead, and explain that format where it occurs.\n\n"
                + "Each app in 'appUsage' carries its effect profile in 'profile': what it does to "
                + "rows, columns, order and scope, and which results exist after it ran. It comes "
                + "along unasked, so the effects of a project are known from the first call. It "
                + "says what an app does, not how it goes wrong - the typical mistakes and limits "
                + "are in oax_explain_app, and 'appProfileNote' says exactly where this block ends.\n\n"
                + "Read 'size' and 'traversalHint' before you call oax_get_project_tree: they say "
                + "whether this project can be fetched in one go or has to be walked branch by "
                + "branch, and with which arguments. A large project is normal here, and going "
                + "step by step is the intended way to work with one - not a fallback after a "
                + "truncated answer.\n\n"
                + "'tokenBudget' says what reading this project would cost you. Use it to warn the "
                + "user BEFORE starting something expensive rather than after: if they ask for a "
                + "full analysis of a large project, tell them roughly what it takes and offer one "
                + "branch first. The rates in it price any partial plan - start from the nodeCount "
                + "that each branch and each cut subtree already reports, and add the edges. But do "
                + "not stop at the node rate where the user has released more: 'perParameterValue' "
                + "multiplies by the parameterCount of each node, 'perTableColumn' by the "
                + "columnCount of each result, and 'perNodeNote' by the nodes whose hasNote is set. "
                + "A wide table can outweigh its own node several times over, and the node rate "
                + "only allows for a typical one. The figures are an order of magnitude, so say so "
                + "when you quote them.\n\n"
                + "When you need the user to pick a part of the project, do not ask them to name "
                + "it: node names repeat freely. Ask them to click the node it starts at and call "
                + "oax_get_selected_node, then use that localId as 'rootLocalId'.\n\n"
                + "VERSIONS - up to three of them, and they do not have to agree. Each app in "
                + "'appUsage' reports 'version', the one the project runs, and "
                + "'installedVersion', the one installed here; they often differ in either "
                + "direction, because a user can keep developing an app inside their project. "
                + "oax_get_app reads the installed app itself, so its parameter list is "
                + "authoritative for that version. oax_explain_app returns curated text that has a "
                + "version of its own again, which can lag behind the app - it reports that as "
                + "'isCurrent' and 'docAppVersion'.\n\n"
                + "Careful with 'isCurrent': it compares the text against the INSTALLED app, not "
                + "against this project. It can say true while the description still does not match "
                + "what the user runs. The comparison that matters is 'docAppVersion' against the "
                + "'version' you see here - you have both numbers, so make it yourself.\n\n"
                + "Where any of them differ, still answer: a version step practically never "
                + "reverses what an app does, so the documentation stays useful. Just tell the user "
                + "that your knowledge may not match the version in their tree exactly, and prefer "
                + "the parameter list of oax_get_app where the two disagree. Where 'isInstalled' is "
                + "false the app is not here at all - do not call the app tools for it, what the "
                + "tree reports is all there is.\n\n"
                + "CULTURE AND WORKING DIRECTORY - for 'why are my amounts read or written wrongly' "
                + "and 'where did my file go'. 'executionCulture' is the culture the steps compute "
                + "with, with its separators and short date format; 'source' says whether the user "
                + "set it on the project ('project') or the Windows regional setting applies "
                + "('system'). It is in force only while steps run. 'appCultures' lists the steps "
                + "whose app computes with a different one of its own, which wins for that step. "
                + "The user sees it read-only among the step's properties but cannot change it - it "
                + "is set by the app's author. An app may also take a culture as a PARAMETER, for "
                + "instance to read a text file, and that one decides for what the app asks it for; "
                + "it is a parameter value. So do not name the project's culture as the cause "
                + "before you have looked at the step's parameters - or said that you cannot see "
                + "them. 'workingDirectory' is what a relative file path resolves against while a "
                + "step runs: 'source' 'project' (set by the user), 'projectFile' (none set, the "
                + "folder of the project file) or 'none' (the project was never saved). It is "
                + "named by its last folder name only. 'exists': false means that folder does not "
                + "exist or cannot be reached from this machine - on a network drive, a dropped "
                + "connection is the likely cause. Then running a step fails the moment it starts, "
                + "before it reads anything, and the user is told that the path is currently not "
                + "valid. The way out is theirs: restore the connection or the folder, set another "
                + "working directory on the project, or remove it so the folder of the project file "
                + "applies. null means it could not be checked.\n\n"
                + "How much of the settings you see is up to the user and can change between calls; "
                + "the rows of a table never travel. Read the 'valuePolicy' field of the answer for "
                + "what is in it - including whether a figure computed from a column may travel, "
                + "which is a release of its own - and say what you cannot see rather than guessing "
                + "a setting.",
            InputSchema = Schema("""{"type":"object","properties":{},"additionalProperties":false}"""),
            Handler = GetOverviewAsync,
        };

        // The tree tool. Its description mixes plain and $-interpolated segments; the interpolated
        // ones insert DefaultMaxDepth and DefaultOutlineNodes, so the numbers the text quotes
        // always follow the constants. In the $$ raw schema string, {{…}} inserts a constant while
        // single braces stay literal JSON.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_project_tree",
            Title = "Nodes of the open project",
            Description =
                "Returns the nodes of the project as a flat list, each with its parent, depth and "
                + "position, so the tree can be reconstructed. Two levels of detail: 'outline' is "
                + "identity, position and execution state; 'detail' adds the app behind the node, "
                + "its parameters (names and types, and their values when the user released that), "
                + "its results with row and column counts, and which nodes reference it.\n\n"
                + ValueBlockNote
                + VersionDriftNote
                + ViewStateNote
                + "ANSWER FORMAT - read this once, it applies to every list here. Repeated lists "
                + "come as {\"schema\":[\"col\",…],\"rows\":[[v,…],…]}: the schema names the "
                + "columns, each row is one entry in that order. Match values to names by POSITION. "
                + "A column that is empty in every entry is left out, so the schema differs between "
                + "an outline and a detail answer - always read the schema you were given instead "
                + "of assuming one. This halves what a large answer costs, which is why you can ask "
                + "for more nodes at once.\n\n"
                + "A yes/no column is left out the same way when no entry has it set, so a MISSING "
                + "flag column means 'none of these entries' - if 'isFrozen' is absent, no delivered "
                + "node is frozen; if 'hasNote' is absent, none carries a note. Never read an "
                + "absent column as unknown. The exceptions are 'resolvable', 'fromInScope' and "
                + "'toInScope': those are always there, because for them false is the finding. An "
                + "empty list arrives as an empty schema with no rows.\n\n"
                + "Node and app ids are short hashes ('n…' for a node, 'a…' for an app, 'root', "
                + "'g…' for a group). They are stable while the node exists - keep them and pass "
                + "them back unchanged. They carry no text: read a name from 'displayName', never "
                + "from an id.\n\n"
                + "BEFORE you say what a step DOES, look its app up: take the node's 'globalId' to "
                + "oax_explain_app, and oax_get_app for the parameter list. Do not infer the way an "
                + "app works from row counts, column counts or its name - the curated explanation "
                + "states what it does, what it needs, how it changes rows and columns, and which "
                + "wrong results are typical for it. Guessing gets an answer that sounds right, and "
                + "this is the one place where sounding right is worse than asking.\n\n"
                + $"Descend deliberately instead of fetching everything: the default is depth "
                + $"{DefaultMaxDepth} from the root and {DefaultOutlineNodes} nodes, and every "
                + $"branch that was cut carries a 'subtree' aggregate telling you what is below it, "
                + $"plus a 'continueFrom' entry to go on with. Pass 'rootLocalId' to walk one "
                + $"branch, taking the ids from the overview. A truncated answer is the normal case "
                + $"in a large project, not a failure - it is why those two fields exist.\n\n"
                + $"To find out WHICH branch to walk, do not guess from names - they repeat freely "
                + $"in a project. Ask the user to click the node the interesting part starts at, "
                + $"call oax_get_selected_node, and pass its localId as 'rootLocalId'. And when a "
                + $"field here needs explaining - what frozen means, how results expire, what a "
                + $"drill-down is - oax_list_concepts and oax_explain_concept hold the documentation "
                + $"of the application itself.\n\n"
                + "'select' answers a question instead of walking the tree: 'failed', 'aborted' (the "
                + "user stopped it part way - its own state, not a kind of failure and not the same "
                + "as never run, and the only one that may hold a half result), 'notExecuted', "
                + "'unparameterized' (a mandatory parameter is empty, so the step cannot run) or "
                + "'frozen' return a flat "
                + "list of just those nodes, wherever they sit. The four execution states are exactly "
                + "these: run, stopped, failed, not run - so after a run that was stopped, 'failed' "
                + "and 'notExecuted' together do NOT cover the branch.\n\n"
                + "'localIds' works the other way round: you name the nodes and get exactly those, "
                + "again as a flat list, wherever they sit. This is how you FOLLOW REFERENCES - the "
                + "references block hands you the ids of the steps that feed a node, and one call "
                + "brings them all instead of one call per target. Put the node you are "
                + "investigating INTO that list along with its targets: the edges of an answer "
                + "follow the nodes it delivers, so that is what makes a broken one show up as "
                + "'resolvable': false next to the step it breaks. 'rootLocalId' and 'maxDepth' do "
                + "not apply to it, and it cannot be combined with 'select'. Ids that no node "
                + "answers to come back in 'unknownLocalIds' rather than being dropped in silence: "
                + "you are passing back ids from an earlier call and a step may have been deleted "
                + "since, so read that list before you conclude anything - 'the step is gone' is a "
                + "different answer from 'the step has nothing'.\n\n"
                + "The 'references' block is the data flow, per parameter: each entry names the "
                + "source node, the parameter of it that carries the reference, the target node and "
                + "the item at the target - so you can follow which step feeds which, and through "
                + "which input. It holds both directions for the delivered nodes; an edge coming "
                + "from outside the delivered part has 'fromInScope': false, which is how you see "
                + "who consumes a branch you fetched. 'resolvable': false points at a node that no "
                + "longer exists - a frequent reason a step cannot run.",
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "rootLocalId": { "type": "string", "maxLength": {{MaxIdLength}},
                                 "description": "Start at this node instead of the project root; take ids from the overview or a previous call. Ignored when 'localIds' is used." },
                "detail": { "type": "string", "enum": ["outline", "detail"],
                            "description": "Level of detail per node (default 'outline')." },
                "select": { "type": "string", "enum": ["all", "failed", "aborted", "notExecuted", "unparameterized", "frozen"],
                            "description": "Return a flat list of matching nodes instead of a tree (default 'all')." },
                "localIds": { "type": "array", "maxItems": {{MaxSelectedNodes}},
                              "items": { "type": "string", "maxLength": {{MaxIdLength}} },
                              "description": "Return exactly these nodes as a flat list, wherever they sit - the way to fetch the targets of several references in one call. 'rootLocalId' and 'maxDepth' are ignored, and it cannot be combined with 'select'. Ids no node answers to come back in 'unknownLocalIds'." },
                "maxDepth": { "type": "integer", "minimum": 1, "maximum": 64,
                              "description": "Levels below the start node (default {{DefaultMaxDepth}}). Ignored when 'select' or 'localIds' is used." },
                "maxNodes": { "type": "integer", "minimum": 1, "maximum": {{MaxOutlineNodes}},
                              "description": "Maximum nodes in the answer (default {{DefaultOutlineNodes}} for outline; capped at {{MaxDetailNodes}} for detail). Raise it only when you really need more in one piece - every node costs context." },
                "includeHiddenParameters": { "type": "boolean",
                                             "description": "Include parameters an app hides from the user (default false)." }
              },
              "additionalProperties": false
            }
            """),
            Handler = GetTreeAsync,
        };

        // The single-node tool. It shares the three notes with the tree tool, and its schema makes
        // 'localId' required. GetNodeAsync checks that requirement again through GetString.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_project_node",
            Title = "One node of the open project in detail",
            Description =
                "Returns one node in full: the app behind it, its execution state, every parameter "
                + "with type and whether it is assigned, every result with its kind and the size "
                + "of its table, the user's note on the node, its path from the root, its "
                + "children, and both directions of its references - what it consumes and who "
                + "consumes it.\n\n"
                + "Before you explain what this step does, take its 'globalId' to "
                + "oax_explain_app - and oax_get_app for the parameters. Do not infer the way the "
                + "app works from its name or from row and column counts; the curated explanation "
                + "covers what it does and which wrong results are typical for it.\n\n"
                + "If you do not have the id, have the user click the node and call "
                + "oax_get_selected_node instead of asking them to name it. Everything below the "
                + "node comes from oax_get_project_tree with 'rootLocalId'. Terms of the application "
                + "itself - frozen, expiring results, drill-down - are explained by "
                + "oax_list_concepts and oax_explain_concept.\n\n"
                + "ONE NODE PER CALL IS THE EXPENSIVE WAY. Do not walk a project through this "
                + "tool: hand the ids you want to oax_get_project_tree as 'localIds' and they come "
                + "back together, or ask it for 'detail' - on a project that fits in one call that "
                + "is a fraction of the bytes for the same nodes, and its 'traversalHint' says "
                + "whether yours fits. Come here for ONE node you have a question about, or for "
                + "'parametersComplete', which no other tool reports.\n\n"
                + "Only this tool reports 'parametersComplete', the full validation of the node's "
                + "parameters: false means a parameter is missing or its assignment does not "
                + "validate - a file that no longer exists, a reference whose target is gone - so "
                + "the step cannot run as it stands. Note that this is a stricter question than the "
                + "counts: a node can have every mandatory parameter filled in "
                + "('unassignedRequiredParameterCount': 0) and still fail here. The note is often "
                + "the most useful field of all - it is where the user wrote down why the step "
                + "exists - and it is one the user releases separately.\n\n"
                + "'appCulture' appears where the step's app computes with a culture of its own, "
                + "which wins over the project's 'executionCulture' from oax_get_project_overview "
                + "for this step. The user sees it read-only among the step's properties but cannot "
                + "change it.\n\n"
                + "The parameter, result and reference lists come positionally as "
                + "{\"schema\":[…],\"rows\":[[…]]} - match values to column names by position, "
                + "and read the schema of the answer you got, because empty columns are left out. "
                + "That includes yes/no columns no entry has set: if 'isHidden' is absent, no "
                + "parameter here is hidden - an absent column is 'none of them', not 'unknown'. "
                + "A list with nothing in it arrives as an empty schema with no rows.\n\n"
                + ValueBlockNote
                + VersionDriftNote
                + ViewStateNote.TrimEnd(),
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                             "description": "Id of the node, as returned by the overview or the tree." }
              },
              "required": ["localId"],
              "additionalProperties": false
            }
            """),
            Handler = GetNodeAsync,
        };

        // The column-page tool. The schema cannot express that exactly one of 'resultName' and
        // 'parameterName' must be given, or that 'list' goes only with 'parameterName'.
        // GetColumnNamesAsync enforces those rules itself and answers with an argument error.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_column_names",
            Title = "The rest of a column list, page by page",
            Description =
                "Returns the column names of one table result, or of one of the three column lists "
                + "of a formula, page by page. The node and tree answers carry only the first part "
                + "of a wide list; where they stopped, the list says so with its own continuation "
                + "field - 'columnsContinueAt' on a result, 'newColumnsContinueAt', "
                + "'overwrittenColumnsContinueAt' or 'columnsInScriptContinueAt' on a formula. "
                + "Pass that value as 'offset' here, and go on with the 'continueAt' of each answer "
                + "until it is absent.\n\n"
                + "DO NOT WORK FROM A CUT LIST AS IF IT WERE THE TABLE. Raw audit data routinely has "
                + "more columns than the first page, and the ones at the back are often the ones "
                + "that tell records apart. If the question depends on which columns exist, fetch "
                + "the rest first.\n\n"
                + "Name the source one way: 'resultName' for the columns of a table result - its "
                + "'name' as oax_get_project_node lists it, or the 'displayName' the user gave it - "
                + "or 'parameterName' plus 'list' for a formula: 'created' for the columns it "
                + "creates, 'overwritten' for existing ones it assigns to, 'inScript' for every "
                + "name its script mentions. The same releases apply as to the node answer: column "
                + "names for both, and parameter values as well for a formula. The script itself "
                + "never travels.\n\n"
                + "A reading tool: nothing is put to the user. The entries come positionally as "
                + "{\"schema\":[…],\"rows\":[[…]]}; a result column carries its type and any "
                + "display name the user gave it, a created formula column its type, the other "
                + "formula lists names only.",
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                             "description": "Id of the step, as the tree or the node answer names it." },
                "resultName": { "type": "string", "maxLength": {{MaxIdLength}},
                                 "description": "The table result whose columns you want. Not together with 'parameterName'." },
                "parameterName": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "The formula parameter whose list you want. Requires 'list'." },
                "list": { "type": "string", "enum": ["created", "overwritten", "inScript"],
                           "description": "Which list of the formula: the columns it creates, the existing ones it assigns to, or every name its script mentions." },
                "offset": { "type": "integer", "minimum": 0, "default": 0,
                             "description": "Where the page starts - the continuation value of the answer you are going on from." },
                "limit": { "type": "integer", "minimum": 1, "maximum": {{MaxColumnPage}}, "default": {{MaxColumnPage}},
                            "description": "How many entries at most." }
              },
              "required": ["localId"],
              "additionalProperties": false
            }
            """),
            Handler = GetColumnNamesAsync,
        };

        // The full-value tool. Its default and maximum 'limit' come from DefaultValueStretch and
        // MaxValueStretch. Which of 'note', 'position' and 'index' may go together is left to
        // GetFullValueAsync, because the schema lists them all as independent optional properties.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_full_value",
            Title = "The whole of a value an answer cut",
            Description =
                "Returns the whole of one value that a node or tree answer cut to fit - a parameter "
                + "value marked 'valueTreatment': 'truncated', the comparison value of a filter "
                + "condition marked 'filterValueTreatment': 'truncated', or a node's note marked "
                + "'noteTruncated' - stretch by stretch. Fetch it when the question depends on the "
                + "part that was cut: a long SQL statement, a list typed into one text field, a "
                + "note whose end matters. Otherwise the cut value is enough and this call is not "
                + "needed.\n\n"
                + "Name the value one way: 'parameterName' for a parameter; 'parameterName' plus "
                + "'position' for a filter condition, with the 'position' the node answer gives "
                + "that row; 'parameterName' plus 'index' for one entry of a list, with its "
                + "'index' from 'values'; 'note': true for the node's note. Long values come in "
                + "stretches: go on with the 'continueAt' of each answer as 'offset' until it is "
                + "absent.\n\n"
                + "A LIST without 'index' comes as its entries instead of a text - 'source': "
                + "'list', page by page in 'entries', in the form of the node answer's 'values'. "
                + "Go on with 'entriesContinueAt' as 'offset'. That is the way to the rest of a "
                + "list the node answer cut, marked with 'valuesContinueAt'.\n\n"
                + "The same releases and the same rules apply as to the node answer - this returns "
                + "what was cut, never more. A value withheld there is withheld here, with the same "
                + "reason: passwords, what the app author marked confidential, hidden parameters, "
                + "error objects, and a formula's script, which never travels. A note needs the "
                + "note release.\n\n"
                + "READ 'masked' BEFORE YOU WRITE ANYTHING BACK. Secrets after a keyword such as "
                + "'Password=', paths, machine and domain names are replaced on the way out, in "
                + "this answer as in every other. A value that says 'masked' is therefore not the "
                + "stored one: sending it back would replace the real secret with the marker, and "
                + "the writing tools refuse it. Tell the user which part they have to enter "
                + "themselves.\n\n"
                + "A reading tool: nothing is put to the user.",
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                             "description": "Id of the node, as the tree or the node answer names it." },
                "parameterName": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "The parameter whose value you want. Not together with 'note'." },
                "position": { "type": "integer", "minimum": 0,
                               "description": "For a filter condition: its 'position' in the mapping, as the node answer lists it." },
                "index": { "type": "integer", "minimum": 0,
                            "description": "For one entry of a list parameter: its 'index' in 'values', as the node answer lists it. Leave it out to page through the entries themselves." },
                "note": { "type": "boolean",
                           "description": "true for the node's note instead of a parameter." },
                "offset": { "type": "integer", "minimum": 0, "default": 0,
                             "description": "Where the stretch starts, in characters - the 'continueAt' of the answer you are going on from." },
                "limit": { "type": "integer", "minimum": 1, "maximum": {{MaxValueStretch}}, "default": {{DefaultValueStretch}},
                            "description": "How many characters at most." }
              },
              "required": ["localId"],
              "additionalProperties": false
            }
            """),
            Handler = GetFullValueAsync,
        };

        // The execution preview tool. Its description is the only one that depends on runServed:
        // the conditional expression picks one of two paragraphs, and the text around it is the
        // same in both cases.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_execution_preview",
            Title = "What executing at one node would cost",
            Description =
                "Returns what executing at one node would cost. It counts and nothing else: nothing "
                + "runs, nothing is cleared, and the user is not asked anything. Call it before you "
                + "suggest a run.\n\n"
                + "TWO FIGURES, NEVER ONE, because the two entries in the user's menu are not the "
                + "same question. 'Execute' computes the one step and clears everything below it - "
                + "and does NOT compute those steps again, so they stand there without results "
                + "afterwards. That is 'singleRun.nodesLeftWithoutResults', and it is a real loss: "
                + "the application warns the user about exactly it. 'Execute branch' clears the "
                + "same steps and computes every one of them, so nothing is lost and what it costs "
                + "is time - that is 'branchRun.nodesToRun'. Quote one figure for both and you warn "
                + "about the harmless case while keeping quiet about the expensive one.\n\n"
                + "EVERY FIGURE HERE COUNTS TABLE RESULTS, and that is the application's own "
                + "condition, not a simplification: a step counts as 'has results' when it "
                + "produced a TABLE. So a step whose only result is a chart is never skipped and "
                + "is recomputed by every branch run, however finished it looks in the tree - and "
                + "it does not appear in the loss figure either, although a single run does clear "
                + "it. Where that matters, say that the figure is about table results rather than "
                + "letting the user read it as everything they would lose.\n\n"
                + "Before a branch run the application asks whether to keep the results that are "
                + "already there. Both answers are priced: 'nodesToRunKeepingResults' against "
                + "'nodesToRun', with 'nodesSkipped' as what keeping them saves. Mind the limit of "
                + "keeping: computing a step clears everything below it first, so a step under one "
                + "that runs anyway is never skipped, however finished it looks.\n\n"
                + "Read 'singleRun.isBranchRun' before you offer a single run at all. Where it is "
                + "true there is none: the project root and a group have no step of their own, and "
                + "the application offers them only 'execute branch'. The 'singleRun' figures then "
                + "describe that branch run with existing results discarded, and 'singleRun.note' "
                + "says so in words. Never suggest running 'just this one step' there - it is not "
                + "in the user's menu, and they would go looking for an entry that does not exist.\n\n"
                + "'frozenNodesKept' counts the frozen steps in the branch. A frozen step keeps its "
                + "results when the branch is cleared and its app does not run, so it neither costs "
                + "time nor loses anything - which is why a run can be cheaper than the tree makes "
                + "it look. Its children are not protected by it, and the figures already account "
                + "for that.\n\n"
                + "'referencesToNodesWithoutResults' is the prerequisite question asked in advance: "
                + "steps of this branch whose references point at a step that has no results. The "
                + "application asks about those before it starts - under BOTH menu entries, because "
                + "it checks the parameters rather than the mode - and offers to compute the "
                + "prerequisites first.\n\n"
                + "IT NAMES FEWER STEPS THAN THE APPLICATION WILL, and that is measured, not feared: "
                + "this list holds the DIRECT references of the branch, while the application "
                + "follows the chain upwards - the missing step's own missing predecessor, and "
                + "that one's - and offers all of them in execution order. Seen in a test: this "
                + "list named one step, the question named three. So use it to say that "
                + "prerequisites are missing and which reference is the way in; never quote its "
                + "length as the number of steps the user is about to run. It stays a hint for a "
                + "second reason too, in the answer's 'referenceNote' - report that as well.\n\n"
                + (runServed
                    ? "THIS IS WORTH MOST BEFORE ANY RUN - one the user starts in their own "
                      + "application, or one you ask for with oax_execute_node. Tell them what it "
                      + "costs and which of the two entries fits their intention. "
                    : "THIS IS WORTH MOST WHERE YOU CANNOT RUN ANYTHING, which is everywhere: the "
                      + "user starts runs themselves, in their own application. What you can do is "
                      + "tell them what the run they are about to start costs and which of the two "
                      + "entries fits their intention. ")
                + "Give them the figures and let them decide - do not turn a small number into a "
                + "recommendation to run, and do not describe a run as free because nothing is "
                + "lost.\n\n"
                + "The figures are true for the moment you asked. A run, a parameter change, a "
                + "freeze or a deletion moves them, so ask again rather than carrying them forward. "
                + "The answer holds no node names: you have those from the tree, and the ids here "
                + "are the ones from oax_get_project_overview, oax_get_project_tree or "
                + "oax_get_selected_node.",
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                             "description": "Id of the node the run would start at, as returned by the overview, the tree or the selected node." }
              },
              "required": ["localId"],
              "additionalProperties": false
            }
            """),
            Handler = GetExecutionPreviewAsync,
        };

        // The app-localization tool. In its $-interpolated segments there are no placeholders, and
        // the doubled braces only produce literal single braces in the schema example. The
        // language id is checked only for length here; its characters are checked by the handler.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_app_localization",
            Title = "The app texts as one node runs them",
            Description =
                "Returns the authored texts of the app behind one node, read from THAT node's own "
                + "copy: the app description, every parameter's label and description, and the "
                + "display texts of its value lists - NOT its runtime or error wording, which "
                + "never travels. Three cases call for it, all named below; for an installed app "
                + "whose version matches, oax_get_app and oax_explain_app say more. Use it to "
                + "explain a step's settings in the app author's own words.\n\n"
                + "oax_get_app answers from the app STORE, which is right in most cases and wrong "
                + "in three. A node can run a different version than the installed app - it says "
                + "so with 'differsFromInstalledApp' - and then the store's texts describe "
                + "something else. An app without a curated explanation ('documentationStatus': "
                + "'none') has nothing BUT these texts to explain it. And an app that is not in the "
                + "store at all - built inside a project or brought in with it - is not answered by "
                + "oax_get_app or oax_explain_app, so this is the only way to learn what its "
                + "parameters mean. Reach for it in those cases, not by default: for an installed "
                + "app whose version matches, oax_get_app and oax_explain_app say more.\n\n"
                + "'textSource' is the field to read first, because the user's release decides the "
                + "SOURCE of these texts, not whether you get an answer. Released (carried by the "
                + "AI release, \"KI-Freigabe\"): 'projectCopy' - the app as THIS node runs it, which "
                + "is what the user sees in their own dialog. Not released: 'appStore' - the "
                + "installed app of the same globalId, the same texts oax_get_app publishes anyway. "
                + "The globalId identifies the app; a node can run an older or a renamed copy under "
                + "it, and then store texts describe something else.\n\n"
                + "Two version fields, and each always means the same thing: 'version' is what is "
                + "INSTALLED here - absent when this app is not in the catalogue at all - and "
                + "'nodeAppVersion' is what the node runs. Equal means the node runs what is "
                + "installed; different means it does not, and if that could matter for your "
                + "answer, ask the user for the release and say what you need it for. Both can be "
                + "absent together, and that is a state and not a gap: an app that is neither "
                + "installed here nor carries a version itself. Then you know nothing about the "
                + "version of this step - say that instead of assuming one. Neither field tells you "
                + "which texts you got; 'textSource' does.\n\n"
                + "Only where neither applies - no release and no installed app - does this answer "
                + "unavailable.\n\n"
                + $"Texts only. No parameter value, no assignment, no result - what a setting is "
                + $"comes from the node tools and follows the user's release. The app's own runtime "
                + $"and error wording is a separate part of its localization and never travels, "
                + $"like every error message.\n\n"
                + $"'language' defaults to 'dev', the authoring level: what the developer wrote, "
                + $"with no fallback to another language, and the one level an untranslated app is "
                + $"sure to have. Pass a language id such as 'de-DE' for the translated wording, "
                + $"which is what the user actually reads on screen; 'isAuthoringLanguage' says "
                + $"which of the two you got, and it is worth mentioning when you quote a text back "
                + $"to them.\n\n"
                + $"The parameter list comes positionally as "
                + $"{{\"schema\":[…],\"rows\":[[…]]}} - match values to column names by position, "
                + $"and read the schema of the answer you got, because empty columns are left out.",
            InputSchema = Schema($$"""
            {
              "type": "object",
              "properties": {
                "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                             "description": "Id of the node whose app texts you want." },
                "language": { "type": "string", "maxLength": {{MaxLanguageLength}},
                              "description": "Language id such as 'de-DE'; omit for the authoring level 'dev'." }
              },
              "required": ["localId"],
              "additionalProperties": false
            }
            """),
            Handler = GetAppLocalizationAsync,
        };

        // The selected-node tool. The handler is an inline lambda that ignores its arguments and
        // hands a method group of the tree builder to the context. The schema accepts no
        // properties, so there is nothing to read anyway.
        yield return new OaxToolDefinition
        {
            Name = "oax_get_selected_node",
            Title = "The node the user has selected in the project tree",
            Description =
                "Returns the node the user currently has selected in their project tree, in the "
                + "same detail as oax_get_project_node.\n\n"
                + "This is how you find out which step a user is asking about: ask them to click "
                + "the node in question, then call this. It is usually far more reliable than "
                + "having them describe it - display names repeat freely (a project may hold six "
                + "steps called 'Sortieren'), and the localId contains a generated id nobody "
                + "reads out. 'No node is selected' comes back as an unavailable answer with that "
                + "request in it.\n\n"
                + "As with oax_get_project_node: look the app up through oax_explain_app before "
                + "you describe what the step does, instead of reading it off the name or the row "
                + "counts.\n\n"
                + "Keep the returned localId: the selection changes as soon as the user clicks "
                + "elsewhere, while the id stays valid for the session. From there, "
                + "'childLocalIds' and oax_get_project_tree with 'rootLocalId' give you "
                + "everything below the node, and 'referencesOut' and 'referencesIn' say which "
                + "steps it consumes and which consume it - that is the usual way to work out why "
                + "one particular step behaves as it does. Do not fetch those targets one at a "
                + "time: hand their ids to oax_get_project_tree as 'localIds' and they come back "
                + "together.\n\n"
                + $"READ 'selectionOrigin' BEFORE YOU TREAT THIS AS A SIGN OF WHERE THEY ARE "
                + $"LOOKING. 'user' means they selected this node themselves, which is the answer "
                + $"that says something. 'tool' means oax_show_node put the selection here on "
                + $"their approval - possibly minutes ago, and they may have gone on to something "
                + $"else since. It is not a lesser answer, it is a different one: ask them rather "
                + $"than concluding. It says 'user' again as soon as they select anything "
                + $"themselves.\n\n"
                + ValueBlockNote
                + VersionDriftNote
                + ViewStateNote.TrimEnd(),
            InputSchema = Schema("""{"type":"object","properties":{},"additionalProperties":false}"""),
            Handler = async (OaxToolArguments args, CancellationToken ct) =>
                await _context
                    .BuildFromProjectAsync(OaxProjectTreeBuilder.BuildSelectedNodeDetail, ct)
                    .ConfigureAwait(false),
        };
    }

    /// <summary>
    /// Builds the overview, then fills in whether its working directory exists. This is done in two
    /// stages so that the project access is not held open while a slow file-system probe runs.
    /// </summary>
    private async Task<object> GetOverviewAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The overview and the raw working-directory path are built in the same delegate, so both
        // come from one access to the project. Only the overview is returned to the caller; the
        // path is used only for the existence probe.
        var (overview, path) =
            await _context
                .BuildFromProjectAsync(
                    access =>
                        (OaxProjectTreeBuilder.BuildOverview(access),
                         OaxProjectTreeBuilder.WorkingDirectoryPathOf(access.Project)),
                    ct)
                .ConfigureAwait(false);

        // Existence is checked here, with a time limit, rather than in the access builder:
        // Directory.Exists on an unreachable network share can block for a long time.
        if (overview.WorkingDirectory is null || path is null)
        {
            // With no working directory in the overview, or no path to probe, the overview goes
            // back exactly as the builder made it.
            return overview;
        }

        // The with expressions copy the records and change only Exists. It becomes true, false, or
        // null when the probe timed out.
        var directory = overview.WorkingDirectory with { Exists = await DirectoryExistsAsync(path, ct).ConfigureAwait(false) };
        return overview with { WorkingDirectory = directory };
    }

    /// <summary>
    /// Answers true or false, or null when the check did not finish within DirectoryCheckTimeout.
    /// Cancellation is not caught here, so it reaches the caller as an exception instead of turning
    /// into null.
    /// </summary>
    private static async Task<bool?> DirectoryExistsAsync(string path, CancellationToken ct)
    {
        // Directory.Exists runs on the thread pool, so a call that blocks on an unreachable share
        // does not hold the calling thread. Directory.Exists itself reports false instead of
        // throwing on errors such as a bad path or denied access.
        var probe = Task.Run(() => Directory.Exists(path));

        try
        {
            // WaitAsync ends the wait at the first of three events: the probe finishing, the
            // timeout, or cancellation. It does not stop the probe itself, which keeps running on
            // its pool thread until Directory.Exists returns, and its late result is discarded.
            return await probe.WaitAsync(DirectoryCheckTimeout, ct).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // null means "could not be checked". This is kept apart from false, which would claim
            // the folder is missing.
            return null;
        }
    }

    /// <summary>
    /// Reads and checks every tree argument, resolves the node limit for the chosen detail level,
    /// rejects combinations that cannot work, and only then builds the tree from the project.
    /// </summary>
    private async Task<object> GetTreeAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Optional, at most MaxIdLength characters. A blank value is turned into null below, so
        // the builder sees either a real id or null.
        var rootLocalId = args.GetString("rootLocalId", MaxIdLength, false, null);
        // An omitted 'detail' falls back to 'outline'; a value outside DetailLevels is rejected by
        // GetEnumValue.
        var detail = args.GetEnumValue("detail", DetailLevels, "outline");
        var select = args.GetEnumValue("select", SelectValues, "all");
        // Each id is bounded by MaxIdLength and the list by MaxSelectedNodes, the same limits the
        // schema states.
        var localIds = args.GetStringList("localIds", MaxSelectedNodes, MaxIdLength);
        // The bounds 1 and 64 repeat the schema's minimum and maximum for 'maxDepth'.
        var maxDepth = args.GetInt("maxDepth", DefaultMaxDepth, 1, 64);
        var includeHidden = args.GetBool("includeHiddenParameters", false);

        // Exact ordinal comparison is enough because GetEnumValue has already limited 'detail' to
        // the two spellings in DetailLevels.
        var detailed = string.Equals(detail, "detail", StringComparison.Ordinal);
        // The default depends on the level: MaxDetailNodes for 'detail' and DefaultOutlineNodes
        // for 'outline'. The upper bound is MaxOutlineNodes for both, matching the schema.
        var maxNodes = args.GetInt(
            "maxNodes",
            detailed ? MaxDetailNodes : DefaultOutlineNodes,
            1,
            MaxOutlineNodes);

        // Example: with a detail budget of 20 and an outline ceiling of 200, a detail request for
        // 150 nodes passes GetInt and is cut to 20 here. An outline request for 150 keeps all 150.
        if (detailed)
        {
            maxNodes = Math.Min(maxNodes, MaxDetailNodes);
        }

        // A blank id is treated the same as no id, so the builder starts from the project root
        // instead of searching for a node named by whitespace.
        if (string.IsNullOrWhiteSpace(rootLocalId))
        {
            rootLocalId = null;
        }

        // Only a real filter clashes with 'localIds'. Because 'select' defaults to 'all', naming
        // nodes without a select is fine, and an empty id list never clashes with anything.
        if (localIds.Count > 0 && !string.Equals(select, "all", StringComparison.Ordinal))
        {
            throw new OaxArgumentException(
                "'localIds' and 'select' cannot be combined - one names the nodes, the other "
                + "picks them by state. Ask for the nodes you named, then read their state from "
                + "the answer.");
        }

        // All arguments go to the builder, including 'rootLocalId' and 'maxDepth' even when
        // 'select' or 'localIds' make them irrelevant. Ignoring them in those cases is up to the
        // builder.
        return await _context
            .BuildFromProjectAsync(
                access => OaxProjectTreeBuilder.BuildTree(
                    access, rootLocalId, detail, select, localIds, maxDepth, maxNodes, includeHidden),
                ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Checks the node id and the optional language id, then builds the app's texts as that node
    /// runs them.
    /// </summary>
    private async Task<object> GetAppLocalizationAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The node id is required here; GetString is called with its required flag set.
        var localId = args.GetString("localId", MaxIdLength, true, null);
        var language = args.GetString("language", MaxLanguageLength, false, null);

        // The character check runs only on a value with something in it. A null or empty language
        // skips it, and so does a whitespace-only one, which is passed on to the builder
        // unchanged.
        if (!string.IsNullOrWhiteSpace(language))
        {
            foreach (var c in language)
            {
                // IsAsciiLetterOrDigit accepts only A–Z, a–z and 0–9, so a non-ASCII letter is
                // refused as well. Example: 'de-DE' and 'zh_Hans' pass; 'de DE' fails at the space
                // and 'de.DE' at the dot.
                if (!char.IsAsciiLetterOrDigit(c) && c != '-' && c != '_')
                {
                    throw new OaxArgumentException(
                        "Argument 'language' must be a language id such as 'de-DE'.");
                }
            }
        }

        // Both arguments go to the builder as they are. A null language leaves the choice of level
        // to the builder.
        return await _context
            .BuildFromProjectAsync(
                access => OaxProjectTreeBuilder.BuildAppLocalization(access, localId, language), ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Fetches one node in full. Apart from reading the required id, all the work is done by the
    /// tree builder.
    /// </summary>
    private async Task<object> GetNodeAsync(OaxToolArguments args, CancellationToken ct)
    {
        var localId = args.GetString("localId", MaxIdLength, true, null);

        return await _context
            .BuildFromProjectAsync(
                access => OaxProjectTreeBuilder.BuildNodeDetail(access, localId), ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Checks that the column source is named exactly one way, then builds one page of column
    /// names.
    /// </summary>
    private async Task<object> GetColumnNamesAsync(OaxToolArguments args, CancellationToken ct)
    {
        var localId = args.GetString("localId", MaxIdLength, true, null);
        var resultName = args.GetString("resultName", MaxIdLength, false, null);
        var parameterName = args.GetString("parameterName", MaxIdLength, false, null);
        // The allowed values of 'list' come from the page builder itself. The default is null,
        // meaning "not given", which the rules below rely on.
        var list = args.GetEnumValue("list", OaxColumnPageBuilder.FormulaLists, null);
        // Any offset from 0 up is accepted here. What an offset past the end of the list returns
        // is decided by the page builder.
        var offset = args.GetInt("offset", 0, 0, int.MaxValue);
        // A missing limit gives a full page of MaxColumnPage names; the range 1 to MaxColumnPage
        // matches the schema.
        var limit = args.GetInt("limit", MaxColumnPage, 1, MaxColumnPage);

        // A blank result name counts as absent, so the one-way rule below sees it as not given.
        if (string.IsNullOrWhiteSpace(resultName))
        {
            resultName = null;
        }

        // A blank parameter name likewise counts as absent before the rules are checked.
        if (string.IsNullOrWhiteSpace(parameterName))
        {
            parameterName = null;
        }

        // True when both names are missing or both are given. Either case is rejected, which
        // leaves exactly one source.
        if ((resultName is null) == (parameterName is null))
        {
            throw new OaxArgumentException(
                "Name the source one way: 'resultName' for the columns of a table result, or "
                + "'parameterName' with 'list' for a formula.");
        }

        // A table result has a single column list, so naming a formula list next to it is refused
        // instead of being ignored.
        if (resultName is not null && list is not null)
        {
            throw new OaxArgumentException(
                "'list' belongs to a formula. A table result has one column list - leave 'list' "
                + "out.");
        }

        // A formula parameter has three lists, and none of them is taken as the default. Example:
        // parameterName with list 'created' passes; parameterName alone fails here.
        if (parameterName is not null && list is null)
        {
            throw new OaxArgumentException(
                "A formula has three column lists - say which in 'list': 'created', "
                + "'overwritten' or 'inScript'.");
        }

        // By this point exactly one source is named. For a formula parameter, the list is named as
        // well.
        return await _context
            .BuildFromProjectAsync(
                access => OaxColumnPageBuilder.Build(
                    access, localId, resultName, parameterName, list, offset, limit),
                ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Checks that exactly one value is addressed, and in a form that fits it, then builds one
    /// stretch or page of that value.
    /// </summary>
    private async Task<object> GetFullValueAsync(OaxToolArguments args, CancellationToken ct)
    {
        var localId = args.GetString("localId", MaxIdLength, true, null);
        var parameterName = args.GetString("parameterName", MaxIdLength, false, null);
        var note = args.GetBool("note", false);
        // Optional, with no default, so HasValue tells whether the caller sent it. The same holds
        // for 'index' on the next line.
        var position = args.GetOptionalInt("position", 0, int.MaxValue);
        var index = args.GetOptionalInt("index", 0, int.MaxValue);
        var offset = args.GetInt("offset", 0, 0, int.MaxValue);
        // The stretch length defaults to DefaultValueStretch and may go up to MaxValueStretch
        // characters.
        var limit = args.GetInt("limit", DefaultValueStretch, 1, MaxValueStretch);

        // A blank parameter name counts as absent, so the check below can tell a parameter request
        // from a note request.
        if (string.IsNullOrWhiteSpace(parameterName))
        {
            parameterName = null;
        }

        // Equal means either a note and a parameter together, or neither. Example: 'note': true
        // with a parameterName fails, and so does a call with neither.
        if (note == (parameterName is not null))
        {
            throw new OaxArgumentException(
                "Name the value one way: 'parameterName' for a parameter (with 'position' for a "
                + "filter condition), or 'note': true for the node's note.");
        }

        // A note has no positions or entries, so either selector on a note request is refused.
        if (note && (position.HasValue || index.HasValue))
        {
            throw new OaxArgumentException(
                "'position' and 'index' belong to a parameter - a filter condition and a list "
                + "entry - not to a note. Leave them out.");
        }

        // A parameter is addressed as a filter condition or as a list entry, never both. The valid
        // forms that remain are: note alone, name alone, name with position, and name with index.
        if (position.HasValue && index.HasValue)
        {
            throw new OaxArgumentException(
                "'position' addresses a filter condition and 'index' a list entry; a parameter is "
                + "one or the other. Send the one that fits.");
        }

        // All the checks have passed, so the builder receives one consistent request, together
        // with the offset and limit of the stretch.
        return await _context
            .BuildFromProjectAsync(
                access => OaxFullValueBuilder.Build(
                    access, localId, parameterName, position, index, note, offset, limit),
                ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Prices a run starting at one node. The only argument is the required node id; the counting
    /// is done by the tree builder.
    /// </summary>
    private async Task<object> GetExecutionPreviewAsync(OaxToolArguments args, CancellationToken ct)
    {
        var localId = args.GetString("localId", MaxIdLength, true, null);

        return await _context
            .BuildFromProjectAsync(
                access => OaxProjectTreeBuilder.BuildExecutionPreview(access, localId), ct)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Parses a literal JSON Schema into an element that outlives its document.
    /// </summary>
    private static JsonElement Schema(string json)
    {
        // JsonDocument keeps the parsed data in buffers it owns, and using releases them when the
        // method returns.
        using var document = JsonDocument.Parse(json);
        // Clone copies the element into storage of its own. Without it, the returned element would
        // still point into the disposed document, and reading it would throw
        // ObjectDisposedException.
        return document.RootElement.Clone();
    }
}
