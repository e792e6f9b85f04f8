using TelraDor.Contracts;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor.Providers;

/// <summary>
/// Resolves the addressed value of one node and hands it to the paged reader. Four values sit on a
/// node today whose whole meaning is one element long - a note, a parameter's text, one entry of a
/// list, one filter's comparison value - and every one of them comes the same way here: one exact
/// identity check, one read through the same projection every other answer uses, sanitised on the way
/// out, and paged so the start of a gigabyte never arrives as one string.
/// </summary>
internal static class OaxFullValueBuilder
{
    /// <summary>
    /// When 'note' is true, parameterName, position and index are never looked at.
    /// </summary>
    public static OaxFullValueContract Build(OaxProjectAccess access, string localId, string? parameterName, int? position, int? index, bool note, int offset, int limit)
    {
        var node = OaxProjectTreeBuilder.ResolveNodeHandler(access, localId);
        // Every answer carries the shortened id, not the node's local one.
        var nodeId = access.Ids.ShortenNode(OaxProjectTreeBuilder.LocalIdOf(node)!);
        return note
            ? NoteStretch(access, node, nodeId, offset, limit)
            : ParameterStretch(access, node, nodeId, parameterName, position, index, offset, limit);
    }

    /// <summary>The note of the node, and only the note the node's answer said existed.</summary>
    private static OaxFullValueContract NoteStretch(OaxProjectAccess access, BaseNodeHandler node, OaxNodeId id, int offset, int limit)
    {
        // Every bit of NodeComments must be set. A level that only partly overlaps it counts as
        // not released.
        if ((access.Levels & OaxReleaseLevel.NodeComments) != OaxReleaseLevel.NodeComments)
        {
            throw new OaxUnavailableException(
                "The user has not released the text of node notes.",
                "The node answer still says whether a note exists and whether it is marked 'Info' or 'Warning'. If its wording would help, offer the release once and say what for.");
        }

        // A missing note and an unreadable one get different errors. The first is the caller's
        // mistake; the second is reported as unavailable.
        if (node.Note == null)
        {
            throw new OaxArgumentException("This node has no note. 'hasNote' in the node answer says which ones do.");
        }

        string? text;
        // Any failure while reading the text is folded into null, so the caller gets the
        // unavailable message below rather than the exception.
        try
        {
            text = node.GetNotePlainText();
        }
        catch (Exception)
        {
            text = null;
        }

        if (text == null)
        {
            throw new OaxUnavailableException(
                "This node has a note, but its text could not be read.",
                "Ask the user to read it to you from the note on the node.");
        }

        // The note is sanitised with its own length as the bound, so nothing is cut before paging.
        // Stretch then prepares it again over its full length.
        return Stretch(id, "note", null, null, null, OaxRedactor.Sanitize(text, text.Length), offset, limit);
    }

