/*
 * Offers one tool that, once the user agrees, opens the path to a project-tree node, scrolls it
 * into view and selects it. GetTools yields the definition, and its handler ShowNodeAsync does
 * three things in order. It resolves the requested id against the project. It asks the user
 * through the context's approval call. Only on an approved answer does it run Apply inside a
 * project mutation. Apply resolves the id a second time against the mutation's access, has the
 * mutation show the node, and reports what actually happened in a contract, with guidance from
 * Next. Every outcome other than approval ends in an OaxUnavailableException, so the view is only
 * touched after a yes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using ApplicationLogic.Tree;
using TelraDor.Contracts;

namespace TelraDor.Providers
{
    /// <summary>
    /// Things the server tells the user where to look - not ones it does.
    ///
    /// <c>oax_show_node</c> is the small, opt-in exception, and it has to ask every
    /// time: a tool that can move the view on a guess is one the user learns to fear
    /// before learning what it is for.
    /// </summary>
    public sealed class ProjectViewToolProvider : IOaxSubToolProvider
    {
        /// <summary>
        /// Upper bound for the node id. It goes into the input schema as maxLength and is passed to
        /// GetString when the argument is read, so the advertised limit and the enforced one are
        /// the same number.
        /// </summary>
        private const int MaxIdLength = 200;

        /// <summary>
        /// Host context for every call: it builds from the project, asks for approval and runs the
        /// mutation.
        /// </summary>
        private readonly IOaxMcpContext _context;

        public ProjectViewToolProvider(IOaxMcpContext context)
        {
            // A missing context fails here, at construction, rather than on the first tool call.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public OaxDataClass DataClass => OaxDataClass.ProjectStructure;

        public IEnumerable<OaxToolDefinition> GetTools()
        {
            // GetTools is an iterator, so each enumeration builds this definition afresh and
            // parses its schema again. The answer fields promised in the description come straight
            // from the mutation outcome in Apply.
            yield return new OaxToolDefinition
            {
                Name = "oax_show_node",
                Title = "Point the user at one node in their project tree",
                Description =
                    "ONLY WHEN ASKED, or after you offered it and they said yes: this reaches into " +
                    "the window in front of the user. It opens the path down to one node in their " +
                    "project tree, scrolls to it and selects it, so that they are looking at what you " +
                    "are talking about. Saying what you could do is welcome; doing it unasked is not." +
                    "\n\n" +
                    "Two occasions it is for. A node you want to name is one they cannot see - " +
                    "'hiddenByCollapsedParent' in a tree answer says so, and then a name alone sends " +
                    "them looking. And you want their eyes on something: a result that has just come " +
                    "out, a step you are unsure about, a check you are asking them for. The second " +
                    "occasion holds for a node that is perfectly visible - this is not only a way to " +
                    "undo a collapsed branch." +
                    "\n\n" +
                    "The user is asked and can say no - or agreed beforehand, as one step of a package " +
                    "in the auto-approve mode they switch on themselves. Nothing is marked in their " +
                    "tree while they decide, and the question names the node itself, so it is the one " +
                    "question of this connection they can answer without reading the chat. If they " +
                    "decline, that is an answer: report it and do not ask for the same node again." +
                    "\n\n" +
                    "SAY WHY YOU WANT THEM TO LOOK BEFORE you call. The question is a single short line " +
                    "and holds the node's name and what is about to happen to the view, nothing else - " +
                    "so 'please check whether this step really filters what you meant' has to be in " +
                    "your message already, not in the question. They should be agreeing to something " +
                    "they have read." +
                    "\n\n" +
                    "It changes nothing about the project: no parameter, no reference, no result, no " +
                    "node. What it changes is what is on their screen. While the question stands this " +
                    "instance answers nothing else, so never fire calls in parallel with one, and read " +
                    "a slow answer as a person thinking rather than as a hung tool." +
                    "\n\n" +
                    "'localId' is the node, from oax_get_project_tree or oax_get_selected_node. " +
                    "'includeSubtree' opens everything below it as well - leave it off unless the " +
                    "branch is the point, because a large one adds dozens of rows to what they are " +
                    "looking at. It is also how you open a GROUP: the path to a group ends at the " +
                    "group, so its content stays folded without it." +
                    "\n\n" +
                    "The answer says what each part did, and the parts can differ. 'broughtIntoView' " +
                    "is false when the view had no row for the node, and then nothing moved - tell " +
                    "them where to look instead of assuming they are looking. 'selected' false means " +
                    "the tree did not take the selection, so the parameter view beside it still " +
                    "belongs to whatever was selected before; do not describe it as this node's. " +
                    "Selecting a group or the root empties that view, because they have no parameters " +
                    "and no results - which is normal and not a fault." +
                    "\n\n" +
                    "Afterwards oax_get_selected_node reports 'selectionOrigin': 'tool' for as long as " +
                    "your node stays selected. Read that field before you treat a selection as a sign " +
                    "of where their attention is - it may be where you pointed it, minutes ago. It " +
                    "says 'user' again the moment they select anything themselves.",
                InputSchema = Schema(
                    $$"""
                    {
                      "type": "object",
                      "properties": {
                        "localId": { "type": "string", "maxLength": {{MaxIdLength}},
                                     "description": "Id of the node to point at, as returned by the tree or the selected node." },
                        "includeSubtree": { "type": "boolean",
                                            "description": "Open everything below the node as well, not just the path down to it. Default false." }
                      },
                      "required": ["localId"],
                      "additionalProperties": false
                    }
                    """),
                Handler = ShowNodeAsync
            };
        }

        private async Task<object> ShowNodeAsync(OaxToolArguments args, System.Threading.CancellationToken ct)
        {
            // The id is trimmed and capped at MaxIdLength, and includeSubtree falls back to false
            // when the client leaves it out.
            var localId = args.GetString("localId", MaxIdLength, trim: true);
            var includeSubtree = args.GetBool("includeSubtree", false);

            // Resolved first, and checked against the node ids actually handed out. The
            // question is only put for a node that is really there.
            await _context.BuildFromProjectAsync(access => OaxProjectTreeBuilder.ResolveNodeHandler(access, localId!), ct)
                .ConfigureAwait(false);

            // Declared outside the using block so the approval result outlives the pause handle.
            OaxApprovalState outcome;
            // PauseTimeout is optional. With ?. the using receives null when it is absent, which
            // C# accepts and then disposes nothing. When a handle is returned, it is disposed as
            // soon as the approval call completes or throws.
            using (args.PauseTimeout?.Invoke())
            {
                // The subject carries only the kind and the subtree flag. The node goes along as
                // the same resolver delegate used in the check above, not as an already resolved
                // handler.
                outcome = await _context.AskForApprovalAsync(args.SessionId,
                        new OaxApprovalSubject(OaxApprovalKind.ShowNode,
                            ShowSubtree: includeSubtree),
                        access => OaxProjectTreeBuilder.ResolveNodeHandler(access, localId!), ct)
                    .ConfigureAwait(false);
            }

            // The order of the three checks matters: the two specific states come before the
            // catch-all, which would otherwise give them the generic "nobody could be asked"
            // message.
            if (outcome == OaxApprovalState.LineReleased)
            {
                throw new OaxUnavailableException(
                    "The user took this instance back while the question stood, so nothing was moved.",
                    "This is not a refusal - the connection was ended in openAnalyzerX. Stop here and say so; nothing about their project is answered to you until they couple a client again. The approval dialog is probably still on their screen: it has no effect any more, an answer there changes nothing, and they can simply close it. Say that too - they are looking at a question that no longer exists.");
            }
            // A refusal is reported as a failure too, so the client receives the reason and the
            // instruction text rather than a contract.
            if (outcome == OaxApprovalState.Refused)
            {
                throw new OaxUnavailableException(
                    "The user declined to have their view moved. Nothing was opened, scrolled or selected.",
                    "Respect the decision: report it and do not ask for the same node again. Name the node and, where it is folded away, which part to open - and let them go there themselves.");
            }
            // Any remaining state, whatever its name, is treated as no answer, and nothing is
            // moved.
            if (outcome != OaxApprovalState.Approved)
            {
                throw new OaxUnavailableException(
                    "Nobody could be asked, so nothing was moved. The client may not be able to show such a dialog, or no answer arrived in time.",
                    "Tell the user which node you mean by name and, if you know it is folded away, which part of the tree to open.");
            }

            // Only an approved outcome reaches the mutation; the contract Apply builds is what the
            // client receives.
            return await _context.MutateProjectAsync(
                mutation => Apply(mutation, localId!, includeSubtree), ct)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Resolved again against the mutation's own access, so a project that changed
        /// since the question was asked is caught rather than obeyed.
        /// </summary>
        private static OaxShownNodeContract Apply(OaxProjectMutation mutation, string localId, bool includeSubtree)
        {
            // ResolveNodeHandler can throw OaxArgumentException for an id it cannot find
            // (TableSourceCheck catches exactly that around the same call). A node that
            // disappeared after the question therefore stops here, before ShowNode runs.
            var handler = OaxProjectTreeBuilder.ResolveNodeHandler(mutation.Access, localId);

            // The outcome carries independent flags, so the contract reports each one rather than
            // a single success value.
            var outcome = mutation.ShowNode(new OaxShowNodeRequest(handler, includeSubtree));

            // LocalId is derived again from the resolved handler through the access's Ids rather
            // than copied from the argument.
            return new OaxShownNodeContract(
                LocalId: OaxProjectTreeBuilder.ShortIdOf(mutation.Access.Ids, handler),
                Name: OaxProjectTreeBuilder.DisplayNameOf(mutation.Access, handler),
                BroughtIntoView: outcome.BroughtIntoView,
                Selected: outcome.Selected,
                SubtreeExpanded: outcome.SubtreeExpanded,
                Next: Next(outcome));
        }

        /// <summary>
        /// Builds the follow-up guidance. A node not brought into view gets the first text,
        /// whatever Selected says. Otherwise the opening sentence is joined with one of two
        /// selection sentences, each starting with a space, and then a closing instruction.
        /// </summary>
        private static string Next(OaxShowNodeOutcome outcome)
        {
            if (!outcome.BroughtIntoView)
            {
                return "The user's tree had no row for this node, so nothing moved and they are still looking at whatever they were. Do not repeat the call: name the node and, if you know it is folded away, the part of the tree to open, and let them go there.";
            }

            var selection =
                outcome.Selected
                    ? " It is selected as well, so the views beside the tree belong to this node - its parameters and its results, which is what you can now ask them about. A group and the root leave those views empty, having neither."
                    : " It is NOT selected: the tree did not take the selection, so the parameter view still belongs to whatever was selected before. Do not describe that view as this node's.";

            return "The node is open and on their screen." + selection +
                   " Now say what you wanted them to see, in one message and about this node - they are looking at it, and a general answer wastes the moment. Their next click is theirs: expect them to come back with something you did not point at.";
        }

        /// <summary>
        /// Clone copies the root element out of the document so it stays valid after the using
        /// disposes the document.
        /// </summary>
        private static JsonElement Schema(string json)
        {
            using var document = JsonDocument.Parse(json);
            return document.RootElement.Clone();
        }
    }
}
