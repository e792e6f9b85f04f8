using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace OAAppFrame.Licensing
{
  /// <summary>
  /// Der Schlüsselspeicher mit den Verlagsschlüsseln, die vom Lizenzserver annehmbar sind. Jeder
  /// Verlag hat seinen eigenen Schlüssel, erkennbar an seiner GUID. Wer keiner von ihnen entspricht,
  /// aber gültig signiert ist, kommt nicht rein – eine GUID ohne passenden Schlüssel ist nichts wert.
  /// </summary>
  public static class VendorKeyRegistry
  {

    /// <summary>Der Name der Registerdatei.</summary>
    public const string RegisterFileName = "dorvitecNativeCore.dll";

    /// <summary>
    /// Der öffentliche Schlüssel, mit dem die Registerdatei signiert ist.
    /// </summary>
    private const string RegisterMasterPublicKeyXml = "<RSAKeyValue><Modulus>t8zu32+R2y8trw6Yv7ZDkhEor8DMDXoPjchGWbpnnoJUz5+TTlSGvaUmj5QHNqYF+oqkPZY9NzIbutY6T0ZwresvwGtKIRQ5h1JJQ/VftH3ErwZ82VvXpfP1ofMO8z9gqLJN+H25S5UKVW4lZs4BCV7gY7R0tNfuWlcC6DgK4FD+9THFSmLOQXoZHGLfudtqOYZ6wCaa7opMAYM8SRA7UE4nOWZwJ+WwFbfohNDIxWGrDooFl2uEyvRtURFI0psC2Q+X5jDvbgSXOTL9c7VvgpE2EFd1XZrq3KvKftAvySQMZBsnfoFFPqko1xO1qsvosyk4GfOo8jh6JO8e9CA/X4t6jwMDQLD9uzZDmfx9KUdZdAAu3yrYUhLvypqqSYeJxZbs7kpx/RljysETTZqC0l+CkL2bXbekvxFSvgQsejNG0FhKIBF/KcNXnzoMJzicDP+YsanfenclQPx1MLt1c1bueKVEfx9IZ43bw5w344N/dQNksIEFf5u0SDb5ORQ5xrvfKZnDXnP75jDdw37AstIoDlrlKaYPGnVjY4gSzhawLBu3nmPNXzLWyHSYfvnpu2hNLh4zmxEQXQeaNlbvXh/UA+zC93R5g/MEj2K37rN610RSbL6ClZJdabp6+so+LwJ7pA9TQvxMQx54twtZs9HtClEGyFOp5LO0hpi5zLE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>Das Element eines Verlagsschlüssels in der Registerdatei.</summary>
    private const string VendorKeyElement = "VendorKey";

    /// <summary>Die Attribute eines Verlagsschlüssels; alles andere ist unzulässig.</summary>
    private static readonly string[] VendorKeyAttributes =
      ["Guid", "Name", "Status", "Family", "Generation", "MinApplicationVersion"];

    /// <summary>
    /// Status eines Verlagsschlüssels. Die Werte sind fest und werden nie umnummeriert; in der
    /// Registerdatei stehen die Namen als Text.
    /// </summary>
    public enum KeyStatus
    {
      /// <summary>Schlüssel ist gültig.</summary>
      Active = 0,
      /// <summary>Nur noch für alte Lizenzen benutzt.</summary>
      Legacy = 1
    }

    /// <summary>Ein geprüfter Schlüsseleintrag.</summary>
    private sealed class TrustedVendorKey
    {
      public TrustedVendorKey(KeyStatus status, string name, string family, int generation, Version? minApplicationVersion,
                              string vendorGuid, string publicKeyXml)
      {
        // Blank names are rejected before trimming, and Name is set first so the later messages
        // can name the entry.
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("Invalid entry in VendorKeyRegistry: name is missing.");
        Name = name.Trim();
        // Family must be non-blank, must hold no underscore and must not parse as a GUID.
        if (string.IsNullOrWhiteSpace(family) || family.Contains('_') || Guid.TryParse(family, out _))
          throw new InvalidOperationException("Invalid entry '" + Name + "' in VendorKeyRegistry: family is missing or not valid.");
        Family = family.Trim();
        // Generations start at 1. GetKeyGeneration returns 0 for an unknown GUID, so that value
        // never matches a real entry.
        if (generation < 1) throw new InvalidOperationException("Invalid entry '" + Name + "' in VendorKeyRegistry: generation must be 1 or higher.");
        Generation = generation;
        MinApplicationVersion = minApplicationVersion;
        // RegisterEntry can carry any integer cast to KeyStatus, so this check is needed beyond
        // the parser's name check.
        if (!Enum.IsDefined(status)) throw new InvalidOperationException("Invalid entry '" + Name + "' in VendorKeyRegistry: status is not defined.");
        Status = status;
        // Guid.Empty is rejected like unparsable text.
        if (!Guid.TryParse(vendorGuid, out var guid) || guid == Guid.Empty)
          throw new InvalidOperationException("Invalid entry '" + Name + "' in VendorKeyRegistry: vendor GUID is not valid.");
        VendorGuid = guid;
        if (!TryParsePublicKey(publicKeyXml, out var modulus, out var exponent))
          throw new InvalidOperationException("Invalid entry '" + Name + "' in VendorKeyRegistry: the key must be an RSAKeyValue with Modulus and Exponent only.");
        Modulus = modulus;
        Exponent = exponent;
        // Rebuilt from the parsed bytes, so keys that differ only in whitespace or element layout
        // end up with identical text.
        PublicKeyXml = ToPublicKeyXml(modulus, exponent);
      }

      public string Name { get; }

      /// <summary>
      /// Die Sippe, zu der der Schlüssel gehört.
      /// </summary>
      public string Family { get; }

      /// <summary>
      /// Die Erneuerungsnummer in der Sippe; sie ist innerhalb einer Sippe eindeutig.
      /// </summary>
      public int Generation { get; }

      /// <summary>Die Mindestversion des Programms für diesen Schlüssel.</summary>
      public Version? MinApplicationVersion { get; }

      public Guid VendorGuid { get; }

      public KeyStatus Status { get; }

      public string PublicKeyXml { get; }

      public byte[] Modulus { get; }

      public byte[] Exponent { get; }

      public bool IsSameKey(byte[] modulus, byte[] exponent)
        => Modulus.AsSpan().SequenceEqual(modulus) && Exponent.AsSpan().SequenceEqual(exponent);
    }

    /// <summary>Ein Eintrag in der Registerdatei.</summary>
    public sealed record RegisterEntry(
      KeyStatus Status,
      string Name,
      string Family,
      int Generation,
      Version? MinApplicationVersion,
      Guid VendorGuid,
      string PublicKeyXml)
    {
    }

    /// <summary>
    /// Der Inhalt einer Registerdatei in einem Stück; <see cref="ErrorCode"/> ist 0, wenn sie geladen
    /// werden konnte. Sonst ist <see cref="Entries"/> leer.
    /// </summary>
    public sealed record RegisterFileInfo(
      int ErrorCode,
      IReadOnlyList<RegisterEntry> Entries,
      string? Version,
      string? CreatedAt,
      string? CreatedBy,
      string? KeyName,
      DateTimeOffset? SignedAt)
    {
    }

    /// <summary>
    /// Stays null until Load succeeds. After that it is set once and never replaced.
    /// </summary>
    private static volatile TrustedVendorKey[]? _keys;
    private static string? _masterPublicKeyXml;
    private static readonly object _LoadLock = new object();

    private static readonly NLog.Logger _Logger = NLog.LogManager.GetLogger("Framework");

    /// <summary>Gibt an, ob die Registerdatei geladen wurde.</summary>
    public static bool IsLoaded => _keys is not null;

    /// <summary>
    /// Every query goes through here, so all lookups throw until Load has succeeded.
    /// </summary>
    private static TrustedVendorKey[] Keys
      => _keys ?? throw new InvalidOperationException("The vendor key register has not been loaded.");

    /// <summary>
    /// Lädt die Registerdatei <paramref name="path"/>, signiert mit dem Masterschlüssel aus der
    /// Programmdatei.
    /// </summary>
    /// <param name="path">Der Pfad zur Registerdatei.</param>
    /// <exception cref="VendorKeyRegistryException">Die Registerdatei fehlt oder ist nicht gültig.</exception>
    public static void Load(string path)
      => Load(path, RegisterMasterPublicKeyXml);

    /// <summary>
    /// Lädt die Registerdatei <paramref name="path"/>, signiert mit <paramref name="masterPublicKeyXml"/>.
    /// </summary>
    private static void Load(string path, string masterPublicKeyXml)
    {
      // Checked outside the lock, because it depends only on the argument.
      if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("No path to the vendor key register was given.", nameof(path));

      lock (_LoadLock)
      {
        // The registry is loaded only once per process. A second call throws even for the same
        // path.
        if (_keys is not null) throw new InvalidOperationException("The vendor key register has already been loaded.");
        // Error numbers keep to one rule: 7211 means the file does not exist, 7212 means the
        // master key could not be parsed or the file could not be opened and verified with it, and
        // 7213 means the signature held but the contents failed the checks.
        if (!File.Exists(path)) throw LoadFailed(path, 7211);

        // Nothing is assigned before ReadRegister succeeds, so a failed load leaves the registry
        // unloaded and Load may be called again.
        var errorCode = ReadRegister(path, masterPublicKeyXml, out var keys, out var store);
        if (errorCode != 0) throw LoadFailed(path, errorCode);

        // The master key is written before the volatile write of _keys. A reader that sees _keys
        // set therefore also sees the master key, which TryOpenMasterSigned relies on.
        Volatile.Write(ref _masterPublicKeyXml, masterPublicKeyXml);
        _keys = keys;
        // The store is non-null whenever ReadRegister returned 0.
        var info = store!.GetDataBlock(SignedStoreHandler.DataBlockId.DORVITEC_OAVendorKeyInfos);
        _Logger.Info($"Loaded '{path}': version {info?.GetItem("Version")?.Value ?? "-"}, created {info?.GetItem("CreatedAt")?.Value ?? "-"}.");
      }
    }

    /// <summary>
    /// Meldet eine nicht nutzbare Registerdatei mit ihrer Fehlernummer.
    /// </summary>
    private static VendorKeyRegistryException LoadFailed(string path, int errorCode)
    {
      _Logger.Error($"A required file cannot be used: '{path}'. Internal error number {errorCode}.");
      return new VendorKeyRegistryException(errorCode, path);
    }

    /// <summary>
    /// Liest eine Registerdatei und liefert ihre Schlüssel, geprüft und in der gespeicherten
    /// Reihenfolge, und den geöffneten Speicher. Eine gültige Signatur allein macht sie nicht
    /// nutzbar.
    /// </summary>
    private static int ReadRegister(string path, string masterPublicKeyXml, out TrustedVendorKey[]? keys, out SignedStoreHandler.ItemStore? store)
    {
      keys = null;
      store = null;

      // Short-circuits in order. The master key is re-serialized from its parsed bytes before use,
      // so formatting in the given XML does not matter.
      if (string.IsNullOrWhiteSpace(path)
          || !TryParsePublicKey(masterPublicKeyXml, out var modulus, out var exponent)
          || !SignedStoreHandler.ItemStore.TryOpenEncrypted(path, ToPublicKeyXml(modulus!, exponent!), out store, out _))
      {
        return 7212;
      }
      try
      {
        // Both reading and cross-checking must pass before keys is assigned, so keys stays null
        // whenever 7213 is returned.
        var readKeys = ReadKeys(store);
        Validate(readKeys);
        keys = readKeys;
        return 0;
      }
      catch (Exception ex) when (ex is InvalidDataException or InvalidOperationException or XmlException)
      {
        // Only these three exception types become 7213. Any other exception propagates to the
        // caller.
        return 7213;
      }
    }

    /// <summary>
    /// Prüft eine Liste von Registereinträgen wie beim Laden: Pflichtfelder, eindeutige Namen,
    /// GUIDs und Schlüssel, genau ein aktiver Schlüssel.
    /// </summary>
    public static void ValidateEntries(IEnumerable<RegisterEntry> entries)
      => Validate(ToTrustedKeys(entries));

    /// <summary>
    /// Liest eine Registerdatei und meldet ihren Inhalt, ohne sie zu übernehmen.
    /// </summary>
    public static RegisterFileInfo CheckRegisterFile(string path)
      => CheckRegisterFile(path, RegisterMasterPublicKeyXml);

    // Wie CheckRegisterFile, gegen den angegebenen Masterschlüssel.
    public static RegisterFileInfo CheckRegisterFile(string path, string masterPublicKeyXml)
    {
      TrustedVendorKey[]? keys = null;
      SignedStoreHandler.ItemStore? store = null;
      // Neither check reads or writes _keys, so a file can be inspected before or after Load.
      var errorCode = string.IsNullOrWhiteSpace(path) || !File.Exists(path)
                        ? 7211
                        : ReadRegister(path, masterPublicKeyXml, out keys, out store);
      if (errorCode != 0) return new RegisterFileInfo(errorCode, [], null, null, null, null, null);

      var info = store!.GetDataBlock(SignedStoreHandler.DataBlockId.DORVITEC_OAVendorKeyInfos);
      // Entries keep the order in which they are stored in the file.
      var entries = keys!.Select(k => new RegisterEntry(k.Status, k.Name, k.Family, k.Generation, k.MinApplicationVersion, k.VendorGuid, k.PublicKeyXml)).ToArray();
      return new RegisterFileInfo(0, entries, info?.GetItem("Version")?.Value, info?.GetItem("CreatedAt")?.Value, info?.GetItem("CreatedBy")?.Value, store.KeyName, store.SignedAt);
    }

    /// <summary>
    /// Gibt an, ob <paramref name="publicKeyXml"/> der Masterschlüssel ist, mit dem die
    /// Registerdatei signiert wird. Verglichen werden Modulus und Exponent.
    /// </summary>
    public static bool IsRegisterMasterKey(string? publicKeyXml)
      => TryParsePublicKey(publicKeyXml, out var modulus, out var exponent)
         && TryParsePublicKey(RegisterMasterPublicKeyXml, out var masterModulus, out var masterExponent)
         && modulus.AsSpan().SequenceEqual(masterModulus)
         && exponent.AsSpan().SequenceEqual(masterExponent);

    /// <summary>
    /// Öffnet eine Registerdatei mit dem Masterschlüssel; <c>false</c>, wenn die Datei nicht damit
    /// signiert ist oder ihre Signatur nicht stimmt.
    /// </summary>
    public static bool TryOpenWithRegisterMaster(string path, out SignedStoreHandler.ItemStore? store)
      => SignedStoreHandler.ItemStore.TryOpenEncrypted(path, RegisterMasterPublicKeyXml, out store, out _);

    /// <summary>Macht aus den Registereinträgen geprüfte Schlüssel.</summary>
    private static TrustedVendorKey[] ToTrustedKeys(IEnumerable<RegisterEntry> entries)
      => (entries ?? throw new ArgumentNullException(nameof(entries)))
         .Select(e => new TrustedVendorKey(e.Status, e.Name, e.Family, e.Generation, e.MinApplicationVersion, e.VendorGuid.ToString("D"), e.PublicKeyXml)).ToArray();

    /// <summary>
    /// Liest die Schlüssel aus dem Datenblock der Verlagsschlüssel; jeder Eintrag muss unter der
    /// GUID seines Verlags stehen.
    /// </summary>
    private static TrustedVendorKey[] ReadKeys(SignedStoreHandler.ItemStore store)
    {
      var block = store.GetDataBlock(SignedStoreHandler.DataBlockId.DORVITEC_OAVendorKeys)
                    ?? throw new InvalidDataException("The register holds no vendor keys.");
      var keys = new List<TrustedVendorKey>();
      foreach (SignedStoreHandler.CollectionItem collectionItem in block.Items)
      {
        var key = ParseVendorKey(collectionItem.Value);
        // The item found under this entry's own GUID text, in "D" form, must be this very item. An
        // entry filed under any other key is rejected even if its content is valid.
        if (!ReferenceEquals(block.GetItem(key.VendorGuid.ToString("D")), collectionItem))
          throw new InvalidDataException("The entry '" + key.Name + "' is not filed under its vendor GUID.");
        keys.Add(key);
      }
      return keys.ToArray();
    }

    /// <summary>
    /// Liest ein Schlüsselelement: nur die bekannten Attribute und genau ein <c>RSAKeyValue</c>
    /// als Kindelement.
    /// </summary>
    private static TrustedVendorKey ParseVendorKey(string? value)
    {
      if (string.IsNullOrWhiteSpace(value)) throw new InvalidDataException("An entry of the register is empty.");

      var element = XElement.Parse(value);
      if (element.Name != VendorKeyElement) throw new InvalidDataException("An entry of the register is not a vendor key.");
      // An attribute in any namespace is rejected, even when its local name is one of the known
      // ones.
      if (element.Attributes().Any(a => a.Name.Namespace != XNamespace.None || !VendorKeyAttributes.Contains(a.Name.LocalName)))
        throw new InvalidDataException("An entry of the register carries an unknown attribute.");
      var keyElements = element.Elements().ToArray();
      // Whitespace between elements is allowed. Any other text, or more or fewer than one child
      // element, is rejected.
      if (keyElements.Length != 1 || element.Nodes().OfType<XText>().Any(t => !string.IsNullOrWhiteSpace(t.Value)))
        throw new InvalidDataException("An entry of the register must hold exactly one key.");

      var name = (string?)element.Attribute("Name");
      var status = (string?)element.Attribute("Status");
      // Matches exact, case-sensitive names only. Numeric text such as "0" is refused, which
      // Enum.Parse alone would accept.
      if (status is null || !Enum.GetNames<KeyStatus>().Contains(status))
        throw new InvalidDataException("The entry '" + name + "' has no valid status.");
      // NumberStyles.None allows digits only. "3" passes, while "+3", " 3" and "-1" fail, as does
      // a value beyond int range.
      if (!int.TryParse((string?)element.Attribute("Generation"), NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var generation))
        throw new InvalidDataException("The entry '" + name + "' has no valid generation.");
      Version? minApplicationVersion = null;
      var minVersionText = (string?)element.Attribute("MinApplicationVersion");
      // A missing attribute leaves the version null. An attribute that is present but unparsable,
      // including an empty one, is an error.
      if (minVersionText is not null && !Version.TryParse(minVersionText, out minApplicationVersion))
        throw new InvalidDataException("The entry '" + name + "' has no valid minimum program version.");
      // Name, Family and Guid may still be null here. The constructor rejects them through
      // IsNullOrWhiteSpace and Guid.TryParse.
      return new TrustedVendorKey(Enum.Parse<KeyStatus>(status), name!, (string?)element.Attribute("Family")!, generation, minApplicationVersion,
                                  (string?)element.Attribute("Guid")!, keyElements[0].ToString(SaveOptions.DisableFormatting));
    }

    /// <summary>
    /// Prüft eine Signatur gegen den aktiven Schlüssel des Verlags.
    /// </summary>
    public static bool VerifyWithCurrentKeys(Guid vendorGuid, string? data, string signature)
      => Verify(vendorGuid, data, signature, activeOnly: true);

    /// <summary>
    /// Prüft eine Signatur gegen jeden registrierten Schlüssel des Verlags, auch gegen alte.
    /// </summary>
    public static bool VerifyWithRegisteredKey(Guid vendorGuid, string? data, string signature)
      => Verify(vendorGuid, data, signature, activeOnly: false);

    private static bool Verify(Guid vendorGuid, string? data, string signature, bool activeOnly)
    {
      // Returns false before touching Keys, so these inputs never throw, even before loading.
      if (data is null || string.IsNullOrEmpty(signature)) return false;
      foreach (var key in Keys)
      {
        if (activeOnly && key.Status != KeyStatus.Active) continue;
        if (key.VendorGuid != vendorGuid) continue;
        try
        {
          // GUIDs are unique in a loaded register, so at most one key reaches this call.
          if (new dorlaVik.VerifyHandler().VerifySignature(data, signature, key.PublicKeyXml)) return true;
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
          // Eine kaputte Signatur zählt als nicht geprüft.
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// Gibt an, ob es zur <paramref name="vendorGuid"/> einen aktiven Schlüssel gibt.
    /// </summary>
    public static bool IsActiveVendorGuid(Guid vendorGuid)
      => Keys.Any(k => k.Status == KeyStatus.Active && k.VendorGuid == vendorGuid);

    /// <summary>
    /// Ruft den Schlüssel <paramref name="vendorGuid"/> ab, falls vorhanden.
    /// </summary>
    public static bool TryGetLicenseVerificationKey(Guid vendorGuid, out string? publicKeyXml)
    {
      // Finds legacy keys as well as active ones. There is at most one match because GUIDs are
      // unique.
      var key = Keys.FirstOrDefault(k => k.VendorGuid == vendorGuid);
      publicKeyXml = key?.PublicKeyXml;
      return key is not null;
    }

    /// <summary>Sippe eines Verlagsschlüssels.</summary>
    public static string? GetKeyFamily(Guid vendorGuid)
      => Keys.FirstOrDefault(k => k.VendorGuid == vendorGuid)?.Family;

    /// <summary>Erneuerungsnummer eines Verlagsschlüssels.</summary>
    public static int GetKeyGeneration(Guid vendorGuid)
      => Keys.FirstOrDefault(k => k.VendorGuid == vendorGuid)?.Generation ?? 0;

    /// <summary>
    /// Die Mindestversion des Programms für den aktiven Schlüssel.
    /// </summary>
    public static Version ActiveKeyMinApplicationVersion
      => Keys.First(k => k.Status == KeyStatus.Active).MinApplicationVersion!;

    /// <summary>Gibt an, ob zwei Verlagsschlüssele zur gleichen Sippe gehören.</summary>
    public static bool IsSameKeyFamily(Guid vendorGuid, Guid otherVendorGuid)
    {
      // The same GUID counts as the same family even when it is not registered.
      if (vendorGuid == otherVendorGuid) return true;
      var first = GetKeyFamily(vendorGuid);
      // An unknown first GUID gives false. Family names compare case-sensitively.
      return first is not null && string.Equals(first, GetKeyFamily(otherVendorGuid), StringComparison.Ordinal);
    }

    /// <summary>
    /// Gibt an, ob <paramref name="vendorGuid"/> ein früherer Schlüssel derselben Sippe ist wie
    /// <paramref name="successorVendorGuid"/>, also eine kleinere Erneuerungsnummer hat.
    /// </summary>
    public static bool IsPredecessorKey(Guid vendorGuid, Guid successorVendorGuid)
      => vendorGuid != successorVendorGuid && IsSameKeyFamily(vendorGuid, successorVendorGuid)
         && GetKeyGeneration(vendorGuid) < GetKeyGeneration(successorVendorGuid);

    /// <summary>Die GUIDs der aktiven Verlagsschlüssel, für Prüfer.</summary>
    public static IReadOnlyList<Guid> ActiveVendorGuids
      => Keys.Where(k => k.Status == KeyStatus.Active).Select(k => k.VendorGuid).ToArray();

    /// <summary>
    /// GUIDs und Schlüssel der Schlüssel mit Status <see cref="KeyStatus.Legacy"/>.
    /// </summary>
    public static IReadOnlyList<(Guid VendorGuid, string PublicKeyXml)> LegacyKeys
      => Keys.Where(k => k.Status == KeyStatus.Legacy).Select(k => (k.VendorGuid, k.PublicKeyXml)).ToArray();

    /// <summary>
    /// Gibt an, ob die <paramref name="vendorGuid"/> oder der öffentliche Schlüssel
    /// <paramref name="publicKeyXml"/> bereits im Register geführt wird.
    /// </summary>
    public static bool IsRegisteredVendorKey(Guid vendorGuid, string? publicKeyXml)
    {
      // An unparsable key only drops the key comparison; the GUID is still checked.
      var parsed = TryParsePublicKey(publicKeyXml, out var modulus, out var exponent);
      return Keys.Any(k => k.VendorGuid == vendorGuid || (parsed && k.IsSameKey(modulus!, exponent!)));
    }

    /// <summary>
    /// Öffnet eine Datei, die mit dem Masterschlüssel der geladenen Registerdatei signiert ist;
    /// <c>false</c>, wenn die Datei nicht damit signiert ist oder ihre Signatur nicht stimmt.
    /// </summary>
    public static bool TryOpenMasterSigned(string path, out SignedStoreHandler.ItemStore? store)
    {
      // Wirft, wenn die Registerdatei noch nicht geladen wurde.
      _ = Keys;
      // Uses the master key that Load was given, which is not necessarily the built-in one.
      return SignedStoreHandler.ItemStore.TryOpenEncrypted(path, Volatile.Read(ref _masterPublicKeyXml), out store, out _);
    }

    /// <summary>
    /// Gibt an, ob der Verlagsschlüssel <paramref name="vendorKey"/> Signaturen erzeugt, die mit dem
    /// aktiven Schlüssel seines Verlags geprüft werden können.
    /// </summary>
    public static bool IsAllowedForSigning(dorlaVik.VendorKey? vendorKey)
    {
      if (vendorKey is null) return false;
      // Fresh random data on each call, so the result does not hinge on a fixed input. 32 bytes
      // give 44 Base64 characters.
      var data = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
      string signature;
      try { signature = vendorKey.CreateSignature(data); }
      catch (CryptographicException) { return false; }
      // Checks against the active key only, so a vendor key whose only match is a legacy entry
      // yields false.
      return VerifyWithCurrentKeys(vendorKey.Guid, data, signature);
    }

    /// <summary>
    /// Prüft die Einträge untereinander: eindeutige Namen, GUIDs, Schlüssel und Erneuerungsnummern,
    /// genau ein aktiver Schlüssel mit Mindestversion und der höchsten Erneuerungsnummer seiner Sippe.
    /// </summary>
    private static void Validate(TrustedVendorKey[] keys)
    {
      // Each pair is compared once, giving n·(n−1)/2 comparisons.
      for (var i = 0; i < keys.Length; i++)
      {
        for (var j = i + 1; j < keys.Length; j++)
        {
          var first = keys[i];
          var second = keys[j];
          // Names clash regardless of case, so "Alpha" and "ALPHA" cannot both appear.
          if (string.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Invalid entries in VendorKeyRegistry: name '" + first.Name + "' occurs twice.");
          if (first.VendorGuid == second.VendorGuid)
            throw new InvalidOperationException($"Invalid entries in VendorKeyRegistry: '{first.Name}' and '{second.Name}' share a vendor GUID.");
          if (first.IsSameKey(second.Modulus, second.Exponent))
            throw new InvalidOperationException($"Invalid entries in VendorKeyRegistry: '{first.Name}' and '{second.Name}' share a key.");
          // Family names compare ordinally here, as in IsSameKeyFamily.
          if (first.Family == second.Family && first.Generation == second.Generation)
            throw new InvalidOperationException($"Invalid entries in VendorKeyRegistry: '{first.Name}' and '{second.Name}' share a generation in family '{first.Family}'.");
        }
      }

      foreach (var activeKey in keys.Where(k => k.Status == KeyStatus.Active))
      {
        if (activeKey.MinApplicationVersion is null)
          throw new InvalidOperationException("Invalid entries in VendorKeyRegistry: the active key '" + activeKey.Name + "' has no minimum program version.");
        // Example: in one family, generation 1 Legacy with generation 2 Active passes. Generation
        // 2 Active with generation 3 Legacy fails.
        if (keys.Any(k => k.Family == activeKey.Family && k.Generation > activeKey.Generation))
          throw new InvalidOperationException($"Invalid entries in VendorKeyRegistry: the active key '{activeKey.Name}' does not have the highest generation in family '{activeKey.Family}'.");
      }

      // Zero active keys, two active keys and an empty register all fail here.
      var activeCount = keys.Count(k => k.Status == KeyStatus.Active);
      if (activeCount != 1)
        throw new InvalidOperationException($"Invalid entries in VendorKeyRegistry: exactly one active key expected, found {activeCount}.");
    }

    private static bool TryParsePublicKey(string? xml, out byte[]? modulus, out byte[]? exponent)
    {
      modulus = null;
      exponent = null;
      if (string.IsNullOrWhiteSpace(xml)) return false;

      try
      {
        var root = XElement.Parse(xml);
        // Exactly two child elements named Modulus and Exponent. Two Modulus elements fail because
        // Exponent is then missing.
        var names = root.Elements().Select(e => e.Name.LocalName).ToArray();
        if (root.Name.LocalName != "RSAKeyValue" || names.Length != 2
            || !names.Contains("Modulus") || !names.Contains("Exponent"))
        {
          return false;
        }

        modulus = Convert.FromBase64String(root.Element("Modulus")!.Value);
        exponent = Convert.FromBase64String(root.Element("Exponent")!.Value);
        // Empty Base64 content decodes to zero bytes and is rejected.
        if (modulus.Length == 0 || exponent.Length == 0) return false;

        // Ein Schlüssel, den der Anbieter nicht laden kann, gilt als ungültig.
        using var provider = new RSACryptoServiceProvider();
        // A CryptographicException from loading the key is caught below and turns into false.
        provider.FromXmlString(ToPublicKeyXml(modulus, exponent));
        return true;
      }
      catch (Exception ex) when (ex is XmlException or FormatException or CryptographicException)
      {
        return false;
      }
    }

    /// <summary>
    /// Baut den RSAKeyValue-Text aus Modulus und Exponent.
    /// </summary>
    private static string ToPublicKeyXml(byte[] modulus, byte[] exponent)
      => "<RSAKeyValue><Modulus>" + Convert.ToBase64String(modulus) + "</Modulus>"
         + "<Exponent>" + Convert.ToBase64String(exponent) + "</Exponent></RSAKeyValue>";
  }
}
