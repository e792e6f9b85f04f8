/*
 * Exposes the tools that change the open project: inserting one node or a whole branch, setting
 * parameters, filters, import mappings and column mappings, renaming, moving and copying. GetTools
 * builds a definition for each, with a description and a JSON schema, and hands each an async
 * handler below. Every handler follows the same path: read and bound its arguments, run a
 * read-only check inside BuildFromProjectAsync that either throws a refusal or returns a verdict,
 * ask the user through AskForApprovalAsync with the request timeout paused, turn every answer
 * except Approved into an exception, and only then write inside MutateProjectAsync. Most write
 * passes resolve the node and run the check again against the project as it now stands, and the
 * filter, list and mapping edits also compare a fingerprint taken when the question was asked. The
 * injected context is the only state shared between calls; every check and apply helper is static
 * and builds its own check object for each pass.
 */
using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
///     Tools that change the open project. Each of them checks the call before the user is asked, asks the user to
///     approve it, and checks it again in the transaction that writes.
/// </summary>
public sealed class ProjectEditToolProvider : IOaxSubToolProvider
{
    /// <summary>
    ///     The chain cannot be checked from here, and saying so is not optional: a set of columns the chain accepts is
    ///     not a set the user wanted, and the app's own type rules are stricter than the interface it reads.
    /// </summary>
    private const string ColumnMappingNotCheckedSentence = "What was not verified and cannot be from here: whether this is the right SET of columns for what the " +
                                                           "user wants - the chain only checks that each column exists, that its type is one the parameter accepts, " +
                                                           "and that the value fits its family. Nothing here says what the step will produce either; that is " +
                                                           "decided by the app's own script when it runs. AND THE APP MAY REFUSE A COMBINATION THIS ALLOWS: an app " +
                                                           "checks column type against aggregate function itself, and its own table can be narrower than the " +
                                                           "family - proven at runtime on a time column, where an app rejected every aggregate function the family " +
                                                           "offers. That particular app was corrected afterwards; the rule it proved was not. So an accepted set is " +
                                                           "not a promise that the step will run: ask the user to run it and read the outcome.";

    /// <summary>
    ///     The two things the chain cannot check, and that no tool can give back either: a number format is tolerated
    ///     rather than verified against the data behind it, and a stored source position is never revalidated.
    /// </summary>
    private const string NotCheckedSentence = "Two things were not verified and cannot be from here. Whether a number format matches the data: the same two " +
                                              "characters the wrong way round give a factor of 1000 without any message on a column whose cells carry one " +
                                              "separator, and a hard error on a column with two - the difference is in the cells, which are never read " +
                                              "here. And whether the stored source positions still match the file: the parameter dialog rebinds every row " +
                                              "to the file each time the user confirms it, and this does not - it carries the stored numbers forward. " +
                                              "Nothing here says which columns the target table will have either; that is decided by the app's own " +
                                              "script when the step runs.";

    /// <summary>
    /// The only instance state. It supplies the read pass (BuildFromProjectAsync), the approval
    /// question, the write pass (MutateProjectAsync), the app id hashes and the run offer. The
    /// handlers reach the project only through it, and the static helpers get what they need from
    /// it as arguments.
    /// </summary>
    private readonly IOaxMcpContext
        _context;

    // Longest accepted incoming name.
    private const int MaxIncomingNameLength = 4000;

    /// <summary>Longest accepted incoming id and parent id.</summary>
    private const int MaxIdLength = 200;

    /// <summary>
    /// Bound on a node label as it is sent. The single insert reads 'displayName' against it, and
    /// the rename schema uses it as the maxLength of 'newName' and writes the same number into that
    /// field's description through the interpolated schema text.
    /// </summary>
    private const int MaxDisplayNameLength = 200;

    /// <summary>
    /// Bound on the raw 'position' word of move and copy. It only limits how much is read:
    /// ParseMovePosition accepts nothing but 'inside', 'before' and 'after' and refuses every other
    /// text, whatever its length.
    /// </summary>
    private const int MaxPositionLength = 32;

