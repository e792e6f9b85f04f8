using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// The structured form of the <c>@OAXDocFormat</c> metadata property. This type only serialises the
/// parsed section so a client never has to re-read the raw annotation.
///
/// Nothing here is a catalogue. Every file should use the same type even when today's list is empty,
/// which is why the absence of <c>Values</c> is not an error.
/// </summary>
public sealed class OaxDocFormatInfo
{
    /// <summary>The format version (<c>@DocVersion</c>); 0 when the source did not declare one.</summary>
    public int DocVersion { get; init; }

    /// <summary>One declared axis and its values, in file order.</summary>
    public IReadOnlyList<OaxDocFormatAxisInfo> Axes { get; init; } = [];

    /// <summary>The <c>@note</c> entry — how to word documentation for this file type.</summary>
    public string? Note { get; init; }

    /// <summary>The <c>@examples</c> entry. Its text is always present so a client can show the words
    /// verbatim; on its own it is a wording guide and <b>not</b> an authoritative list, which is what
    /// the value entries are for.</summary>
    public string? ExamplesAreNotACatalogue { get; init; }
}

/// <summary>One axis of the format.</summary>
public sealed class OaxDocFormatAxisInfo
{
    /// <summary>The axis name, e.g. <c>documentation_status</c>, <c>pool_capability</c>.</summary>
    public string? Axis { get; init; }

    /// <summary>What the axis describes.</summary>
    public string? Purpose { get; init; }

    /// <summary>The field type:<c> closed</c>, <c>open</c> or <c>derived</c>.</summary>
    public string? Type { get; init; }

    /// <summary>Confusions a reader might make with this axis.</summary>
    public string? NotToConfuseWith { get; init; }

    /// <summary>Illustrative words only — never a list to match against.</summary>
    public IReadOnlyList<string> TrueExamples { get; init; } = [];

    /// <summary>The values declared for this axis, in file order. Empty for a type that lists none.</summary>
    public IReadOnlyList<OaxDocFormatValueInfo> Values { get; init; } = [];
}

/// <summary>One value of an axis.</summary>
public sealed class OaxDocFormatValueInfo
{
    /// <summary>The value word.</summary>
    public string? Value { get; init; }

    /// <summary>What the value means.</summary>
    public string? Meaning { get; init; }

    /// <summary>Other values or axes this one is easy to confuse it with.</summary>
    public string? NotToConfuseWith { get; init; }

    /// <summary><c>accepted</c> or <c>proposed</c>; consumers treat a proposed value as unavailable.</summary>
    public string? Status { get; init; }

    /// <summary>Analogue words in other languages; illustrative, never a list to reject against.</summary>
    public IReadOnlyList<string> Examples { get; init; } = [];
}
