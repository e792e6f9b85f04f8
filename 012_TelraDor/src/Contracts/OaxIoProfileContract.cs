/*
 * Positional record listing how many table inputs a profile needs and permits, flags for other
 * input kinds, and column requirements.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>
/// Record equality compares ColumnRequirements by list reference, not by its contents.
/// </summary>
public sealed record OaxIoProfileContract(
    int RequiredTableInputs,
    int OptionalTableInputs,
    int MaxTableInputs,
    bool NeedsColumnMapping,
    bool NeedsChartInput,
    bool NeedsFileInput,
    bool NeedsFolderInput,
    bool NeedsObjectInput,
    bool NeedsTableLayout,
    List<string> ColumnRequirements);
