using dorlaVik;
using OAAppFrame.Licensing;
using System;
using System.Collections.Generic;
using System.IO;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// Builds legacy lists and signs them with the Master key.
    /// </summary>
    public static class LegacyListWriter
    {
        /// <summary>
        /// MAX_PATH, including the closing nul. A list path must be shorter.
        /// </summary>
        public const int MaxPathLength = 260;

        /// <summary>
        /// The key that signs a list. It must be the Master key of this build and must not itself
        /// be a vendor key.
        /// </summary>
        public static VendorKey LoadMasterKey(string path, string origin, Func<Guid, string, bool> isVendorKey)
        {
            // Loading throws first, so a missing or unreadable file never reaches the Master-key
            // check.
            VendorKey key = LoadKeyFile(path);

            if (!VendorKeyRegistry.IsRegisterMasterKey(key.GetPublicKey()))
            {
                throw new InvalidDataException($"Der Schlüssel zum Signieren ({key.Guid:D}, aus {origin}) ist nicht der Master-Key dieses Builds.");
            }

            // With no isVendorKey given, only the Master-key check applies.
            if (isVendorKey != null && isVendorKey.Invoke(key.Guid, key.GetPublicKey()))
            {
                throw new InvalidDataException(
                    $"Der Schlüssel zum Signieren ({key.Guid:D}) ist selbst ein Herstellerschlüssel. " +
                    "Register und Legacy-Listen werden mit dem Master-Key signiert, nicht mit einem Herstellerschlüssel.");
            }

            return key;
        }

        /// <summary>
        /// The file name of the key, with the guid, so a list shows which key it is signed with.
        /// </summary>
        public static string KeyNameOf(string path, VendorKey key)
        {
            // Example: "keys\master.key" with guid G gives "master {G}", with G in the hyphenated
            // D form.
            return $"{Path.GetFileNameWithoutExtension(path)} {{{key.Guid:D}}}";
        }

        public static VendorKey LoadKeyFile(string path)
        {
            // The full path is what the error messages show, so they name where the file was
            // looked for.
            string fullPath = Path.GetFullPath(path);

            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Schlüsseldatei zum Signieren nicht gefunden: " + fullPath, fullPath);
            }

            VendorKey key;

            try
            {
                key = VendorKey.Load(fullPath);
            }
            catch (Exception ex)
            {
                // Every load failure becomes InvalidDataException carrying only the exception type
                // name and the path; the original exception is not attached.
                throw new InvalidDataException("Schlüsseldatei zum Signieren nicht lesbar (" + ex.GetType().Name + "): " + fullPath);
            }

            // A key without PK counts as no key at all.
            if (key == null || string.IsNullOrEmpty(key.PK))
            {
                throw new InvalidDataException("Schlüsseldatei zum Signieren enthält keinen Schlüssel: " + fullPath);
            }

            return key;
        }

        /// <summary>
        /// Checks that the path is short enough and that no list exists there yet.
        /// </summary>
        public static void CheckTarget(string path)
        {
            // A length of exactly 260 is refused as well, because the closing nul needs the last
            // place.
            if (path.Length >= MaxPathLength)
            {
                throw new InvalidOperationException(
                    $"Der Pfad der Legacy-Liste ist {path.Length} Zeichen lang, erlaubt sind weniger als {MaxPathLength}. " +
                    $"Kürzeren Namen oder kürzeres Verzeichnis wählen: {path}");
            }

            // An existing list is never overwritten; a new name or folder is needed.
            if (File.Exists(path))
            {
                throw new InvalidOperationException("Die Legacy-Liste gibt es schon, sie wird nicht überschrieben: " + path);
            }
        }

        /// <summary>
        /// Signs the entries into one legacy list together with the legacy keys and the store
        /// meta data. <paramref name="keyName"/> is handed to the save together with the key.
        /// </summary>
        public static void Write(
            string path,
            IReadOnlyList<AppSignatureEntry> entries,
            IEnumerable<(Guid guid, string certificate)> legacyKeys,
            VendorKey signingKey,
            string keyName,
            IReadOnlyDictionary<string, string> storeMeta)
        {
            // Keys, then signatures, then meta, and Save comes last, so a failure in any earlier
            // step means Save is never called.
            var creator = new evviRio.LegCreator();

            foreach ((Guid guid, string certificate) in legacyKeys)
            {
                creator.AddVendorKey(guid, certificate);
            }

            foreach (AppSignatureEntry entry in entries)
            {
                // AddSignature returns false for a signature already added, and one duplicate
                // aborts the whole list.
                if (!creator.AddSignature(entry.Signature))
                {
                    throw new InvalidDataException($"Legacy-Liste: Die Signatur von {entry.GlobalId} v{entry.Version} ist doppelt.");
                }
            }

            foreach (KeyValuePair<string, string> meta in storeMeta)
            {
                creator.SetStoreMeta(meta.Key, meta.Value);
            }

            // Write itself checks neither the path length nor an existing file.
            creator.Save(path, signingKey, keyName);
        }
    }
}
