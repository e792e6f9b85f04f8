/*
 * Turns the tools of the sub-tool providers into MCP tool definitions and runs every call through
 * a fixed series of gates before the tool's own handler sees it. GetTools keeps providers the
 * egress policy allows and that are currently offered, drops repeated tool names, and wraps each
 * tool so its handler leads into ExecuteAsync. ExecuteAsync checks, in order, the first-call
 * briefing, policy, availability, pairing, the user's release, busyness and undeclared arguments.
 * It then runs the handler, serializes the result and masks identifiers in it. Refusals and
 * failures come back as error envelopes from Error, and the set of briefed sessions is the only
 * state kept between calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Tools;
using TelraDor.Contracts;

namespace TelraDor
{
    public sealed class OaxToolRegistry : IMcpToolProvider
    {
        private readonly IOaxMcpContext _context;
        private readonly IOaxEgressPolicy _policy;
        private readonly IMcpLog _log;
        /// <summary>
        /// Never null and free of null entries after construction. Its order decides which provider
        /// keeps a tool name declared twice.
        /// </summary>
        private readonly List<IOaxSubToolProvider> _providers;
        private readonly bool _firstCallBriefing;
        /// <summary>
        /// Read from the policy once in the constructor. Together with a tool's RequiresPairing, it
        /// decides whether pairing is demanded for tools outside the user-content data classes.
        /// </summary>
        private readonly bool _servesUserContent;
        /// <summary>
        /// Used as a set of session ids that have already been given the first-call briefing; the
        /// byte value is never read. Ordinal comparison treats ids that differ in case as different
        /// sessions.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _briefedSessions =
            new ConcurrentDictionary<string, byte>(StringComparer.Ordinal);

        /// <summary>
        /// Same cap and length as the field-level report in OaxToolArguments, applied here to
        /// top-level arguments the schema does not declare.
        /// </summary>
        private const int MaxReportedUnknownNames = 3;
        private const int MaxReportedNamesLength = 120;

        public OaxToolRegistry(IOaxMcpContext context,
                               IOaxEgressPolicy policy,
                               IMcpLog log,
                               IEnumerable<IOaxSubToolProvider> providers,
                               bool firstCallBriefing = false)
        {
            _context = context ?? throw new ArgumentNullException("context");
            _policy = policy ?? throw new ArgumentNullException("policy");
            _log = log ?? throw new ArgumentNullException("log");
            // Null entries are dropped here, so later loops can use each provider without a null
            // check.
            _providers = providers == null ? null : providers.Where(p => p != null).ToList();

            if (_providers == null)
                _providers = new List<IOaxSubToolProvider>();

            _firstCallBriefing = firstCallBriefing;

            _servesUserContent = OaxDataClasses.ServesUserContent(policy);
        }

        /// <summary>
        /// Drops the first-call marker of a session that has been closed, so
        /// that a session id which is ever reused cannot slip through the
        /// briefing unasked.
        /// </summary>
        public void ForgetSession(string sessionId)
        {
            // A null or empty id never enters the set, because ExecuteAsync skips the briefing for
            // such calls, so there is nothing to remove.
            if (!string.IsNullOrEmpty(sessionId))
            {
                byte ignored;
                _briefedSessions.TryRemove(sessionId, out ignored);
            }
        }

        /// <summary>
        /// A provider that does not implement IOaxConditionalToolProvider counts as always offered.
        /// A conditional one is asked each time, so its answer can change between listing and
        /// calling.
        /// </summary>
        private static bool IsOffered(IOaxSubToolProvider provider)
        {
            IOaxConditionalToolProvider conditional = provider as IOaxConditionalToolProvider;

            return conditional == null || conditional.IsOffered();
        }

        /// <summary>
        /// Feeds the briefing text. It is true only when a source-code provider is both allowed by
        /// the policy and offered right now.
        /// </summary>
        private bool IsSourceCodeOffered()
        {
            return _providers.Any(p => p.DataClass == OaxDataClass.SourceCode && _policy.IsAllowed(p.DataClass) && IsOffered(p));
        }

        /// <summary>
        /// The tools of the data classes the policy allows, one entry each
        /// with its data class and whether it is offered under a condition,
        /// sorted by name.
        /// </summary>
        public IReadOnlyList<string> DescribeActiveTools()
        {
            // Unlike GetTools, this keeps providers that are not offered at the moment and keeps
            // repeated names, marking conditional providers instead. Each entry reads name
            // [DataClass] or name [DataClass, offered under a condition].
            return _providers.Where(p => _policy.IsAllowed(p.DataClass))
                             .SelectMany(p => p.GetTools()
                                               .Select(t => t.Name + " [" + p.DataClass + (p is IOaxConditionalToolProvider ? ", offered under a condition" : "") + "]"))
                             .OrderBy(name => name, StringComparer.Ordinal)
                             .ToList();
        }

        /// <summary>
        /// This is an iterator, so the policy and availability are read when the caller enumerates,
        /// and each enumeration starts with an empty name set. The first provider in list order
        /// that declares a name keeps it; later declarations are logged and skipped.
        /// </summary>
        public IEnumerable<McpToolDefinition> GetTools()
        {
            var seenNames = new HashSet<string>(StringComparer.Ordinal);

            foreach (IOaxSubToolProvider provider in _providers)
            {
                if (!_policy.IsAllowed(provider.DataClass))
                    continue;

                if (!IsOffered(provider))
                    continue;

                foreach (OaxToolDefinition tool in provider.GetTools())
                {
                    if (tool == null)
                        continue;

                    if (!seenNames.Add(tool.Name))
                    {
                        _log.Warn("MCP tool '" + tool.Name + "' is declared more than once and was skipped.", null);
                        continue;
                    }

                    yield return Wrap(provider, tool);
                }
            }
        }

        /// <summary>
        /// The handler captures this provider and tool, so each call re-enters ExecuteAsync with
        /// them. AuditTag carries the data class name.
        /// </summary>
        private McpToolDefinition Wrap(IOaxSubToolProvider provider, OaxToolDefinition tool)
        {
            return new McpToolDefinition
            {
                Name = tool.Name,
                Title = tool.Title,
                Description = tool.Description,
                InputSchema = tool.InputSchema,
                IsMutating = tool.IsMutating,
                SecretArgumentNames = tool.SecretArgumentNames,
                AuditTag = provider.DataClass.ToString(),
                Handler = (call, ct) => ExecuteAsync(provider, tool, call, ct)
            };
        }

        /// <summary>
        /// Each gate returns before the tool runs, so a refused call never reaches the tool's
        /// handler. The handler is reached only once every gate in this sequence has passed.
        /// </summary>
        private async Task<McpToolResult> ExecuteAsync(IOaxSubToolProvider provider,
                                                       OaxToolDefinition tool,
                                                       McpToolCallContext call,
                                                       CancellationToken ct)
        {
            // TryAdd succeeds only for the first call of a session. That call is refused with the
            // briefing while the id stays in the set, so the identical repeat passes this gate.
            // The && order matters: an exempt tool, or a call without a session id, stops before
            // TryAdd and does not use up the briefing.
            if (_firstCallBriefing && !tool.ExemptFromFirstCallBriefing
                 && !string.IsNullOrEmpty(call.SessionId)
                 && _briefedSessions.TryAdd(call.SessionId, 0))
            {
                return Error(call,
                             "briefingRequired",
                             OaxMcpBriefing.BuildFirstCallBriefing(_policy, IsSourceCodeOffered()),
                             "Your call was not executed and nothing about it was changed. Make the same call again; this briefing is given once per session and will not come back.");
            }

            // Rechecked at call time because GetTools filters only when the list is enumerated.
            // The policy answer or a conditional provider's availability may differ by the time
            // the call arrives.
            if (!_policy.IsAllowed(provider.DataClass))
            {
                return Error(call,
                             "notAllowed",
                             "This tool is not enabled on this instance (data class " + provider.DataClass + ").",
                             "This data class is not licensed for this installation.");
            }

            if (!IsOffered(provider))
            {
                return Error(call,
                             "notAllowed",
                             "This tool is not available on this instance at the moment. Nothing was read.",
                             "Its preconditions are not met right now. Tell the user that it cannot be used at the moment; do not try to work around it.");
            }

            // Pairing is asked for when the data class carries user content, or when the tool
            // requires pairing and the instance serves user content. A session that is already
            // unlocked skips the prompt.
            if (OaxDataClasses.CarriesUserContent(provider.DataClass)
                || (tool.RequiresPairing && _servesUserContent))
            {
                if (!_context.IsSessionUnlocked(call.SessionId))
                {
                    OaxPinPromptResult prompt;

                    // A using over null is allowed and disposes nothing, so calls without
                    // PauseTimeout simply await the prompt under their normal timeout.
                    using (call.PauseTimeout == null ? null : call.PauseTimeout()) // the user deliberating is not the model hanging
                        prompt = await _context.TryPairSessionByPromptAsync(call.SessionId, ct)
                                               .ConfigureAwait(false);

                    // Every state except AlreadyPaired ends the call below. InstanceBusy, WrongPin
                    // and Locked get their own messages; any other state gets the generic
                    // pairingRequired message, whose hint depends on whether a pin dialog is
                    // already open.
                    OaxPinPromptState state = prompt.State;

                    if (state == OaxPinPromptState.InstanceBusy)
                    {
                        return Error(call,
                                     "instanceBusy",
                                     "This openAnalyzerX instance is already talking to another client. One instance speaks with one client at a time, so nothing about the open project is answered to you.",
                                     "The pin would not help and there is nothing to retry. Tell the user that this instance is taken; they can close the other client or hand this instance over to you in openAnalyzerX. Another instance that is free can be reached as usual. Documentation and the app catalogue stay available here in the meantime.");
                    }

                    if (state == OaxPinPromptState.WrongPin)
                    {
                        // With AttemptsLeft at 1 the message ends in "- this is the last one.",
                        // and with 2 it ends in a plain full stop.
                        return Error(call,
                                     "pairingRequired",
                                     "The pin the user typed is not the one shown in this instance, so this session is "
                                     + "not paired. " + prompt.AttemptsLeft + " attempt(s) left before the instance stops "
                                     + "pairing any client" + (prompt.AttemptsLeft == 1 ? " - this is the last one." : "."),
                                     "Do not repeat this call straight away: the user would be asked again and would most likely type the same pin, spending another attempt. Tell them the pin was wrong and how many attempts are left, and let them read the current one - an old pin from an earlier program start, still in the clipboard, is the usual cause. " + WherePinIsShown() + " Then repeat this call and they are asked again. Do not ask for the pin in the conversation and do not call oax_pair_session.");
                    }

                    if (state == OaxPinPromptState.Locked)
                    {
                        return Error(call,
                                     "pairingRequired",
                                     "This session is not paired, and this instance pairs no client any more: too many wrong pins were entered.",
                                     "No pin opens it now: repeating this call changes nothing, and oax_pair_session is refused the same way. Tell the user; only they can reopen it, by generating a new pin with the arrow symbol next to the pin - which also disconnects every client paired so far. " + WherePinIsShown() + " Once they have done that, repeat this call.");
                    }

                    if (state != OaxPinPromptState.AlreadyPaired)
                    {
                        return Error(call,
                                     "pairingRequired",
                                     "This session is not paired with the instance, so information about the open project is withheld.",
                                     state == OaxPinPromptState.Asking
                                         ? "The user is being asked for the pin right now, by a call that is still waiting for their answer. Repeat THIS call once that dialog has been answered; do not ask them for the pin in the conversation as well, and do not call oax_pair_session - typed into the chat, the pin would pass through your context, which is exactly what the dialog avoids."
                                         : "Call oax_pair_session with the 5 digit pin, then " +
                                           "repeat this call. " + WherePinIsShown());
                    }
                }
            }

            // A null consent state means this data class needs no release, and the gate is passed.
            OaxConsentState consent = _context.GetConsentState(provider.DataClass);

            if (consent != null && !consent.IsReleased)
            {
                // ResultStatistics never asks for the run-through end notice. For other data
                // classes, a notice, when there is one, is reported in place of the plain release
                // refusal.
                OaxRunThroughStoppedException stopped = provider.DataClass == OaxDataClass.ResultStatistics
                                                         ? null
                                                         : _context.TakeRunThroughEndNotice(call.SessionId);

                if (stopped != null)
                {
                    _log.Info("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' was stopped by the ended run-through mode: " + stopped.Message);

                    return Error(call,
                                 "autoApproveStopped",
                                 stopped.Message,
                                 stopped.Hint);
                }

                if (consent.IsEmptyProject)
                {
                    // The code here is consent.State itself, so whether this travels as a refusal
                    // depends on IsRefusalCode listing that state.
                    return Error(call,
                                 consent.State,
                                 "The project open in openAnalyzerX is empty, so there is nothing to answer about it.",
                                 consent.Hint);
                }

                return Error(call,
                             "consentRequired",
                             "The user has not released this information about the open project (state: " + consent.State + ").",
                             consent.Hint);
            }

            string busyReason;

            // Tools marked AnswersWhileBusy skip this check. A blank reason from the context is
            // replaced by a generic retry hint.
            if (!tool.AnswersWhileBusy && _context.IsBusy(out busyReason))
            {
                return Error(call,
                             "busy",
                             "The openAnalyzerX instance is busy.",
                             string.IsNullOrWhiteSpace(busyReason) ? "Try again shortly." : busyReason);
            }

            // Runs after the gates and before the handler, so an undeclared argument refuses the
            // call before any tool code runs.
            McpToolResult unknown = RejectUnknownArguments(tool, call);

            if (unknown != null)
                return unknown;

            object result;

            try
            {
                // Built here from the call with an empty path, so argument errors name top-level
                // arguments bare.
                var arguments = new OaxToolArguments(call.Arguments,
                                                     call.CorrelationId,
                                                     call.SessionId,
                                                     call.PauseTimeout,
                                                     call.ReleaseCallSlot);

                result = await tool.Handler(arguments, ct).ConfigureAwait(false);
            }
            catch (OaxArgumentException argument)
            {
                return Error(call, "invalidArgument", argument.Message);
            }
            catch (OaxUnavailableException unavailable)
            {
                _log.Warn("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' is unavailable: " + unavailable.Message, null);

                return Error(call, "unavailable", unavailable.Message, unavailable.Hint);
            }
            catch (OaxRunThroughStoppedException stopped)
            {
                _log.Info("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' was stopped by the run-through mode: " + stopped.Message);

                return Error(call, "autoApproveStopped", stopped.Message, stopped.Hint);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // A cancellation the caller asked for is rethrown rather than turned into an error
                // result.
                throw;
            }

            // A handler that returns null counts as a failure, not as an empty success.
            if (result == null)
            {
                _log.Warn("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' produced no result.", null);

                return Error(call, "noResult", "The tool produced no result.");
            }

            string payload;

            try
            {
                // A contract violation stops the result from being sent at all; the offending type
                // goes only to the log.
                payload = OaxContractSerializer.Serialize(result);
            }
            catch (OaxContractViolationException violation)
            {
                _log.Error("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' attempted to serialize a " +
                                "non-contract type '" + violation.OffendingType?.FullName + "'. Nothing was sent.", violation);

                return Error(call, "contractViolation", "The tool result could not be published.");
            }

            string masked;

            try
            {
                // Results of tools that set MasksOwnText are sent as serialized. All others pass
                // through OaxRedactor.MaskIdentifiers, and a regex timeout there drops the whole
                // result rather than sending it unmasked.
                masked = tool.MasksOwnText ? payload : OaxRedactor.MaskIdentifiers(payload, true);
            }
            catch (System.Text.RegularExpressions.RegexMatchTimeoutException timeout)
            {
                _log.Error("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "': redaction timed out. " +
                           "Nothing was sent.", timeout);

                return Error(call, "redactionFailed", "The tool result could not be published.");
            }

            return McpToolResult.Ok(masked);
        }

        /// <summary>
        /// An argument the tool's schema does not declare refuses the call
        /// instead of being ignored. Tools whose schema lists no properties
        /// are not checked.
        /// </summary>
        private McpToolResult RejectUnknownArguments(OaxToolDefinition tool, McpToolCallContext call)
        {
            // A call without arguments cannot carry an unknown one, so the schema is not read.
            if (call.Arguments.Count == 0)
                return null;

            List<string> known;
            IReadOnlyList<string> unknown;

            try
            {
                JsonElement schema = tool.InputSchema;

                JsonElement properties;

                // If properties is missing or is not an object, the schema is not checked. An
                // empty properties object is checked, and then it refuses every argument.
                if (!schema.TryGetProperty("properties", out properties)
                    || properties.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }

                known = properties.EnumerateObject().Select(property => property.Name).ToList();

                // Only the correlation id is passed, because this instance serves UnknownNames
                // alone and never reaches a handler.
                var checking = new OaxToolArguments(call.Arguments, call.CorrelationId);

                unknown = checking.UnknownNames(known);
            }
            catch (Exception exception)
            {
                // A failure while checking lets the call through after a warning, leaving the
                // handler's own getters as the remaining check.
                _log.Warn("MCP [" + call.CorrelationId + "] could not check the arguments of tool '"
                               + tool.Name + "'.", exception);

                return null;
            }

            if (unknown.Count == 0)
                return null;

            string names;

            try
            {
                // With unknown names e, f, g, h, i, the message starts "'e', 'f', 'g' and 2 more".
                // The 120 limit applies to the joined string.
                string shown = OaxRedactor.Shorten(string.Join("', '",
                                                                 unknown.Take(MaxReportedUnknownNames)),
                                                    MaxReportedNamesLength);

                names = "'" + shown + "'";

                if (unknown.Count > MaxReportedUnknownNames)
                    names += " and " + (unknown.Count - MaxReportedUnknownNames) + " more";
            }
            catch (Exception exception)
            {
                // If naming the arguments fails, the call is still refused, with a message that
                // names no argument.
                _log.Warn("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' received " +
                               "unknown argument(s) that could not be named; the call was refused.", exception);

                return Error(call,
                             "invalidArgument",
                             "This call carried one or more arguments that " + tool.Name + " does not have.",
                             "Read the schema of the tool you are calling and repeat the call with its arguments only.");
            }

            _log.Warn("MCP [" + call.CorrelationId + "] tool '" + tool.Name + "' received unknown argument(s) "
                           + names + "; the call was refused.", null);

            // Lists every declared property, so the hint gives the caller the full set to use.
            string accepted = known.Count == 0
                                  ? "This tool takes no arguments."
                                  : "This tool takes: '" + string.Join("', '", known) + "'.";

            return Error(call,
                         "invalidArgument",
                         names + " " + (unknown.Count == 1 ? "is not an argument" : "are not arguments") + " "
                         + "of " + tool.Name + ".",
                         accepted + " Drop the rest and repeat the call - reading the schema of the tool "
                         + "you are calling is cheaper than guessing from a neighbouring one.");
        }

        /// <summary>
        /// Wraps the code, message, hint and correlation id in one serialized envelope. Codes
        /// listed by IsRefusalCode go out as refusals and all others as errors, both carrying the
        /// code.
        /// </summary>
        private McpToolResult Error(McpToolCallContext call, string code, string message, string hint = null)
        {
            string envelope = OaxContractSerializer.Serialize(new OaxErrorContract(code, message, hint, call.CorrelationId));

            return IsRefusalCode(code) ? McpToolResult.Refused(envelope, code) : McpToolResult.Error(envelope, code);
        }

        /// <summary>
        /// Where the pin is shown, as the instance describes it. Falls back
        /// to the fixed instructions should the instance not be able to
        /// answer right then.
        /// </summary>
        private string WherePinIsShown()
        {
            // Any exception or blank answer from the context falls back to the fixed text below,
            // so the pairing messages always say where to look.
            try
            {
                string where = _context.DescribePinLocation();

                if (!string.IsNullOrWhiteSpace(where))
                    return where;
            }
            catch (Exception exception)
            {
                _log.Warn("MCP could not describe where the pairing pin is shown.", exception);
            }

            return "The pin is shown in openAnalyzerX, in the dropdown of the AI release button in the ribbon.";
        }

        /// <summary>
        /// The error codes under which a call is refused because of where it
        /// stands or what it may read there - the tool is not allowed, the
        /// user has not released the information, the session is not paired
        /// and the like - as opposed to the codes that report the call itself
        /// invalid or unanswerable. A refusal travels as one: see
        /// <see cref="McpToolResult.Refused"/>.
        /// </summary>
        private static bool IsRefusalCode(string code)
        {
            // Codes not listed here, such as invalidArgument, busy, instanceBusy, unavailable,
            // noResult, contractViolation and redactionFailed, are reported as errors.
            switch (code)
            {
                case "notAllowed":
                case "consentRequired":
                case "pairingRequired":
                case "briefingRequired":
                case "autoApproveStopped":
                case "emptyUnnamedProject":
                case "emptyNamedProject":
                    return true;
            }

            return false;
        }
    }
}
