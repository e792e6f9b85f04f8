using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ApplicationLogic.Licensing
{
  /// <summary>
  /// One app signature export entry: a global id with one version, its producer
  /// (vendor guid) and the producer's signature.
  /// </summary>
  public sealed record AppSignatureEntry(string GlobalId, string Version, Guid VendorGuid, string Signature);

  /// <summary>
  /// One custom (non app-store) app signature export entry:
  /// id, version, producer, signature over the signature data and the related scripts.
  /// </summary>
  public sealed record CustomAppSignatureEntry(string GlobalId, string Version, Guid VendorGuid, string Signature,
    string SignatureData, string LicenseBinding, IReadOnlyList<CustomAppScript> Scripts);

  /// <summary>
  /// One re-import script of a custom app.
  /// </summary>
  public sealed record CustomAppScript(string Name, string Language, string EncryptedSource);

  /// <summary>
  /// An export of app signatures: the app store apps of the current license data
  /// together with custom apps (format version 2).
  /// </summary>
  public sealed record AppSignatureExport(int FormatVersion, IReadOnlyList<AppSignatureEntry> Signatures,
    IReadOnlyList<CustomAppSignatureEntry> CustomApps)
  {
    /// <summary>
    /// Version 2 is the format that carries CustomApps next to Signatures.
    /// </summary>
    public const int CurrentFormatVersion = 2;
  }

  /// <summary>
  /// Serialization of app signature export files and hashing of signatures.
  /// </summary>
  public static class SignatureListFormat
  {
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
      WriteIndented = true,
      PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
      Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// Normalizes a given base64 signature to its canonical base64 together with its lower-case hex SHA-256 hash.
    /// </summary>
    public static (string Base64, string Sha256) NormalizeSignature(string signature)
    {
      // Throws FormatException for text that is not base64. The hash is taken over the decoded
      // bytes, so two encodings of the same bytes give the same result.
      byte[] bytes = Convert.FromBase64String(signature);
      return (Convert.ToBase64String(bytes), Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(bytes)));
    }

    /// <summary>
    /// The lower-case hex SHA-256 of the signature data of a custom app.
    /// </summary>
    public static string HashSignatureData(string signatureData)
    {
      // Null is hashed as the empty string, so null and "" give the same hash.
      return Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(signatureData ?? string.Empty)));
    }

    public static void WriteList<T>(IEnumerable<T> entries, string path)
    {
      WriteJson(entries, path);
    }

    /// <summary>
    /// Writes a value as UTF-8 (no BOM) JSON.
    /// </summary>
    public static void WriteJson<T>(T value, string path)
    {
      // Overwrites an existing file at path.
      File.WriteAllText(path, JsonSerializer.Serialize(value, JsonOptions), new UTF8Encoding(false));
    }
  }
}
