using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SignedStoreHandler;
using System.Reflection;

namespace evviRio
{
    /// <summary>Die Angaben im Datenblock StoreMeta: frei gesetzte Felder und die Standard-Angaben des Creators.</summary>
    internal sealed class StoreMetaValues
    {

        // Setzt ein frei gewähltes Feld. Felder, die der Creator selbst schreibt, sind ausgenommen.
        public void Set(string psKey, string psValue, string psParamName)
        {
            if (string.IsNullOrWhiteSpace(psKey))
                throw new ArgumentException("Es wurde kein Feldname für StoreMeta angegeben.", psParamName);
            // A padded name is rejected rather than trimmed. Otherwise " Writer" would pass the
            // exact ordinal check for reserved names.
            if (psKey.Trim().Length != psKey.Length)
                throw new ArgumentException("Der Feldname '" + psKey + "' für StoreMeta hat Leerraum am Anfang oder Ende.", psParamName);
            // The counts are reserved too, so a free field can never collide with a standard field
            // when WriteTo adds both.
            if (StoreMetaFields.IsReserved(psKey))
                throw new ArgumentException(
                    "Das Feld '" + psKey + "' schreibt der Creator beim Speichern selbst, es wird nicht gesetzt.",
                    psParamName);

            // Setting an existing name replaces its value. Names that differ only in case are
            // separate fields.
            _moValues[psKey] = psValue;
        }

        public IReadOnlyDictionary<string, string> Values { get { return _moValues; } }

        // Die von der Anwendung mitgebrachten Angaben.
        private readonly Dictionary<string, string> _moValues = new Dictionary<string, string>(StringComparer.Ordinal);

        // Die Standard-Angaben des Creators, in der Reihenfolge ihrer Felder: Inhaltsart, Schreiber, Zeitpunkt,
        // Benutzer, Rechner, Signierschlüssel und Zähler.
        public static List<KeyValuePair<string, string>> Standard(string psContentType, string psKeyName,
            params KeyValuePair<string, int>[] paCounts)
        {
            AssemblyName loAssembly = typeof(StoreMetaValues).Assembly.GetName();

            List<KeyValuePair<string, string>> laStandard = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(StoreMetaFields.ContentType, psContentType),
                new KeyValuePair<string, string>(StoreMetaFields.Writer, loAssembly.Name + " " + loAssembly.Version),
                new KeyValuePair<string, string>(StoreMetaFields.CreatedAt, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>(StoreMetaFields.CreatedBy, Environment.UserName),
                new KeyValuePair<string, string>(StoreMetaFields.CreatedOn, Environment.MachineName),
            };
            // SigningKey is added only for a non-blank name, and it is trimmed.
            if (!string.IsNullOrWhiteSpace(psKeyName))
                laStandard.Add(new KeyValuePair<string, string>(StoreMetaFields.SigningKey, psKeyName.Trim()));
            // The counts use the invariant culture, so 1200 is written as "1200" without a group
            // separator.
            foreach (KeyValuePair<string, int> loCount in paCounts)
                laStandard.Add(new KeyValuePair<string, string>(loCount.Key, loCount.Value.ToString(CultureInfo.InvariantCulture)));
            return laStandard;
        }

        // Schreibt die Standard-Angaben und die frei gesetzten Felder in den Datenblock StoreMeta
        // und merkt sich das Geschriebene für die Probe.
        public void WriteTo(ItemStore poStore, IEnumerable<KeyValuePair<string, string>> poStandard)
        {
            // Ein vorhandener Block wird erst entfernt, damit erneutes Schreiben die Angaben nicht doppelt ablegt.
            poStore.RemoveDataBlock(DataBlockId.StoreMeta);
            // Add throws on a duplicate name. Standard and free names never overlap, because Set
            // refuses every reserved name.
            Dictionary<string, string> loWritten = new Dictionary<string, string>(StringComparer.Ordinal);
            DataBlock loMeta = poStore.AddDataBlock(DataBlockId.StoreMeta);
            // The standard fields come first, followed by the free fields in dictionary order.
            foreach (KeyValuePair<string, string> loPair in poStandard.Concat(_moValues))
            {
                loMeta.AddItem(loPair.Key, loPair.Value);
                loWritten.Add(loPair.Key, loPair.Value);
            }
            // The record is replaced only after the whole block has been written. If writing
            // throws, the previous record stays.
            _moWritten = loWritten;
        }

        // Die Probe: Gelesene Angaben werden mit den geschriebenen abgeglichen.
        public void Verify(ItemStore poWritten, string psWhat)
        {
            IReadOnlyDictionary<string, string> loWritten = poWritten.GetItemValues(DataBlockId.StoreMeta);
            // The counts must match, so an extra field in the file also fails. Values are compared
            // exactly and ordinally.
            if (loWritten.Count != _moWritten.Count || _moWritten.Any(
                    poPair => !loWritten.TryGetValue(poPair.Key, out string lsValue) || lsValue != poPair.Value))
            {
                throw new InvalidDataException("Probe der " + psWhat + ": Die Angaben in StoreMeta stimmen nicht.");
            }
        }

        // Die zuletzt geschriebenen Angaben, für die Probe.
        private Dictionary<string, string> _moWritten = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Die Feldnamen im Datenblock StoreMeta und die Inhaltsarten der Dateien.
    /// </summary>
    public static class StoreMetaFields
    {
        /// <summary>
        /// Die Inhaltsart der Datei.
        /// </summary>
        public const string ContentType = "ContentType";

        /// <summary>Name und Version der schreibenden Bibliothek.</summary>
        public const string Writer = "Writer";

        /// <summary>Zeitpunkt der Festschreibung (UTC).</summary>
        public const string CreatedAt = "CreatedAt";
        public const string CreatedBy = "CreatedBy";

        /// <summary>Rechnername.</summary>
        public const string CreatedOn = "CreatedOn";

        /// <summary>Name des Schlüssels, mit dem die Datei signiert wird.</summary>
        public const string SigningKey = "SigningKey";

        /// <summary>Anzahl der Signaturen in der Liste.</summary>
        public const string SignatureCount = "SignatureCount";

        /// <summary>Anzahl der Schlüssel.</summary>
        public const string KeyCount = "KeyCount";

        /// <summary>Inhaltsart der Legacy-Liste.</summary>
        public const string ContentTypeLegacyList = "OALegacyAppSignatures";

        /// <summary>Inhaltsart des Registers der Herstellerschlüssel.</summary>
        public const string ContentTypeRegister = "OAVendorKeyRegister";

        /// <summary>Die Felder, die der Creator selbst schreibt.</summary>
        public static IReadOnlyCollection<string> Reserved { get { return _moReserved.ToArray(); } }

        /// <summary>
        /// Null is never reserved. Set rejects null names before it gets here.
        /// </summary>
        public static bool IsReserved(string psKey)
        {
            return psKey != null && _moReserved.Contains(psKey);
        }

        /// <summary>
        /// The count fields are included so that a free field cannot override the counts the
        /// Creator writes.
        /// </summary>
        private static readonly HashSet<string> _moReserved = new HashSet<string>(
            new[]
            {
                ContentType, Writer, CreatedAt, CreatedBy, CreatedOn, SigningKey,
                SignatureCount, KeyCount
            },
            StringComparer.Ordinal);
    }
}
