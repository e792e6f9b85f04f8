using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.ParameterSignatures;

namespace TelraDor.Providers;

/// <summary>One assigned value as required: either a literal value, or a reference resolved by local id.</summary>
internal sealed class OaxAssignedItem
{
    public OaxAssignedItem(object value, string displayValue, string targetLocalId, string targetItem)
    {
        Value = value; DisplayValue = displayValue; TargetLocalId = targetLocalId; TargetItem = targetItem;
    }

    /// <summary>The required value resolved; null for a reference.</summary>
    public object Value { get; }

    /// <summary>Corrected display text for an enumerated value; otherwise let the host format it.</summary>
    public string DisplayValue { get; }

    /// <summary>Set for a reference entry: the local id (#n) of another model node to reference.</summary>
    public string TargetLocalId { get; }

    /// <summary>Optional ID of the referenced item in that node.</summary>
    public string TargetItem { get; }

    /// <summary>A ToResult assignment — the forwarding variant of a reference.</summary>
    public bool ToResult { get; init; }

    /// <summary>
    /// Any non-null TargetLocalId marks a reference, even an empty one. Value is then expected to
    /// be null.
    /// </summary>
    public bool IsReference => TargetLocalId != null;
}

/// <summary>One entry to append to a value list edit, as checked.</summary>
/// <param name="At">Index to insert before; null appends at the end of the effective list.</param>
internal sealed record OaxAddedEntry(OaxAssignedItem Item, int? At);

/// <summary>A fully checked parameter assignment — a plan without side effects. Its
/// Mode/Signature/Item/Items are the preview facts; Snapshot/Added/RemovedIndexes/ListFingerprint
/// describe a value list edit.</summary>
internal sealed class OaxCheckedAssignment
{
    private const string Separator = "\u001F";

    public OaxCheckedAssignment(BaseParameterSignature signature, OaxAssignmentMode mode,
                                OaxAssignedItem item, List<OaxAssignedItem> items)
    {
        Signature = signature; Mode = mode; Item = item; Items = items;
    }

    /// <summary>Whether the node is left without a valid assignment — an unassignment of a parameter
    /// whose value is required, leaving the node incomplete.</summary>
    public bool LeavesNodeIncomplete => Mode == OaxAssignmentMode.Unassign && !Signature.IsOptional;

    /// <summary>The parameter's signature.</summary>
    public BaseParameterSignature Signature { get; }

    /// <summary>What kind of assignment this is.</summary>
    public OaxAssignmentMode Mode { get; }

    /// <summary>What this checked assignment amounts to, built from the checked plan.</summary>
    public OaxAssignmentSummary Summary
    {
        get
        {
            switch (Mode)
            {
                case OaxAssignmentMode.Unassign:
                    // Only the label matters for an unassignment, so all counts are zero.
                    return new OaxAssignmentSummary(Label, OaxAssignmentDisplay.Removed, null, 0, 0, 0);
                case OaxAssignmentMode.Values:
                    return new OaxAssignmentSummary(Label, OaxAssignmentDisplay.Multiple, null,
                        Items?.Count ?? 0, 0, 0);
                case OaxAssignmentMode.Edit:
                    // Edit counts come from the plan: entries added and snapshot indexes removed,
                    // with zero when either is null.
                    return new OaxAssignmentSummary(Label, OaxAssignmentDisplay.Edited, null,
                        0, Added?.Count ?? 0, RemovedIndexes?.Count ?? 0);
            }
            // Only single-value modes reach here. A missing item is summarised as a reference,
            // with no value text.
            if (Item == null || Item.IsReference)
                return new OaxAssignmentSummary(Label, OaxAssignmentDisplay.Reference, null, 0, 0, 0);
            return new OaxAssignmentSummary(Label, OaxAssignmentDisplay.Value, TextOf(Item), 0, 0, 0);
        }
    }

    /// <summary>Human label for the parameter — DisplayName when present, the Name otherwise.</summary>
    private string Label
    {
        get
        {
            // Reading DisplayName may throw; Name is then used as the label.
            try { return string.IsNullOrWhiteSpace(Signature.DisplayName) ? Signature.Name : Signature.DisplayName; }
            catch (Exception) { return Signature.Name; }
        }
    }

