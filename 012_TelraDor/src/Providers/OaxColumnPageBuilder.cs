/*
 * Answers one page of column entries for a step node, taken either from a table result or from one
 * of three column lists of a formula parameter. Build resolves the node, checks that column names
 * are released, and then picks the path: a result name selects the table path, and otherwise the
 * formula path runs. The table path lets the access delegate fetch only the requested slice, while
 * the formula path slices a whole list in memory. Both paths refuse an offset past the end and
 * hand the slice to Page, which computes where the next page starts.
 */
using TelraDor.Contracts;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor.Providers;

/// <summary>
/// Builds a page of column names: either the columns of a table result or one of the column lists of a formula
/// parameter of a step.
/// </summary>
internal static class OaxColumnPageBuilder
{
    /// <summary>
    /// The column lists of a formula parameter, selected by name.
    /// </summary>
    internal static readonly string[] FormulaLists =
        ["created", "overwritten", "inScript"];

    /// <summary>
    /// A result name takes precedence: when resultName is set, parameterName and list are ignored.
    /// A node handler without an app is refused in the same way as a group or the project.
    /// </summary>
    public static OaxColumnNamePageContract Build(
        OaxProjectAccess access, string? localId, string? resultName, string? parameterName, string? list, int offset, int limit)
    {
        if (OaxProjectTreeBuilder.ResolveNodeHandler(access, localId) is not AppNodeHandler node || node.App is null)
            throw new OaxArgumentException("This id names a group or the project itself, and those have no columns. Name the node of the step whose result or formula you mean.");

        // A mask test: all ColumnNames bits must be set, and any other release levels present
        // alongside them make no difference.
        if ((access.Levels & OaxReleaseLevel.ColumnNames) != OaxReleaseLevel.ColumnNames)
            throw new OaxUnavailableException(
                "The user has not released column names, so no column list can be handed out.",
                "The release would let you see which columns there are; without it you can work with the column counts the node answer reports. Offer it once, say what you need it for, and leave the decision to them.");

        // The shortened node id is what both paths echo back in the page.
        var id = access.Ids.ShortenNode(node.LocalID);
        return resultName is null
            ? FormulaPage(access, node.App, id, parameterName, list, offset, limit)
            : ResultPage(access, node.App, id, resultName, offset, limit);
    }

    /// <summary>
    /// The columns of a table result of the step, found by the result's name.
    /// </summary>
    private static OaxColumnNamePageContract ResultPage(
        OaxProjectAccess access, ApplicationLogic.Apps.BaseApp app, TelraDor.Contracts.OaxNodeId id, string resultName, int offset, int limit)
    {
        // The lookup runs over SafeResults, and a null result means no match, which is reported as
        // an argument error.
        var found = ColumnStatisticsToolProvider.FindResult(access, OaxProjectTreeBuilder.SafeResults(app), resultName)
            ?? throw new OaxArgumentException("This step has no result of that name. oax_get_project_node lists its results under 'results' with their 'name' - pass one of those.");

        // Any result type other than TableReferenceResult is refused, even if it was found by
        // name.
        if (found is not TableReferenceResult)
            throw new OaxArgumentException("This result is not a table, so it has no columns. Table results carry 'type': 'TableReference' in the result list of oax_get_project_node.");

        var shape = access.TryGetTableShape(found);
        // Two separate failures share one answer: the table shape cannot be read, or the access
        // offers no column reader at all.
        if (!shape.HasValue || access.TryGetTableColumns is null)
            throw new OaxUnavailableException(
                "The table behind this result cannot be read: the step lists it, but its data is not there.",
                "Running the step again produces it. Ask the user whether that is what they want.");

        // The total comes from the shape and not from the returned columns, so the page can report
        // how many columns exist beyond it.
        int total = shape.Value.ColumnCount;
        // An offset equal to the total passes and yields an empty page with no continueAt.
        RefuseOffsetBeyond(offset, total);

        // Offset and limit are passed to the reader, so only this slice is fetched. A null answer
        // becomes an empty page rather than an error.
        var columns = access.TryGetTableColumns(app, found, offset, limit) ?? [];
        return Page(id, "result", resultName, total, offset,
            columns.Select(column => new OaxTableColumnContract(
                OaxRedactor.Sanitize(column.Name, 200),
                OaxRedactor.Sanitize(column.DisplayName, 200),
                column.DataType)).ToList());
    }

