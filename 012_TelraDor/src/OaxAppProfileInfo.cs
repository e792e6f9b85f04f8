using System.Collections.Generic;

namespace TelraDor;

/// <summary>
/// The declared behaviour of an app, read from its <c>@OAXAppProfile</c> metadata. Parsed by
/// <see cref="TelraDor.Providers.OaxAppProfileCatalog"/>.
/// </summary>
public sealed class OaxAppProfileInfo
{
    /// <summary>The app's global id in the store.</summary>
    public string? GlobalId { get; init; }

    /// <summary>The stable app name, e.g. <c>FilterColumns</c>.</summary>
    public string? Name { get; init; }

    /// <summary>What the app is for, in one line.</summary>
    public string? Role { get; init; }

    /// <summary>A longer description, where the metadata supplies one.</summary>
    public string? Summary { get; init; }

    /// <summary>The value of <c>@OAXAppVersion</c>, if declared.</summary>
    public string? AppVersion { get; init; }

    /// <summary>One input row becomes <c>one</c>, <c>zero_or_one</c>, <c>many</c> or <c>variable</c> output rows.</summary>
    public string? RowEffect { get; init; }

    /// <summary>How the app changes the columns of its main result.</summary>
    public OaxColumnEffectInfo? ColumnEffect { get; init; }

    /// <summary><c>row</c>, <c>table</c>, <c>dataset</c> or <c>system</c>.</summary>
    public string? Scope { get; init; }

    /// <summary>The non-mandatory <c>OAXOrderDependent</c> flag; omitted when the app does not opt into ordered evaluation.</summary>
    public bool OrderDependent { get; init; }

    /// <summary>Every result axis the app reads (<c>@OAXConsumes</c>).</summary>
    public IReadOnlyList<string> Consumes { get; init; } = [];

    /// <summary>The category paths the app fits into (<c>@OAXCategory</c>). A chain such as
    /// <c>Computed.Tabular.Expressions.Row</c> collapses onto its <em>deepest</em> known category, the
    /// only one that parses alone; a path with <em>no</em> known element keeps its full text, since
    /// dropping it would erase the only placement there is.</summary>
    public IReadOnlyList<string> Operation { get; init; } = [];

    /// <summary>What the app emits as its main result (<c>@OAXProduces</c>).</summary>
    public IReadOnlyList<OaxAppProducesInfo> Produces { get; init; } = [];

    /// <summary>Extensions the app defines about existing axes (<c>@OAXExtensionForm</c>).</summary>
    public IReadOnlyList<OaxAppExtensionInfo> Extensions { get; init; } = [];

    /// <summary>Values the app means, spelled as they appear in its argument strings and column names
    /// (<c>@OAXLocalVocabulary</c>).</summary>
    public IReadOnlyList<OaxLocalVocabularyInfo> LocalVocabulary { get; init; } = [];
}

/// <summary>How an app changes the columns of the result it is handed — the difference between an app
/// that adds a column and a CASE app that changes every existing one.</summary>
public sealed class OaxColumnEffectInfo
{
    /// <summary><c>preserve</c>, <c>adds</c> or <c>rebuild</c>.</summary>
    public string? InputColumns { get; init; }

    /// <summary><c>none</c>, <c>known_set</c> or <c>unknown</c>.</summary>
    public string? AddsColumns { get; init; }

    /// <summary>Whether columns the input already had may change in value.</summary>
    public bool ModifiesExistingValues { get; init; }

    /// <summary>Whether the added column names are chosen by an argument.</summary>
    public bool DynamicColumnNames { get; init; }
}

/// <summary>One value of an app's <c>@OAXProduces</c> vocabulary.</summary>
public sealed class OaxAppProducesInfo
{
    /// <summary>The contract the app emits, e.g. <c>ResultColumn</c>, <c>MetadataTable</c>, <c>StatusOnly</c>.</summary>
    public string? Kind { get; init; }

    /// <summary>The specific value produced — a column name, a property name — where one is declared.</summary>
    public string? Name { get; init; }
}

/// <summary>One extension an app carries, from <c>@OAXExtensionForm</c>.</summary>
public sealed class OaxAppExtensionInfo
{
    /// <summary>When present the extension is merged into the named form, otherwise it carries its own suffix chain.</summary>
    public string? Name { get; init; }

    /// <summary>The human-readable label.</summary>
    public string? Title { get; init; }

    /// <summary>What the extension means.</summary>
    public string? Summary { get; init; }
}

/// <summary>One app-local word whose meaning must be looked up rather than guessed
/// (<c>@OAXLocalVocabulary</c>).</summary>
public sealed class OaxLocalVocabularyInfo
{
    /// <summary>The axis the word lives on.</summary>
    public string? Axis { get; init; }

    /// <summary>Which argument carries it, when the word is an argument value rather than a column name.</summary>
    public string? Field { get; init; }

    /// <summary>The word itself, spelled exactly as it appears where the app reads it.</summary>
    public string? Value { get; init; }

    /// <summary>What the word means.</summary>
    public string? Meaning { get; init; }
}
