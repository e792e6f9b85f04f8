using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

// Render-neutral transport contracts. The MCP tool methods return these
// objects; the host serialises them into MCP structuredContent, and the human
// path renders them as text.
//
// JSON naming: MCP hosts are expected to serialise with camelCase member
// names. These contracts rely on that convention rather than applying
// explicit JSON attributes.

// -- Concept --

/// <summary>
/// The concept catalogue overview: the fixed header facts plus its entries in
/// CONCEPTS.md catalogue order and its guidance marks in topic order.
/// </summary>
public sealed record OaxConceptListContract(
    string Language,
    string AppliesTo,
    string About,
    int Count,
    List<OaxConceptEntryContract> Concepts,
    List<OaxConceptMarkContract> BestPracticeMarks);

/// <summary>
/// One <code>concepts</code> row as transport data (CONCEPTS.md): the stable
/// <see cref="Topic"/> identifier, the heading-free summary
/// <see cref="Title"/>, the one-clause <see cref="Purpose"/> and the
/// source-ordered <see cref="Headings"/> inside the body.
/// </summary>
public sealed record OaxConceptEntryContract(
    string Topic,
    string Title,
    string Purpose,
    List<string> Headings);

/// <summary>
/// One best-practice guidance mark: the <see cref="Mark"/> is the closed
/// guidance state (<code>good</code>, <code>better</code> or
/// <code>bad</code>), the <see cref="Topic"/> the topic it applies to.
/// </summary>
public sealed record OaxConceptMarkContract(
    string Mark,
    string Topic);

/// <summary>
/// One fetched <code>concepts[topic]</code> body (CONCEPTS.md): the stable
/// <see cref="Topic"/> identifier, the headed <see cref="Title"/>, the
/// fixed localization header facts (<see cref="Language"/>,
/// <see cref="AppliesTo"/>) and the rendered CONCEPTS.md-styled
/// <see cref="Text"/>, headings included, ready to relay verbatim.
/// </summary>
public sealed record OaxConceptContract(
    string Topic,
    string Title,
    string Language,
    string AppliesTo,
    string Text);

/// <summary>
/// Error envelope: <code>error</code> short stable code key,
/// <code>message</code> caller-ready text, <code>hint</code> recovery advice,
/// <code>reference</code> serviceability pointer.
/// </summary>
public sealed record OaxErrorContract(
    string Error,
    string Message,
    string Hint,
    string Reference);

