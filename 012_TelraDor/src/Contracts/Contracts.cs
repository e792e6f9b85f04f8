using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// source_overview: samlet oversigt over appens kildekode (alle scripts).
/// Leverer data-karakteristika (sprog, længde) pr. script samt en
/// ContentHash, så kildekode kan sammenlignes uden at læse den igen.
/// </summary>
public sealed record OaxAppSourceOverviewContract(
    OaxNodeId LocalId,
    string GlobalId,
    string Version,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? MinRequiredApplicationVersion,
    string ParameterSignature,
    OaxRows<OaxAppSourceScriptEntryContract> Scripts,
    string ContentHash,
    string Masking,
    string Next);

/// <summary>
/// source_script entry — en enkelt kilde-blok pr. script i appen.
/// </summary>
public sealed record OaxAppSourceScriptEntryContract(
    string File,
    string Script,
    string Language,
    int Length);