    /// <summary>Displayed value text: the recorded display text when present, otherwise the value
    /// formatted with the invariant culture; dates with no time component shown as dates, others
    /// as the time of day.</summary>
    private static string TextOf(OaxAssignedItem item)
    {
        if (item.DisplayValue != null) return item.DisplayValue;
        switch (item.Value)
        {
            // Literal lowercase text is used instead of bool.ToString, which gives "True" and
            // "False".
            case bool flag: return flag ? "true" : "false";
            // A value at exactly midnight is shown as a date. Any other value shows only its time
            // of day, and the date part is dropped.
            case DateTime date: return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : date.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            case null: return string.Empty;
            default: return Convert.ToString(item.Value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The single value to assign, if any.</summary>
    public OaxAssignedItem Item { get; }

    /// <summary>The values of a value-list assignment; null otherwise.</summary>
    public List<OaxAssignedItem> Items { get; }

    /// <summary>Value list edit (OaxAssignmentMode.Edit): the current list as captured at check.</summary>
    public IReadOnlyList<BaseAssignment> Snapshot { get; private init; }
    /// <summary>Snapshot indexes removed by the edit.</summary>
    public IReadOnlySet<int> RemovedIndexes { get; private init; }
    /// <summary>Entries added by the edit.</summary>
    public IReadOnlyList<OaxAddedEntry> Added { get; private init; }
    /// <summary>Fingerprint of the Snapshot at check, for change detection.</summary>
    public string ListFingerprint { get; private init; }

    /// <summary>Factory for the edit mode.</summary>
    public static OaxCheckedAssignment Edit(BaseParameterSignature signature,
        List<BaseAssignment> snapshot, HashSet<int> removed, List<OaxAddedEntry> added)
        => new OaxCheckedAssignment(signature, OaxAssignmentMode.Edit, null, null)
        {
            Snapshot = snapshot,
            ListFingerprint = FingerprintOf(snapshot),
            RemovedIndexes = removed,
            Added = added
        };

    /// <summary>The assignment fingerprint — MD5 of the count followed by each entry's `ContentOf`
    /// in order, separated by the unit separator (U+001F), as uppercase hex. The same assignment
    /// yields the same fingerprint.</summary>
    internal static string FingerprintOf(IReadOnlyList<BaseAssignment> entries)
    {
        // The count prefix keeps list length explicit, since joining zero entries yields empty
        // text. Two entries "value|a" and "link|node|3" hash the text "2", U+001F, "value|a",
        // U+001F, "link|node|3".
        string text = entries.Count.ToString(CultureInfo.InvariantCulture) + Separator
            + string.Join(Separator, entries.Select(ContentOf));
        byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text));
        // Convert.ToHexString gives 32 uppercase hex characters for the 16-byte MD5 hash.
        return Convert.ToHexString(hash);
    }

    /// <summary>Content token of one assignment entry: the reference's type, node and item ids,
    /// the invariant literal text of a value, or a random token when unreadable, so that an
    /// unreadable entry never matches.</summary>
    internal static string ContentOf(BaseAssignment assignment)
    {
        try
        {
            switch (assignment)
            {
                case null:
                    return "null";
                // Item references are matched before node references; any other reference kind
                // falls through to one shared "link|?" token.
                case ReferenceAssignment refA when refA.Reference is ItemReference item:
                    // The reference's type name is included so item references of different kinds
                    // with the same node and item ids give different tokens.
                    return $"link|{item.GetType().Name}|{item.NodeID}|{item.ItemID}";
                case ReferenceAssignment refA when refA.Reference is AppNodeReference node:
                    return $"link|node|{node.NodeID}";
                case ReferenceAssignment:
                    return "link|?";
                default:
                    // Any non-reference entry is tokenised by its value alone, and a null
                    // DataObject or value gives "value|".
                    return "value|" + Convert.ToString(
                        assignment.DataObject?.Value, CultureInfo.InvariantCulture);
            }
        }
        catch (Exception)
        {
            // A fresh Guid on every call makes each fingerprint over an unreadable entry differ
            // from every other, so a later comparison always reports a change.
            return "unreadable|" + Guid.NewGuid().ToString("N");
        }
    }
}