/// <summary>
/// Self-description catalogue: the contract types the server emits. A host
/// enumerates drift-free from here.
/// Types only, no serializer attributes: MCP hosts are expected to serialise
/// with camelCase member names.
/// </summary>
public static class OaxContractCatalogue
{
    /// <summary>
    /// Every contract type the server emits needs an entry here, because hosts enumerate this list;
    /// a type left out is invisible to them. The initialiser runs once and every read returns that
    /// same list instance.
    /// </summary>
    public static IReadOnlyList<Type> Types { get; } =
    [
        typeof(OaxInstanceInfoContract),
        typeof(OaxInstanceActivityContract),
        typeof(OaxPairingContract),
        typeof(OaxApprovalPackageClosedContract),
        typeof(OaxCatalogueContract),
        typeof(OaxCatalogueEntryContract),
        typeof(OaxIoProfileContract),
        typeof(OaxSearchResultContract),
        typeof(OaxSearchHitContract),
        typeof(OaxAppDetailContract),
        typeof(OaxParameterContract),
        typeof(OaxValueListItemContract),
        typeof(OaxColumnMappingContract),
        typeof(OaxFileReferenceContract),
        typeof(OaxAppTermsListContract),
        typeof(OaxAppTermsContract),
        typeof(OaxAppExtensionTitleContract),
        typeof(OaxAppProfileListContract),
        typeof(OaxAppProfileContract),
        typeof(OaxColumnEffectContract),
        typeof(OaxAppProducesContract),
        typeof(OaxAppExtensionContract),
        typeof(OaxLocalVocabularyContract),
        typeof(OaxAppExplanationContract),
        typeof(OaxDocFormatContract),
        typeof(OaxDocFormatAxisContract),
        typeof(OaxDocFormatValueContract),
        typeof(OaxConceptListContract),
        typeof(OaxConceptEntryContract),
        typeof(OaxConceptMarkContract),
        typeof(OaxConceptContract),
        typeof(OaxProjectOverviewContract),
        typeof(OaxTokenBudgetContract),
        typeof(OaxAppUsageContract),
        typeof(OaxAppEffectProfileContract),
        typeof(OaxProjectBranchContract),
        typeof(OaxSubtreeAggregateContract),
        typeof(OaxBranchTotalsContract),
        typeof(OaxCultureContract),
        typeof(OaxAppCultureContract),
        typeof(OaxWorkingDirectoryContract),
        typeof(OaxProjectProgressContract),
        typeof(OaxProjectTreeContract),
        typeof(OaxProjectNodeContract),
        typeof(OaxProjectParameterInfoContract),
        typeof(OaxNodeColumnMappingContract),
        typeof(OaxMappedColumnContract),
        typeof(OaxNodeFormulaContract),
        typeof(OaxFormulaColumnContract),
        typeof(OaxProjectResultInfoContract),
        typeof(OaxTableColumnContract),
        typeof(OaxProjectReferenceContract),
        typeof(OaxProjectNodeDetailContract),
        typeof(OaxAppLocalizationContract),
        typeof(OaxAppParameterTextContract),
        typeof(OaxInsertedNodeContract),
        typeof(OaxInsertedBranchContract),
        typeof(OaxBranchNodeContract),
        typeof(OaxShownNodeContract),
        typeof(OaxRenamedNodeContract),
        typeof(OaxMovedNodeContract),
        typeof(OaxCopiedNodeContract),
        typeof(OaxParametersSetContract),
        typeof(OaxFilterCheckedContract),
        typeof(OaxImportMappingSetContract),
        typeof(OaxImportMappingRowContract),
        typeof(OaxColumnMappingSetContract),
        typeof(OaxColumnMappingRowContract),
        typeof(OaxProjectPropertyInfoContract),
        typeof(OaxParameterEntryContract),
        typeof(OaxColumnNamePageContract),
        typeof(OaxFullValueContract),
        typeof(OaxColumnStatisticsListContract),
        typeof(OaxColumnStatisticsContract),
        typeof(OaxColumnStatisticsTypeNoteContract),
        typeof(OaxExecutionPreviewContract),
        typeof(OaxSingleRunPreviewContract),
        typeof(OaxBranchRunPreviewContract),
        typeof(OaxExecutionReferenceContract),
        typeof(OaxExecutionResultContract),
        typeof(OaxExecutionFailureContract),
        typeof(OaxExecutionAbortContract),
        typeof(OaxExecutionPredecessorContract),
        typeof(OaxExecutionWallContract),
        typeof(OaxExecutionFillableContract),
        typeof(OaxResourcePoolContract),
        typeof(OaxResourceBaseFolderContract),
        typeof(OaxResourcePoolEntryContract),
        typeof(OaxAppSourceOverviewContract),
        typeof(OaxAppSourceScriptEntryContract),
        typeof(OaxAppSourceScriptContract),
        typeof(OaxCustomAppListContract),
        typeof(OaxCustomAppContract),
        typeof(OaxCustomAppMarkContract),
        typeof(OaxErrorContract)
    ];
}

