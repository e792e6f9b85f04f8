using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

// Antwort-Verträge für zopen.
//
// Einmal typed hier, serialisiert einheitlich über OaxContractSerializer —
// kein JsonObject an den Serverkanten. Null-Felder werden NICHT
// gestripped (OAX-zopen-Interface-Spec): explizit null trägt Semantik.

/// <summary>zopen.instance.info: versioniertes Instanz-Handshake.</summary>
public sealed record OaxInstanceInfoContract(
    string Application,
    string InstanceId,
    string Version,
    string Mode,
    string Language,
    string ProjectTitle,
    int AppCount,
    string StructureAccess,
    string StructureHint,
    string Pairing,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? AppSource = null);

/// <summary>zopen.pairing.info (Pairing-v2). <c>attemptsLeft</c> ist ein diagnostischer Hinweis.</summary>
public sealed record OaxPairingContract(
    string Status,
    bool Paired,
    int AttemptsLeft,
    string Hint);
