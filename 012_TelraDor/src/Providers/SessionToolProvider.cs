/*
 * Provides two session tools: one pairs a client session with the running instance by pin, the
 * other drops what is left of an auto-approve package. The pairing handler reads the pin and
 * passes it, with the session id, to TryUnlockSession on the context. Describe then turns the
 * returned status into a contract and appends the pin location obtained from PinLocation. The
 * closing handler calls CloseRunThroughPackage and maps the result, plus an optional reason, to a
 * short status and guidance. Neither handler touches the project; both return already completed
 * tasks around context calls that return plain values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using TelraDor.Contracts;

namespace TelraDor.Providers
{
    /// <summary>
    /// The pin gate itself. These tools do not answer anything about the user's
    /// project - they decide whether later requests are answered at all.
    ///
    /// Releases nothing, deliberately: "pair" must never read as "show my
    /// project", because that is not what it buys.
    /// </summary>
    public sealed class SessionToolProvider : IOaxSubToolProvider
    {
        /// <summary>
        /// Host context holding the pin gate and the package state; both handlers go through it.
        /// </summary>
        private readonly IOaxMcpContext _context;

        /// <summary>
        /// Built once for the class. In a $$ raw string a pair of braces marks interpolation, so
        /// {{5}} becomes 5 and {{{5}}} becomes {5}. The pattern thus reads ^[0-9]{5}$, and both
        /// length limits are 5.
        /// </summary>
        private static readonly JsonElement UnlockSchema = ParseSchema(
            $$"""
            {"type":"object","properties":{"pin":{"type":"string","minLength":{{5}},"maxLength":{{5}},
            "pattern":"^[0-9]{{{5}}}$","description":"The {{5}} digit pin the user reads off the ribbon."} },
            "additionalProperties":false}
            """);

        /// <summary>
        /// Clone keeps the root element valid after the document is disposed. The pin schema passes
        /// through here once; the empty close-package schema passes through on every GetTools
        /// enumeration.
        /// </summary>
        private static JsonElement ParseSchema(string json)
        {
            using var document = JsonDocument.Parse(json);
            return document.RootElement.Clone();
        }

        public SessionToolProvider(IOaxMcpContext context)
        {
            // A missing context fails at construction rather than inside a handler.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public OaxDataClass DataClass => OaxDataClass.InstanceInfo;

        public IEnumerable<OaxToolDefinition> GetTools()
        {
            yield return new OaxToolDefinition
            {
                Name = "oax_pair_session",
                Title = "Pair this session with the instance using the user's pin",
                SecretArgumentNames = new[] { "pin" },
                Description =
                    "ONLY THE FALLBACK for clients that cannot show the server's input field: normally you do " +
                    "not call this at all - call the tool you need, and the server asks the user for the pin " +
                    "itself. Call it only when a 'pairingRequired' refusal tells you to. Pairs this " +
                    "session with the running openAnalyzerX instance. IT RELEASES NOTHING: pairing decides WHO " +
                    "may ask, never WHAT may be answered - that stays the user's own release in the ribbon, and a " +
                    "paired session can still be refused." +
                    "\n\n" +
                    "The pin is 5 digits and is shown INSIDE the instance: the " +
                    "user opens the dropdown of the AI release button in the ribbon (labelled 'KI-Freigabe' in " +
                    "German), where the pin is displayed. Ask the user to read it out. It changes with every " +
                    "program start, it is never stored, and it must not be kept in a configuration file - ask " +
                    "again in the next session." +
                    "\n\n" +
                    "Never guess. After 5 wrong attempts the gate closes and only the " +
                    "user can reopen it by generating a new pin, which disconnects every paired client. Calling " +
                    "this tool WITHOUT the argument is free and costs no attempt: use it to find out whether a " +
                    "pin is needed at all." +
                    "\n\n" +
                    "SUCCESSFUL PAIRING DOES NOT MEAN 'now I can see the project'. It means only that your " +
                    "requests are admitted at all: the user's release in the ribbon still decides WHAT about " +
                    "the open project may be answered, and it can be switched off again independently. Expect " +
                    "to be refused again, on the data rather than on the door.",
                InputSchema = UnlockSchema,
                IsMutating = false,
                ExemptFromFirstCallBriefing = true,
                Handler = (args, _) =>
                {
                    // Without a session id there is nothing to attach a pairing to. The call fails
                    // before any pin is read, and TryUnlockSession is never reached.
                    if (string.IsNullOrEmpty(args.SessionId))
                    {
                        throw new OaxUnavailableException("This connection cannot be paired.",
                            "Reconnect and try again.");
                    }

                    // The pin is read untrimmed, with a cap of 16, and TryUnlockSession decides
                    // every case from it, including the case of no pin at all.
                    var pin = args.GetString("pin", 16, trim: false);
                    var result = _context.TryUnlockSession(args.SessionId, pin);

                    // PinLocation is asked on every pairing answer, including those whose text
                    // does not use it, such as a successful pairing.
                    return Task.FromResult<object>(Describe(result, PinLocation()));
                }
            };

            yield return new OaxToolDefinition
            {
                Name = "oax_close_approval_package",
                Title = "Close the approval package of the auto-approve mode when your task is done",
                InputSchema = ParseSchema("""{"type":"object","properties":{},"additionalProperties":false}"""),
                IsMutating = false,
                RequiresPairing = true,
                Description =
                    "Only for the auto-approve mode, in which the user lets you take a package of steps " +
                    "without a question each. CALL IT WHEN THE TASK THE USER GAVE YOU IS DONE and the " +
                    "package still has steps left: the rest of the package is dropped, the mode stays on, " +
                    "and your next call that needs an approval puts the package question to the user " +
                    "instead of taking one of those steps unseen." +
                    "\n\n" +
                    "It asks nobody and counts as no step. It never widens anything - there is no way to " +
                    "reopen a closed package from here; only the user's yes to the package question does " +
                    "that." +
                    "\n\n" +
                    "When you have a next task, name its steps to the user in the chat first: the package " +
                    "question refers to them. Without the mode, this call changes nothing and says so.",
                Handler = (args, _) =>
                {
                    // why is read only in the fallback arm below, where it separates a mode that
                    // has ended from one that was never on.
                    var ended = _context.CloseRunThroughPackage(args.SessionId, out var why);

                    // Closed and AlreadyClosed map directly. Any other result depends on why: a
                    // non-null reason becomes "ended", with the reason spliced into the sentence
                    // before the period, and null becomes "notInMode".
                    OaxApprovalPackageClosedContract outcome = ended switch
                    {
                        OaxRunThroughCloseResult.Closed => new(
                            "closed", "Package closed. When you have a next task, name its steps to the user first; your next call that needs an approval will put the package question to them."),
                        OaxRunThroughCloseResult.AlreadyClosed => new(
                            "alreadyClosed", "There was nothing left to close: the package is used up or was declined, and your next call that needs an approval puts the package question to the user anyway."),
                        _ => why is not null
                            ? new("ended", "The auto-approve mode has ended - " + why +
                                  ". Report that to the user if you have not; from now on every step that needs an approval is put to them as a question of its own.")
                            : new("notInMode", "The auto-approve mode is not on for this session, so there is no package to close. Every step that needs an approval is put to the user as a question of its own.")
                    };

                    return Task.FromResult<object>(outcome);
                }
            };
        }

        /// <summary>
        /// Where the pin is shown - so the refusal that leads here can point at the
        /// program's own control instead of an invented path. Asked of the host, which is
        /// the only thing that knows where that control sits in the running window; a
        /// host that cannot be asked leaves the description general rather than wrong.
        /// </summary>
        private string PinLocation()
        {
            // The host's answer is used only when it has visible text. Null, blank, or a host that
            // throws all fall back to the general sentence below.
            try
            {
                var description = _context.DescribePinLocation();
                if (!string.IsNullOrWhiteSpace(description))
                {
                    return description;
                }
            }
            catch (Exception)
            {
                // A description that cannot be delivered is a reason to say less, never
                // to fail the refusal that needs it.
            }

            return "The pin is shown in openAnalyzerX, in the dropdown of the AI release button in the ribbon.";
        }

        private static OaxPairingContract Describe(OaxUnlockResult result, string pinLocation)
        {
            // Locked always reports 0 attempts, whatever the result carries. The pin location is
            // appended to the wrongPin, locked and pinMissing texts and to the fallback arm, but
            // not to paired or instanceBusy. Example: a wrong pin with 3 attempts left yields "3
            // attempt(s) left", then the request to re-read, then the location. The fallback arm
            // reports "pinMissing" with a shorter text.
            return result.Status switch
            {
                OaxUnlockStatus.Unlocked => new OaxPairingContract(
                    "paired", true, result.AttemptsLeft,
                    "Paired. Information about the open project is answered as far as the user has released it."),

                OaxUnlockStatus.WrongPin => new OaxPairingContract(
                    "wrongPin", false, result.AttemptsLeft,
                    $"That pin is not the one shown in this instance. {result.AttemptsLeft} attempt(s) left - " +
                    "ask the user to read it again instead of trying another value. " + pinLocation),

                OaxUnlockStatus.Locked => new OaxPairingContract(
                    "locked", false, 0,
                    "Too many wrong attempts: this instance no longer pairs any client. Only the user can " +
                    "reopen it, by generating a new pin - which disconnects every client paired so far. " + pinLocation),

                OaxUnlockStatus.PinMissing => new OaxPairingContract(
                    "pinMissing", false, result.AttemptsLeft,
                    "A pin is required. Ask the user to read it out. " + pinLocation),

                // The pin is right and the door is open - the seat is not free. A
                // different thing to tell the user than a wrong pin, and one they act on
                // differently: trying again is useless while the other client holds the
                // line, and answering it by force would take the seat away unasked.
                OaxUnlockStatus.InstanceBusy => new OaxPairingContract(
                    "instanceBusy", false, result.AttemptsLeft,
                    "The pin is right, and this instance is already talking to another " +
                    "client. One openAnalyzerX instance speaks with one client at a time. " +
                    "Nothing about the project is answered to you until that changes. Do not " +
                    "retry - the pin is not the problem. Tell the user that this instance is " +
                    "taken and let them decide: they can close the other client, or take " +
                    "this instance over for you in openAnalyzerX. Another instance that is " +
                    "free can be reached without any of that."),

                _ => new TelraDor.Contracts.OaxPairingContract(
                    "pinMissing", false, result.AttemptsLeft, "A pin is required. " + pinLocation)
            };
        }
    }
}