/// <summary>
/// Opaque handle for a project node. A typed wrapper compared ordinally on its
/// <c>Value</c>; serialised as a plain JSON string or null.
/// </summary>
[JsonConverter(typeof(OaxNodeIdConverter))]
public readonly struct OaxNodeId : IEquatable<OaxNodeId>
{
    /// <summary>
    /// Internal, so only this assembly, including the converter, can create ids with a value.
    /// default(OaxNodeId) still exists and carries a null Value.
    /// </summary>
    internal OaxNodeId(string? value) => Value = value;

    public string? Value { get; }

    /// <summary>
    /// Null and empty both count as absent. Equals below still tells them apart, so two ids whose
    /// HasValue is false need not be equal.
    /// </summary>
    public bool HasValue => !string.IsNullOrEmpty(Value);

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so "A1" and "a1" are different nodes.
    /// </summary>
    public bool Equals(OaxNodeId other) => string.Equals(Value, other.Value, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is OaxNodeId other && Equals(other);

    /// <summary>
    /// A null Value hashes to 0. Any non-null Value, including "", uses the ordinal hash, which
    /// keeps hashing consistent with Equals.
    /// </summary>
    public override int GetHashCode() => Value is null ? 0 : StringComparer.Ordinal.GetHashCode(Value);

    /// <summary>
    /// Null and empty both render as "", so ToString cannot be used to tell them apart or to
    /// rebuild the id.
    /// </summary>
    public override string ToString() => Value ?? string.Empty;
}

/// <summary>
/// Opaque handle for a catalogue application. A typed wrapper compared
/// ordinally on its <c>Value</c>; serialised as a plain JSON string or null.
/// </summary>
[JsonConverter(typeof(OaxAppIdConverter))]
public readonly struct OaxAppId : IEquatable<OaxAppId>
{
    /// <summary>
    /// Follows the same rules as OaxNodeId: the constructor is internal, and default(OaxAppId)
    /// carries a null Value.
    /// </summary>
    internal OaxAppId(string? value) => Value = value;

    public string? Value { get; }

    /// <summary>
    /// Null and empty both count as absent, yet Equals below still tells them apart.
    /// </summary>
    public bool HasValue => !string.IsNullOrEmpty(Value);

    /// <summary>
    /// The comparison is ordinal and case-sensitive.
    /// </summary>
    public bool Equals(OaxAppId other) => string.Equals(Value, other.Value, StringComparison.Ordinal);

    public override bool Equals(object? obj) => obj is OaxAppId other && Equals(other);

    /// <summary>
    /// A null Value hashes to 0 and "" uses the ordinal hash, consistent with Equals.
    /// </summary>
    public override int GetHashCode() => Value is null ? 0 : StringComparer.Ordinal.GetHashCode(Value);

    public override string ToString() => Value ?? string.Empty;
}

/// <summary>
/// Bound through the attribute on OaxNodeId, so a node id appears in JSON as a bare string rather
/// than as an object with a Value member.
/// </summary>
internal sealed class OaxNodeIdConverter
    : System.Text.Json.Serialization.JsonConverter<OaxNodeId>
{
    public override OaxNodeId Read(
        ref System.Text.Json.Utf8JsonReader reader,
        Type typeToConvert,
        System.Text.Json.JsonSerializerOptions options)
    {
        // Only a string token yields a Value. A JSON null reaches this converter because OaxNodeId
        // is a value type, and it yields an id with a null Value, equal to default(OaxNodeId).
        return new OaxNodeId(
            reader.TokenType == System.Text.Json.JsonTokenType.String ? reader.GetString() : null);
    }

    public override void Write(
        System.Text.Json.Utf8JsonWriter writer,
        OaxNodeId value,
        System.Text.Json.JsonSerializerOptions options)
    {
        // A null Value is written as JSON null. An empty Value is written as "", so null and empty
        // stay distinct across a write and read.
        if (value.Value is null)
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteStringValue(value.Value);
        }
    }
}

/// <summary>
/// Bound through the attribute on OaxAppId, so an application id appears in JSON as a bare string.
/// </summary>
internal sealed class OaxAppIdConverter
    : System.Text.Json.Serialization.JsonConverter<OaxAppId>
{
    public override OaxAppId Read(
        ref System.Text.Json.Utf8JsonReader reader,
        Type typeToConvert,
        System.Text.Json.JsonSerializerOptions options)
    {
        // Follows the same rule as OaxNodeIdConverter.Read: a string token gives its text, and a
        // JSON null gives an id with a null Value.
        return new OaxAppId(
            reader.TokenType == System.Text.Json.JsonTokenType.String ? reader.GetString() : null);
    }

    public override void Write(
        System.Text.Json.Utf8JsonWriter writer,
        OaxAppId value,
        System.Text.Json.JsonSerializerOptions options)
    {
        // A null Value is written as JSON null and "" is written as "", keeping the two distinct
        // across a round trip.
        if (value.Value is null)
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteStringValue(value.Value);
        }
    }
}