    private static OaxFullValueContract ParameterStretch(OaxProjectAccess access, BaseNodeHandler node, OaxNodeId id, string? parameterName, int? position, int? index, int offset, int limit)
    {
        if (node is not AppNodeHandler appNode || appNode.App == null)
        {
            throw new OaxArgumentException(
                "This id names a group or the project itself, and those have no parameters. Name the node of the step, or pass 'note': true for the note of this one.");
        }

        // The exact name is looked for first; a name that differs in case alone is matched after it.
        var parameter =
            OaxProjectTreeBuilder.SafeSignatures(appNode.App).FirstOrDefault(candidate => string.Equals(candidate.Name, parameterName, StringComparison.Ordinal))
            ?? OaxProjectTreeBuilder.SafeSignatures(appNode.App).FirstOrDefault(candidate => string.Equals(candidate.Name, parameterName, StringComparison.OrdinalIgnoreCase));
        if (parameter == null)
        {
            throw new OaxArgumentException("This step has no parameter of that name. oax_get_project_node lists them under 'parameters' with their 'name'.");
        }

        OaxParameterValue? named;
        try
        {
            // A missing delegate and a throwing one both count as "not released".
            named = access.DescribeParameterValue?.Invoke(parameter);
        }
        catch (Exception)
        {
            named = null;
        }

        if (named == null)
        {
            throw new OaxUnavailableException(
                "The user has not released parameter values.",
                "The release would let you read what this step is set to. Offer it once, say what you need it for, and leave the decision to them.");
        }

        // The order of these checks decides which stray argument is rejected. A list takes 'index'
        // and rejects 'position' inside ListAnswer. Past the list branch a leftover 'index' is an
        // error, and past the mapping branch a leftover 'position' is too.
        if (named.Entries != null)
        {
            return ListAnswer(access, id, parameter.Name, named.Entries, position, index, offset, limit);
        }

        if (index != null)
        {
            throw new OaxArgumentException("'index' addresses an entry of a list, and this parameter holds no list of several entries. Leave it out.");
        }

        if (named.ColumnMapping != null)
        {
            return FilterStretch(id, parameter.Name, named.ColumnMapping, position, offset, limit);
        }

        if (position != null)
        {
            throw new OaxArgumentException("'position' addresses a condition of a filter, and this parameter is not a column mapping. Leave it out.");
        }

        // A formula is refused before any withheld reason is read, so it always gets its own
        // message, even when a reason is also set.
        if (named.Formula != null)
        {
            throw new OaxUnavailableException(
                "This parameter holds a formula, and a formula's script never travels.",
                "What it does to the columns is in its 'formula' block in the node answer, and the complete column lists come from oax_get_column_names.");
        }

        if (named.WithheldReason != null)
        {
            throw new OaxUnavailableException(
                $"The value of this parameter is withheld ('{named.WithheldReason}').",
                named.WithheldReason == "formula"
                    ? "A formula's script never travels. What it does to the columns is in its 'formula' block, and the complete column lists come from oax_get_column_names."
                    : "The node answer gives the same reason under 'valueWithheldReason'; no further call changes it.");
        }

        if (named.Value == null)
        {
            throw new OaxArgumentException("This parameter holds no value.");
        }

        return Stretch(id, "parameter", parameter.Name, null, null, named.Value, offset, limit);
    }

    /// <summary>The comparison value behind one filter condition of a mapping, named by its position.</summary>
    private static OaxFullValueContract FilterStretch(OaxNodeId id, string parameterName, OaxColumnMapping mapping, int? position, int offset, int limit)
    {
        if (position == null)
        {
            throw new OaxArgumentException("This parameter is a column mapping, and its values sit in its conditions. Pass 'position' - the 'position' of the condition as the node answer lists it.");
        }

        // This matches on the condition's Position property, not its place in the list. A null
        // Columns list ends in the same error as an unknown position.
        var condition = mapping.Columns?.FirstOrDefault(column => column.Position == position);
        if (condition == null)
        {
            throw new OaxArgumentException("This mapping has no condition at that position. Positions shift when a condition is removed, so take it from a fresh node answer.");
        }

        // A condition fed from another node is refused even if it also carries a FilterValue.
        if (condition.FilterValueFromNodeLocalId != null)
        {
            throw new OaxArgumentException("This condition compares against another node rather than a typed value, so there is no value to read - the node answer names the node in 'filterValueFromNode'.");
        }

        if (condition.FilterValue == null)
        {
            throw new OaxArgumentException("This condition carries no comparison value that can be read.");
        }

        return Stretch(id, "filterValue", parameterName, position, null, condition.FilterValue, offset, limit);
    }