    /// <summary>Constructs the provider over the coupled instance.</summary>
    public ProjectEditToolProvider(IOaxMcpContext context)
    {
        // A null context is refused here, so no handler or lambda below has to test _context
        // before using it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <inheritdoc />
    public OaxDataClass DataClass => OaxDataClass.ProjectStructure;

    /// <inheritdoc />
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        // Read once, when enumeration of the tool list starts. Several descriptions below differ
        // by whether the run tool is offered, and they keep the value read here for this listing.
        // The write passes call OaxRunOffer.IsServed again at call time, so the answer text
        // follows the state at that moment, not the state at listing.
        var runServed = OaxRunOffer.IsServed(_context);

        // The single-node insert. Its schema allows index -1 as 'append', which is also the
        // default the handler reads, and leaves 'displayName' optional. The handler cleans that
        // name before the project is read, and it names the app, not the label, in the approval
        // question.
        yield return new OaxToolDefinition
        {
            Name = "oax_insert_app_node",
            Title = "Insert an app as a new node into the open project",
            Description = "ONLY WHEN ASKED. Call this because the user asked for the step to be inserted, not because it looks like the sensible next " +
                          "one. Telling them that you COULD insert it is welcome and often the useful thing to do - then wait to be asked. Say " +
                          "in the chat which app you are about to insert and where, BEFORE you call: the approval question is one short line, and " +
                          "what it cannot show the user can only have read from you.\n" +
                          "\n" +
                          "Adds a node for one installed app under a node you name, exactly as a double click in the app store does. The user is asked to " +
                          "approve THIS insert before anything changes, in a dialog their client shows them, or agrees to it beforehand as one step of a " +
                          "package in the auto-approve mode they switch on themselves - so call it when you have agreed on a step with them, not to try " +
                          "out whether something fits.\n" +
                          "\n" +
                          (runServed
                               ? "THE NODE IS NOT EXECUTED. Running it is a decision of its own: the user runs it, or - where they released running to you " +
                                 "and ask you to - you start it with oax_execute_node. Until it has run, "
                               : "THE NODE IS NOT EXECUTED, and you cannot execute it. Only the user can, and until they do, ") +
                          "the step has no results and no result columns - so a following step that needs to reference those columns cannot be built yet. " +
                          "Insert, then ask them to run it, then look at what came out with oax_get_project_node and continue from there. That waiting is " +
                          "not a limitation to work around; it is how the application tells you what the next step can refer to.\n" +
                          "\n" +
                          "Standard behaviour of the application applies to the new node, which means it is usually NOT empty: a parameter that can take " +
                          "the parent's table is set to it, values the user last confirmed for this app come back, and defaults are applied. Call " +
                          "oax_get_project_node with the returned nodeId to see what is assigned, what is missing, and whether the step could run as " +
                          "it stands - do not assume it is blank and do not assume it is complete." +
                          "\n" +
                          "\n" +
                          "'appId' comes from oax_get_catalogue or oax_find_apps, 'parentNodeId' from oax_get_project_tree - or from " +
                          "oax_get_selected_node when you mean the node the user is looking at. Name the parent explicitly either way: the " +
                          "selection can change between your call and their answer." +
                          "\n" +
                          "\n" +
                          "INSERTING UNDER A GROUP CHANGES THAT GROUP'S ID. A group has no id of its own - its id is derived from the nodes inside it, so it " +
                          "is a different one once you have added to it. To add a second step to the same group, fetch the tree again and take the id it " +
                          "reports now; the one you used a moment ago will not be found. Ids of app nodes do not behave like this - they stay valid for " +
                          "the session." +
                          "\n" +
                          "\n" +
                          "If the user says no, that is a decision - report it and do not call again with the same request. If nobody could be asked, " +
                          "their client cannot show such dialogs; say so and let them add the step by hand.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "appId": { "type": "string", "maxLength": {{MaxIdLength}},
                                 "description": "Id of the app to insert, from oax_get_catalogue or oax_find_apps." },
                      "parentNodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "Id of the node the new one becomes a child of." },
                      "index": { "type": "integer", "minimum": -1,
                                 "description": "Position among that node's children; omit or -1 to append." },
                      "displayName": { "type": "string", "maxLength": {{MaxDisplayNameLength}},
                                       "description": "Name for the new node. Omit to keep the app's own name." }
                    },
                    "required": ["appId", "parentNodeId"],
                    "additionalProperties": false
                  }
                  """),
            Handler = InsertAppNodeAsync
        };

        // The branch insert. The schema is recursive through '$defs/node' and bounds only each
        // 'children' array to 25 items. Nothing in the schema itself caps the total or the depth
        // of the branch, or says that an entry carries exactly one of 'appId' and 'groupName'. The
        // 'index' applies only to the branch root; inside the branch, order comes from each
        // 'children' array.
        yield return new OaxToolDefinition
        {
            Name = "oax_insert_app_branch",
            Title = "Insert a whole described branch of app nodes as one step",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the branch to be inserted, not because you worked out a good one. Telling " +
                "them that you COULD insert it, and what it would look like, is welcome - then wait to be asked.\n" +
                "\n" +
                "Write the structure into the chat BEFORE you call. The approval question carries a COUNT and nothing else: not the apps, not the " +
                "shape. Everything the user weighs their yes against, they can only have read from you.\n" +
                "\n" +
                "Adds a branch under a node you name: one root, app steps and groups nested to any shape, in one call and with ONE approval. " +
                "'root' is that one root - a branch has a single top node, and a wider tree is expressed by giving it children. The user approves " +
                "THIS branch before anything changes, in a dialog their client shows them, or agrees to it beforehand as one step of a package in " +
                "the auto-approve mode they switch on themselves - so call it when you have agreed on the branch with them, not to try out whether " +
                "a shape fits. It goes in whole or not at all: there is no half inserted branch.\n" +
                "\n" +
                "AN ENTRY IS EITHER A STEP OR A GROUP, by its own field: 'appId' makes it an app step, 'groupName' makes it a group. Exactly one of " +
                "the two, never both and never neither - and a group is named by 'groupName' alone, not by 'displayName'. Groups may sit anywhere, " +
                "including empty as a placeholder for steps to come later.\n" +
                "\n" +
                "THE BRANCH COMES OUT RAW, AND THAT IS THE POINT. No parameter values, no defaults, nothing remembered from earlier, and no source " +
                "table wired - not even on the top node. It cannot run, it has no results, and it changes no data. What the user approves is a " +
                "SHAPE, and a shape that does nothing yet is one they can throw away whole.\n" +
                "\n" +
                "WHAT TO DO AFTERWARDS, in this order, because no other order works: make the ROOT of the branch runnable, ask the user to run it, " +
                "read what came out with oax_get_project_node, and wire the next step against that. A step can only reference a result that exists, " +
                "and a result exists only after its node has run. Do not try to shorten this by guessing.\n" +
                "\n" +
                "A RUN REPORTS ONE ERROR PER PATH, NOT ONE PER NODE. A failure stops the nodes below it, so a raw branch fails at the FIRST STEP of " +
                "each path through it and everything under that step simply never starts. A single chain therefore reports one error however long " +
                "it is; a branch that forks - or one whose top node is a group - reports one for each fork it has reached. That is guidance, not a " +
                "wall: oax_get_project_tree with select 'failed' names where to work next, select 'notExecuted' the ones behind it that are not due " +
                "yet, and select 'unparameterized' how far there is still to go. Work until that last count reaches zero.\n" +
                "\n" +
                "TOO BIG OR TOO DEEP? CALL AGAIN. The caps bound one approval, not what you can build: insert a part, then call again naming a node " +
                "this call created as the parent, and grow the raw tree in stages.\n" +
                "\n" +
                "A GROUP'S ID IS ONLY GOOD UNTIL THE NEXT INSERT. It is derived from the group's place and its children, so putting anything into it " +
                "gives it a different one. Use it for the very next call if you are building in stages, and fetch the tree again afterwards rather " +
                "than carrying it on. Ids of app steps do not behave like this.\n" +
                "\n" +
                "'parentNodeId' comes from oax_get_project_tree, or from oax_get_selected_node when you mean the node the user is looking at. Name " +
                "it explicitly either way: the selection can change between your call and their answer. App ids come from oax_get_catalogue or " +
                "oax_find_apps.\n" +
                "\n" +
                "If the user says no, that is a decision - report it and do not call again with the same request. If nobody could be asked, their " +
                "client cannot show such dialogs; say so and let them build the branch by hand.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "parentNodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "Id of the node the branch root becomes a child of." },
                      "index": { "type": "integer", "minimum": -1,
                                 "description": "Position of the branch root among that node's children; omit or -1 to append. The only position there is - inside the branch, the order of 'children' is the order." },
                      "root": { "$ref": "#/$defs/node",
                                "description": "The single top node of the branch." }
                    },
                    "required": ["parentNodeId", "root"],
                    "additionalProperties": false,
                    "$defs": {
                      "node": {
                        "type": "object",
                        "properties": {
                          "appId": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Id of the app for this step, from oax_get_catalogue or oax_find_apps. Send this OR 'groupName', never both." },
                          "groupName": { "type": "string", "maxLength": {{MaxIdLength}},
                                         "description": "Makes this entry a group with this name. Send this OR 'appId', never both. A group takes no 'displayName'." },
                          "displayName": { "type": "string", "maxLength": {{MaxIdLength}},
                                           "description": "Name for an app step. Omit to keep the app's own name. Not for groups." },
                          "children": { "type": "array", "maxItems": 25,
                                        "items": { "$ref": "#/$defs/node" },
                                        "description": "Nodes below this one, in execution order. At most 25 nodes and 10 levels in the whole branch, groups counted." }
                        },
                        "additionalProperties": false
                      }
                    }
                  }
                  """),
            Handler = InsertAppBranchAsync
        };

        // The parameter setter. The cap of 60 entries here is the same number the handler passes
        // to GetObjectList. The schema lists every form of an assignment as an optional field of
        // one object, so 'exactly one of' is not a schema rule. Of the forms, only the assignments
        // the check classes as Edit mode are later guarded by a list fingerprint in the write
        // pass.
        yield return new OaxToolDefinition
        {
            Name = "oax_set_parameters",
            Title = "Set parameter values and links on one node of the open project",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for these values to be set, not because you worked out what they should be. Saying " +
                "that you COULD set them - and which ones you would set - is welcome; setting them unasked is not. List parameter and value in the " +
                "chat BEFORE you call: the approval question fits only a few of them and cuts the rest off, so what it leaves out the user can " +
                "only have read from you.\n" +
                "\n" +
                "Assigns values to the parameters of a node, or links them to results and parameters of nodes above it - the same thing the user does " +
                "in the parameter dialog. One node per call, as many of its parameters as you like, and the user approves the set as a whole before " +
                "anything changes.\n" +
                "\n" +
                "The user approves THIS set before anything changes, in a dialog their client shows them, or agrees to it beforehand as one step of a " +
                "package in the auto-approve mode they switch on themselves - so call it when you have agreed on the values with them, not to try " +
                "out whether something fits. If they say no, that is a decision: report it and do not call again with the same request.\n" +
                "\n" +
                "SETTING A PARAMETER DISCARDS THE RESULTS of this node and of every node below it - they have to be recalculated, and on a large " +
                "branch that is real work for the user. The approval question says how many nodes that is, which is why you should send the " +
                "parameters you agreed on in ONE call rather than one at a time: each call is another question and another round of recalculation.\n" +
                "\n" +
                (runServed
                     ? "IT DOES NOT RUN ANYTHING. Running is a step of its own - " + OaxRunOffer.WhoRunsCondition + " - so have the step run before you "
                     : "IT DOES NOT RUN ANYTHING. Only the user can, so after setting, ask them to run the step before you ") +
                "read anything downstream of it.\n" +
                "\n" +
                "WHAT IT WILL NOT SET, whatever you send: a password, a file or folder path, a parameter the app's author marked confidential, and one " +
                "the user does not see either. Nor column mappings, charts, formulas or layouts. Each of those is refused with its own reason - " +
                "pass that reason on, because for most of them the answer is that the user has to do it themselves in the dialog.\n" +
                "\n" +
                "A LINK CAN ONLY POINT UP. A node may use a result or a parameter of a node that stands ABOVE it in the tree, never below and never " +
                "itself. And a result exists only after its node has run: link to it once the user has executed that step, not before. Read the " +
                "names to link to from oax_get_project_node - results, parameters, and the 'properties' a node publishes beside its results. That " +
                "last list is worth looking at: a step keeps more than its result tables - the row count of what it produced, its runtime, and " +
                "whatever its app computes and publishes - and any of it can feed a parameter. Link a property the same way as a result, with " +
                "'fromResult'. Match its 'dataType' against the parameter's 'type': they are written in the same words.\n" +
                "\n" +
                "PREFER PUTTING A STEP UNDER THE ONE IT USES, rather than linking across branches. Results are discarded DOWNWARDS: change something, " +
                "and everything below it is cleared. A step that uses the same source through a link but does NOT sit under it keeps its result and " +
                "its green tick, and from then on works with stale numbers with nothing to indicate it - the application's own documentation calls " +
                "this its most dangerous side effect. A link across branches is therefore a tool for cases where the tree cannot be arranged " +
                "otherwise, not the normal way to connect two steps. Where you do build one, say so to the user in the same breath: after changing " +
                "the source they have to run the linked step again themselves, because nothing will remind them. This also limits what the answer's " +
                "'nodesLosingResults' can tell you - it counts the branch, and a linked step outside it is affected without being counted, precisely " +
                "because it loses nothing.\n" +
                "\n" +
                "A LIST IS CHANGED ONE OF TWO WAYS. 'values' REPLACES it with the complete set you send, in that order. 'addValues' and 'removeValues' " +
                "change it where it stands: the node answer lists the entries under 'values', each with its 'index', and those indexes are the " +
                "addresses - 'at' puts an added entry before that index (leave it out to add at the end), and a removal names its 'index' together " +
                "with the entry as you read it there, a 'value' or a link's 'fromNode' with 'fromResult'/'fromParameter'. Both count on the list as " +
                "it was before the change. PREFER THE SECOND WAY WHENEVER THE LIST HOLDS AN ENTRY YOU COULD NOT READ WHOLE - one marked 'truncated' " +
                "or 'valueMasked', or one you did not read at all: replacing would have to send it back, and a masked one is refused. An index " +
                "belongs to the reading it came from; if the list changed since, the call is refused as a whole - read the node again. To clear a " +
                "parameter, send 'unassign': true; that is not the same as empty, because an optional parameter then falls back to the value the " +
                "app itself provides.\n" +
                "\n" +
                "Values are sent in exactly the spelling oax_get_project_node reports them in: a decimal point, dates as yyyy-MM-dd, times as " +
                "HH:mm:ss. What you read there you can write back unchanged.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node whose parameters are set, from oax_get_project_tree or oax_get_project_node." },
                      "assignments": {
                        "type": "array",
                        "maxItems": 60,
                        "description": "One entry per parameter. Each entry names the parameter and says EXACTLY ONE of: 'value', 'values', 'addValues' / 'removeValues' (these two may come together), 'fromNode' (with 'fromResult' or 'fromParameter'), or 'unassign'. Two of them in one entry is refused rather than resolved by precedence. Example: [{\"parameter\":\"delimiter\",\"value\":\";\"},{\"parameter\":\"maxRows\",\"value\":1000},{\"parameter\":\"ignoreCase\",\"value\":true},{\"parameter\":\"cutoffDate\",\"value\":\"2026-01-31\"},{\"parameter\":\"table\",\"fromNode\":\"a3.1~beef\",\"fromResult\":\"Ergebnistabelle\"},{\"parameter\":\"threshold\",\"fromNode\":\"a3.1~beef\",\"fromParameter\":\"grenzwert\"},{\"parameter\":\"keywords\",\"values\":[{\"value\":\"Miete\"},{\"value\":\"Pacht\"}]},{\"parameter\":\"altWert\",\"unassign\":true}]",
                        "items": {
                          "type": "object",
                          "properties": {
                            "parameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                           "description": "Name of the parameter, as oax_get_project_node reports it. The name, never a number." },
                            "value": { "description": "One value. A string for text, dates (yyyy-MM-dd) and times (HH:mm:ss), a number for numbers, true/false for yes-no. Send the JSON type the parameter takes; text that looks like a number is refused." },
                            "values": {
                              "type": "array",
                              "maxItems": 1000,
                              "description": "The COMPLETE set for a parameter that holds more than one. Replaces what is assigned. Entries have the same shape as an assignment minus 'parameter' and 'unassign', and may mix values and links.",
                              "items": {
                                "type": "object",
                                "properties": {
                                  "value": { "description": "One value of the set." },
                                  "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                                "description": "Id of the node this entry links to." },
                                  "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                                  "description": "Name of that node's result." },
                                  "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                                     "description": "Name of that node's parameter." }
                                },
                                "additionalProperties": false
                              }
                            },
                            "addValues": {
                              "type": "array",
                              "maxItems": 1000,
                              "description": "Entries to ADD to the list that is there. Same shape as an entry of 'values', plus 'at'.",
                              "items": {
                                "type": "object",
                                "properties": {
                                  "value": { "description": "The value to add." },
                                  "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                                "description": "Id of the node the added entry links to." },
                                  "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                                  "description": "Name of that node's result." },
                                  "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                                     "description": "Name of that node's parameter." },
                                  "at": { "type": "integer", "minimum": 0,
                                          "description": "Insert before the entry with this 'index' of your reading. Leave it out to add at the end." }
                                },
                                "additionalProperties": false
                              }
                            },
                            "removeValues": {
                              "type": "array",
                              "maxItems": 1000,
                              "description": "Entries to REMOVE from the list that is there: each by its 'index' of your reading AND the entry as you read it there.",
                              "items": {
                                "type": "object",
                                "properties": {
                                  "index": { "type": "integer", "minimum": 0,
                                             "description": "The 'index' of the entry in 'values' of the node answer." },
                                  "value": { "description": "The entry's value as you read it - cut, masked or whole, as it came." },
                                  "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                                "description": "For a link: the node it points at, as you read it." },
                                  "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                                  "description": "For a link to a result: its name." },
                                  "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                                     "description": "For a link to a parameter: its name." }
                                },
                                "required": ["index"],
                                "additionalProperties": false
                              }
                            },
                            "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "Id of the node to link to. It has to stand ABOVE this one in the tree. Needs 'fromResult' or 'fromParameter' beside it." },
                            "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                            "description": "Name of a result of that node - it exists only after the user has run it." },
                            "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                               "description": "Name of a parameter of that node. Linking to a parameter that is itself a link is allowed." },
                            "unassign": { "type": "boolean",
                                          "description": "true removes what is assigned. An optional parameter then falls back to the app's own value, a mandatory one leaves the node unable to run - which is allowed, and you are told about it." }
                          },
                          "required": ["parameter"],
                          "additionalProperties": false
                        }
                      }
                    },
                    "required": ["nodeId", "assignments"],
                    "additionalProperties": false
                  }
                  """),
            Handler = SetParametersAsync
        };

        // The whole-set filter writer. 'fromNode' and 'fromResult' are optional here because they
        // are needed only to create or replace a mapping, and the handler refuses one without the
        // other before touching the project. 'lane' is capped at 199 by the schema. The conditions
        // list itself is required, both here and in the handler.
        yield return new OaxToolDefinition
        {
            Name = "oax_set_filter",
            Title = "Set the complete filter of one column mapping parameter on a node",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked about a filter, not because one would improve the step. Saying that you COULD " +
                "work out a filter with them is welcome - then wait to be asked. Write the conditions out in the chat BEFORE you call: a filter " +
                "formula rarely fits into the approval question, and a cut-off formula shows a condition that is not the one being set.\n" +
                "\n" +
                "The user approves THIS filter before anything changes, in a dialog their client shows them, or agrees to it beforehand as one step " +
                "of a package in the auto-approve mode they switch on themselves. If they say no, that is a decision: report it and do not call " +
                "again with the same request.\n" +
                "\n" +
                "SETTING A FILTER DISCARDS THE RESULTS of this node and of every node below it - they have to be recalculated, and on a large " +
                "branch that is real work for the user. The approval question says how many nodes that is.\n" +
                "\n" +
                (runServed
                     ? "IT DOES NOT RUN ANYTHING. Running is a step of its own - " + OaxRunOffer.WhoRunsCondition +
                       " - so have the step run before you read anything downstream of it.\n"
                     : "IT DOES NOT RUN ANYTHING. Only the user can, so after setting, ask them to run the step before you read anything downstream " +
                       "of it.\n") +
                "\n" +
                "WHAT A FILTER IS HERE. A column mapping parameter in filter mode holds conditions. Conditions in the SAME row are combined with AND, " +
                "conditions in DIFFERENT rows with OR - 'lane' is that row. Send the complete set you want, not a change to what is there: this is " +
                "the whole filter, the way the dialog rebuilds it when the user presses OK. An EMPTY list is refused rather than read as 'remove " +
                "everything' - emptying a filter is a different operation and does not belong in a call that says what the filter should be.\n" +
                "\n" +
                "READ FIRST, THEN SEND. oax_get_project_node reports the mapping of a parameter with one entry per condition, using these very field " +
                "names - so what you read there can be sent back here unchanged, edited where you mean to change something. The column type it " +
                "reports beside each condition is what decides which criteria are allowed.\n" +
                "\n" +
                "THE SOURCE STEP HAS TO HAVE RUN. A filter needs the columns of the table it filters, " +
                (runServed
                     ? "and those exist only after the step above has been executed. "
                     : "and those exist only after the step above has been executed - by the user, since you cannot run anything. ") +
                "Until then nothing here can be checked at all, and you are told so rather than given a list of unknown columns.\n" +
                "\n" +
                "A PARAMETER WITH NO MAPPING AT ALL NEEDS ITS SOURCE NAMED, and then this one call creates the mapping and sets the filter together. " +
                "That is the state of a step the user has just added and never opened, and of every step of a branch you inserted: send 'fromNode' " +
                "and 'fromResult' beside the conditions, and say in the chat which table you are filtering. One call rather than two, because a " +
                "mapping that has a source and no conditions is the one state that reads as finished on the counts and is not.\n" +
                "\n" +
                "A MAPPING THAT IS ALREADY THERE CAN BE POINTED AT ANOTHER TABLE, but only when the call says so: send 'replaceMapping': true beside " +
                "'fromNode' and 'fromResult'. The stored mapping is then discarded, a new one is built on the named table and this filter is put on " +
                "it - so every condition has to name a column of the NEW table, and the columns the mapping held are gone. Without the flag, " +
                "naming a source on an existing mapping is refused even if it names the same table: exchanging the table underneath a filter has to " +
                "be asked for, and one field meaning both 'create' and 'replace' would leave nobody able to tell from the answer which happened.\n" +
                "\n" +
                "CRITERIA ARE NARROWER THAN THEY LOOK. Each column type offers its own set, and it is the set the dialog offers, not everything the " +
                "product's internals name: a time of day has no 'Month', and two text criteria the code knows are not offered at all. Send one that " +
                "does not fit and the refusal lists the ones that do, in the order the dialog lists them - use that list rather than guessing.\n" +
                "\n" +
                "THE VALUE BELONGS TO THE CRITERION, NOT TO THE COLUMN. Most criteria compare against a value of the column's own type, some against a " +
                "whole number even on a text column ('LengthEquals'), and some compare nothing at all ('Null', 'IsNumeric', 'True') - those take no " +
                "value, and sending one is refused rather than ignored. A condition may instead compare against a result or parameter of a node " +
                "ABOVE this one in the tree, with 'fromNode' and 'fromResult'/'fromParameter'.\n" +
                "\n" +
                "IT NEEDS TWO RELEASES: the parameter values, and the column names. Without the second you cannot name a column, and this call " +
                "cannot be made.\n" +
                "\n" +
                "A ROW DISAPPEARS when its last condition goes: rows are not objects the application keeps, they exist because conditions stand in " +
                "them. So there is no way to ask for an empty one, and the numbering after a removal is not the one you read before it.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node whose filter is checked, from oax_get_project_tree or oax_get_project_node." },
                      "parameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Name of the column mapping parameter, as oax_get_project_node reports it. Its 'mode' has to be 'filter'." },
                      "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "The step whose result the filter is to run on. It has to stand ABOVE this node in the tree and to have RUN. Send it together with 'fromResult'. Needed for a parameter that has NO mapping yet, and for one that is to be pointed at another table - the second case also needs 'replaceMapping'. Leave both out to set the filter of a mapping that stays where it is: naming a source there without the flag is refused." },
                      "replaceMapping": { "type": "boolean",
                                          "description": "Throw the stored column mapping away and build a new one on the table named in 'fromNode'/'fromResult', then put this filter on it. Only with those two beside it and only where a mapping is actually there. Everything the mapping held is gone afterwards, its columns included, so every condition of this call has to name a column of the NEW table. Leave it out (the default) and the tool behaves as it always did: the source stays and only the filter changes." },
                      "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                      "description": "Which result of that step, as oax_get_project_node names it. It has to be a TABLE result. Required beside 'fromNode' and never guessed: a step can have several results." },
                      "conditions": {
                        "type": "array",
                        "maxItems": 200,
                        "description": "The COMPLETE set of conditions, in the same field names oax_get_project_node reports them in. Example: [{\"lane\":0,\"column\":\"Betrag\",\"criteria\":\"Greater\",\"value\":1000},{\"lane\":0,\"column\":\"Buchungstext\",\"criteria\":\"Contains\",\"value\":\"Miete\",\"options\":\"trimText\"},{\"lane\":1,\"column\":\"Datum\",\"criteria\":\"Month\",\"value\":12}] - rows 0 and 1 are ORed, the two conditions of row 0 are ANDed.",
                        "items": {
                          "type": "object",
                          "properties": {
                            "lane": { "type": "integer", "minimum": 0, "maximum": 199,
                                      "description": "The row this condition sits in. Rows are numbered from 0 without gaps; leaving one out is refused, because an empty row would switch the whole filter off. Omit it for a filter of one row." },
                            "column": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "Name of the column in the source table, case sensitive. The same column may carry several conditions." },
                            "criteria": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "The criterion, spelled as oax_get_project_node reports it ('Equal', 'Contains', 'Greater', 'Lesser', 'Null', 'DayOfWeek', ...). The comparison pair is 'Greater'/'Lesser' - there is no 'Less'. Which ones a column takes depends on its type, and a Bool column is the one that surprises: it offers 'True' and 'False' and no 'Equal' at all. A refusal lists what the column allows." },
                            "value": { "description": "What the criterion compares against, where it takes one. Text as a string, numbers as numbers, dates as yyyy-MM-dd, times as HH:mm:ss. Length and day/month criteria take a whole number even on a text or date column." },
                            "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "Instead of 'value': id of the node this condition compares against. It has to stand ABOVE this one in the tree." },
                            "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                            "description": "Name of a result or published property of that node - it exists only after the user has run it." },
                            "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                               "description": "Name of a parameter of that node." },
                            "options": { "type": "string", "maxLength": {{MaxIdLength}},
                                         "description": "Text comparison options, comma separated, as the read path reports them: 'caseSensitive', 'trimText'. Text columns only. Note that a 'Regex' comparison is case sensitive no matter what you send here - put (?i) into the pattern instead." }
                          },
                          "required": ["column", "criteria"],
                          "additionalProperties": false
                        }
                      }
                    },
                    "required": ["nodeId", "parameter", "conditions"],
                    "additionalProperties": false
                  }
                  """),
            Handler = SetFilterAsync
        };

        // The incremental filter editor. Unlike oax_set_filter, none of its three lists is
        // required, so a call with none of them still reaches the check. 'remove' holds bare
        // positions rather than objects. The schema caps them at 199, and the handler applies its
        // own range derived from FilterAssignmentCheck.MaxConditions through GetIntList.
        yield return new OaxToolDefinition
        {
            Name = "oax_set_filter_conditions",
            Title = "Change, remove and add single conditions of an existing filter",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the change, not because you see one worth making. Saying that you COULD change a " +
                "condition is welcome - then wait to be asked. Write out in the chat what you are about to change BEFORE you call: the approval " +
                "question is one short line and shows the resulting filter at best, never the individual edits.\n" +
                "\n" +
                "Use this instead of oax_set_filter when you want to touch SOME conditions and leave the rest alone - a value corrected, one " +
                "condition removed, one added. What you do not name stays exactly as it is, including a comparison value too long to have been " +
                "reported to you in full.\n" +
                "\n" +
                "POSITIONS COME FROM A FRESH READING and mean the state BEFORE this call. Read the mapping with oax_get_project_node, use the " +
                "'position' of each condition, and send everything you want done in ONE call: every removal shifts the positions after it, so three " +
                "removals in three calls would hit the wrong conditions from the second one on. All three lists are resolved against that one " +
                "reading and applied together or not at all.\n" +
                "\n" +
                "THE ORDER IS FIXED: 'change' first, then 'remove', then 'add'. A position named in change and in remove is therefore changed and " +
                "then removed.\n" +
                "\n" +
                "A ROW DISAPPEARS when its last condition goes, and the rows behind it move up. When that happens the answer says so - and from that " +
                "moment every position you hold is stale, so read the filter again before addressing anything in it.\n" +
                "\n" +
                "IN 'change' YOU NAME ONLY WHAT BECOMES DIFFERENT. The column, the criterion, the value and the options that you leave out stay as " +
                "they are. One case needs care: if you change the criterion to one that compares something else - 'Equal' compares text, " +
                "'LengthEquals' compares a number - the value that is there no longer fits, and you have to send 'value' along. You are told when " +
                "that happens.\n" +
                "\n" +
                "The user approves the resulting filter before anything changes, and SETTING IT DISCARDS THE RESULTS of this node and everything " +
                "below it. " +
                (runServed ? "It runs nothing: running is a step of its own - " + OaxRunOffer.WhoRunsCondition + "." : "It runs nothing: only the user can."),
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node whose filter is edited." },
                      "parameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Name of the column mapping parameter, as oax_get_project_node reports it. Its 'mode' has to be 'filter'." },
                      "change": {
                        "type": "array",
                        "maxItems": 200,
                        "description": "Conditions to alter, addressed by 'position' from a fresh reading. Name only the fields that become different. Example: [{\"position\":1,\"value\":\"Lübeck\"},{\"position\":3,\"criteria\":\"GreaterOrEqual\",\"value\":100000}]",
                        "items": {
                          "type": "object",
                          "properties": {
                            "position": { "type": "integer", "minimum": 0, "maximum": 199,
                                          "description": "The 'position' this condition had in the reading you are working from." },
                            "column": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "A different source column for this condition." },
                            "criteria": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "A different criterion. If it compares another kind of thing than the one before, send 'value' too." },
                            "value": { "description": "A different comparison value." },
                            "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "Compare against another node instead of a value. Has to stand ABOVE this one in the tree." },
                            "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                            "description": "Name of a result or published property of that node." },
                            "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                               "description": "Name of a parameter of that node." },
                            "options": { "type": "string", "maxLength": {{MaxIdLength}},
                                         "description": "Text comparison options, comma separated: 'caseSensitive', 'trimText'. Replaces the options this condition had." }
                          },
                          "required": ["position"],
                          "additionalProperties": false
                        }
                      },
                      "remove": {
                        "type": "array",
                        "maxItems": 200,
                        "description": "Positions to remove, from the same reading. To remove a whole row, name every position that row holds - there is no row-level operation, because a row is not something the application keeps. Example: [2,3]",
                        "items": { "type": "integer", "minimum": 0, "maximum": 199 }
                      },
                      "add": {
                        "type": "array",
                        "maxItems": 200,
                        "description": "Conditions to add. Same shape as in oax_set_filter, and 'lane' says which row: an existing number joins that row, a new one creates a row at the end. Example: [{\"lane\":1,\"column\":\"ORT\",\"criteria\":\"Equal\",\"value\":\"Kiel\"}]",
                        "items": {
                          "type": "object",
                          "properties": {
                            "lane": { "type": "integer", "minimum": 0, "maximum": 199,
                                      "description": "The row this condition joins. Rows are ANDed inside, ORed between." },
                            "column": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "Name of the column in the source table, case sensitive." },
                            "criteria": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "The criterion, spelled as oax_get_project_node reports it. The comparison pair is 'Greater'/'Lesser' - there is no 'Less'. A Bool column is the one that surprises: it offers 'True' and 'False' and no 'Equal' at all. A refusal lists what the column allows." },
                            "value": { "description": "What the criterion compares against, where it takes one." },
                            "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                          "description": "Instead of 'value': id of a node ABOVE this one." },
                            "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                            "description": "Name of a result or published property of that node." },
                            "fromParameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                               "description": "Name of a parameter of that node." },
                            "options": { "type": "string", "maxLength": {{MaxIdLength}},
                                         "description": "Text comparison options, comma separated: 'caseSensitive', 'trimText'." }
                          },
                          "required": ["column", "criteria"],
                          "additionalProperties": false
                        }
                      }
                    },
                    "required": ["nodeId", "parameter"],
                    "additionalProperties": false
                  }
                  """),
            Handler = SetFilterConditionsAsync
        };


        // The import mapping editor. Its rows address stored rows by 'position' only and have no
        // field for the source column, so the schema itself gives no way to point a row at another
        // file column. 'importFormat' has its own bound of 100 characters instead of MaxIdLength.
        yield return new OaxToolDefinition
        {
            Name = "oax_set_import_mapping",
            Title = "Change the import mapping of one column mapping parameter on a node",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the change, not because you see one worth making. Saying that you COULD " +
                "adjust an import mapping with them is welcome - then wait to be asked. Write out in the chat what you are about to change " +
                "BEFORE you call, EVERY TIME and not only when you are sending a lot. The approval question is one line and is cut to fit; how " +
                "much of it the user sees depends on their window and their client, so do not budget for a length - it has fallen short of even " +
                "the counts, let alone a list of column names and formats. So the user decides from what you wrote, and from nothing else: name " +
                "the step, the columns, the old and new names, and say that results will be discarded.\n" +
                "\n" +
                "The user approves THIS change before anything happens, in a dialog their client shows them, or agrees to it beforehand as one " +
                "step of a package in the auto-approve mode they switch on themselves. If they say no, that is a decision: report it and do not " +
                "call again with the same request.\n" +
                "\n" +
                "IT DISCARDS THE RESULTS of this node and of every node below it - they have to be recalculated, and on a large branch that is " +
                "real work for the user. It runs " +
                (runServed
                     ? "nothing: running is a step of its own - " + OaxRunOffer.WhoRunsCondition + " - so have the step run before you read anything " +
                       "downstream of it.\n"
                     : "nothing: only the user can, so afterwards ask them to run the step before you read anything downstream of it.\n") +
                "\n" +
                "IT ONLY CHANGES ROWS THAT ARE THERE. You can rename a target column, change the type it is converted to, change the parse " +
                "format, LEAVE OUT a row to drop it, and reorder the rows. You cannot create a mapping, and you cannot take in a source column " +
                "that was never mapped - the source columns exist only in the preview the parameter dialog builds from the file when the user " +
                "opens the column configuration, and no tool here can produce it. There is also no way to say WHICH source column a row reads: " +
                "that stays as it is, because the link to the file is a position rather than a name, and a wrong number would import the wrong " +
                "column under the right name without any complaint.\n" +
                "\n" +
                "READ FIRST, THEN SEND. oax_get_project_node reports the mapping with one entry per column, in these very field names - send back " +
                "what you read there, changed where you mean to change something. Its 'mode' has to be 'importMapping'; a filter goes through " +
                "oax_set_filter instead.\n" +
                "\n" +
                "SEND THE COMPLETE SET, and mind that the two kinds of omission mean OPPOSITE things: a row you leave out of the list is REMOVED " +
                "from the mapping, while a field you leave out of a row is KEPT as it is stored. Leaving a field out is the normal case - the " +
                "format is culture dependent, so a caller that only wants to change the type must be able to leave it alone. An empty list is " +
                "refused rather than read as 'remove everything'.\n" +
                "\n" +
                "THE ORDER OF THE LIST IS THE ORDER OF THE TARGET COLUMNS. Sending them in a different order reorders them; the server renumbers " +
                "the target positions from the list, which is what the dialog does when the user drags a column.\n" +
                "\n" +
                "THE FORMAT BELONGS TO THE TARGET TYPE. On 'WholeNumber' and 'RealNumber' it is EXACTLY TWO characters - the thousands separator " +
                "then the decimal separator, e.g. '.,' for 1.234,56 - or empty. A wrong length is refused, and not out of pedantry: a one " +
                "character format imports without a word, the parameter shows a green tick, and the column configuration never opens again, so " +
                "the only way out is to discard the whole mapping. On 'Date' it is a pattern like 'dd.MM.yyyy', or the special value 'Excel' " +
                "where the source holds day numbers, or empty. On 'Time' it must NOT be empty. On 'Text', 'Bool' and 'Guid' nothing reads it.\n" +
                "\n" +
                "AN EMPTY FORMAT IS THE TOLERANT STATE and the interface cannot express it: the dialog pre-fills an empty box from the culture " +
                "every time it opens and writes it back on OK. So a user who merely opens a column configuration and confirms it can break a " +
                "working import - and this is the only way back.\n" +
                "\n" +
                "WHAT IT CANNOT CHECK: whether a number format matches the data. The same two characters the wrong way round give a factor of " +
                "1000 in silence on one column and a hard error on the next, and the difference lies in the cells, which are never read here. " +
                "Nor whether the stored source positions still match the file - the dialog rebinds them on every OK and this does not.\n" +
                "\n" +
                "CHANGING A TARGET NAME OR TYPE CHANGES THE RESULT SCHEMA of this step, and nothing in the application will report it: the tree " +
                "shows no broken reference, and a filter below stands on 'valid' with a condition on a column that no longer exists. The error " +
                "arrives when the user runs it. Say so when you rename anything.\n" +
                "\n" +
                "IT NEEDS TWO RELEASES: the parameter values, and the column names. Without the second no target name travels and this call " +
                "cannot be made.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node whose import mapping is checked, from oax_get_project_tree or oax_get_project_node." },
                      "parameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Name of the column mapping parameter, as oax_get_project_node reports it. Its 'mode' has to be 'importMapping'." },
                      "columns": {
                        "type": "array",
                        "maxItems": 1000,
                        "description": "The COMPLETE set of rows the mapping is to hold afterwards, in the order the target columns are to stand in. A row of the stored mapping that is not in this list is REMOVED; a field that is not in a row is KEPT. Example: [{\"position\":0,\"importTargetName\":\"Belegnummer\"},{\"position\":2,\"importTargetType\":\"RealNumber\",\"importFormat\":\".,\"},{\"position\":1}] - three rows in that order, row 1 unchanged, every other stored row dropped.",
                        "items": {
                          "type": "object",
                          "properties": {
                            "position": { "type": "integer", "minimum": 0, "maximum": 999,
                                          "description": "Which stored row this entry addresses - the 'position' oax_get_project_node reported for it, from a FRESH reading. It counts the rows of the mapping, not the columns of the source file: 'importSourcePosition' does that, and the two only agree while every file column is mapped in order. There is no way to address a row that is not there." },
                            "importTargetName": { "type": "string", "maxLength": {{MaxIdLength}},
                                                  "description": "The name the column is to carry in the result of this step. Leave out to keep the stored one. It has to be unique within the set, and renaming it changes the result schema - steps below address the old name." },
                            "importTargetType": { "type": "string", "maxLength": {{MaxIdLength}},
                                                  "description": "The type the value is converted to: 'Text', 'WholeNumber', 'RealNumber', 'Date', 'Time', 'Bool' or 'Guid'. Leave out to keep the stored one. 'Text' always succeeds and devalues every numeric comparison below this step." },
                            "importFormat": { "type": "string", "maxLength": 100,
                                              "description": "The format the source value is parsed with. Leave out to KEEP the stored one; send \"\" to empty it, which means the culture of the instance decides at run time. Numbers take exactly two characters (thousands separator, decimal separator) or nothing; 'Date' takes a pattern, or 'Excel' for numeric day counters, or nothing; 'Time' takes a pattern and must not be empty. Mind that changing the TYPE and keeping the format can leave a format the new type does not allow - then send this field too." }
                          },
                          "required": ["position"],
                          "additionalProperties": false
                        }
                      }
                    },
                    "required": ["nodeId", "parameter", "columns"],
                    "additionalProperties": false
                  }
                  """),
            Handler = SetImportMappingAsync
        };

        // The column mapping editor for the selection, sort and aggregation modes. A row with
        // 'position' addresses a stored row, and a row without one is an addition.
        // 'replaceMapping' means something only beside both source fields, and the handler checks
        // those two as a pair before the project is read.
        yield return new OaxToolDefinition
        {
            Name = "oax_set_column_mapping",
            Title = "Set which columns one column mapping parameter works on, and how",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the change, not because you see one worth making. Saying that you COULD " +
                "adjust which columns a step works on is welcome - then wait to be asked. Write out in the chat what you are about to change " +
                "BEFORE you call, EVERY TIME and not only when you are sending a lot.\n" +
                "\n" +
                "IT CHANGES THE PROJECT, after the user approves this particular call - or agrees to it beforehand as one step of a package in the " +
                "auto-approve mode they switch on themselves. Everything that can be refused is refused before they are asked, and the set is " +
                "checked again in the pass that writes - so a call either changes nothing or changes all of it. " +
                (runServed
                     ? "The step has NO RESULTS afterwards, and running it is a step of its own - " + OaxRunOffer.WhoRunsCondition + ".\n"
                     : "The step has NO RESULTS afterwards and only the user can run it.\n") +
                "\n" +
                "IT COVERS THREE MODES OF A COLUMN MAPPING: a plain column selection, a sort order, and an aggregation. Which of the three a " +
                "parameter is in is decided by the app, not by you - oax_get_project_node reports it in 'mode'. A filter goes through " +
                "oax_set_filter, an import mapping through oax_set_import_mapping.\n" +
                "\n" +
                "READ FIRST, THEN SEND. oax_get_project_node reports the mapping with one entry per column, in these very field names - send back " +
                "what you read there, changed where you mean to change something.\n" +
                "\n" +
                "SEND THE COMPLETE SET, and mind that the omissions mean three different things: a row you leave out of the list is REMOVED from " +
                "the mapping; a row WITHOUT 'position' is one to be ADDED and has to carry 'column'; and a value field you leave out of an " +
                "existing row is KEPT as it is stored.\n" +
                "\n" +
                "AN EMPTY LIST DEPENDS ON THE PARAMETER. Where the app allows a mapping with no columns at all - oax_get_project_node reports " +
                "'minColumns': 0 - an empty list means exactly that and is accepted; the step still runs and then works on none of these " +
                "columns. Where the app needs at least one, an empty list is refused rather than read as 'remove every column', because a " +
                "forgotten argument looks the same as an intention.\n" +
                "\n" +
                "ADDING A COLUMN NEEDS THE STEP ABOVE TO HAVE RUN, because the columns to pick from are the columns of its result - and results " +
                "do not survive closing and reopening a project. Changing a value, removing a column and reordering them need no such thing " +
                "and work at any time. So if you mean to add and the answer says the source table does not exist yet, ask the user to run the " +
                "step above first.\n" +
                "\n" +
                "A PARAMETER WITH NO MAPPING AT ALL NEEDS ITS SOURCE NAMED, and then this one call creates the mapping and sets the columns " +
                "together. That is the state of a step the user has just added and never opened, and of every step of a branch you inserted: " +
                "send 'fromNode' and 'fromResult' beside the columns, and say in the chat which table you are pointing it at. The source has to " +
                "stand ABOVE this node and to have RUN - a result exists only then, and the columns come from it.\n" +
                "\n" +
                "ONE CALL, NOT TWO, and that is not convenience. A mapping that has a source but no columns is the one state that reads as " +
                "finished on the counts and is not: every mandatory parameter is assigned and the step still cannot run. Creating and filling " +
                "in one call cannot leave it - either everything happens or nothing does.\n" +
                "\n" +
                "A MAPPING THAT IS ALREADY THERE CAN BE POINTED AT ANOTHER TABLE, but only when the call says so: send 'replaceMapping': true beside " +
                "'fromNode' and 'fromResult'. The stored mapping is then discarded and a new one built on the named table, so this call has to " +
                "carry the COMPLETE set of columns of that table and none of them may carry a 'position' - those numbers address the rows of the " +
                "table the mapping is leaving. Everything it held is gone afterwards, including filter, sort and aggregate settings on its rows.\n" +
                "\n" +
                "WITHOUT THAT FLAG, NAMING A SOURCE ON AN EXISTING MAPPING IS REFUSED, even if it names the same table. Two reasons, and both are " +
                "the point of the flag: exchanging the table underneath a step is a bigger operation than choosing its columns and has to be " +
                "asked for, and a field that means 'create' on one parameter and 'replace' on another would leave nobody able to tell from the " +
                "answer which of them happened.\n" +
                "\n" +
                "THE ORDER OF THE LIST IS THE ORDER OF THE ROWS. Sending them in another order reorders them, and IN A SORT MAPPING THAT ORDER IS " +
                "THE SORT PRIORITY: the first row is the column sorted on, the ones after it break its ties. Measured, both ways round. So say it - " +
                "somebody reordering a sort mapping is choosing which column decides, which is a different thing from choosing which columns " +
                "take part.\n" +
                "\n" +
                "A ROW CANNOT BE POINTED AT ANOTHER COLUMN. To swap one column for another, leave its entry out and add one without 'position' - " +
                "then the new column's type is checked against what the parameter accepts, which an exchange would skip.\n" +
                "\n" +
                "REMOVING A COLUMN CHANGES WHAT THE STEP PRODUCES, and nothing in the application will report it: the tree shows no broken " +
                "reference and a step below stays on 'valid'. DO NOT PROMISE AN ERROR EITHER - measured on a sort step, it RAN, kept the vanished " +
                "column in its parameter and quietly sorted by one key fewer. Had that been the leading key, the table would have stood in a " +
                "different order than its own settings describe, with nothing said. What a step makes of a name it can no longer resolve is the " +
                "app's business; what is certain is that nobody is told. Say that when you drop anything, and name the steps that addressed " +
                "the column.\n" +
                "\n" +
                "IT NEEDS TWO RELEASES: the parameter values, and the column names. Without the second not one row of a plain selection " +
                "travels, so this call cannot be made.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node whose column mapping is checked, from oax_get_project_tree or oax_get_project_node." },
                      "parameter": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Name of the column mapping parameter, as oax_get_project_node reports it. Its 'mode' has to be 'selection', 'sort' or 'aggregation'." },
                      "fromNode": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "The step whose result the columns come from. It has to stand ABOVE this node in the tree and to have RUN. Send it together with 'fromResult'. Needed for a parameter that has NO mapping yet, and for one that is to be pointed at another table - the second case also needs 'replaceMapping'. Leave both out to set the columns of a mapping that stays where it is: naming a source there without the flag is refused." },
                      "fromResult": { "type": "string", "maxLength": {{MaxIdLength}},
                                      "description": "Which result of that step, as oax_get_project_node names it. It has to be a TABLE result. Required beside 'fromNode' and never guessed: a step can have several results." },
                      "replaceMapping": { "type": "boolean",
                                          "description": "Throw the stored mapping away and build a new one on the table named in 'fromNode'/'fromResult'. Only with those two beside it, only where a mapping is actually there, and only with rows that carry no 'position' - the stored numbers address the rows of the table the mapping is leaving. Everything the mapping held is gone afterwards, filter, sort and aggregate settings included, so this call has to carry the complete set of columns of the new table. Leave it out (the default) and the tool behaves as it always did: the source stays and only the columns change." },
                      "columns": {
                        "type": "array",
                        "maxItems": 1000,
                        "description": "The COMPLETE set of rows the mapping is to hold afterwards, in the order they are to stand in. A stored row that is not in this list is REMOVED; a row without 'position' is ADDED; a value field left out of an existing row is KEPT. Example for a selection: [{\"position\":1},{\"position\":0},{\"column\":\"ORT\"}] - the two stored rows swapped and ORT added at the end. An EMPTY list means 'no columns at all' and is accepted only where the parameter's 'minColumns' is 0; otherwise it is refused.",
                        "items": {
                          "type": "object",
                          "properties": {
                            "position": { "type": "integer", "minimum": 0, "maximum": 999,
                                          "description": "Which stored row this entry addresses - the 'position' oax_get_project_node reported for it, from a FRESH reading. LEAVE IT OUT to add a column instead; then 'column' is required. Positions are not stable: adding, removing and reordering renumber every row." },
                            "column": { "type": "string", "maxLength": {{MaxIdLength}},
                                        "description": "The column this row is about, spelled as the SOURCE table spells it. Required on a row that is being added. On a row with 'position' it may be sent - the full set you read back carries it - but it has to match the stored name: a row cannot be repointed at another column." },
                            "sort": { "type": "string", "maxLength": {{MaxIdLength}},
                                      "description": "'Ascending' or 'Descending'. Only in a parameter whose mode is 'sort', and required on a row being added there - there is no default, because a column quietly sorted one way reads as if somebody had chosen it." },
                            "aggregate": { "type": "string", "maxLength": {{MaxIdLength}},
                                           "description": "How the column is summarised. Only in a parameter whose mode is 'aggregation', and required on a row being added there. Which functions exist depends on the column's type: numbers take Sum, Minimum, Maximum, Average, Median, Variance, SampleVariance, SD, SampleSD, First, Last, Count, CountDistinct, CountNull, CountNotNull; text takes Count, Longest, Shortest, MaxLength, MinLength, AvgLength, First, Last, CountDistinct, CountNull, CountNotNull; a date and a time both take Earliest, Latest, First, Last, Count, CountDistinct, CountNull, CountNotNull; yes/no takes CountTrue, CountFalse, First, Last, Count, CountDistinct, CountNull, CountNotNull; a guid takes First, Last, Count, CountDistinct, CountNull, CountNotNull. A refusal lists the ones that fit." }
                          },
                          "additionalProperties": false
                        }
                      }
                    },
                    "required": ["nodeId", "parameter", "columns"],
                    "additionalProperties": false
                  }
                  """),
            Handler = SetColumnMappingAsync
        };


        // The rename tool. Its schema caps 'newName' at MaxDisplayNameLength and interpolates that
        // number into the field's description too. The root is refused by the check, not by the
        // schema.
        yield return new OaxToolDefinition
        {
            Name = "oax_rename_node",
            Title = "Correct the label of one node in the open project",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the node to be renamed, not because you think of a better name. Saying " +
                "that a name no longer fits what the step does, and that you COULD correct it, is welcome - then wait to be asked. A rename you " +
                "send unasked puts a question on the screen of somebody who did not ask one.\n" +
                "\n" +
                "WRITE THE FULL NAME INTO THE CHAT BEFORE you call, every time. The question the user answers is a single line and shows at most " +
                "the first 70 characters of the name, with an ellipsis where it " + "was cut - so what they decide from is what you wrote.\n" +
                "\n" +
                "THE USER APPROVES THIS RENAME before anything changes, in a dialog their client shows them, and the node is marked in their tree " +
                "while they decide - or they agree to it beforehand as one step of a package in the auto-approve mode they switch on themselves. " +
                "One exception, and it interrupts nobody: a name the node already carries changes nothing, so no question is asked and the answer " +
                "says 'nameUnchanged'.\n" +
                "\n" +
                "READ 'displayName' FROM THE ANSWER, always. It is the name read back off the tree AFTER writing, not the text you sent. Where " +
                "'applied' is false with 'nameNotInForce', the name was written and the tree still shows something else - which happens when your " +
                "name differs from the old one only in upper and lower case on a node that carries its app's own name.\n" +
                "\n" +
                "A NAME IS A LABEL, not a fact about the node. It is worth correcting when a step has come to do something else than it did when " +
                "it was named - a filter that now filters another column, a sort that now sorts by something else - so that the tree does not " +
                "claim the wrong thing a year from now. It changes nothing else: no parameter, no reference, and NO RESULT IS DISCARDED. Nothing " +
                "has to be run again afterwards, and no id becomes invalid, this node's own included.\n" +
                "\n" +
                "BACK TO THE APP'S OWN NAME: there is no switch for that, and none is needed. Where the tree answer carries 'appName' beside " +
                "'displayName', that is the name the app itself has - send it as 'newName' and the node reads like its app again.\n" +
                "\n" +
                "IT RENAMES ONE NODE PER CALL - a step, a switch or a group. The project itself is not one of them: its name is the project's, " +
                "not a node's. A step needs the release of node names, because without it you would be overwriting a text you have never seen; " +
                "a group does not, its name is always visible to you.\n" +
                "\n" +
                "THE NAME IS CLEANED BEFORE IT IS USED. Runs of whitespace become one space and characters that cannot be seen are removed; a name " +
                "with quotation marks in it is refused, because the question puts the name in quotes itself. Read 'displayName' from the answer " +
                "rather than repeating what you sent - 'nameCleaned' says when the two differ.\n" +
                "\n" +
                "'nodeId' comes from oax_get_project_tree, or from oax_get_selected_node when you mean the node the user is looking at. Name it " +
                "explicitly either way: the selection can change between your call and their answer.\n" +
                "\n" +
                "If the user says no, that is a decision - report it and do not call again with the same name. If nobody could be asked, their " +
                "client cannot show such dialogs; say so and let them rename the node themselves, which is one click in their tree.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node to rename, from oax_get_project_tree or oax_get_selected_node. The project root is refused - it is named through the project, not through a node." },
                      "newName": { "type": "string", "maxLength": {{MaxDisplayNameLength}},
                                   "description": "The new label. Keep it under 70 characters: the approval question shows only that much, and beyond it the user sees the beginning of your name and an ellipsis. Up to {{MaxDisplayNameLength}} is accepted - then write the full name into the chat first, so they know what they are agreeing to. Say what the step DOES, not what it is; and to give a node its app's name back, send the 'appName' the tree reports for it." }
                    },
                    "required": ["nodeId", "newName"],
                    "additionalProperties": false
                  }
                  """),
            Handler = RenameNodeAsync
        };

        // The move tool. 'position' is an enum of three words in the schema and is parsed again by
        // ParseMovePosition inside the check. A client that ignores the schema therefore still
        // gets a refusal that spells out the three words.
        yield return new OaxToolDefinition
        {
            Name = "oax_move_node",
            Title = "Move one node of the open project to another place in the tree",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the node to be moved, not because the tree would read better your way. Saying " +
                "that a step sits in an odd place, and that you COULD move it, is welcome - then wait to be asked.\n" +
                "\n" +
                "WRITE WHAT YOU ARE ABOUT TO MOVE INTO THE CHAT BEFORE you call, every time: which node, where it goes, how many steps travel " +
                "with it and how many of them lose results. The question the user answers is a single line and cut to fit, so what they weigh " +
                "their yes against is what you wrote.\n" +
                "\n" +
                "IT MOVES THE WHOLE BRANCH. Everything under the node goes with it - there is no way to move a node and leave its children behind, " +
                "and the interface has none either. The answer reports how many nodes travelled.\n" +
                "\n" +
                "IT DISCARDS THE RESULTS of everything that travels, exactly as dragging does. They were computed under a different parent, so " +
                "they do not survive the move; the nodes have to be run again, by the user, before anything below them can be read.\n" +
                "\n" +
                "REFERENCES ARE OFFERED THE NEW PARENT'S TABLES - but only when the moved node is an app STEP. What fits is re-pointed, the rest is " +
                "left as it was, and this tool cannot tell you which happened to which. Where it went wrong, oax_set_parameters and " +
                "oax_set_column_mapping correct it, one approval each.\n" +
                "\n" +
                "MOVING A GROUP TOUCHES NO REFERENCE AT ALL. A group has none of its own, and the steps inside it keep theirs - which is what you " +
                "want: their wiring among each other is the branch, and re-pointing it at the new parent would take the structure apart. Only " +
                "their links to nodes OUTSIDE the group are worth a look afterwards.\n" +
                "\n" +
                "'position' says how the node sits relative to the destination: 'inside' makes it a child, at the END of that node's children, " +
                "which is where dragging onto a node leaves it; 'before' and 'after' make it a sibling. To put a node FIRST among its siblings, " +
                "use 'before' with the node that is first now. The order of siblings is the execution order, so this is not cosmetic.\n" +
                "\n" +
                "WHAT IT REFUSES, and every one of these is refused in the interface too: the project root as the node to move, the node itself " +
                "as destination, a destination inside the branch that would move, and 'before' or 'after' against the project root - the project " +
                "has no siblings. Use 'inside' with the root to put a node at the top level.\n" +
                "\n" +
                "A MOVE CAN BREAK A REFERENCE WITHOUT SAYING SO. A step may only read results of nodes ABOVE it in the tree; moving one upwards " +
                "can leave a node below reading something that now comes after it. The interface does not check this either and the project will " +
                "report it when it runs - so after a move upwards, read the nodes that referenced the moved branch and tell the user what you see.\n" +
                "\n" +
                "If the user says no, that is a decision - report it and do not call again with the same move. If nobody could be asked, their " +
                "client cannot show such dialogs; say so and let them drag the node themselves.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node to move, from oax_get_project_tree or oax_get_selected_node. Everything below it travels with it. The project root is refused." },
                      "targetId": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "Id of the node it is moved to, read together with 'position'. It must not be the node itself or sit inside the branch that would move." },
                      "position": { "type": "string", "enum": ["inside", "before", "after"],
                                    "description": "'inside' makes the node the LAST child of the destination; 'before' and 'after' make it a sibling in front of or behind it. Sibling order is execution order." }
                    },
                    "required": ["nodeId", "targetId", "position"],
                    "additionalProperties": false
                  }
                  """),
            Handler = MoveNodeAsync
        };

        // The copy tool. It shares 'position' and its three words with the move tool.
        // 'includeSubtree' is optional, and the handler reads it with a default of true, which
        // matches the default the description promises.
        yield return new OaxToolDefinition
        {
            Name = "oax_copy_node",
            Title = "Copy one node of the open project to another place in the tree",
            Description =
                "ONLY WHEN ASKED. Call this because the user asked for the copy, not because a second one of something would be useful. Saying that " +
                "you COULD copy a step and where to is welcome - then wait to be asked.\n" +
                "\n" +
                "WRITE WHAT YOU ARE ABOUT TO COPY INTO THE CHAT BEFORE you call, every time: which node, where the copy goes, and how many steps it " +
                "will hold. The question the user answers is a single line and cut to fit.\n" +
                "\n" +
                "THE COPY IS A NEW NODE WITH ITS OWN ID. Read 'nodeId' from the answer and use THAT for anything you do with the copy - the id you " +
                "sent still names the original, which this call does not touch. Every node of a copied branch gets a fresh id.\n" +
                "\n" +
                "IT COSTS NOTHING. The original keeps its results, nothing anywhere is discarded, and no step has to be run again because of this " +
                "call. The copy itself arrives WITHOUT results - the user has to run it before anything can be read from it.\n" +
                "\n" +
                "'includeSubtree' decides whether everything below the node comes along; it is true by default, which is what a user gets when " +
                "they answer yes to the same question in the interface. False copies the node alone, and the original keeps its children either way.\n" +
                "\n" +
                "REFERENCES ARE OFFERED THE NEW PARENT'S TABLES - but only when the copied node is an app STEP. What fits is re-pointed, the rest " +
                "keeps pointing where the original pointed, and this tool cannot tell you which happened to which.\n" +
                "\n" +
                "COPYING A GROUP TOUCHES NO REFERENCE AT ALL. Links INSIDE the branch are re-pointed at the copies - the copy is wired like the " +
                "original, among its own nodes. Links to nodes OUTSIDE it keep pointing at the original targets, which is what the next paragraph " +
                "is about.\n" +
                "\n" +
                "A COPY CAN LAND BEFORE ITS OWN SOURCE, AND NOTHING SAYS SO. A step may only read results of nodes ABOVE it in the tree. Copy a " +
                "branch to a place that comes EARLIER than what it reads - another import, a branch further up - and its steps now point at " +
                "something computed after them. Proven at runtime on 2026-09-11: the project reported 'resolvable': true and zero broken " +
                "references for exactly that, because those fields ask whether the target EXISTS, not whether it comes first. So after copying " +
                "across branches, read the copy's references and check where their targets sit - and where one points downwards, tell the user " +
                "and offer to re-point it.\n" +
                "\n" +
                "'position' works as in oax_move_node: 'inside' makes the copy a child, at the END of that node's children; 'before' and 'after' " +
                "make it a sibling. Sibling order is execution order.\n" +
                "\n" +
                "WHAT IT REFUSES is short: the project root as the node to copy, and 'before' or 'after' against the project root, which has no " +
                "siblings. It does NOT refuse a destination inside the copied branch, nor the copied node itself - a copy is a new node somewhere " +
                "else and cannot contain itself, and the interface allows both.\n" +
                "\n" +
                "If the user says no, that is a decision - report it and do not call again with the same copy. If nobody could be asked, their " +
                "client cannot show such dialogs; say so and let them copy and paste it themselves, which is two clicks in their tree.",
            InputSchema = Schema(
                $$"""
                  {
                    "type": "object",
                    "properties": {
                      "nodeId": { "type": "string", "maxLength": {{MaxIdLength}},
                                  "description": "Id of the node to copy, from oax_get_project_tree or oax_get_selected_node. It is not changed by this call. The project root is refused." },
                      "targetId": { "type": "string", "maxLength": {{MaxIdLength}},
                                    "description": "Id of the node the copy goes to, read together with 'position'. It MAY be the copied node itself or sit inside its branch - a copy cannot contain itself." },
                      "position": { "type": "string", "enum": ["inside", "before", "after"],
                                    "description": "'inside' makes the copy the LAST child of the destination; 'before' and 'after' make it a sibling in front of or behind it." },
                      "includeSubtree": { "type": "boolean",
                                          "description": "Whether everything below the node is copied as well. Default true. The original keeps its children either way." }
                    },
                    "required": ["nodeId", "targetId", "position"],
                    "additionalProperties": false
                  }
                  """),
            Handler = CopyNodeAsync
        };
    }

    /// <summary>
    ///     Checks the insert, asks the user, and writes it in a transaction of its own that resolves the arguments again.
    /// </summary>
    private async Task<object> InsertAppNodeAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Required and bounded by MaxIdLength. The null-forgiving operator rests on GetString
        // being asked for a required value. The id is resolved later, through IdHashes, both in
        // the check and again in the write.
        var appId = args.GetString("appId", MaxIdLength, true)!;
        var parentNodeId = args.GetString("parentNodeId", MaxIdLength, true)!;
        // Absent means -1, the append position of the schema. The lower bound is -1, as the
        // schema's minimum is, and the value is passed on unchanged to the insert request.
        var index = args.GetInt("index", -1, -1, int.MaxValue);
        // Cleaning happens BEFORE the question: what the user decides from and what is written have to be the same text.
        var cleaned = OaxNodeName.Clean(args.GetString("displayName", MaxDisplayNameLength, false));
        // A name the cleaner rejects ends the call here, before the project is read or anybody is
        // asked. The complaint is prefixed with the field name, so the caller knows which argument
        // to change.
        if (cleaned.Rejected) throw new OaxArgumentException("'displayName': " + cleaned.Complaint);
        // The cleaned value, not the raw argument, is what reaches Insert. The approval subject
        // carries the installed app name instead, so the question names the app rather than the
        // label.
        var displayName = cleaned.Value;

        // The question names the app, so its installed name is fetched before it; the arguments are resolved again
        // in the transaction that writes.
        var installedName = await _context.BuildFromProjectAsync(access => Check(access, appId, parentNodeId), ct)
                                          .ConfigureAwait(false);
        // Declared outside the using block so the answer outlives the paused timeout.
        OaxApprovalState approved;
        // PauseTimeout may be null and may return null. A using statement on a null resource does
        // nothing, so the call then simply runs without a pause. With a pause, the timeout is held
        // only for the duration of this block, which is the time the user spends deciding.
        using (args.PauseTimeout?.Invoke())
        {
            // The subject names the kind and the installed app. The delegate resolves the parent
            // against the project at the moment of asking, which is the node the question points
            // to. The trailing null is the second node a question can name; only move and copy
            // pass one.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.InsertNode,
                                                                                 installedName),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId),
                                                          ct, null)
                                     .ConfigureAwait(false);
        }

        // Checked before refusal. A line released during the question is neither a yes nor a no,
        // and the caller gets a separate exception for it.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A refusal is the user's decision. It is answered with an unavailable error whose advice
        // asks the caller not to repeat the request.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this insert. Nothing was changed in " + "the project.",
                                              "Respect the decision: report it and do not repeat the same request.");
        // Every other state, including a timeout or a client that cannot show the dialog, ends
        // here, so only Approved reaches the write below.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this insert, so nothing was " +
                                              "changed. The client may not be able to show such a dialog, or " +
                                              "no answer arrived in time.",
                                              "Tell the user what you wanted to insert and where, and let them add it " +
                                              "themselves.");

        // The write pass. Insert resolves the app and the parent again inside the mutation, so a
        // parent removed while the question stood produces an error instead of an insert somewhere
        // else.
        return await _context.MutateProjectAsync(mutation => Insert(mutation, appId, parentNodeId, index, displayName),
                                                 ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Same path as the single insert, except that the check counts the whole described branch
    /// first and the question shows only that count. The write then builds from the verdict's flat
    /// node list rather than from the raw arguments.
    /// </summary>
    private async Task<object> InsertAppBranchAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The parent is the only node resolved against the existing tree; everything under 'root'
        // is new.
        var parentNodeId = args.GetString("parentNodeId", MaxIdLength, true)!;
        // Absent means -1, which appends the branch root after the parent's existing children.
        // Positions inside the branch come only from the order of each 'children' array.
        var index = args.GetInt("index", -1, -1, int.MaxValue);
        // Read as one nested object limited to the fields in BranchInsertCheck.NodeFields. The
        // whole tree below the root travels in this single argument.
        var root = args.GetObject("root", BranchInsertCheck.NodeFields, true);

        // Checked and counted BEFORE the question: what the user approves is a NUMBER, so the number they are shown
        // must already be right.
        var verdict = await _context.BuildFromProjectAsync(access =>
                                                               BranchInsertCheck.Check(access, _context.IdHashes, root,
                                                              parentNodeId, index), ct).ConfigureAwait(false);
        // Any complaint refuses the whole branch before the question. The refusal lists the
        // complaints and counts the ones the check left out.
        if (verdict.Complaints.Count > 0) throw BranchRefusal(verdict);

        // Declared outside the using block so the answer survives the end of the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // Every positional slot of the subject is empty except the kind and the last argument,
            // the number of described nodes. That number is all the user sees of the branch when
            // deciding.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.InsertBranch, null, 0, 0,
                                                                                 null, 0, 0, null, 0, null, null, 0, 0, 0,
                                                                                 0, false, 0, 0, false, 0, null, null,
                                                                                 false, verdict.Nodes.Count),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId),
                                                          ct, null)
                                     .ConfigureAwait(false);
        }

        // A released line overrides any answer: nothing was written, and the caller is told the
        // coupling ended.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // Refused branches get their own wording, so the caller reports a decision rather than a
        // failure.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this branch. Nothing was changed in the " +
                                              "project.",
                                              "Respect the decision: report it and do not repeat the same " +
                                              "request.");
        // No answer, or any state other than Approved, also leaves the project untouched, and the
        // caller is told to let the user build the branch by hand.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this branch, so nothing was " +
                                              "changed. The client may not be able to show such a dialog, or " +
                                              "no answer arrived in time.",
                                              "Tell the user what branch you wanted to insert and where, and let them " +
                                              "build it themselves.");

        // ApplyBranch works from the verdict computed before the question. The parent is resolved
        // again, while the described nodes and their app ids are taken over from that check as
        // they were.
        return await _context.MutateProjectAsync(mutation => ApplyBranch(mutation, verdict, parentNodeId, index), ct)
                             .ConfigureAwait(false);
    }

    /// <summary>Writes a checked branch and names the ids the client needs: the root's, and one per described node.</summary>
    private static TelraDor.Contracts.OaxInsertedBranchContract ApplyBranch(OaxProjectMutation mutation,
                                                                               OaxBranchVerdict verdict,
                                                                               string parentNodeId,
                                                                               int index)
    {
        // The mutation's access, used here to resolve the parent and to register and shorten the
        // ids of the new nodes.
        var access = mutation.Access;
        // Resolved again inside the write. If the parent no longer exists, the resolver's error
        // ends the call before anything is built.
        var parent = OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId);
        // Each verdict node becomes a description holding its parent index, group flag, app id and
        // label, in the verdict's order. That order matters: the created handlers come back as a
        // list that is matched to these descriptions by position below.
        var described = verdict.Nodes
                               .Select(node => new OaxDescribedNode(node.ParentIndex, node.IsGroup, node.GlobalId,
                                                                    node.DisplayName))
                               .ToList();

        // One request for the whole branch. The returned handlers have to come one per described
        // node, in the same order, for the pairing below to hold.
        var created = mutation.InsertBranch(new OaxInsertBranchRequest(parent, index, described));
        // A null list or a different count means handlers cannot be paired with descriptions, so
        // no ids are named. The message says the branch was built and sends the caller to read the
        // tree. Example: with 5 described nodes and 4 handlers, the fifth description would have
        // no handler at all.
        if (created == null || created.Count != verdict.Nodes.Count)
            throw new OaxUnavailableException("The branch was built, but this instance did not report back one node " +
                                              "per described step, so the ids of the new nodes cannot be named " +
                                              "reliably.",
                                              "Fetch the branch with oax_get_project_tree before you work on it.");

        // Only app nodes are registered with the id table; group handlers are skipped. The tool
        // descriptions treat group ids as derived from place and children, not as kept ids.
        foreach (var handler in created)
            if (handler is AppNodeHandler app)
                access.Ids.RegisterNode(app.LocalID);

        // One row per described node, paired by position with the handler created for it. A node
        // without its own label is reported under its app name, and the short id is computed from
        // the handler that now exists.
        var rows = verdict.Nodes.Select((node, position) => new TelraDor.Contracts.OaxBranchNodeContract(node.Index,
                                                                                                             node.ParentIndex,
                                                                                                             node.IsGroup
                                                                                                                 ? "group"
                                                                                                                 : "app",
                                                                                                             node.AppName,
                                                                                                             node.DisplayName ?? node.AppName,
                                                                                                             OaxProjectTreeBuilder.ShortIdOf(access.Ids,
                                                                                                              created[position])))
                          .ToList();
        // The contract reports the number of created handlers and the verdict's depth. Its Next
        // text depends only on how many groups the branch holds.
        return new TelraDor.Contracts.OaxInsertedBranchContract(created.Count, verdict.Depth,
                                                                   new TelraDor.Contracts.OaxRows<TelraDor.Contracts.OaxBranchNodeContract>(rows),
                                                                   false, true, NextAfterBranchInsert(verdict));
    }

    /// <summary>
    /// Guidance returned with a branch insert: fixed advice about raw nodes, followed by a group
    /// warning whose wording depends on how many groups were described.
    /// </summary>
    private static string NextAfterBranchInsert(OaxBranchVerdict verdict)
    {
        // Counted from the verdict, so empty placeholder groups count just as groups with children
        // do.
        var groups = verdict.Nodes.Count(node => node.IsGroup);
        // No groups adds nothing, one group adds the singular sentence, and any higher count adds
        // the plural one. A branch with three groups gets the plural text once, not three
        // warnings.
        var groupWarning = groups switch
                           {
                               0 => string.Empty,
                               1 => " The id of the group above stops matching as soon as anything is inserted into " +
                                    "it, so use it for your next call or fetch the tree again.",
                               _ => " The ids of the groups above stop matching as soon as anything is inserted " +
                                    "into them, so use them for your next call or fetch the tree again."
                           };

        // The fixed part tells the caller to work from the top down, because the inserted nodes
        // carry no parameters or references yet. The group warning, if any, is appended at the
        // end.
        return "Inserted and completely raw: no parameters, no references, nothing executed, so nothing in it can " +
               "run yet. Start at the TOP of the branch - set what the first step needs, ask the user to run it, " +
               "then read its results with oax_get_project_node and wire the step below it against those. A run " +
               "now fails at the first step of each path through the branch and leaves everything under that step " +
               "unstarted, which is not a wall but a queue: oax_get_project_tree with select 'failed' says where to " +
               "work, select 'unparameterized' how far there is to go." + groupWarning;
    }

    /// <summary>The branch as one sentence: the counts the caller needs, then the complaints themselves.</summary>
    private static OaxArgumentException BranchRefusal(OaxBranchVerdict verdict)
    {
        // The complaints as BranchInsertCheck formats them for the caller, materialised so their
        // count can go into the heading.
        var complaints = BranchInsertCheck.Reported(verdict.Complaints).ToList();
        // Complaints the check did not list are only counted. Example: 3 listed and 7 suppressed
        // give a heading of 10 problems, three bullet lines, and a last line saying 7 more were
        // not listed.
        var suppressed = verdict.SuppressedComplaints > 0
                             ? $"{Environment.NewLine}- ... and {verdict.SuppressedComplaints} further problem(s) not " +
                               "listed here."
                             : string.Empty;
        // One exception whose heading states that nothing was inserted, then the total count, then
        // each listed complaint on its own bullet line.
        return new OaxArgumentException($"Nothing of this branch was inserted. {complaints.Count + verdict.SuppressedComplaints} problem(s) with what it " +
                                        $"describes:{Environment.NewLine}- " +
                                        string.Join(Environment.NewLine + "- ", complaints) + suppressed);
    }

    /// <summary>
    ///     Checks the assignments, asks the user, and writes them. The node is resolved again in the very transaction
    ///     that writes - the one the question highlighted is not assumed to be the one the handlers of this call name.
    /// </summary>
    private async Task<object> SetParametersAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The node is named by id only. Whether it is a step with parameters is settled by
        // ResolveAppNode inside the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // Up to 60 assignment objects, each restricted to
        // ParameterAssignmentCheck.AssignmentFields, with the list itself required.
        var assignments =
            args.GetObjectList("assignments", 60,
                               ParameterAssignmentCheck.AssignmentFields, true);

        // checked and translated BEFORE the question: a call that cannot be carried out does not put one on the
        // screen, and what the user decides from already names which value is going to whom.
        var verdict = await _context.BuildFromProjectAsync(access => CheckAssignments(access, nodeId, assignments), ct)
                                    .ConfigureAwait(false);
        // Refused as a set. A single complaint stops every assignment of the call before the
        // question, so the user is never asked about part of a call.
        if (verdict.Complaints.Count > 0) throw Refusal(verdict);

        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The subject carries the accepted count, how many nodes lose results, and the
            // per-assignment summaries. The verdict computes the loss count only when the check
            // had no complaints, which is always the case by this point.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.SetParameters,
                                                              null, verdict.AcceptedCount,
                                                              verdict.NodesLosingResults, verdict.Assignments),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null)
                                     .ConfigureAwait(false);
        }

        // Released line: no answer of the user counts for this call.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A refusal names the assignments as declined, so the caller does not send them again.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined these assignments. Nothing was changed in " +
                                              "the project.",
                                              "Respect the decision: report it and do not repeat the same request.");
        // Any other state falls back to asking the caller to leave the entry to the user in the
        // parameter dialog.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve these assignments, so " +
                                              "nothing was changed. The client may not be able to show such a " +
                                              "dialog, or no answer arrived in time.",
                                              "Tell the user which values you wanted to set on which step, and let them " +
                                              "enter them in the parameter dialog.");

        // The edits are checked AGAIN inside the transaction that writes them: the question took time, and the project
        // may have changed since.
        return await _context.MutateProjectAsync(
                                 mutation => Apply(mutation, nodeId, assignments, verdict.ListFingerprints,
                                                   OaxRunOffer.IsServed(_context)), ct)
                             .ConfigureAwait(false);
    }

    /// <summary>
    ///     Checks the filter, asks the user, and writes it. The node is resolved again in the very transaction that
    ///     writes, as always - the one the question highlighted is not assumed to be the one the handlers name.
    /// </summary>
    private async Task<object> SetFilterAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The node id, resolved to a step inside the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The parameter is named, never numbered. Whether it is a column mapping in filter mode is
        // for the check to decide.
        var parameter = args.GetString("parameter", MaxIdLength, true)!;
        // The required list of conditions, bounded by FilterAssignmentCheck.MaxConditions and
        // limited to its condition fields.
        var conditions = args.GetObjectList("conditions", FilterAssignmentCheck.MaxConditions,
                                            FilterAssignmentCheck.ConditionFields, true);
        // Optional source step. Together with 'fromResult' it creates a mapping or, with
        // 'replaceMapping', replaces one.
        var sourceNodeId = args.GetString("fromNode", MaxIdLength, false);
        // Which of the source step's results to use. It is never defaulted, since a step may have
        // several.
        var sourceResultName = args.GetString("fromResult", MaxIdLength, false);
        // Both or neither. The two sides are compared on IsNullOrWhiteSpace, so a whitespace-only
        // value counts as absent. Example: 'fromNode' set and 'fromResult' sent as '  ' is refused
        // here, before the project is read.
        if (string.IsNullOrWhiteSpace(sourceNodeId) != string.IsNullOrWhiteSpace(sourceResultName))
            throw new OaxArgumentException("'fromNode' and 'fromResult' go together: the first names the step " +
                                           "the columns come from, the second which of its results. Send both to " +
                                           "create a mapping this parameter does not have yet or to replace one it " +
                                           "has, or neither to set the filter of one it already has.");

        // Read as a plain flag. It means something only beside both source fields, and the check
        // decides whether a mapping exists to be replaced.
        var replaceMapping = args.GetBool("replaceMapping");

        // Checked and translated BEFORE the question: what the user decides from is the condition set that is
        // going to be written, so it has to construct, and has to be the same one the write builds.
        var verdict = await _context
                           .BuildFromProjectAsync(access =>
                                                      CheckFilter(access, nodeId, parameter, conditions,
                                                                  sourceNodeId, sourceResultName, replaceMapping), ct)
                           .ConfigureAwait(false);

        // No complaint test follows the check here. CheckFilter throws its own refusal, so
        // reaching this line means the verdict describes a filter that can be built.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The question gets the loss count, the number of conditions and of distinct rows, the
            // formula previewed from the accepted set, and whether the mapping's source is being
            // replaced.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.SetFilter, AffectedNodeCount:
                                                              verdict.NodesLosingResults,
                                                              ConditionCount: verdict.Conditions,
                                                              LaneCount: verdict.Lanes, Formula: verdict.Formula,
                                                              MappingSourceReplaced: verdict.Replacing),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null)
                                     .ConfigureAwait(false);
        }

        // Released line: nothing was written and no answer counts.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // The declined filter is reported as the user's decision.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this filter. Nothing was changed in the " +
                                              "project.",
                                              "Respect the decision: report it and do not repeat the same request.");
        // Any other state leaves the filter untouched and sends the caller back to the user and
        // the dialog.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this filter, so nothing " +
                                              "was changed. The client may not be able to show such a " +
                                              "dialog, or no answer arrived in time.",
                                              "Tell the user which conditions you wanted to set on which step, and let " +
                                              "them enter them in the parameter dialog.");

        // The write pass receives the raw arguments again and runs the full check once more. The
        // run offer is read now, at write time, for the answer text.
        return await _context.MutateProjectAsync(
                                 mutation => ApplyFilter(mutation, nodeId, parameter, conditions, sourceNodeId,
                                                         sourceResultName, replaceMapping,
                                                         OaxRunOffer.IsServed(_context)), ct).ConfigureAwait(false);
    }

    /// <summary>
    ///     The incremental filter edit. The verdict computes the whole target set, the loss count and the formula from
    ///     that target - the question is always about what will be there, never about the edits themselves.
    /// </summary>
    private async Task<object> SetFilterConditionsAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Node id, resolved to a step in the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The filter parameter by name; its mode is the check's concern.
        var parameter = args.GetString("parameter", MaxIdLength, true)!;
        // Changes addressed by position, limited to ChangeFields, and optional like the other two
        // lists.
        var change = args.GetObjectList("change", FilterAssignmentCheck.MaxConditions,
                                        FilterAssignmentCheck.ChangeFields, false);
        // Bare positions, each between 0 and MaxConditions - 1. They refer to the reading the
        // caller made before this call, not to the state after the other edits.
        var remove = args.GetIntList("remove", FilterAssignmentCheck.MaxConditions, 0,
                                     FilterAssignmentCheck.MaxConditions - 1);
        // Additions use the same field set as a condition of the whole-set filter.
        var add = args.GetObjectList("add", FilterAssignmentCheck.MaxConditions,
                                     FilterAssignmentCheck.ConditionFields, false);

        // The check resolves all three lists against one reading and builds the complete target
        // set. Its fingerprint of that reading is kept in the verdict for the write pass.
        var verdict = await _context.BuildFromProjectAsync(access =>
                                                               CheckFilterEdits(access, nodeId, parameter, change,
                                                                                remove, add), ct)
                                    .ConfigureAwait(false);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The question shows the resulting filter, not the edits, plus how many rows would
            // fall away because their last condition goes.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.SetFilter, AffectedNodeCount:
                                                              verdict.NodesLosingResults,
                                                              ConditionCount: verdict.Conditions,
                                                              LaneCount: verdict.Lanes, Formula: verdict.Formula,
                                                              RowsDropped: verdict.RowsDropped),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null)
                                     .ConfigureAwait(false);
        }

        // Released line: the edits were not written.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined change is a decision, reported as such.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this change. Nothing was changed in the " +
                                              "project.",
                                              "Respect the decision: report it and do not repeat the same request.");
        // Any other state: the caller is to describe the change and leave it to the user.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this change, so nothing " +
                                              "was changed. The client may not be able to show such a " +
                                              "dialog, or no answer arrived in time.",
                                              "Tell the user which conditions you wanted to change, and let them do it " +
                                              "in the parameter dialog.");

        // The fingerprint captured when the question was built is handed to the write. The '!'
        // asserts that CheckFilterEdits set it, and the write refuses the call if the mapping's
        // fingerprint has changed since.
        return await _context.MutateProjectAsync(
                                 mutation => ApplyFilterEdits(mutation, nodeId, parameter, change, remove, add,
                                                              verdict.ExistingFingerprint!,
                                                              OaxRunOffer.IsServed(_context)), ct)
                             .ConfigureAwait(false);
    }

    /// <summary>
    ///     Everything that can be refused without changing the project, before the user is asked; the verdict carries
    ///     what the question shows.
    /// </summary>
    private static OaxFilterVerdict CheckFilter(OaxProjectAccess access,
                                                string nodeId,
                                                string parameter,
                                                IReadOnlyList<OaxToolArguments> conditions,
                                                string? sourceNodeId,
                                                string? sourceResultName,
                                                bool replaceMapping)
    {
        // Refuses groups and the project root, which have no parameters.
        var node = ResolveAppNode(access, nodeId);
        // A fresh check object. Its Complaints, Accepted, Mapping and Signature mean something
        // only after Run, and none of it is shared with the write pass, which builds its own.
        var check = new FilterAssignmentCheck();
        // Runs every test that needs no write, including whether the source and the replace flag
        // fit the mapping that is there.
        check.Run(access, node, parameter, "conditions", conditions, sourceNodeId, sourceResultName, replaceMapping);
        // Throws here instead of returning a verdict with complaints, which is why SetFilterAsync
        // has no complaint test of its own.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "conditions were set");

        // The formula is previewed from the same accepted conditions that the write pass builds
        // and writes, so the question and the write describe one set. No fingerprint and no
        // dropped rows are carried, because a whole-set write addresses no positions.
        return new OaxFilterVerdict(check.Accepted.Count,
                                    LaneCountOf(check.Accepted),
                                    OaxProjectTreeBuilder.CountNodesLosingResults(node),
                                    check.BelowMinColumns,
                                    FilterAssignmentApply.Preview(access.Project,
                                                                  check.Mapping,
                                                                  check.Accepted),
                                    null, 0,
                                    check.Replacing);
    }

    /// <summary>
    ///     Only after the question was approved. The filter is checked again against the project as it is now; a
    ///     mapping created or replaced here is undone when the write fails.
    /// </summary>
    private static OaxFilterCheckedContract ApplyFilter(OaxProjectMutation mutation,
                                                        string nodeId,
                                                        string parameter,
                                                        IReadOnlyList<OaxToolArguments> conditions,
                                                        string? sourceNodeId,
                                                        string? sourceResultName,
                                                        bool replaceMapping,
                                                        bool runServed)
    {
        // The mutation's access, for both the new check and the write.
        var access = mutation.Access;
        // Resolved again; a node that became a group or vanished is refused here.
        var node = ResolveAppNode(access, nodeId);
        var check = new FilterAssignmentCheck();
        // Run against the mutation's access, so complaints reflect the project after the wait. A
        // complaint here refuses the call exactly as it would have before the question.
        check.Run(access, node, parameter, "conditions", conditions, sourceNodeId, sourceResultName, replaceMapping);
        // Same refusal wording as before the question, so the caller cannot tell the two passes
        // apart and need not.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "conditions were set");

        // Counted before anything is written, against the tree the check has just seen.
        var losing = OaxProjectTreeBuilder.CountNodesLosingResults(node);
        // Null when the parameter has no mapping yet, which the check accepts only with a source
        // named.
        var mapping = check.Mapping;
        // These two record which undo applies if the write throws: createdHere for a mapping built
        // in this call, sourceHeld for the assignments a replaced mapping held. At most one of
        // them is set, because the branches below are exclusive.
        var createdHere = false;
        List<BaseAssignment>? sourceHeld = null;
        // No mapping: one is built on the new source first, so the conditions have a mapping to be
        // written into.
        if (mapping == null)
        {
            mapping = ColumnMappingApply.Create(check.Signature!, access.Project, check.NewSource);
            createdHere = true;
        }
        else if (check.Replacing)
        {
            (mapping, sourceHeld) = ColumnMappingApply.Replace(check.Signature!, access.Project, check.NewSource);
        }

        int written;
        try
        {
            // Writes the accepted conditions and returns how many were written. The answer reports
            // that number beside the accepted count.
            written = FilterAssignmentApply.Apply(access.Project, mapping, check.Accepted);
        }
        catch when (createdHere)
        {
            // Exception filters are evaluated before any unwinding. A mapping created in this call
            // is discarded, then the original exception is rethrown unchanged.
            ColumnMappingApply.Discard(check.Signature!, mapping);
            throw;
        }
        catch when (sourceHeld != null)
        {
            // For a replaced mapping the held assignments are put back. When neither flag is set,
            // the exception passes through without an undo here.
            ColumnMappingApply.PutBack(check.Signature!, sourceHeld);
            throw;
        }

        // Refreshes the views and discards results after the write. When it reports false, the
        // answer states a loss of 0 and the Next text says the views were not refreshed.
        var followedUp = mutation.AfterParametersChanged(node);
        // The source fields come from check.NewSource and stay default or null when it is null.
        // The replace flag is reported beside them.
        return new OaxFilterCheckedContract(access.Ids.ShortenNode(node.LocalID), parameter, check.Accepted.Count,
                                            written, followedUp ? losing : 0,
                                            check.BelowMinColumns, 0, true,
                                            check.NewSource is { } source
                                                ? access.Ids.ShortenNode(source.NodeLocalId)
                                                : default,
                                            check.NewSource?.ResultName, check.Replacing,
                                            NextAfterFilterSet(followedUp ? losing : 0, check.BelowMinColumns,
                                                               followedUp, 0, OaxRunOffer.IsOpen(runServed, access)));
    }

    /// <summary>
    ///     The verdict computes the TARGET set - the rows it drops have to be known up front, because the question says
    ///     how many rows will be gone.
    /// </summary>
    private static OaxFilterVerdict CheckFilterEdits(OaxProjectAccess access,
                                                     string nodeId,
                                                     string parameter,
                                                     IReadOnlyList<OaxToolArguments> change,
                                                     IReadOnlyList<int> remove,
                                                     IReadOnlyList<OaxToolArguments> add)
    {
        // Step nodes only.
        var node = ResolveAppNode(access, nodeId);
        var check = new FilterAssignmentCheck();
        // Resolves change, remove and add against one reading and computes Target, the complete
        // set that would result, without writing anything.
        check.RunEdits(access, node, parameter, change, remove, add);
        // A complaint refuses all three lists together.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "changes were made");

        // Counts come from the target set, so the question reports what will stand, not what was
        // sent. ExistingFingerprint and RowsDropped travel on for the write and the answer.
        return new OaxFilterVerdict(check.Target.Count,
                                    TargetLaneCountOf(check.Target),
                                    OaxProjectTreeBuilder.CountNodesLosingResults(node),
                                    check.BelowMinColumns,
                                    FilterAssignmentApply.Preview(access.Project, check.Mapping, check.Target),
                                    check.ExistingFingerprint, check.RowsDropped);
    }

    /// <summary>
    ///     Only after the question was approved. The node is resolved again in the very transaction that writes, as
    ///     always - the one the question highlighted is not assumed to be the one the handlers name.
    /// </summary>
    private static OaxFilterCheckedContract ApplyFilterEdits(OaxProjectMutation mutation,
                                                             string nodeId,
                                                             string parameter,
                                                             IReadOnlyList<OaxToolArguments> change,
                                                             IReadOnlyList<int> remove,
                                                             IReadOnlyList<OaxToolArguments> add,
                                                             string fingerprintWhenAsked,
                                                             bool runServed)
    {
        // The mutation's access for the second pass.
        var access = mutation.Access;
        // Resolved again in this transaction.
        var node = ResolveAppNode(access, nodeId);
        var check = new FilterAssignmentCheck();
        // The edits are resolved again against the mapping as it is now.
        check.RunEdits(access, node, parameter, change, remove, add);
        // A complaint raised only now refuses the call with the same wording.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "changes were made");

        // Ordinal comparison with the fingerprint from question time, and any difference refuses
        // the whole call. Example: the user deleted position 0 in the dialog while the question
        // stood, so position 2 of the call would now address what the caller read as position 3;
        // nothing is written.
        if (!string.Equals(fingerprintWhenAsked, check.ExistingFingerprint, StringComparison.Ordinal))
            throw new OaxArgumentException("The filter changed while the user was being asked, so the positions in " +
                                           "this call no longer address the conditions they did. Nothing was " +
                                           "changed. Read the mapping again with oax_get_project_node and send the " +
                                           "edits against that reading.");

        // Counted before the write.
        var losing = OaxProjectTreeBuilder.CountNodesLosingResults(node);
        // Writes the whole target set. This path never creates or replaces a mapping, so there is
        // nothing to undo if the write fails.
        var written = FilterAssignmentApply.Apply(access.Project, check.Mapping, check.Target);
        // Refresh and discard after the write; false turns the loss count into 0 in the answer.
        var followedUp = mutation.AfterParametersChanged(node);
        // An edit reports no source fields and no replacement. RowsDropped goes into both the
        // contract and the Next text.
        return new OaxFilterCheckedContract(access.Ids.ShortenNode(node.LocalID), parameter, check.Target.Count,
                                            written, followedUp ? losing : 0,
                                            check.BelowMinColumns, check.RowsDropped, true, default, null, false,
                                            NextAfterFilterSet(followedUp ? losing : 0, check.BelowMinColumns,
                                                               followedUp, check.RowsDropped,
                                                               OaxRunOffer.IsOpen(runServed, access)));
    }

    /// <summary>The number of distinct rows the conditions stand in.</summary>
    private static int LaneCountOf(IReadOnlyList<OaxCheckedCondition> conditions)
    {
        // Lanes are row numbers. Conditions in lanes 0, 0 and 1 give 2, and an empty list gives 0.
        return conditions.Select(condition => condition.Lane).Distinct().Count();
    }

    /// <summary>
    /// The same count over a target set, which has its own condition type.
    /// </summary>
    private static int TargetLaneCountOf(IReadOnlyList<OaxTargetCondition> target)
    {
        // Distinct lane numbers, so a gap-free target with rows 0 to 2 gives 3.
        return target.Select(entry => entry.Lane).Distinct().Count();
    }

    /// <summary>What the caller can rely on after a filter was set.</summary>
    private static string NextAfterFilterSet(int losing, int? belowMinConditions, bool followedUp,
                                             int rowsDropped, bool runOpen)
    {
        // Empty when nothing lost results, including when the follow-up did not run, because
        // callers pass 0 then.
        var discarded =
            losing > 0
                ? $"The results of {losing} node(s) were discarded and have to be recalculated. "
                : string.Empty;
        // A row falling away renumbers the rows after it, so every position and every row number read before this call
        // is wrong from here on.
        var rearranged =
            rowsDropped > 0
                ? $"{rowsDropped} row(s) fell away because their last condition went, so EVERY position " +
                  "and row number you read before this call is now stale - read the filter again before " +
                  "you address anything in it. "
                : string.Empty;
        // Null means the parameter has enough conditions. A number is the minimum it needs and
        // adds a sentence saying the step cannot run.
        var parameterState = belowMinConditions is { } needed
                                 ? $"This parameter needs at least {needed} condition(s), so the step cannot " +
                                   "run as it stands - say so to the user. "
                                 : string.Empty;
        // Present only when the follow-up after the write failed.
        var views =
            followedUp
                ? string.Empty
                : "The views were not refreshed, so what the user sees may still show the previous state. ";
        // Sentences are joined in a fixed order: losses, renumbering, shortfall, views, who runs
        // the step, and the closing request to read the filter back. Example: losing 4 and
        // rowsDropped 1 with the run tool open gives the discard sentence, the stale-positions
        // sentence, then the run and read-back sentences.
        return discarded + rearranged + parameterState + views +
               (runOpen
                    ? "Running the step is next: the user runs it, or you start it with " + "oax_execute_node once they ask you to. "
                    : "Ask the user to run the step; you cannot. ") +
               "Read the filter back with oax_get_project_node to " + "see it as the application now holds it.";
    }

    /// <summary>
    ///     The user ended the coupling while a question stood: no answer counts for this call, and nothing was written.
    /// </summary>
    private static OaxUnavailableException LineReleasedWhileAsking()
    {
        // Built as an unavailable error. Its advice also tells the caller that the dialog still on
        // screen no longer has any effect.
        return new OaxUnavailableException("The user took this instance back while the question stood. Nothing was " +
                                           "changed in the project, and no answer of theirs counts for this call.",
                                           "This is not a refusal of the change - the connection was ended in " +
                                           "openAnalyzerX. Stop here and say so; nothing about their project is " +
                                           "answered to you until they couple a client again. The approval dialog is " +
                                           "probably still on their screen: it has no effect any more, an answer there " +
                                           "changes nothing, and they can simply close it. Say that too - they are " +
                                           "looking at a question that no longer exists.");
    }

    /// <summary>
    ///     Nothing of the call is carried out once a complaint stands: the question is about the whole set or there is
    ///     not one. What went wrong is said with every number the checks computed, so the caller corrects the call
    ///     instead of guessing at it.
    /// </summary>
    private static OaxArgumentException Refusal(OaxAssignmentVerdict verdict)
    {
        // The assignment form, whose heading reads 'None of these assignments were made.'
        return Refusal(verdict.Complaints, verdict.SuppressedComplaints, "assignments were made");
    }

    /// <summary>
    /// The general form shared by every refusal here. The caller supplies the complaints, how many
    /// were suppressed, and the words saying what did not happen.
    /// </summary>
    private static OaxArgumentException Refusal(IReadOnlyList<string> complaints,
                                                int suppressed,
                                                string whatDidNotHappen)
    {
        // A tail line only when complaints were left out; a suppressed count of 0 adds nothing.
        var suppressedLine = suppressed > 0
                                 ? $"{Environment.NewLine}- ... and {suppressed} further problem(s) not listed here."
                                 : string.Empty;
        // Example: complaints 'a' and 'b', 1 suppressed, and 'columns were set' give 'None of
        // these columns were set. 3 of them cannot be carried out:', then '- a', '- b' and the
        // '... and 1 further' line, each on its own line.
        return new OaxArgumentException($"None of these {whatDidNotHappen}. " +
                                        $"{complaints.Count + suppressed} of them cannot be " +
                                        $"carried out:{Environment.NewLine}- " +
                                        string.Join(Environment.NewLine + "- ", complaints) + suppressedLine);
    }

    /// <summary>
    ///     The checks run once more against the handler resolved here, so the error the caller gets explains why the
    ///     edit could not be carried out instead of faulting.
    /// </summary>
    private static TelraDor.Contracts.OaxParametersSetContract Apply(OaxProjectMutation mutation,
                                                                        string nodeId,
                                                                        IReadOnlyList<OaxToolArguments> assignments,
                                                                        IReadOnlyDictionary<string, string>? listFingerprints,
                                                                        bool runServed)
    {
        // Access of the running mutation; everything below reads and writes through it.
        var access = mutation.Access;
        // Resolved again, so the write lands on the step as it is now.
        var node = ResolveAppNode(access, nodeId);
        var check = new ParameterAssignmentCheck();
        // The full check again, on the node resolved in this transaction.
        check.Run(access, node, assignments);
        // A complaint now means the project changed during the wait. The refusal has the same
        // wording as before the question, built from a verdict that carries no loss count and no
        // summaries.
        if (check.Complaints.Count > 0)
            throw Refusal(new OaxAssignmentVerdict(check.Complaints.ToList(), check.SuppressedComplaints,
                                                   check.Accepted.Count, false, 0, null, null));

        // A list edited by index has to be the list the question was asked about: a list that moved since would give
        // the edit the wrong entries.
        foreach (var accepted in check.Accepted)
        {
            // Only assignments in Edit mode address entries by index, so only they need the list
            // to be unchanged. A replacement names its complete set, and a single value names no
            // entry.
            if (accepted.Mode != OaxAssignmentMode.Edit)
                continue;
            // Three ways to fail: no fingerprints at all, none recorded for this parameter, or one
            // that differs ordinally from the list as it is now. Any of them stops the whole call
            // before a single assignment is written.
            if (listFingerprints == null ||
                !listFingerprints.TryGetValue(accepted.Signature.Name, out var fingerprintWhenAsked) ||
                !string.Equals(fingerprintWhenAsked, accepted.ListFingerprint, StringComparison.Ordinal))
                throw new OaxUnavailableException("The list '" + accepted.Signature.Name +
                                                  "' changed while the question stood, so nothing was changed.",
                                                  "Read the node again and send the indexes and entries of that reading. Tell " +
                                                  "the user that their change in the dialog came first and nothing of yours was written.");
        }

        // The answer lists parameter names only; the per-value summaries were for the question.
        var summaries = check.Accepted.Select(accepted => accepted.Signature.Name).ToList();
        // True when any accepted assignment leaves the node unable to run, for example by
        // unassigning a mandatory parameter.
        var requiredParameterCleared =
            check.Accepted.Exists(accepted => accepted.LeavesNodeIncomplete);
        // Counted before the writes, on the tree as the check saw it.
        var losing = OaxProjectTreeBuilder.CountNodesLosingResults(node);
        // Every accepted assignment is written in one go, after every check and fingerprint above
        // has passed.
        ParameterAssignmentApply.Apply(access.Project, check.Accepted);
        // After the writes, before the answer: so what the client is told about is the node as it is now.
        var followedUp = mutation.AfterParametersChanged(node);
        // The loss count is reported only when the follow-up ran. Otherwise it is 0, and
        // NextAfterSet adds the sentence about views that were not refreshed.
        return new TelraDor.Contracts.OaxParametersSetContract(access.Ids.ShortenNode(node.LocalID),
                                                                  summaries,
                                                                  followedUp ? losing : 0,
                                                                  requiredParameterCleared,
                                                                  NextAfterSet(followedUp ? losing : 0,
                                                                   requiredParameterCleared, followedUp,
                                                                   OaxRunOffer.IsOpen(runServed, access)));
    }

    /// <summary>
    /// Two shapes. A step that can still run is told it is set and not executed; a step whose
    /// needed parameter was cleared is told it cannot run until that parameter is filled in.
    /// </summary>
    private static string NextAfterSet(int losing, bool requiredParameterCleared, bool followedUp, bool runOpen)
    {
        // Empty when no results were lost.
        var discarded = losing > 0
                            ? $" The results of {losing} node(s) were discarded and have " + "to be recalculated."
                            : string.Empty;
        // Empty when the follow-up ran.
        var viewsKept = followedUp
                            ? string.Empty
                            : " The values are set, but this instance could not refresh its views or discard the results " +
                              "below this node. Ask the user to check the step in openAnalyzerX before they rely on what is displayed.";
        // The readiness sentence points to parametersComplete, because setting values says nothing
        // about whether every mandatory one is filled.
        if (!requiredParameterCleared)
            return OaxRunOffer.SetNotExecuted(runOpen) + discarded + viewsKept + " This says nothing " +
                   "about whether the step is READY: read parametersComplete from " + "oax_get_project_node for that.";
        // The cleared-parameter case leaves out the run offer, since the step cannot run as it
        // stands.
        return "Set, and this step can no longer run: a parameter it needs was cleared. " +
               "Say so - the user has to fill it in before running the step, here or " + "in the parameter dialog." +
               discarded + viewsKept;
    }

    /// <summary>
    /// Every parameter, filter and mapping tool goes through here, because only step nodes carry
    /// parameters.
    /// </summary>
    private static AppNodeHandler ResolveAppNode(OaxProjectAccess access, string nodeId)
    {
        // A resolution that fails throws inside the resolver. Whatever it returns that is not an
        // app node handler, a group or the project root among them, is refused below.
        if (OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId) is AppNodeHandler app) return app;
        throw new OaxArgumentException("This id names a group or the project itself, and those have no parameters. " +
                                       "Name the node of the step you mean - oax_get_project_tree reports one id " +
                                       "per step.");
    }

    /// <summary>
    ///     READ-ONLY: nothing here writes. The verdict carries what the question shows and the fingerprints of the
    ///     lists edited by index, so the writing pass can tell whether they moved.
    /// </summary>
    private static OaxAssignmentVerdict CheckAssignments(OaxProjectAccess access,
                                                         string nodeId,
                                                         IReadOnlyList<OaxToolArguments> assignments)
    {
        var node = ResolveAppNode(access, nodeId);
        var check = new ParameterAssignmentCheck();
        // The verdict returned below carries the complaints, the accepted count, whether the node
        // is left incomplete, the loss count (0 when there are complaints), the summaries for the
        // question, and the fingerprints of Edit-mode lists keyed by parameter name with ordinal
        // comparison.
        check.Run(access, node, assignments);
        // A call that cannot be carried out names no node whose results would go.
        return new OaxAssignmentVerdict(check.Complaints.ToList(), check.SuppressedComplaints, check.Accepted.Count,
                                        check.Accepted.Exists(accepted => accepted.LeavesNodeIncomplete),
                                        check.Complaints.Count > 0
                                            ? 0
                                            : OaxProjectTreeBuilder.CountNodesLosingResults(node),
                                        check.Accepted.Select(accepted => accepted.Summary).ToList(),
                                        check.Accepted.Where(accepted => accepted.Mode == OaxAssignmentMode.Edit)
                                             .ToDictionary(accepted => accepted.Signature.Name,
                                                           accepted => accepted.ListFingerprint,
                                                           StringComparer.Ordinal));
    }

    /// <summary>
    ///     Everything that can be refused WITHOUT changing the project, before the user is asked - so what they
    ///     consent to is a call that can actually be carried out.
    /// </summary>
    private string Check(OaxProjectAccess access, string appId, string parentNodeId)
    {
        // Resolves the caller's app id through the context's id hashes; an id it does not know
        // throws there.
        var id = _context.IdHashes.ResolveAppOrThrow(appId);
        // The delegate may be absent. Without it the name is null, and the insert is refused as
        // not installed.
        var installedName = access.TryGetInstalledAppName?.Invoke(id);
        // An empty or whitespace name counts as not installed as well.
        if (string.IsNullOrWhiteSpace(installedName))
            throw new OaxArgumentException("No app with this id is installed on this instance, so there is " +
                                           "nothing to insert. Get valid ids from oax_get_catalogue or " +
                                           "oax_find_apps.");
        // Throws a usable error when the parent cannot be resolved.
        OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId);
        // The installed name becomes the subject of the approval question.
        return installedName;
    }

    /// <summary>
    ///     Writes the insert. App and parent are resolved again here, in the transaction that writes.
    /// </summary>
    private TelraDor.Contracts.OaxInsertedNodeContract Insert(OaxProjectMutation mutation,
                                                                 string appId,
                                                                 string parentNodeId,
                                                                 int index,
                                                                 string? displayName)
    {
        // Access of the writing transaction.
        var access = mutation.Access;
        // Resolved again in the write, then looked up among the mutation's apps. A null result is
        // refused with the same words as the check.
        var id = _context.IdHashes.ResolveAppOrThrow(appId);
        var app = mutation.FindApp(id) ??
                  throw new OaxArgumentException("No app with this id is installed on this instance, so there is " +
                                                 "nothing to insert. Get valid ids from oax_get_catalogue or " +
                                                 "oax_find_apps.");
        // Resolved again, so a parent removed during the wait throws here instead of receiving the
        // node.
        var parent = OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId);
        // Index -1 and the optional cleaned label are passed on unchanged.
        var node = mutation.InsertAppNode(new OaxInsertAppNodeRequest(app, parent, index, displayName));

        // The node is inside what this coupling derived ids from, so its id names it from now on.
        access.Ids.RegisterNode(node.LocalID);
        // The id is shortened after registration, so the caller can use it at once with the node
        // tools.
        return new TelraDor.Contracts.OaxInsertedNodeContract(access.Ids.ShortenNode(node.LocalID), false,
                                                                 "Inserted and not executed. Call oax_get_project_node with this nodeId " +
                                                                 "to see which parameters the application pre-assigned and which are still " +
                                                                 "missing. Ask the user to run the node when it is ready; its result columns " +
                                                                 "exist only after that.");
    }

    // --- the contracts -----------------------------------------------------

    /// <summary>
    ///     The element is cloned out of the document so the document can be disposed at once.
    /// </summary>
    private static JsonElement Schema(string json)
    {
        // The text arrives already interpolated with the length constants.
        using var document = JsonDocument.Parse(json);
        // Clone copies the root element out of the document. Without it, the element would refer
        // to memory that the document frees when it is disposed at the end of this method.
        return document.RootElement.Clone();
    }

    /// <summary>
    ///     What setting a filter would mean, computed by the same code the answer is written with - the question's
    ///     formula and the nodes whose results would go.
    /// </summary>
    private sealed record OaxFilterVerdict(int Conditions, int Lanes, int NodesLosingResults,
                                           int? BelowMinConditions, string Formula,
                                           string? ExistingFingerprint = null, int RowsDropped = 0,
                                           bool Replacing = false);

    /// <summary>
    ///     What writing an import mapping would mean, computed by the same code that writes it - the numbers the
    ///     question carries, and whether the result SCHEMA is among the things that change.
    /// </summary>
    private sealed record OaxImportMappingVerdict(int Columns, int ColumnsChanged, int ColumnsRemoved,
                                                  bool SchemaChanged, int NodesLosingResults,
                                                  string? ExistingFingerprint);

    /// <summary>
    ///     What changing a column mapping would mean, computed by the same code that writes it: the numbers the question
    ///     carries, the fingerprint of the current mapping the write compares against, and the names the question
    ///     shows.
    /// </summary>
    private sealed record OaxColumnMappingVerdict(int ColumnsAdded, int ColumnsRemoved, int ValuesChanged, bool Reordered,
                                                  int NodesLosingResults, string? ExistingFingerprint,
                                                  string? ParameterDisplayName, string? NodeDisplayName,
                                                  string Mode, bool Replacing);

    /// <summary>
    ///     The parameter's own display name, falling back to the signature's name and then to the caller's words.
    /// </summary>
    private static string? ParameterDisplayNameOf(BaseParameterSignature? signature, string fallback)
    {
        // The getters are guarded because reading the signature's names may throw.
        try
        {
            // Display name, then name, then the caller's words. With no signature at all, the
            // result is the fallback.
            return signature?.DisplayName ?? signature?.Name ?? fallback;
        }
        catch (Exception)
        {
            // After an exception the display name is skipped, and the same chain continues from
            // the name.
            return signature?.Name ?? fallback;
        }
    }

    /// <summary>Optional by design: the mapping exists even without the step's name, which is part of the answer only.</summary>
    private static string? NodeDisplayNameOf(AppNodeHandler? node)
    {
        // Any exception from the getter yields null, and the answer then goes without the step's
        // name.
        try { return node?.DisplayName; }
        catch (Exception) { return null; }
    }

    /// <summary>
    ///     Only after the question was approved. The node is resolved again in the very transaction that writes, and
    ///     the set is checked a second time there: what is written has to be what was looked at.
    /// </summary>
    private static TelraDor.Contracts.OaxColumnMappingSetContract ApplyColumnMapping(OaxProjectMutation mutation,
                                                                                        string nodeId,
                                                                                        string parameter,
                                                                                        IReadOnlyList<OaxToolArguments> columns,
                                                                                        string? fingerprintWhenAsked,
                                                                                        string? sourceNodeId,
                                                                                        string? sourceResultName,
                                                                                        bool replaceMapping,
                                                                                        bool runServed)
    {
        // The mutation's access for the second pass.
        var access = mutation.Access;
        // Resolved again in this transaction.
        var node = ResolveAppNode(access, nodeId);
        var check = new ColumnMappingCheck();
        // The full check once more, with the same source and replace arguments as before the
        // question.
        check.Run(access, node, parameter, columns, sourceNodeId, sourceResultName, replaceMapping);
        // A complaint now refuses every column of the call.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "columns were set");

        // The mapping has to be the one the question was asked about.
        if (!string.Equals(fingerprintWhenAsked, check.ExistingFingerprint, StringComparison.Ordinal))
            throw new OaxArgumentException("The column mapping changed while the user was being asked, so the positions in " +
                                           "this call no longer address the rows they did. Nothing was changed. Read the " +
                                           "mapping again with oax_get_project_node and send the set against that reading.");

        // Counted before anything is written. The fingerprint test above treats two nulls as
        // equal, as string.Equals does.
        var losing = OaxProjectTreeBuilder.CountNodesLosingResults(node);
        // Null when the parameter has no mapping, which the check accepts only with a source
        // named.
        var mapping = check.Mapping;
        var createdHere = false;
        // The assignments a replaced mapping held, put back if the write fails.
        List<BaseAssignment>? sourceHeld = null;
        if (mapping == null)
        {
            // Built on the named source before the rows are written into it.
            mapping = ColumnMappingApply.Create(check.Signature!, access.Project, check.NewSource);
            createdHere = true;
        }
        else if (check.Replacing)
        {
            (mapping, sourceHeld) = ColumnMappingApply.Replace(check.Signature!, access.Project, check.NewSource);
        }

        int written;
        try
        {
            // Writes the accepted rows in their sent order, according to the parameter's mode, and
            // returns the number written.
            written = ColumnMappingApply.Apply(mapping, check.Accepted, check.Mode);
        }
        catch when (createdHere)
        {
            // A mapping built in this very call must not outlive a write that failed.
            ColumnMappingApply.Discard(check.Signature!, mapping);
            // Rethrown unchanged after the undo.
            throw;
        }
        catch when (sourceHeld != null)
        {
            ColumnMappingApply.PutBack(check.Signature!, sourceHeld);
            // The old assignments go back, so a failed replacement leaves the previous mapping's
            // assignments in place.
            throw;
        }

        // After the writes, before the answer: so the client is told about the node as it is now, and so the discard
        // counts what is actually gone.
        var followedUp = mutation.AfterParametersChanged(node);
        // Losses are reported only when the follow-up ran.
        return ColumnMappingAnswer(access, node, parameter, check, written, followedUp ? losing : 0, followedUp,
                                   OaxRunOffer.IsOpen(runServed, access));
    }

    /// <summary>What the check saw, as the client gets it - bounded by the check's own walk, which is bounded by the set.</summary>
    private static TelraDor.Contracts.OaxColumnMappingSetContract ColumnMappingAnswer(OaxProjectAccess access,
                                                                                         AppNodeHandler node,
                                                                                         string parameter,
                                                                                         ColumnMappingCheck check,
                                                                                         int written,
                                                                                         int losing,
                                                                                         bool followedUp, bool runOpen)
    {
        // One answer row per accepted column.
        var rows = new List<TelraDor.Contracts.OaxColumnMappingRowContract>();
        // Answer row numbers count from 0 in the accepted order, which is the order the rows now
        // stand in, not the positions the caller sent.
        var position = 0;
        foreach (var column in check.Accepted)
            rows.Add(new TelraDor.Contracts.OaxColumnMappingRowContract(position++, column.Column,
                                                                            column.Sort, column.Aggregate,
                                                                            ChangedFieldsOf(column),
                                                                            column.IsNew));

        // Counts kept rows only; added rows appear separately as RowsAdded.
        var changed = check.Accepted.Count(column => !column.IsNew && column.Changed);
        // Reordered is simply the negation of AddressesAscend.
        var reordered = !AddressesAscend(check.Accepted);
        // Duplicate and foreign-mode columns are reported as comma-joined lists, or null when
        // empty. The fixed unchecked sentence goes into every answer.
        return new TelraDor.Contracts.OaxColumnMappingSetContract(access.Ids.ShortenNode(node.LocalID), parameter,
                                                                     ModeWord(check.Mode), written,
                                                                     new TelraDor.Contracts.OaxRows<TelraDor.Contracts.OaxColumnMappingRowContract>(rows),
                                                                     check.RowsAdded,
                                                                     check.RowsRemoved, changed, reordered, losing,
                                                                     check.BelowMinColumns,
                                                                     check.DuplicateSelections.Count > 0
                                                                         ? string.Join(",", check.DuplicateSelections)
                                                                         : null,
                                                                     check.ForeignSettings.Count > 0
                                                                         ? string.Join(",", check.ForeignSettings)
                                                                         : null,
                                                                     Applied: true, SourceNode:
                                                                     check.NewSource is { } source
                                                                         ? access.Ids.ShortenNode(source.NodeLocalId)
                                                                         : default, SourceResult: check.NewSource?.ResultName,
                                                                     SourceReplaced: check.Replacing,
                                                                     NotChecked: ColumnMappingNotCheckedSentence,
                                                                     Next: NextAfterColumnMappingSet(check,
                                                                                  reordered, losing, followedUp,
                                                                                  runOpen));
    }

    /// <summary>Selection, sort and aggregation, as the caller spells them.</summary>
    private static string ModeWord(OaxColumnMappingMode mode)
    {
        // Any mode other than sort and aggregation is spelled 'selection', so a value the switch
        // does not name falls back to it.
        return mode switch
               {
                   OaxColumnMappingMode.Sort        => "sort",
                   OaxColumnMappingMode.Aggregation => "aggregation",
                   _                                => "selection"
               };
    }

    /// <summary>
    ///     Whether the resulting Positions go up - rows without one (added, and everything of a set that was empty before) have no place in that order,
    ///     so only an inversion among the numbers that exist counts.
    /// </summary>
    private static bool AddressesAscend(IReadOnlyList<OaxCheckedMappingColumn> columns)
    {
        // Starts below every valid position, all of which are 0 or more.
        var previous = -1;
        foreach (var column in columns)
            if (column.Position is { } number)
            {
                // Example: positions 1 and 0 followed by an added row give false at the 0.
                // Positions 0, an added row and 2 give true, because the row without a position is
                // skipped.
                if (number < previous) return false;
                previous = number;
            }

        // An empty set, or one holding only additions, counts as ascending.
        return true;
    }

    /// <summary>Only the fields a caller is ALLOWED to change - not the difference between the stored row and the sent one, which carries columns the row already had and would name things that were not changed by this call.</summary>
    private static string? ChangedFieldsOf(OaxCheckedMappingColumn column)
    {
        // A new row has nothing stored to differ from.
        if (column.IsNew) return null;
        var names = new List<string>();
        if (column.SortChanged) names.Add("sort");
        if (column.AggregateChanged) names.Add("aggregate");
        // Example: a kept sort row whose direction changed reports 'sort', and a row with nothing
        // changed reports null.
        return names.Count > 0 ? string.Join(",", names) : null;
    }

    /// <summary>What the caller can rely on after a column mapping was set.</summary>
    private static string NextAfterColumnMappingSet(ColumnMappingCheck check, bool reordered, int losing,
                                                    bool followedUp, bool runOpen)
    {
        // Empty when no node lost results.
        var discarded = losing > 0 ? $"The results of {losing} node(s) were discarded and have to be recalculated. " : string.Empty;
        // Present only when the follow-up after the write did not run.
        var views = followedUp ? string.Empty : "The follow-up after the change did not run, so the views may still show the old state - say so rather than describing the tree from this answer. ";
        // Two wordings: with the run tool open, the caller may start the step when asked;
        // otherwise only the user can.
        var runState = runOpen
                           ? "The step has no results until it runs - this tool did not run it, and must not say it did. If the user wants it run, you can start it with oax_execute_node once they ask you to, or they run it themselves."
                           : "The step has no results until the USER runs it - this tool cannot, and must not say it did.";

        // An empty accepted set is split by RowsRemoved into rows that were there and are now
        // gone, and a parameter that was already empty.
        if (check.Accepted.Count == 0)
        {
            // Example: a mapping of 3 columns emptied gives 'all 3 column(s) removed'. An empty
            // mapping written empty again gives the already-empty sentence, which still says
            // results were discarded because the parameter was written.
            var emptied = check.RowsRemoved > 0
                              ? $"The parameter was left EMPTY - all {check.RowsRemoved} column(s) removed. That " +
                                $"is a state this parameter allows (its lower bound is 0) and the step still runs, " +
                                $"but it now works on none of the columns it worked on before, and steps below " +
                                $"that address those columns by name will fail when they run. "
                              : "The parameter was ALREADY empty, so the mapping itself is unchanged - the results " +
                                "were discarded all the same, because the parameter was written. That is a state " +
                                "this parameter allows (its lower bound is 0) and the step runs in it; it works " +
                                "on none of these columns. ";
            // The empty case skips every per-row sentence below.
            return emptied + discarded + views + runState;
        }

        // Additions are counted from the check, not from the rows sent without position.
        var added = check.RowsAdded > 0 ? $"{check.RowsAdded} column(s) were added. " : string.Empty;
        // Present whenever any stored row was dropped.
        var removed = check.RowsRemoved > 0
                          ? $"{check.RowsRemoved} column(s) were dropped, so this step no longer works on them - " +
                            "and no step below is told: their parameters still validate. One may fail when it runs; " +
                            "one may just as well run and quietly work on one column fewer, which is the worse of the " +
                            "two because the result looks finished. Tell the user which steps addressed the dropped " +
                            "columns. "
                          : string.Empty;
        var order = reordered ? "The rows now stand in a different order. " : string.Empty;
        // Kept rows are split into changed and unchanged; added rows count in neither.
        var retyped = check.Accepted.Count(column => !column.IsNew && column.Changed);
        var kept = check.Accepted.Count(column => !column.IsNew && !column.Changed);
        var values = retyped > 0 ? $"{retyped} column(s) stayed but were given a different value. " : string.Empty;
        var unchanged = kept > 0 ? $"{kept} column(s) were kept as they were. " : string.Empty;
        // Null means enough columns. A number adds the sentence that the step cannot run until
        // more are given.
        var thin = check.BelowMinColumns is { } needed
                       ? $"This set has fewer than the {needed} column(s) the parameter needs, so the step cannot " +
                         $"run and OAX will name this parameter when the user tries. That is allowed to be set - it " +
                         $"is not allowed to go unsaid. "
                       : string.Empty;
        var duplicates = check.DuplicateSelections.Count > 0
                             ? "Some columns appear twice, and in a plain selection that says nothing twice. "
                             : string.Empty;
        var foreign =
            check.ForeignSettings.Count > 0
                ? "Some of the kept rows carry a setting from another mode; it was left exactly as it is - this " +
                  "tool does not tidy up what it was not asked about. "
                : string.Empty;
        // The order of the joined text: additions, removals, value changes, unchanged rows, order,
        // shortfall, duplicates, foreign settings, losses, views, run state.
        return added + removed + values + unchanged + order + thin + duplicates + foreign + discarded + views + runState;
    }

    /// <summary>
    ///     Whether the result SCHEMA of the step changes: rows out of order, a dropped row, or a new name or type.
    /// </summary>
    private static bool SchemaChangedBy(ImportMappingCheck check)
    {
        // Any one of three reasons is enough. Example: rows kept in order with nothing renamed or
        // retyped, but one row dropped, still count as a schema change; a format change alone does
        // not.
        return !IsAscending(check.Accepted) || check.RowsRemoved > 0 ||
               check.Accepted.Exists(column => column.NameChanged || column.TypeChanged);
    }

    /// <summary>
    /// Compares neighbours only. Equal neighbours pass, and a list of 0 or 1 rows is ascending.
    /// </summary>
    private static bool IsAscending(IReadOnlyList<OaxCheckedImportColumn> columns)
    {
        for (var row = 1; row < columns.Count; row++)
            if (columns[row].Position < columns[row - 1].Position)
                return false;
        return true;
    }

    /// <summary>Only the fields a caller is ALLOWED to change - not the difference between the stored row and the sent one, which carries parts the row already had and would name things that were not changed by this call.</summary>
    private static string? ChangedFieldsOf(OaxCheckedImportColumn column)
    {
        // Names only the three fields a caller may change. Example: a row given a new name and a
        // new format reports 'importTargetName,importFormat'.
        var names = new List<string>();
        if (column.NameChanged) names.Add("importTargetName");
        if (column.TypeChanged) names.Add("importTargetType");
        if (column.FormatChanged) names.Add("importFormat");
        // Null when none of the three changed.
        return names.Count > 0 ? string.Join(",", names) : null;
    }

    /// <summary>What the caller can rely on after this, and what the app itself did not do.</summary>
    private static string NextAfterImportMappingSet(int losing, int removed, bool reordered,
                                                    bool schemaChanged, bool changedToText,
                                                    int? belowMinColumns, bool followedUp,
                                                    bool runOpen)
    {
        // Empty when nothing lost results.
        var discarded = losing > 0
                            ? $"The results of {losing} node(s) were discarded and have to be recalculated. "
                            : string.Empty;
        // Dropped rows are source columns the step no longer imports.
        var dropped = removed > 0
                          ? $"{removed} row(s) were dropped, so this step no longer imports those source columns " +
                            "at all - they are gone from its result. "
                          : string.Empty;
        // The reordering sentence states that the effect depends on how the app reads its mapping.
        var order = reordered
                        ? "The target columns now stand in a different order. Whether that matters depends on the " +
                          "app: one that reads its mapping by column name is unaffected, one that reads it by " +
                          "position is not, and nothing here can tell you which this is. "
                        : string.Empty;
        // Set whenever SchemaChangedBy is true, which covers reordering, dropping, and any rename
        // or retype.
        var broken = schemaChanged
                         ? "THE RESULT SCHEMA OF THIS STEP HAS CHANGED, and steps below address that schema by " +
                           "name and position. The application will not report it: no broken reference, no " +
                           "invalid parameter, the tick on those steps stays where it is. The error arrives " +
                           "when the user runs them. Say so, and say which names, types or positions changed " +
                           "- the rows above tell you which, and a type change is as consequential as a rename. "
                         : string.Empty;
        // Only for a row whose type was changed to Text in this call, not for one that already was
        // Text.
        var text = changedToText
                       ? "A row was changed to 'Text'. That conversion always succeeds, and it turns every " +
                         "numeric or date comparison below this step into a text comparison - a filter on " +
                         "'greater than 1000' now compares strings. "
                       : string.Empty;
        // Null means the parameter has enough columns.
        var thin = belowMinColumns is { } needed
                       ? $"This parameter needs at least {needed} column(s), so the step cannot run as " +
                         "it stands - say so to the user. "
                       : string.Empty;
        // Present only when the follow-up did not run.
        var views =
            followedUp
                ? string.Empty
                : "The views were not refreshed and the results below this node were not discarded, so what " +
                  "the user sees may still show the previous state. Ask them to check the step in " +
                  "openAnalyzerX before they rely on what is displayed. ";
        // Opens with the set-but-not-executed sentence for the current run offer, then the
        // conditional sentences, then the read-back request that mentions renumbered positions.
        return OaxRunOffer.SetNotExecuted(runOpen) + " " + discarded + dropped + order + broken + text + thin +
               views +
               "Read the mapping back with oax_get_project_node to see it as the application now holds it; the " +
               "positions have been renumbered.";
    }

    /// <summary>
    ///     Everything the question needs, checked before it is asked.
    /// </summary>
    private static OaxRenameVerdict CheckRename(OaxProjectAccess access, string nodeId, string newName)
    {
        // The question's check. The write resolves the node itself and calls CheckRenameOf
        // directly.
        return CheckRenameOf(access, OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId), newName);
    }

    /// <summary>Shared between the question and the write - and among them the node is NOT re-resolved: the write has to end up on the handler the comparison ran against, not on a near miss of it.</summary>
    private static OaxRenameVerdict CheckRenameOf(OaxProjectAccess access, BaseNodeHandler node, string newName)
    {
        // The project root is refused first, before the kind of node or the release level is
        // looked at.
        if (node is RootNodeHandler)
            throw new OaxArgumentException("This id names the project itself, and the project's name is not a " +
                                           "node's name. It is changed by saving the project under another " +
                                           "name, which is the user's to do. Name a step or a group instead.");
        // Steps are app nodes; the only other kind accepted is a group.
        var isStep = node is AppNodeHandler;
        // Any handler that is neither an app node nor a group is refused.
        if (!isStep && node is not GroupNodeHandler)
            throw new OaxArgumentException("This kind of node has no name of its own to change. Name a step or a " +
                                           "group - oax_get_project_tree reports 'app', 'switch' or 'group' for " +
                                           "those.");
        // BEFORE anything about the new name is judged: a step's name may only be overwritten where it may be read.
        if (isStep && (access.Levels & OaxReleaseLevel.NodeNames) != OaxReleaseLevel.NodeNames)
            throw new OaxUnavailableException("The user has not released the names they gave their nodes, so a " +
                                              "step's name cannot be changed from here - you would be " +
                                              "overwriting a text you have never seen.",
                                              "Ask them to switch on \"Knotenbezeichnungen\" under \"adjust release " +
                                              "levels\" in the AI release menu of openAnalyzerX, and say which step " +
                                              "you mean and what you would call it. Group names are not behind that " +
                                              "release and can be corrected without it.");

        // The tool description says cleaning collapses whitespace and removes invisible
        // characters; the result can also be a rejection.
        var cleaned = OaxNodeName.Clean(newName);
        // A rejected name is refused with the cleaner's own complaint.
        if (cleaned.Rejected) throw new OaxArgumentException("'newName': " + cleaned.Complaint);
        // Example: a name made only of invisible characters cleans to empty and is refused, so no
        // node is given a blank label here.
        if (string.IsNullOrEmpty(cleaned.Value))
            throw new OaxArgumentException("'newName': nothing is left of this name once the characters that " +
                                           "cannot be seen are removed. Send a name made of visible characters.");

        // The name currently shown for the node, read the same way the tree answer reads it.
        var currentName = OaxProjectTreeBuilder.DisplayNameOf(access, node);
        // Unchanged is an ordinal comparison. 'Sort' against a current 'sort' counts as a change,
        // goes to the question, and may end as nameNotInForce after the write.
        return new OaxRenameVerdict(OaxProjectTreeBuilder.ShortIdOf(access.Ids, node),
                                    OaxProjectTreeBuilder.NodeTypeOf(node),
                                    currentName, cleaned.Value, cleaned.Changed,
                                    string.Equals(cleaned.Value, currentName, StringComparison.Ordinal), isStep);
    }

    /// <summary>
    ///     Only after the question was approved, and the node is resolved AGAIN in the very call that writes.
    /// </summary>
    private static TelraDor.Contracts.OaxRenamedNodeContract ApplyRename(OaxProjectMutation mutation,
                                                                            string nodeId, string newName)
    {
        // The mutation's access for the write.
        var access = mutation.Access;
        // Resolved again. The check below then runs on exactly this handler, which is the one
        // written.
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
        // Checked AGAIN on the way out: the cleaning and the release level are run once more rather than trusted.
        var verdict = CheckRenameOf(access, node, newName);

        // The name of what is there NOW: the user may have renamed the node while the question stood.
        if (verdict.Unchanged) return UnchangedAnswer(verdict);

        // The cleaned text, never what arrived.
        node.DisplayName = verdict.Name;

        // Views are refreshed after the label is set; a false result only changes the Next text.
        var followedUp = mutation.AfterNodeRenamed(node);
        // Read back off the TREE, not taken from what was written: a node that carries its app's own name does not
        // show a change that differs only in upper and lower case.
        var displayed = OaxProjectTreeBuilder.DisplayNameOf(access, node);
        // Ordinal: the tree's spelling must match the cleaned name exactly for the rename to count
        // as applied.
        var appliedName = string.Equals(displayed, verdict.Name, StringComparison.Ordinal);
        return new TelraDor.Contracts.OaxRenamedNodeContract(verdict.NodeId, verdict.NodeType, displayed,
                                                                verdict.PreviousName, verdict.NameCleaned,
                                                                Applied: appliedName,
                                                                NotAppliedReason: appliedName ? null : "nameNotInForce",
                                                                Next: NextAfterRename(verdict, displayed,
                                                                    appliedName, followedUp));
    }

    /// <summary>
    ///     Nothing was written and nobody was asked: the node already carries the name.
    /// </summary>
    private static TelraDor.Contracts.OaxRenamedNodeContract UnchangedAnswer(OaxRenameVerdict verdict)
    {
        // The current name stands in both the displayed and the previous slot, since nothing was
        // written.
        return new TelraDor.Contracts.OaxRenamedNodeContract(verdict.NodeId, verdict.NodeType,
                                                                verdict.PreviousName, verdict.PreviousName,
                                                                verdict.NameCleaned, Applied: false,
                                                                NotAppliedReason: "nameUnchanged",
                                                                Next: NextAfterUnchanged(verdict.IsStep));
    }

    /// <summary>
    /// Hint for a rename that changed nothing.
    /// </summary>
    private static string NextAfterUnchanged(bool isStep)
    {
        // Steps and groups get different hints: a group's id may have gone stale, while a step's
        // id may name a look-alike built from the same app.
        var spoken = isStep ? " If you meant a different node, read the tree again: two steps built from the same " +
                              "app read alike until somebody names them apart."
            : " If you meant a different group, read the tree again: a group's id is derived from its place and " +
              "the nodes in it, so one you have carried along may no longer name the group you mean.";
        // Opens with the statement that nobody was asked.
        return "Nothing was changed and nobody was asked: the node already carries this name." + spoken;
    }

    /// <summary>
    ///     What the caller may rely on after a rename: a label changed and nothing else - or, where the tree still
    ///     reads otherwise, that it does not show the new name.
    /// </summary>
    private static string NextAfterRename(OaxRenameVerdict verdict, string now, bool inForce, bool followedUp)
    {
        // 'step' or 'group', for the wording.
        var kind = verdict.IsStep ? "step" : "group";
        // Not in force: the text says what the tree shows and returns without the cleaning or
        // views sentences.
        if (!inForce)
            return $"The name was written, and the tree still reads '{now}' - so the {kind} does NOT show what you " +
                   "asked for. That happens when the only difference " +
                   "is upper and lower case on a node that carries its app's own name: the application keeps the app's " +
                   "spelling. Tell the user what they will see, and give the node a name that differs by more than its " +
                   "case if the spelling was the point.";
        // Present only when cleaning altered the text.
        var cleaned = verdict.NameCleaned
                          ? " Your text had to be cleaned on the way in - whitespace collapsed, or characters removed " +
                            "that cannot be seen - so speak about the node by 'displayName' from this answer, not by " +
                            "what you sent."
                          : string.Empty;
        // Present only when the follow-up did not run; the name is written either way.
        var views = followedUp
                        ? string.Empty
                        : " Their views could not be refreshed afterwards, so the tree row or the parameter list may " +
                          "still show the old name until they click elsewhere - say so, the name itself is written.";
        // Closes by noting that the names of the steps below were left alone.
        return "Renamed, and that is the whole of it: no result was discarded, nothing has to be run " +
               "again, and every id stays valid - this " + kind + "'s own included." + cleaned + views +
               " The steps below keep their own names, so if one of them was named after what this one used to be, " +
               "it is now the odd one out. Say so if you see it; do not rename it unasked.";
    }

    /// <summary>
    ///     Everything that can be refused without changing the project, before the user is asked; the verdict carries
    ///     the numbers and names the question shows and the fingerprint the write compares against.
    /// </summary>
    private static ProjectEditToolProvider.OaxColumnMappingVerdict CheckColumnMapping(OaxProjectAccess access,
                                                                                      string nodeId,
                                                                                      string parameter,
                                                                                      IReadOnlyList<OaxToolArguments> columns,
                                                                                      string? sourceNodeId,
                                                                                      string? sourceResultName,
                                                                                      bool replaceMapping)
    {
        // Step nodes only.
        var node = ResolveAppNode(access, nodeId);
        var check = new ColumnMappingCheck();
        // The same call the write pass makes, with the same arguments.
        check.Run(access, node, parameter, columns, sourceNodeId, sourceResultName, replaceMapping);
        // A complaint refuses the whole column set before the question.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "columns were set");

        // Changed rows exclude added rows.
        var changed = check.Accepted.Count(column => !column.IsNew && column.Changed);
        // Reordered is read off the accepted set. The display names fall back without throwing,
        // and the mode is given in the caller's spelling.
        return new ProjectEditToolProvider.OaxColumnMappingVerdict(check.RowsAdded, check.RowsRemoved, changed,
                                      !AddressesAscend(check.Accepted),
                                      OaxProjectTreeBuilder.CountNodesLosingResults(node),
                                      check.ExistingFingerprint,
                                      ParameterDisplayNameOf(check.Signature, parameter), NodeDisplayNameOf(node),
                                      ModeWord(check.Mode), check.Replacing);
    }

    /// <summary>
    ///     Everything that can be refused WITHOUT changing anything, before the user is asked - so what the user
    ///     approves is a mapping that will be written, and the count they see is already final.
    /// </summary>
    private static ProjectEditToolProvider.OaxImportMappingVerdict CheckImportMapping(OaxProjectAccess access,
                                                                                      string nodeId,
                                                                                      string parameter,
                                                                                      IReadOnlyList<OaxToolArguments> columns)
    {
        // Step nodes only.
        var node = ResolveAppNode(access, nodeId);
        var check = new ImportMappingCheck();
        // Runs without source arguments, because this tool never creates or replaces a mapping.
        check.Run(access, node, parameter, columns);
        // A complaint refuses every row of the call.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "rows were changed");

        // Columns is the size of the accepted set and ColumnsChanged the number of rows with any
        // change. The schema flag comes from SchemaChangedBy.
        return new ProjectEditToolProvider.OaxImportMappingVerdict(check.Accepted.Count,
                                      check.Accepted.Count(column => column.Changed),
                                      check.RowsRemoved, SchemaChangedBy(check),
                                      OaxProjectTreeBuilder.CountNodesLosingResults(node),
                                      check.ExistingFingerprint);
    }

    /// <summary>
    ///     Only after the question was approved. The node is resolved again in the very transaction that writes - the one
    ///     the question highlighted is not assumed to be the one the handlers name - and the set is checked a second
    ///     time there, since a project that changed while the question stood has to be answered with an error rather
    ///     than written.
    /// </summary>
    private static TelraDor.Contracts.OaxImportMappingSetContract ApplyImportMapping(OaxProjectMutation mutation,
                                                                                        string nodeId,
                                                                                        string parameter,
                                                                                        IReadOnlyList<OaxToolArguments> columns,
                                                                                        string fingerprintWhenAsked,
                                                                                        bool runServed)
    {
        // The mutation's access for the second pass.
        var access = mutation.Access;
        // Resolved again in this transaction.
        var node = ResolveAppNode(access, nodeId);
        var check = new ImportMappingCheck();
        // Checked again against the mapping as it is now.
        check.Run(access, node, parameter, columns);
        // A complaint raised only now refuses the call with the same wording.
        if (check.Complaints.Count > 0) throw Refusal(check.Complaints, check.SuppressedComplaints, "rows were changed");

        // Ordinal comparison with the fingerprint from question time; any difference refuses the
        // whole call before a row is written.
        if (!string.Equals(fingerprintWhenAsked, check.ExistingFingerprint, StringComparison.Ordinal))
            throw new OaxArgumentException("The import mapping changed while the user was being asked, so the positions in " +
                                           "this call no longer address the rows they did. Nothing was changed. Read the " +
                                           "mapping again with oax_get_project_node and send the set against that reading.");

        // Counted before the write.
        var losing = OaxProjectTreeBuilder.CountNodesLosingResults(node);
        // No mapping is created on this path; the accepted rows are written into the stored
        // mapping, and the count written is returned.
        var written = ImportMappingApply.Apply(check.Mapping!, check.Accepted);
        // After the writes, before the answer: so the client is told about the node as it is now, and so the discard
        // counts what is actually gone.
        var followedUp = mutation.AfterParametersChanged(node);
        // Losses are reported only when the follow-up ran.
        return Answer(access, node, parameter, check, written, followedUp ? losing : 0, followedUp,
                      OaxRunOffer.IsOpen(runServed, access));
    }

    /// <summary>One row per column of the list that was sent.</summary>
    private static TelraDor.Contracts.OaxImportMappingSetContract Answer(OaxProjectAccess access,
                                                                            AppNodeHandler node,
                                                                            string parameter,
                                                                            ImportMappingCheck check,
                                                                            int written,
                                                                            int losing,
                                                                            bool followedUp,
                                                                            bool runOpen)
    {
        // One answer row per accepted column.
        var rows = new List<TelraDor.Contracts.OaxImportMappingRowContract>();
        // Row numbers count from 0 in the sent order, which is the order the target columns now
        // stand in.
        var position = 0;
        foreach (var column in check.Accepted)
            rows.Add(new TelraDor.Contracts.OaxImportMappingRowContract(position++, column.Column, column.TargetName,
                                                                           column.TargetType.ToString(),
                                                                           column.DataFormat ?? string.Empty,
                                                                           ChangedFieldsOf(column),
                                                                           column.NameChanged ? column.PreviousName : null,
                                                                           column.FormatWithoutEffect,
                                                                           column.FormatFromCulture));

        // Rows with any change.
        var changed = check.Accepted.Count(column => column.Changed);
        // Reordered when any neighbouring pair descends.
        var reordered = !IsAscending(check.Accepted);
        var schemaChanged = SchemaChangedBy(check);
        // True only for a row whose type changed in this call and is now Text.
        var changedToText = check.Accepted.Exists(column => column.TypeChanged &&
                                                            column.TargetType ==
                                                            ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.DataType.Text);
        // The fixed NotCheckedSentence goes into every import answer.
        return new TelraDor.Contracts.OaxImportMappingSetContract(access.Ids.ShortenNode(node.LocalID), parameter,
                                                                     written,
                                                                     new TelraDor.Contracts.OaxRows<TelraDor.Contracts.OaxImportMappingRowContract>(rows),
                                                                     check.RowsRemoved, changed, reordered, losing,
                                                                     check.BelowMinColumns, schemaChanged, changedToText,
                                                                     Applied: true,
                                                                     NotChecked: NotCheckedSentence,
                                                                     Next: NextAfterImportMappingSet(losing,
                                                                                  check.RowsRemoved, reordered,
                                                                                  schemaChanged, changedToText,
                                                                                  check.BelowMinColumns,
                                                                                  followedUp, runOpen));
    }

    /// <summary>
    /// The column mapping handler: pair check on the source fields, read-only check and verdict,
    /// question, then a write that checks again and compares the mapping's fingerprint.
    /// </summary>
    private async Task<object> SetColumnMappingAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Node id, resolved to a step in the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The column mapping parameter by name; its mode decides which row fields apply.
        var parameter = args.GetString("parameter", MaxIdLength, true)!;
        // Up to ColumnMappingCheck.MaxColumns rows of ColumnFields, read here as optional.
        var columns = args.GetObjectList("columns", ColumnMappingCheck.MaxColumns, ColumnMappingCheck.ColumnFields, false);
        // Optional source step, paired with 'fromResult'.
        var sourceNodeId = args.GetString("fromNode", MaxIdLength, false);
        var sourceResultName = args.GetString("fromResult", MaxIdLength, false);
        // Both or neither, compared on IsNullOrWhiteSpace. Example: 'fromResult' alone is refused
        // here, before the project is read.
        if (string.IsNullOrWhiteSpace(sourceNodeId) != string.IsNullOrWhiteSpace(sourceResultName))
            throw new OaxArgumentException("'fromNode' and 'fromResult' go together: the first names the step " +
                                           "the columns come from, the second which of its results. Send both to " +
                                           "create a mapping this parameter does not have yet or to replace one it " +
                                           "has, or neither to set the columns of one it already has.");

        // Plain flag; the check decides whether it fits the mapping that is there.
        var replaceMapping = args.GetBool("replaceMapping");

        // Checked and translated BEFORE the question: a call that cannot be carried out does not put one on the screen,
        // and what the user decides from already names which columns are being set, where and how.
        var verdict = await _context.BuildFromProjectAsync(access =>
                          CheckColumnMapping(access, nodeId, parameter, columns, sourceNodeId, sourceResultName,
                                             replaceMapping), ct).ConfigureAwait(false);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // Positional subject. The node label, loss count, added, removed, reordered, value
            // changes, parameter label, mode and replace flag fill their slots, and the other
            // slots stay empty.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.SetColumnMapping,
                                                              verdict.NodeDisplayName, 0, verdict.NodesLosingResults,
                                                              null, 0, 0, null, 0, null, null, 0, 0, 0, 0, false,
                                                              verdict.ColumnsAdded, verdict.ColumnsRemoved,
                                                              verdict.Reordered, verdict.ValuesChanged,
                                                              verdict.ParameterDisplayName,
                                                              verdict.Mode, verdict.Replacing),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null).ConfigureAwait(false);
        }

        // Released line: nothing was written.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined mapping change is reported as the user's decision.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this change to the column mapping. Nothing " +
                                              "was changed in the project.",
                                              "Respect the decision: report it and do not repeat the same " +
                                              "request.");
        // Any other state sends the caller back to the user and the parameter dialog.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this change, so nothing was " +
                                              "changed. The client may not be able to show such a dialog, or " +
                                              "no answer arrived in time.",
                                              "Tell the user which columns you wanted to set on which step, and let " +
                                              "them do it in the parameter dialog of that step.");

        // Checked again inside, against the project as it is NOW: the question took time, and a project that proves
        // it cannot take the call is answered with an error rather than written.
        return await _context.MutateProjectAsync(mutation =>
                         ApplyColumnMapping(mutation, nodeId, parameter, columns,
                                            verdict.ExistingFingerprint, sourceNodeId, sourceResultName,
                                            replaceMapping, OaxRunOffer.IsServed(_context)), ct)
                             .ConfigureAwait(false);
    }


    /// <summary>
    /// The import mapping handler: read-only check and verdict, question, then a write that checks
    /// again and compares the mapping's fingerprint before writing.
    /// </summary>
    private async Task<object> SetImportMappingAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Node id, resolved to a step in the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The import mapping parameter by name.
        var parameter = args.GetString("parameter", MaxIdLength, true)!;
        // Up to ImportMappingCheck.MaxColumns rows of ColumnFields, read here as optional.
        var columns = args.GetObjectList("columns", ImportMappingCheck.MaxColumns, ImportMappingCheck.ColumnFields, false);

        // Checked and translated BEFORE the question: a call that cannot be written does not put one on the screen, and
        // what the user decides from already names the step, the columns and the formats that will be saved.
        var verdict = await _context.BuildFromProjectAsync(access =>
                          CheckImportMapping(access, nodeId, parameter, columns), ct).ConfigureAwait(false);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // Positional subject. The loss count, column count, changed and removed counts and the
            // schema flag fill their slots, and the rest stay empty.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.SetImportMapping, null, 0,
                                                              verdict.NodesLosingResults, null, 0, 0, null, 0, null,
                                                              null, 0, verdict.Columns, verdict.ColumnsChanged,
                                                              verdict.ColumnsRemoved, verdict.SchemaChanged),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null).ConfigureAwait(false);
        }

        // Released line: nothing was written.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined import change is reported as a decision.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this change to the import mapping. Nothing " +
                                              "was changed in the project.",
                                              "Respect the decision: report it and do not repeat the same " +
                                              "request.");
        // Any other state sends the caller back to the user and the column configuration.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this change, so nothing was " +
                                              "changed. The client may not be able to show such a dialog, or " +
                                              "no answer arrived in time.",
                                              "Tell the user which columns you wanted to change on which step, and let " +
                                              "them do it in the column configuration of that step.");

        // Checked again inside, against the project as it is NOW: the question took time, and a project that proves
        // it cannot take the call - changed, removed or no longer an import mapping in the meantime - is answered
        // with an error rather than written.
        return await _context.MutateProjectAsync(mutation =>
                         ApplyImportMapping(mutation, nodeId, parameter, columns,
                                            verdict.ExistingFingerprint!, OaxRunOffer.IsServed(_context)), ct)
                             .ConfigureAwait(false);
    }

    /// <summary>
    /// The rename handler. Unlike the others, it can end before the question when the name is
    /// already the node's own.
    /// </summary>
    private async Task<object> RenameNodeAsync(OaxToolArguments args, CancellationToken ct)
    {
        // Node id; the check accepts steps and groups.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // Bounded by MaxIncomingNameLength on the raw text; the label that is written is the
        // cleaned one.
        var newName = args.GetString("newName", MaxIncomingNameLength, true)!;

        // Cleaned and looked at BEFORE the question: a call that could not be written does not put one on the user's
        // screen, and what they decide from already names the new text as it will be written. A name the node already
        // carries is settled here too - nobody is asked.
        var verdict = await _context.BuildFromProjectAsync(access => CheckRename(access, nodeId, newName), ct)
                                    .ConfigureAwait(false);
        // A name the node already carries returns here: no question and no write.
        if (verdict.Unchanged) return UnchangedAnswer(verdict);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The question shows the cleaned name.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.RenameNode, NewName: verdict.Name),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct, null).ConfigureAwait(false);
        }

        // Released line: the name was not written.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined rename is a decision, and nothing else was part of the call.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this rename. The node still carries the name it had.",
                                              "Respect the decision: report it and do not repeat the same request. " +
                                              "Nothing else about their project was touched - there was nothing else in this call.");
        // Any other state leaves the name as it was.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this rename, so the name was not " +
                                              "changed. The client may not be able to show such a dialog, or no " +
                                              "answer arrived in time.",
                                              "Tell the user which node you mean and what you would call it, and let " +
                                              "them rename it themselves - it is one click in their tree.");

        // The raw name goes to the write, which cleans it again rather than reusing the verdict.
        return await _context.MutateProjectAsync(mutation => ApplyRename(mutation, nodeId, newName), ct)
                             .ConfigureAwait(false);
    }

    /// <summary>
    /// The move handler: check with counts, a question naming both the node and the destination,
    /// then a write that runs the check again.
    /// </summary>
    private async Task<object> MoveNodeAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The node to move; the root is refused in the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The destination, read together with the position word.
        var targetId = args.GetString("targetId", MaxIdLength, true)!;
        // The raw word, parsed and refused in the check when it is not one of the three.
        var position = args.GetString("position", MaxPositionLength, true)!;

        // Sorted out BEFORE the question: a move that cannot be carried out - a node inside its own branch, the
        // project as the subject, a sibling position against the project root - does not put one on the screen, and
        // the subtree size in it is read once so the question and the answer cannot disagree.
        var verdict = await _context.BuildFromProjectAsync(access =>
                          CheckMove(access, nodeId, targetId, position), ct).ConfigureAwait(false);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The question gets the position word, the subnode flag, and whether any moved node
            // holds results. The two delegates resolve the moved node and the destination at the
            // moment of asking.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.MoveNode,
                                                              NodePosition: verdict.Position,
                                                              SubnodesIncluded: verdict.SubnodesIncluded,
                                                              MoveDiscardsResults: verdict.ResultsDiscardedNodeCount > 0),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct,
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId))
                                     .ConfigureAwait(false);
        }

        // Released line: nothing moved.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined move leaves the node and its results where they were.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this move. The node is where it was, with its results.",
                                              "Respect the decision: report it and do not repeat the same request. " +
                                              "Nothing else about their project was touched - there was nothing else in this call.");
        // Any other state leaves the tree as it was and points to dragging by hand.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this move, so nothing was moved. The " +
                                              "client may not be able to show such a dialog, or no answer arrived in time.",
                                              "Tell the user which node you mean and where it should go, and let them " +
                                              "drag it themselves - that is what this tool does on their behalf.");

        // The write runs the move check again inside the mutation.
        return await _context
                    .MutateProjectAsync(mutation => ApplyMove(mutation, nodeId, targetId, position), ct)
                    .ConfigureAwait(false);
    }

    /// <summary>
    ///     Everything the question and the write both need, computed from one walk: how many nodes travel and how many
    ///     of them would lose results.
    /// </summary>
    private static OaxMoveVerdict CheckMove(OaxProjectAccess access, string nodeId, string targetId, string position)
    {
        // The position word is parsed first, so a wrong word is refused before any node is
        // resolved.
        var placement = ParseMovePosition(position);
        // The node to move, resolved before the tests, which compare handlers.
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
        // The destination, resolved the same way.
        var target = OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId);
        // The root cannot move.
        if (node is RootNodeHandler)
            throw new OaxArgumentException("This id names the project itself, and the project cannot be moved - it " +
                                           "is what everything else hangs in. Name a step or a group instead.");
        // Reference comparison of handlers: the same node named as both subject and destination.
        if (node == target)
            throw new OaxArgumentException("A node cannot be moved to itself. Name the node it should end up in or " +
                                           "next to.");
        // IsChildOf on the target: a destination below the moved node would put the branch under
        // itself.
        if (target.IsChildOf(node))
            throw new OaxArgumentException("The destination sits inside the branch that would move, so the node would " +
                                           "end up under itself. Pick a destination outside it - dragging refuses " +
                                           "this too.");
        // Only 'inside' is allowed against the project root.
        if (placement != NodeMovePosition.Inside && target is RootNodeHandler)
            throw new OaxArgumentException("'before' and 'after' need a destination that has siblings, and the project " +
                                           "has none - there is no level above it. Use 'inside' to put the node at " +
                                           "the top level, or name one of the nodes there.");

        // The counts come from one walk each: all nodes of the branch, and those among them that
        // hold results.
        return new OaxMoveVerdict(OaxProjectTreeBuilder.ShortIdOf(access.Ids, node),
                                  OaxProjectTreeBuilder.NodeTypeOf(node),
                                  OaxProjectTreeBuilder.DisplayNameOf(access, node),
                                  OaxProjectTreeBuilder.ShortIdOf(access.Ids, target),
                                  OaxProjectTreeBuilder.DisplayNameOf(access, target), position,
                                  CountNodesIn(node), CountNodesWithResults(node));
    }

    /// <summary>Only after the question was approved, and the two ids are resolved AGAIN in the write's own walk - the project may have changed in the minute someone took to answer.</summary>
    private static TelraDor.Contracts.OaxMovedNodeContract ApplyMove(OaxProjectMutation mutation,
                                                                        string nodeId, string targetId, string position)
    {
        // The mutation's access for the write.
        var access = mutation.Access;
        // The check runs first and throws on anything that became invalid during the wait.
        var verdict = CheckMove(access, nodeId, targetId, position);
        // Resolved again for the request itself; the verdict keeps no handlers.
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
        var target = OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId);
        // The whole branch moves with the node.
        mutation.MoveNode(new OaxMoveNodeRequest(node, target, ParseMovePosition(position)));

        // Display names and the child index are read after the move, while the counts come from
        // the verdict taken before it.
        return new TelraDor.Contracts.OaxMovedNodeContract(verdict.NodeId, verdict.NodeType,
                                                              OaxProjectTreeBuilder.DisplayNameOf(access, node),
                                                              verdict.DestinationId,
                                                              OaxProjectTreeBuilder.DisplayNameOf(access, target),
                                                              verdict.Position, node.GetChildIndex(),
                                                              verdict.MovedNodeCount, verdict.ResultsDiscardedNodeCount,
                                                              Applied: true, Next: NextAfterMove(verdict));
    }

    /// <summary>
    /// Guidance after a move, built from the verdict's counts and node type.
    /// </summary>
    private static string NextAfterMove(OaxMoveVerdict verdict)
    {
        // A nonzero count names how many moved nodes lost results; zero gets its own sentence.
        var discarded = verdict.ResultsDiscardedNodeCount > 0
                            ? $"{verdict.ResultsDiscardedNodeCount} of the moved nodes had results and no longer " +
                              "do; they have to be run again before anything below them can be read. "
                            : "Nothing in the branch had results, so nothing was lost. ";
        // String comparison with the type word from NodeTypeOf: a group keeps its references, any
        // other node has them offered to the new parent.
        var references = verdict.NodeType == "group"
                             ? "A group moves with its references untouched: the steps inside it still read what " +
                               "they read before, which keeps the branch intact. "
                             : "The references it carried were offered the new parent's tables: what fitted was " +
                               "re-pointed, the rest was left as it was, and this tool cannot tell which happened " +
                               "to which. ";
        // Closes with the advice to read the branch again and check where reference targets sit.
        return discarded + references +
               "Read the branch again with oax_get_project_tree before you describe what any of it reads now, " +
               "and mind WHERE its targets sit: a step may only read results of nodes above it, and nothing in " +
               "these answers checks that - 'resolvable' asks whether the target exists, not whether it comes " +
               "first. Where a reference is wrong or points downwards, oax_set_parameters and " +
               "oax_set_column_mapping correct it.";
    }

    /// <summary>
    /// The copy handler: check, question naming both nodes, write that checks again and returns the
    /// new node's id.
    /// </summary>
    private async Task<object> CopyNodeAsync(OaxToolArguments args, CancellationToken ct)
    {
        // The node to copy; the root is refused in the check.
        var nodeId = args.GetString("nodeId", MaxIdLength, true)!;
        // The destination, read with the position word.
        var targetId = args.GetString("targetId", MaxIdLength, true)!;
        // Raw word, parsed in the check.
        var position = args.GetString("position", MaxPositionLength, true)!;
        // Defaults to true when absent, as the description promises.
        var includeSubtree = args.GetBool("includeSubtree", true);

        // The move's refusals that concern SIBLING positions are the copy's too; what it can never hit is a
        // destination inside the copied branch, because the copy is a new node and nothing there is moved away.
        var verdict = await _context.BuildFromProjectAsync(access =>
                          CheckCopy(access, nodeId, targetId, position, includeSubtree), ct).ConfigureAwait(false);

        // Declared outside the using block so the answer survives the timeout pause.
        OaxApprovalState approved;
        using (args.PauseTimeout?.Invoke())
        {
            // The question gets the position word and the subnode flag. No discard flag is passed,
            // since nothing loses results.
            approved = await _context.AskForApprovalAsync(args.SessionId,
                                                          new OaxApprovalSubject(OaxApprovalKind.CopyNode,
                                                              NodePosition: verdict.Position,
                                                              SubnodesIncluded: verdict.SubnodesIncluded),
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId),
                                                          ct,
                                                          access => OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId))
                                     .ConfigureAwait(false);
        }

        // Released line: nothing was copied.
        if (approved == OaxApprovalState.LineReleased) throw LineReleasedWhileAsking();
        // A declined copy leaves the project unchanged.
        if (approved == OaxApprovalState.Refused)
            throw new OaxUnavailableException("The user declined this copy. Their project is unchanged - a copy adds " +
                                              "something, so declining it leaves nothing behind either.",
                                              "Respect the decision: report it and do not repeat the same request.");
        // Any other state points the caller to copy and paste by hand.
        if (approved != OaxApprovalState.Approved)
            throw new OaxUnavailableException("Nobody could be asked to approve this copy, so nothing was copied. The " +
                                              "client may not be able to show such a dialog, or no answer arrived in time.",
                                              "Tell the user which node you mean and where the copy should go, and let " +
                                              "them copy and paste it themselves - both are in the context menu of their tree.");

        // The write runs the copy check again inside the mutation.
        return await _context
                    .MutateProjectAsync(mutation => ApplyCopy(mutation, nodeId, targetId, position, includeSubtree),
                                        ct).ConfigureAwait(false);
    }

    private static OaxCopyVerdict CheckCopy(OaxProjectAccess access, string nodeId, string targetId, string position,
                                            bool includeSubtree)
    {
        // Parsed first, before any node is resolved.
        var placement = ParseMovePosition(position);
        // The node to copy.
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
        // The destination.
        var target = OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId);
        // The root cannot be copied.
        if (node is RootNodeHandler)
            throw new OaxArgumentException("This id names the project itself, and the project cannot be copied - it " +
                                           "is what everything else hangs in. Name a step or a group instead.");
        // Only 'inside' is allowed against the project root. Unlike the move, no test for self or
        // descendant follows.
        if (placement != NodeMovePosition.Inside && target is RootNodeHandler)
            throw new OaxArgumentException("'before' and 'after' need a destination that has siblings, and the project " +
                                           "has none - there is no level above it. Use 'inside' to put the copy at " +
                                           "the top level, or name one of the nodes there.");

        // The count is 1 without the subtree. The last argument says whether the node has anything
        // below it at all. Example: a node with 3 children copied alone gives 1 and true.
        return new OaxCopyVerdict(OaxProjectTreeBuilder.ShortIdOf(access.Ids, node),
                                  OaxProjectTreeBuilder.NodeTypeOf(node),
                                  OaxProjectTreeBuilder.DisplayNameOf(access, node),
                                  OaxProjectTreeBuilder.ShortIdOf(access.Ids, target),
                                  OaxProjectTreeBuilder.DisplayNameOf(access, target), position,
                                  includeSubtree ? CountNodesIn(node) : 1, includeSubtree,
                                  CountNodesIn(node) > 1);
    }

    /// <summary>Same re-read as the move: nothing is assumed from the question, so a project that changed in the wait is answered with an error instead of a copy of something else.</summary>
    private static TelraDor.Contracts.OaxCopiedNodeContract ApplyCopy(OaxProjectMutation mutation,
                                                                         string nodeId, string targetId, string position,
                                                                         bool includeSubtree)
    {
        // The mutation's access for the write.
        var access = mutation.Access;
        // The check runs again and throws on anything that became invalid during the wait.
        var verdict = CheckCopy(access, nodeId, targetId, position, includeSubtree);
        // Resolved again for the request.
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
        // Destination resolved again.
        var target = OaxProjectTreeBuilder.ResolveNodeHandler(access, targetId);
        // The returned handler is the new node, and every value the answer reports about the copy
        // is read from it.
        var copy = mutation.CopyNode(new OaxCopyNodeRequest(node, target, ParseMovePosition(position), includeSubtree));

        // The node count is taken from the copy as it now stands, not from the verdict.
        return new TelraDor.Contracts.OaxCopiedNodeContract(verdict.SourceNodeId,
                                                               OaxProjectTreeBuilder.ShortIdOf(access.Ids, copy),
                                                               OaxProjectTreeBuilder.NodeTypeOf(copy),
                                                               OaxProjectTreeBuilder.DisplayNameOf(access, copy),
                                                               verdict.DestinationId,
                                                               OaxProjectTreeBuilder.DisplayNameOf(access, target),
                                                               verdict.Position, copy.GetChildIndex(),
                                                               CountNodesIn(copy), includeSubtree, true,
                                                               Next: NextAfterCopy(verdict));
    }

    /// <summary>
    /// Guidance after a copy, built from the verdict's subtree flag and node type.
    /// </summary>
    private static string NextAfterCopy(OaxCopyVerdict verdict)
    {
        // Says whether children came along.
        var subtree = verdict.IncludeSubtree
                          ? "Everything below it came along. "
                          : "Only the node itself was copied; the original keeps its children. ";
        // String comparison with the type word from NodeTypeOf, choosing between the group and the
        // step wording about references.
        var references = verdict.NodeType == "group"
                             ? "Inside the copy the links were re-pointed at its own nodes, so it is wired like " +
                               "the original; links to nodes OUTSIDE it still point at the original targets. "
                             : "Its references were offered the new parent's tables: what fitted was re-pointed, " +
                               "the rest was left pointing where the original pointed, and this tool cannot tell " +
                               "which happened to which. ";
        // Opens by telling the caller to use the copy's new id, and closes with the advice about
        // where reference targets sit.
        return "The copy is a NEW node with its own id - use the 'nodeId' from this answer for anything you do " +
               "with it, never the one you sent. " +
               subtree +
               "It arrived without results, so it has to be run by the user before anything can be read from it. " +
               references +
               "Read the copy with oax_get_project_tree before you describe what it reads, and mind WHERE its " +
               "targets sit: a copy placed earlier in the tree than what it reads points at something computed " +
               "after it, and nothing here reports that - 'resolvable' asks whether the target exists, not " +
               "whether it comes first.";
    }

    /// <summary>Nodes in the whole branch, the node itself included.</summary>
    private static int CountNodesIn(BaseNodeHandler node)
    {
        // Example: a node with two children, one of which has a child, gives 4.
        return WalkBranch(node).Count;
    }

    /// <summary>Nodes of the branch that hold results.</summary>
    private static int CountNodesWithResults(BaseNodeHandler node)
    {
        // Only app nodes whose results list is not empty count; groups never do.
        return WalkBranch(node).Count(n => n is AppNodeHandler app &&
                                           OaxProjectTreeBuilder.SafeResults(app.App).Count > 0);
    }

    /// <summary>Every node below <paramref name="start" />, the start included, each once - a null child stops nothing.</summary>
    private static List<BaseNodeHandler> WalkBranch(BaseNodeHandler? start)
    {
        // The list that is returned, in visiting order.
        var found = new List<BaseNodeHandler>();
        // A null start gives an empty list, so the counts above are 0.
        if (start == null) return found;
        // Each handler is taken once, even if it turns up under two parents.
        var seen = new HashSet<BaseNodeHandler>();
        // An explicit stack, so deep branches need no recursion.
        var pending = new Stack<BaseNodeHandler>();
        pending.Push(start);
        while (pending.Count > 0)
        {
            // Children are pushed in order and popped in reverse, so the list is not in tree
            // order; callers only count it.
            var current = pending.Pop();
            // Null children and handlers already seen are skipped without ending the walk.
            if (current == null || !seen.Add(current)) continue;
            found.Add(current);
            // A null Children collection counts as none.
            foreach (var child in current.Children ?? Enumerable.Empty<BaseNodeHandler>())
                pending.Push(child);
        }

        // The start itself is the first entry.
        return found;
    }

    /// <summary>The tool's position words, mapped to the tree's move positions.</summary>
    private static NodeMovePosition ParseMovePosition(string position)
    {
        // Exact, case-sensitive match: 'Inside' or ' after' is refused with the three words
        // spelled out.
        return position switch
               {
                   "inside" => NodeMovePosition.Inside,
                   "before" => NodeMovePosition.Before,
                   "after" => NodeMovePosition.After,
                   _ => throw new OaxArgumentException("'position' must be 'inside', 'before' or 'after'. Inside " +
                                                       "makes the node a child of the destination, at the " +
                                                       "end of its children; the other two make it a sibling " +
                                                       "in front of or behind it.")
               };
    }
}
