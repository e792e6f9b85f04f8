using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// One entry in the cumulative app-use histogram exposed by oax_session_context.
/// GlobalId is the ApplicationLogic GlobalId to pass back to oax_context_request
/// (which validates the exact VersionRange). Counts are per-session only and never
/// leave the process.
/// </summary>
public sealed record OaxAppUsageContract(
    OaxAppId GlobalId,
    string? DisplayName,
    string? Version,
    string? Role,
    string? Category,
    int UsageCount,
    string? InstalledVersion,
    bool IsInstalled,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    OaxAppEffectProfileContract? Profile);

/// <summary>
/// The curated structural effect summary for one app. Null when the session snapshot's
/// curated effect set does not contain this app's name — the same loud-null honesty the
/// oax_context_request Lifecycle section uses (we never guess a profile).
/// ColumnEffect uses the vocabulary oax_purpose_header already enumerates: a fixed value,
/// Passthrough, Add(name), Replace(name), RenameColumn, TracksHeaderCount, TracksCodeLength,
/// or Opaque. DocDescribesOtherVersion is true/false only when DocVersion and InstalledVersion
/// are both known; null means insufficient data.
/// </summary>
public sealed record OaxAppEffectProfileContract(
    string? Summary,
    System.Collections.Generic.List<string> Consumes,
    string? RowEffect,
    OaxColumnEffectContract ColumnEffect,
    string? Scope,
    bool OrderDependent,
    System.Collections.Generic.List<string> Operation,
    System.Collections.Generic.List<OaxAppProducesContract> Produces,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    bool? DocDescribesOtherVersion);