    /// <summary>The entry of a list value, named by its index; without one, the entries themselves, in pages.</summary>
    private static OaxFullValueContract ListAnswer(OaxProjectAccess access, OaxNodeId id, string parameterName, IReadOnlyList<OaxParameterEntry> entries, int? position, int? index, int offset, int limit)
    {
        if (position != null)
        {
            throw new OaxArgumentException("'position' addresses a filter condition, and this parameter is a list. To read one of its entries, pass its 'index'.");
        }

        if (index == null)
        {
            // Here offset and limit count entries, not characters. An offset equal to Count is
            // accepted and returns an empty page with no continuation.
            if (offset > entries.Count)
            {
                throw new OaxArgumentException($"'offset' is past the end of this list, which has {entries.Count} entries. Pass the 'entriesContinueAt' of the previous answer.");
            }

            // A page is capped at 300 entries (10 × 30), whatever limit asks, so the page size
            // follows the result-column-list rate.
            var entryLimit = Math.Min(limit, OaxPayloadCost.PerResultColumnList * 30);
            // Example: with 750 entries, offset 600 and limit 500, the cap makes it 300 and 150
            // remain. That makes next 750, so EntriesContinueAt is null.
            var next = offset + Math.Min(entryLimit, entries.Count - offset);
            return new OaxFullValueContract(
                id, "list", parameterName, null, null, null, null, null, null, entries.Count, offset,
                Entries: OaxProjectTreeBuilder.EntriesOf(access.Ids, entries, offset, entryLimit),
                EntriesContinueAt: next < entries.Count ? next : null);
        }

        // Index is the entry's own Index property, not its place in the list.
        var entry = entries.FirstOrDefault(candidate => candidate.Index == index);
        if (entry == null)
        {
            throw new OaxArgumentException($"This list has no entry at index {index}; it has {entries.Count}. Indexes shift when an entry is removed, so take it from a fresh node answer.");
        }

        if (entry.FromNodeLocalId != null)
        {
            throw new OaxArgumentException("This entry is a link to another node, not a typed value - the node answer names its target in 'fromNode'.");
        }

        if (entry.Value == null)
        {
            // WithheldReason is shown as it stands and may be empty.
            throw new OaxUnavailableException($"This entry carries no value that can be read ('{entry.WithheldReason}').", "The node answer gives the same reason for it; no further call changes it.");
        }

        return Stretch(id, "listEntry", parameterName, null, index, entry.Value, offset, limit);
    }

    /// <summary>Sanitises one value, checks the offset against its own length, and answers one page of it.</summary>
    private static OaxFullValueContract Stretch(OaxNodeId id, string source, string? parameterName, int? position, int? index, string value, int offset, int limit)
    {
        // The whole value's needs are measured once, here, over its full length; every page
        // inherits the answer, so paging never releases what was withheld from the start.
        var prepared = OaxProjectTreeBuilder.PrepareValue(value, int.MaxValue);
        // A null prepared text is treated as an empty value. Only offset 0 is then accepted, and
        // the page is empty.
        var text = prepared.Text ?? string.Empty;
        // An offset equal to the length is accepted and yields an empty page with no ContinueAt.
        if (offset > text.Length)
        {
            throw new OaxArgumentException($"'offset' is past the end of this value, which is {text.Length} characters long. Pass the 'continueAt' of the previous answer.");
        }

        var take = Math.Min(limit, text.Length - offset);
        // Example: with limit 10, the tenth character is the high half of a pair and text follows
        // it. Nine characters go out, and ContinueAt points at that high half. At the very end of
        // the value there is no low half to lose, so no cut is made.
        if (take > 0 && offset + take < text.Length && char.IsHighSurrogate(text[offset + take - 1]))
        {
            // Never cut between the two halves of one character: the next page begins there.
            take--;
        }

        // ContinueAt is set to end only while characters remain. It is the offset to pass for the
        // next page.
        var end = offset + take;
        // Masked is true or null, never false, so an unmasked value carries no flag.
        return new OaxFullValueContract(
            id, source, parameterName, position, index,
            TotalLength: text.Length, Offset: offset,
            Value: text.Substring(offset, take),
            ContinueAt: end < text.Length ? end : null,
            Masked: prepared.Masked ? true : null);
    }
}
