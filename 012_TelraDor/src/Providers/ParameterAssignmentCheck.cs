/*
 * Checks each entry of a set-parameters call against the parameter signatures of one app node,
 * without writing anything. Run takes the entries in order and hands each to CheckAssignment.
 * CheckAssignment resolves the parameter name and turns away repeats and parameters only the user
 * may fill. It then requires exactly one way of assigning and passes the entry to the value, link,
 * list or edit reader. Every refusal goes through Complain into a capped list, and a refused entry
 * adds nothing while later entries are still checked. Accepted holds what passed, and the `seen`
 * set built in Run spans all entries of one call.
 */
using System.Globalization;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor.Providers;

// Checks an oax_set_parameters call against the signatures of one app node and turns every
// assignment that can be carried out into an OaxCheckedAssignment. Nothing here writes:
// ParameterAssignmentApply does, with what Accepted holds.
internal sealed class ParameterAssignmentCheck
{
    /// <summary>
    /// Limit for parameter names, node ids, result or parameter names and date or time text alike.
    /// </summary>
    private const int MaxNameLength = 200;
    /// <summary>
    /// Limit for text literals only, which unlike names are read untrimmed.
    /// </summary>
    private const int MaxValueLength = 4000;
    /// <summary>
    /// Caps each of the 'values', 'addValues' and 'removeValues' lists.
    /// </summary>
    private const int MaxListEntries = 1000;
    /// <summary>
    /// Complaints past this count are not kept, only counted in _suppressed.
    /// </summary>
    private const int MaxReportedComplaints = 40;

    // The fields of one entry of 'assignments', as the tool's schema names them.
    internal static readonly string[] AssignmentFields =
    [
        "parameter", "value", "values", "addValues", "removeValues", "fromNode", "fromResult", "fromParameter", "unassign",
    ];

    /// <summary>
    /// The field names GetObjectList is given for an entry of 'values'; AddedFields adds 'at' and
    /// RemovedFields adds 'index'.
    /// </summary>
    private static readonly string[] EntryFields = ["value", "fromNode", "fromResult", "fromParameter"];
    private static readonly string[] AddedFields = ["value", "fromNode", "fromResult", "fromParameter", "at"];
    private static readonly string[] RemovedFields = ["index", "value", "fromNode", "fromResult", "fromParameter"];

    /// <summary>
    /// Capped at MaxReportedComplaints by Complain; _suppressed counts those dropped beyond it.
    /// </summary>
    private readonly List<string> _complaints = [];
    private int _suppressed;

    public IReadOnlyList<string> Complaints => _complaints;
    public int SuppressedComplaints => _suppressed;
    /// <summary>
    /// Filled in call order; an entry that is refused leaves no trace here.
    /// </summary>
    public List<OaxCheckedAssignment> Accepted { get; } = [];

