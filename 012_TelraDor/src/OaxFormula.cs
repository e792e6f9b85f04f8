using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// A Formula node's parsed script reading: the new columns it creates,
/// the columns it overwrites and the columns its script refers to.
/// </summary>
public sealed record OaxFormula(
    int NewColumnCount,
    IReadOnlyList<OaxFormulaColumn> NewColumns,
    IReadOnlyList<string> OverwrittenColumns,
    IReadOnlyList<string> ColumnsInScript);
