using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// Oversigt over én custom-app-node i en .oax-fil.
///
/// <para>Felter:</para>
/// <list type="bullet">
///   <item><description><c>LocalId</c>, <c>NodeCount</c> — identifikatorer.</description></item>
///   <item><description><c>GlobalId</c> — app-id.</description></item>
///   <item><description><c>Version</c> — app-versions-streng.</description></item>
///   <item><description><c>State</c> — app-staten.</description></item>
///   <item><description><c>ErrorNumber</c> — fejlkode.</description></item>
///   <item><description><c>SourceAvailable</c> — om app-source kan hentes for denne node.</description></item>
///   <item><description><c>Reviewed</c> — om appen er gennemgået.</description></item>
///   <item><description><c>SignatureSha256</c> — SHA-256 af signaturen; udelades når den er null.</description></item>
///   <item><description><c>SignatureDataSha256</c> — SHA-256 over de signerede data.</description></item>
/// </list>
/// </summary>
public sealed record OaxCustomAppContract(
    OaxNodeId LocalId,
    int NodeCount,
    string GlobalId,
    string Version,
    string State,
    int ErrorNumber,
    bool SourceAvailable,
    bool Reviewed,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? SignatureSha256,
    string SignatureDataSha256);