    /// <summary>
    /// One of the column lists of a formula parameter. A parameter that is not a formula, a value that is withheld
    /// and a formula whose column list is not available each get their own answer.
    /// </summary>
    private static OaxColumnNamePageContract FormulaPage(
        OaxProjectAccess access, ApplicationLogic.Apps.BaseApp app, TelraDor.Contracts.OaxNodeId id,
        string? parameterName, string? list, int offset, int limit)
    {
        // A missing parameter is an argument error, as opposed to the release and availability
        // problems handled below.
        var signature = FindParameter(app, parameterName)
            ?? throw new OaxArgumentException("This step has no parameter of that name. oax_get_project_node lists them under 'parameters' with their 'name' - pass the one whose value is a formula.");

        OaxParameterValue? described;
        try
        {
            // The delegate itself may be absent, which also yields null.
            described = access.DescribeParameterValue?.Invoke(signature);
        }
        catch (Exception)
        {
            // Any exception is treated like a missing release, so the caller gets the release
            // message and not a fault.
            described = null;
        }

        if (described is null)
            throw new OaxUnavailableException(
                "The user has not released parameter values, and a formula's column lists come with them.",
                "The release would let you see which columns the formula works with. Offer it once, say what you need it for, and leave the decision to them.");

        // Without a formula, a withheld reason other than "formula" is reported as unavailable
        // with that reason. No reason at all, or the reason "formula", means the parameter simply
        // holds no formula.
        if (described.Formula is null)
        {
            if (described.WithheldReason is not null && described.WithheldReason != "formula")
                throw new OaxUnavailableException(
                    "The value of this parameter is withheld ('" + described.WithheldReason + "'), so its column lists are too.",
                    "The node answer gives the same reason under 'valueWithheldReason'; it is not something a further call can change.");
            throw new OaxArgumentException("This parameter holds no formula. The node answer shows a 'formula' block on the parameter that does - pass that one.");
        }

        // Only "created" carries a data type. Any value other than "created" or "overwritten",
        // null included, selects the script's column list. Display names are always null on this
        // path.
        IReadOnlyList<OaxTableColumnContract>? columns = list switch
        {
            "created" => described.Formula.NewColumns?
                .Select(column => new OaxTableColumnContract(OaxRedactor.Sanitize(column.Name, 200), null, column.DataType)).ToList(),
            "overwritten" => described.Formula.OverwrittenColumns?
                .Select(name => new OaxTableColumnContract(OaxRedactor.Sanitize(name, 200), null, null)).ToList(),
            _ => described.Formula.ColumnsInScript?
                .Select(name => new OaxTableColumnContract(OaxRedactor.Sanitize(name, 200), null, null)).ToList(),
        };

        // A null list means the formula does not provide that list, which is different from an
        // empty list.
        if (columns is null)
            throw new OaxUnavailableException("The column names of this formula are not available.",
                "The node answer shows the same; it is not something a further call can change.");

        RefuseOffsetBeyond(offset, columns.Count);
        // Unlike the result path, the whole list is in memory here, so the page is sliced with
        // Skip and Take.
        return Page(id, list!, parameterName!, columns.Count, offset, columns.Skip(offset).Take(limit).ToList());
    }

    /// <summary>
    /// Matching is ordinal first and case-insensitive second, so an exact match wins. For example,
    /// with "Filter" and "filter" both present, "filter" picks the lowercase one, and "FILTER"
    /// picks the first case-insensitive match in signature order.
    /// </summary>
    private static BaseParameterSignature? FindParameter(ApplicationLogic.Apps.BaseApp app, string? parameterName)
    {
        var signatures = OaxProjectTreeBuilder.SafeSignatures(app);
        return signatures.FirstOrDefault(signature => string.Equals(signature.Name, parameterName, StringComparison.Ordinal))
            ?? signatures.FirstOrDefault(signature => string.Equals(signature.Name, parameterName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An offset past the end is the caller's mistake and is named: answering it with an empty page and no
    /// 'continueAt' would look like a finished listing.
    /// </summary>
    private static void RefuseOffsetBeyond(int offset, int total)
    {
        // The test is strictly greater, so offset == total is allowed and yields an empty final
        // page.
        if (offset > total)
            throw new OaxArgumentException($"'offset' is past the end of this list, which has {total} entries. Pass the " +
                "'continueAt' of the previous answer.");
    }

    private static OaxColumnNamePageContract Page(
        TelraDor.Contracts.OaxNodeId id, string list, string source, int total, int offset, List<OaxTableColumnContract> entries)
    {
        // For example, a total of 120 at offset 100 with 20 entries gives 120, which is not below
        // the total, so continueAt is null. Offset 0 with 50 entries gives continueAt 50.
        int nextOffset = offset + entries.Count;
        // The echoed source name is sanitized like the column names.
        return new OaxColumnNamePageContract(id, list, OaxRedactor.Sanitize(source, 200), total, offset,
            new OaxRows<OaxTableColumnContract>(entries),
            nextOffset < total ? nextOffset : null);
    }
}
