using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

// Kompilierte Antwort-Verträge.
//
// Einmal typed hier, serialisiert einheitlich über OaxContractSerializer.
// Kein JsonObject an den Serverkanten: der OaxContractResolver hat damit
// etwas, das er abweisen kann.

/// <summary>OAX.CustomApp.Mark: emittierte Markierung einer OAX-CustomApp. <c>localId</c> ist eine Read-Time-ID — Stale-Handling wie bei jedem <c>loc:</c>-Ziel.</summary>
public sealed record OaxCustomAppMarkContract(
    OaxNodeId LocalId,
    string GlobalId,
    string Version,
    string State,
    int NodeCount,
    string SignatureSha256,
    string Next);

/// <summary>OAX.App.Source.Script: enthaltenes Skript als *.macc — teacher-export, NICHT generate-roundtrip-stabil; Masking-Transparenz wie OAX.File.Read. <c>localId</c> ist eine Read-Time-ID.</summary>
public sealed record OaxAppSourceScriptContract(
    OaxNodeId LocalId,
    string File,
    int Offset,
    int Length,
    string Text,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    int? ContinueAt,
    string ContentHash,
    int MaskedSecrets,
    string Masking);