    /// <summary>
    /// Each entry is checked on its own, so one bad entry does not stop the others; `seen` is the
    /// only state carried between entries.
    /// </summary>
    public void Run(OaxProjectAccess access, AppNodeHandler subject, IReadOnlyList<OaxToolArguments> assignments)
    {
        // A null subject and a subject without an app get the same single complaint, and no entry
        // is looked at.
        var app = subject?.App;
        if (app is null)
        {
            Complain("This node has no app, so it has no parameters to set.");
            return;
        }

        // Shared by all entries so a parameter named twice in one call is caught; names compare
        // ordinally, as FindSignature does.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var index = 0;
        foreach (var assignment in assignments)
        {
            // The counter advances for refused entries too, so each message names the entry's true
            // position in the call.
            var where = $"assignments[{index++}]";
            try
            {
                var checkedAssignment = CheckAssignment(access, subject, app, where, assignment, seen);
                if (checkedAssignment is not null)
                    Accepted.Add(checkedAssignment);
            }
            catch (OaxArgumentException ex)
            {
                Complain($"{where}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Checks run in a fixed order: known name, not repeated, not user-only, not a column mapping,
    /// exactly one way of assigning, then the matching reader.
    /// </summary>
    private OaxCheckedAssignment? CheckAssignment(OaxProjectAccess access, AppNodeHandler subject, BaseApp app,
        string where, OaxToolArguments fields, HashSet<string> seen)
    {
        var name = fields.GetString("parameter", MaxNameLength, required: true);
        var signature = FindSignature(app, name);
        if (signature is null)
        {
            Complain($"{where}: '{name}' is not a parameter of this node. Read the parameter names from "
                + "oax_get_project_node; they are case sensitive matches of what it reports.");
            return null;
        }
        // Recorded only once the name resolved, so an unknown name does not block a later correct
        // one.
        if (!seen.Add(signature.Name))
        {
            Complain($"{where}: '{name}' is named twice in this call. Send each parameter once.");
            return null;
        }

        // Tested before the column-mapping case, so a column mapping that is also hidden or
        // confidential gets the wall message.
        var wall = WallKindOf(signature);
        if (wall is not null)
        {
            Complain($"{where}: '{name}' is {WallSentence(wall)}, which this tool does not set. The user sets it in the parameter dialog.");
            return null;
        }
        if (signature is ColumnMappingParameterSignature)
        {
            Complain($"{where}: '{name}' is a column mapping. Set it with oax_set_column_mapping, its filter with "
                + "oax_set_filter, or an import mapping with oax_set_import_mapping.");
            return null;
        }

        var hasLink = fields.Has("fromNode") || fields.Has("fromResult") || fields.Has("fromParameter");
        var hasEdit = fields.Has("addValues") || fields.Has("removeValues");
        // The three link fields count as one way and addValues/removeValues as another. For
        // example, 'value' plus 'fromNode' gives 2, and an entry with none of them gives 0; both
        // are refused.
        var ways = (fields.Has("value") ? 1 : 0) + (fields.Has("values") ? 1 : 0) + (hasEdit ? 1 : 0)
            + (hasLink ? 1 : 0) + (fields.Has("unassign") ? 1 : 0);
        if (ways != 1)
        {
            Complain($"{where}: say EXACTLY ONE of 'value', 'values', 'addValues'/'removeValues', 'fromNode' "
                + $"(with 'fromResult' or 'fromParameter') or 'unassign' for '{name}'; this entry says {ways}.");
            return null;
        }

        // Since exactly one way is present, the branches below are exclusive; whatever is left
        // over after them must be an edit.
        if (fields.Has("unassign"))
        {
            if (!fields.GetBool("unassign"))
            {
                Complain($"{where}: 'unassign' is only ever true. Leave '{name}' out to keep what it holds.");
                return null;
            }
            return new OaxCheckedAssignment(signature, OaxAssignmentMode.Unassign, null, null);
        }

        if (fields.Has("value"))
        {
            var item = ReadValue(where, signature, fields);
            return item is null ? null : new OaxCheckedAssignment(signature, OaxAssignmentMode.Value, item, null);
        }

        if (hasLink)
        {
            var item = ReadLink(access, subject, where, signature, fields);
            return item is null ? null : new OaxCheckedAssignment(signature, OaxAssignmentMode.Reference, item, null);
        }

        if (fields.Has("values"))
        {
            // The count is checked before any entry is read, so an oversize list is refused
            // without resolving its links.
            var entries = fields.GetObjectList("values", MaxListEntries, EntryFields);
            if (!FitsCount(where, signature, entries.Count))
                return null;
            var items = new List<OaxAssignedItem>();
            foreach (var entry in entries)
            {
                // A single bad entry refuses the whole assignment; ReadEntry has already
                // complained, tagged with that entry's own path.
                var item = ReadEntry(access, subject, entry.PathOfElement, signature, entry);
                if (item is null)
                    return null;
                items.Add(item);
            }
            return new OaxCheckedAssignment(signature, OaxAssignmentMode.Values, null, items);
        }

        return CheckEdit(access, subject, where, signature, fields);
    }

    // addValues / removeValues: addressed by the indexes of the list as it stands.
    private OaxCheckedAssignment? CheckEdit(OaxProjectAccess access, AppNodeHandler subject, string where,
        BaseParameterSignature signature, OaxToolArguments fields)
    {
        // A copy, so later changes to signature.Assignments do not shift the indexes checked here;
        // a null list counts as empty.
        var snapshot = new List<BaseAssignment>(signature.Assignments ?? new List<BaseAssignment>());
        var removed = new HashSet<int>();
        foreach (var entry in fields.GetObjectList("removeValues", MaxListEntries, RemovedFields))
        {
            var at = entry.GetInt("index", -1, 0, int.MaxValue);
            // Only the upper bound is tested here. For example, a list of 3 entries has indexes 0
            // to 2, so index 3 is refused.
            if (at >= snapshot.Count)
            {
                Complain($"{entry.PathOfElement}: the list holds {snapshot.Count} entries, so there is no index {at}. Read the node again.");
                return null;
            }
            var expected = ReadEntry(access, subject, entry.PathOfElement, signature, entry);
            if (expected is null)
                return null;
            // The caller repeats the value or link it expects at that index, so an index into a
            // list that changed since it was read is caught.
            if (!Matches(snapshot[at], expected))
            {
                Complain($"{entry.PathOfElement}: the entry at index {at} is not the one this call names. The list changed since it was read - read the node again.");
                return null;
            }
            // Checked after the match, so a repeated index that also mismatches reports the
            // mismatch.
            if (!removed.Add(at))
            {
                Complain($"{entry.PathOfElement}: index {at} is removed twice.");
                return null;
            }
        }

        var added = new List<OaxAddedEntry>();
        foreach (var entry in fields.GetObjectList("addValues", MaxListEntries, AddedFields))
        {
            // 'at' is read against bounds 0 and snapshot.Count, so it addresses the original list;
            // snapshot.Count appends.
            var at = entry.GetOptionalInt("at", 0, snapshot.Count);
            var item = ReadEntry(access, subject, entry.PathOfElement, signature, entry);
            if (item is null)
                return null;
            added.Add(new OaxAddedEntry(item, at));
        }

        // For example, 5 entries with 2 removed and 3 added leave 6, which is compared with
        // MaxAssignments.
        if (!FitsCount(where, signature, snapshot.Count - removed.Count + added.Count))
            return null;
        return OaxCheckedAssignment.Edit(signature, snapshot, removed, added);
    }

    /// <summary>
    /// Only the upper limit is tested; an empty result is not refused here.
    /// </summary>
    private bool FitsCount(string where, BaseParameterSignature signature, int count)
    {
        if (count > signature.MaxAssignments)
        {
            Complain($"{where}: '{signature.Name}' takes at most {signature.MaxAssignments} "
                + $"{(signature.MaxAssignments == 1 ? "value" : "values")}, and this call leaves it with {count}.");
            return false;
        }
        return true;
    }

    // One entry of a list: a value or a link.
    private OaxAssignedItem? ReadEntry(OaxProjectAccess access, AppNodeHandler subject, string where,
        BaseParameterSignature signature, OaxToolArguments entry)
    {
        var hasLink = entry.Has("fromNode") || entry.Has("fromResult") || entry.Has("fromParameter");
        // True when both a value and a link are given, or neither.
        if (hasLink == entry.Has("value"))
        {
            Complain($"{where}: an entry is either a 'value' or a link with 'fromNode' - exactly one of them.");
            return null;
        }
        return hasLink ? ReadLink(access, subject, where, signature, entry) : ReadValue(where, signature, entry);
    }

    private static bool Matches(BaseAssignment present, OaxAssignedItem named)
    {
        // A present reference matches a named link by node id, and by item id too when it is an
        // ItemReference. A reference of any other kind falls through to the value comparison
        // below.
        if (present is ReferenceAssignment { Reference: AppNodeReference reference })
            return named.IsReference && string.Equals(reference.NodeID, named.TargetLocalId, StringComparison.Ordinal)
                && (reference is not ItemReference item || string.Equals(item.ItemID, named.TargetItem, StringComparison.Ordinal));
        // Values compare as text: for example, a named decimal 1.5 becomes "value|1.5", which must
        // equal ContentOf of the present assignment.
        return !named.IsReference && string.Equals(OaxCheckedAssignment.ContentOf(present),
            "value|" + Convert.ToString(named.Value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
    }

    // A literal, in the JSON type and spelling the parameter's data type takes.
    private OaxAssignedItem? ReadValue(string where, BaseParameterSignature signature, OaxToolArguments fields)
    {
        // The signature's data type decides which JSON kind is accepted; a type not listed here
        // takes no literal at all.
        var type = signature.DataObjectType;
        var kind = fields.KindOf("value");
        if (type == typeof(NumberDataObject))
        {
            if (kind != JsonValueKind.Number)
                return Refuse(where, signature, "a number");
            return new OaxAssignedItem(fields.GetDecimal("value", decimal.MinValue, decimal.MaxValue), null, null, null);
        }
        if (type == typeof(BoolDataObject))
        {
            if (kind is not (JsonValueKind.True or JsonValueKind.False))
                return Refuse(where, signature, "true or false");
            return new OaxAssignedItem(fields.GetBool("value"), null, null, null);
        }
        if (type == typeof(DateDataObject) || type == typeof(TimeDataObject))
        {
            var date = type == typeof(DateDataObject);
            // Non-string JSON leaves text null, which both parsers reject, so it ends in the
            // refusal below.
            var text = kind == JsonValueKind.String ? fields.GetString("value", MaxNameLength) : null;
            // Exact format only: a month or day written without its leading zero does not parse.
            if (date && DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                return new OaxAssignedItem(day, null, null, null);
            // hh takes 00 to 23, so "25:00:00" is refused. A time is kept as DateTime.MinValue
            // plus the time of day, so "07:30:00" becomes 07:30 on that first day.
            if (!date && TimeSpan.TryParseExact(text, @"hh\:mm\:ss", CultureInfo.InvariantCulture, out var time))
                return new OaxAssignedItem(DateTime.MinValue.Add(time), null, null, null);
            return Refuse(where, signature, date ? "a date written yyyy-MM-dd" : "a time written HH:mm:ss");
        }
        if (type == typeof(TextDataObject) || type == typeof(FreezableTextDataObject))
        {
            if (kind != JsonValueKind.String)
                return Refuse(where, signature, "text");
            // Text keeps its surrounding whitespace, unlike names, and may be up to MaxValueLength
            // long.
            return new OaxAssignedItem(fields.GetString("value", MaxValueLength, trim: false), null, null, null);
        }

        Complain($"{where}: '{signature.Name}' holds {TypeNameOf(signature)}, which takes no literal value. Link it with 'fromNode', or ask the user to set it.");
        return null;
    }

    /// <summary>
    /// Returns null so callers can hand its result straight back.
    /// </summary>
    private OaxAssignedItem? Refuse(string where, BaseParameterSignature signature, string wanted)
    {
        Complain($"{where}: '{signature.Name}' takes {wanted}. Send the JSON type it takes, in the spelling oax_get_project_node reports.");
        return null;
    }

    // A link to a result or a parameter of a node ABOVE this one.
    private OaxAssignedItem? ReadLink(OaxProjectAccess access, AppNodeHandler subject, string where,
        BaseParameterSignature signature, OaxToolArguments fields)
    {
        var nodeId = fields.GetString("fromNode", MaxNameLength, required: true);
        var hasResult = fields.Has("fromResult");
        if (hasResult == fields.Has("fromParameter"))
        {
            Complain($"{where}: 'fromNode' needs exactly one of 'fromResult' or 'fromParameter' beside it.");
            return null;
        }
        var itemName = fields.GetString(hasResult ? "fromResult" : "fromParameter", MaxNameLength, required: true);

        AppNodeHandler target;
        try
        {
            // The `as` cast yields null for a handler that is not an app node, which the next
            // check reports.
            target = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId) as AppNodeHandler;
        }
        catch (OaxArgumentException ex)
        {
            Complain($"{where} points at a node that cannot be found: {ex.Message}");
            return null;
        }
        if (target?.App is null)
        {
            Complain($"{where} points at something that is not a step, so it has neither results nor parameters.");
            return null;
        }
        if (ReferenceEquals(target, subject))
        {
            Complain($"{where} points at this very node. A step cannot use its own output.");
            return null;
        }
        if (!OaxProjectTreeBuilder.PrecedesInTree(access, target, subject))
        {
            Complain($"{where} points at a node that does not stand ABOVE this one in the tree. A step may only use what runs before it.");
            return null;
        }

        if (hasResult)
        {
            var result = SafeProperty(target.App, itemName);
            if (result is null)
            {
                // An app with no properties at all is taken to have not run, which gets a
                // different hint than a wrong result name.
                Complain(HasAnyProperty(target.App)
                    ? $"{where} names a result that node does not have. Read its result names from oax_get_project_node."
                    : $"{where} points at a step that has not run yet, so it has no results. Ask the user to run that step first.");
                return null;
            }
            // No data type comparison is made for a result; only parameter links are matched by
            // type below.
            return new OaxAssignedItem(null, null, target.LocalID, itemName) { ToResult = true };
        }

        var source = FindSignature(target.App, itemName);
        if (source is null)
        {
            Complain($"{where} names a parameter that node does not have. Read its parameter names from oax_get_project_node.");
            return null;
        }
        if (source.IsSensible || source is PasswordParameterSignature)
        {
            Complain($"{where} points at a parameter that is confidential or a password. Those are not linked to from here.");
            return null;
        }
        // Exact type equality: for example, a number parameter cannot link to a text parameter.
        if (source.DataObjectType != signature.DataObjectType)
        {
            Complain($"{where} does not fit: '{signature.Name}' holds {TypeNameOf(signature)}, and that parameter holds {TypeNameOf(source)}.");
            return null;
        }
        return new OaxAssignedItem(null, null, target.LocalID, itemName) { ToResult = false };
    }

    /// <summary>The signature of this name, matched ordinally; null where the app has none or cannot say.</summary>
    internal static BaseParameterSignature? FindSignature(BaseApp app, string name)
    {
        // Any exception while reading the signatures is treated as no match.
        try
        {
            return app?.ParameterSignatures?.FirstOrDefault(signature => string.Equals(signature?.Name, name, StringComparison.Ordinal));
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The kind a parameter holds, in the word oax_get_project_node reports under 'type'.</summary>
    internal static string TypeNameOf(BaseParameterSignature signature)
        => "'" + signature.GetType().Name.Replace("ParameterSignature", string.Empty) + "'";

    /// <summary>
    /// The kind of parameter only the user can fill - a password, a file or folder, a confidential
    /// or hidden one, a chart or a layout - or null for one a client may set.
    /// </summary>
    internal static string? WallKindOf(BaseParameterSignature signature)
    {
        // First match wins, so a password that is also confidential reports "password". The words
        // returned are the keys WallSentence translates.
        if (signature is PasswordParameterSignature)
            return "password";
        if (signature.IsSensible)
            return "confidential";
        if (signature.IsHidden)
            return "hidden";
        if (signature is ChartParameterSignature or ChartLayoutParameterSignature)
            return "chart";
        if (signature is TableLayoutParameterSignature)
            return "layout";
        if (signature.DataObjectType == typeof(FileReferenceDataObject))
            return "fileOrFolder";
        return null;
    }

    /// <summary>
    /// The default arm covers "fileOrFolder" and any other word.
    /// </summary>
    private static string WallSentence(string wall) => wall switch
    {
        "password" => "a password",
        "confidential" => "marked confidential by the app's author",
        "hidden" => "a parameter the user does not see either",
        "chart" => "a chart",
        "layout" => "a layout",
        _ => "a file or folder path",
    };

    /// <summary>The result or property a step publishes under this name; null where there is none or it cannot be read.</summary>
    internal static BaseDataObject? SafeProperty(BaseApp app, string name)
    {
        // An ordinal linear scan over the properties; a null name, null properties or any
        // exception while reading gives null.
        try
        {
            var properties = app?.Properties;
            if (properties is null || name is null)
                return null;
            foreach (var property in properties)
                if (string.Equals(property.Key, name, StringComparison.Ordinal))
                    return property.Value;
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Whether the step publishes anything at all - which it does only after it ran.</summary>
    internal static bool HasAnyProperty(BaseApp app)
    {
        // Any exception while reading counts as no properties.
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

    /// <summary>
    /// Past the cap, a message is only counted.
    /// </summary>
    private void Complain(string what)
    {
        if (_complaints.Count >= MaxReportedComplaints)
        {
            _suppressed++;
            return;
        }
        // Line breaks become spaces so each complaint stays on one line; a null message is stored
        // as empty text.
        _complaints.Add(what?.Replace('\r', ' ').Replace('\n', ' ') ?? string.Empty);
    }
}
