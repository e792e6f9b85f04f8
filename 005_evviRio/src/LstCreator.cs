using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using dorlaVik;
using SignedStoreHandler;
using System.Xml.Linq;

namespace evviRio
{
    /// <summary>
    /// Legt das Register der Herstellerschlüssel an und schreibt es verschlüsselt.
    /// <para>
    /// Im Store liegen die Schlüssel, die Angaben zum Register und StoreMeta.
    /// </para>
    /// </summary>
    public sealed class LstCreator
    {
        /// <summary>Status eines Herstellerschlüssels im Register.</summary>
        public enum KeyStatus
        {
            /// <summary>
            /// FormatEntry writes the member name as text, so renaming a member changes what the
            /// files contain.
            /// </summary>
            Active,
            Legacy,
        }

        /// <summary>
        /// Versionsangabe des Registers; wird getrimmt in die Angaben geschrieben, wenn gesetzt.
        /// </summary>
        public string Version { get; set; }

        /// <summary>Wer das Register erstellt hat; wird getrimmt geschrieben, wenn gesetzt.</summary>
        public string CreatedBy { get; set; }

        /// <summary>Die angelegten Einträge, in der Reihenfolge des Anlegens.</summary>
        public IReadOnlyList<VendorKeyEntry> Entries { get { return _moEntries; } }

        // Setzt ein frei gewähltes Feld in StoreMeta. Die Felder, die der Creator selbst schreibt, sind ausgenommen.
        public void SetStoreMeta(string psKey, string psValue)
        {
            _moMeta.Set(psKey, psValue, "psKey");
        }
        /// <summary>Die frei gesetzten Felder für StoreMeta.</summary>
        public IReadOnlyDictionary<string, string> StoreMeta { get { return _moMeta.Values; } }

        private readonly List<VendorKeyEntry> _moEntries = new List<VendorKeyEntry>();
        private readonly StoreMetaValues _moMeta = new StoreMetaValues();

        /// <summary>
        /// Ein Herstellerschlüssel im Register: öffentlicher Schlüssel, Einordnung in Familie und Generation, Status und Hersteller-GUID.
        /// </summary>
        public sealed class VendorKeyEntry
        {
            /// <summary>
            /// The byte arrays are kept as passed. AddVendorKey passes arrays that
            /// Convert.FromBase64String has just created.
            /// </summary>
            internal VendorKeyEntry(KeyStatus peStatus, string psName, string psFamily, int piGeneration, Version poMinApplicationVersion,
                Guid pgVendorGuid, string psPublicKeyXml, byte[] poModulus, byte[] poExponent)
            {
                Status = peStatus;
                Name = psName;
                Family = psFamily;
                Generation = piGeneration;
                MinApplicationVersion = poMinApplicationVersion;
                VendorGuid = pgVendorGuid;
                PublicKeyXml = psPublicKeyXml;
                Modulus = poModulus;
                Exponent = poExponent;
            }

            public KeyStatus Status { get; }

            /// <summary>Name des Eintrags, im Register eindeutig.</summary>
            public string Name { get; }

            /// <summary>
            /// Die Familie des Schlüssels; innerhalb einer Familie unterscheiden sich die Schlüssel durch die Generation.
            /// </summary>
            public string Family { get; }

            /// <summary>Generation, aufsteigend: Generation 1 ist der erste Schlüssel der Familie.</summary>
            public int Generation { get; }

            /// <summary>
            /// Mindestversion des Programms für den Schlüssel, oder null. Der aktive Schlüssel muss eine haben.
            /// </summary>
            public Version MinApplicationVersion { get; }

            /// <summary>
            /// Die Hersteller-GUID, im Register eindeutig; sie ist der Schlüssel des Eintrags im Store.
            /// </summary>
            public Guid VendorGuid { get; }

            /// <summary>
            /// This is the normalized text from KeyText, which lets BuildStore compare it with the
            /// master key by plain string equality.
            /// </summary>
            public string PublicKeyXml { get; }

            // Der Schlüssel zerlegt in Modulus und Exponent, um doppelte Schlüssel zu erkennen.
            internal byte[] Modulus { get; }
            internal byte[] Exponent { get; }
        }

        /// <summary>
        /// Nimmt einen Herstellerschlüssel auf. Name, Hersteller-GUID, Schlüssel und die Generation innerhalb der Familie müssen eindeutig sein.
        /// </summary>
        public VendorKeyEntry AddVendorKey(KeyStatus peStatus, string psName, string psFamily, int piGeneration, Version poMinApplicationVersion,
            Guid pgVendorGuid, string psPublicKeyXml)
        {
            if (string.IsNullOrWhiteSpace(psName))
                throw new ArgumentException("Es wurde kein Name angegeben.", "psName");
            // The trimmed name is what gets compared and stored, so " Alpha" and "alpha" clash
            // under OrdinalIgnoreCase.
            string lsName = psName.Trim();

            // These checks run on the untrimmed text, and a family that parses as a GUID is
            // refused. The stored family is trimmed and later compared ordinally, so "A" and "a"
            // are different families.
            if (string.IsNullOrWhiteSpace(psFamily) || psFamily.IndexOf('_') >= 0 || Guid.TryParse(psFamily, out _))
                throw new ArgumentException(
                    "Eintrag '" + lsName + "': Die Familie fehlt oder ist ungültig (kein '_', keine GUID).",
                    "psFamily");
            string lsFamily = psFamily.Trim();
            // Generation 0 and negative values are refused. Validate relies on generations
            // counting upward.
            if (piGeneration < 1)
                throw new ArgumentException("Eintrag '" + lsName + "': Die Generation muss 1 oder höher sein.", "piGeneration");
            // An integer cast to KeyStatus can hold a value outside the enum, and such a value
            // fails here.
            if (!Enum.IsDefined(typeof(KeyStatus), peStatus))
                throw new ArgumentException("Eintrag '" + lsName + "': Der Status ist nicht definiert.", "peStatus");
            if (pgVendorGuid == Guid.Empty)
                throw new ArgumentException("Eintrag '" + lsName + "': Die Hersteller-GUID fehlt.", "pgVendorGuid");

            // Normalisiert wie alle Schlüssel im Store; Modulus und Exponent aus dem normalisierten Text.
            string lsNormalized = KeyText.NormalizePublicKey(psPublicKeyXml, "psPublicKeyXml");
            // The bytes are taken from the normalized text, so the comparisons below see the same
            // form that is stored.
            XElement loRoot = XElement.Parse(lsNormalized);
            byte[] lModulus = Convert.FromBase64String(loRoot.Element("Modulus").Value);
            byte[] lExponent = Convert.FromBase64String(loRoot.Element("Exponent").Value);

            // Each rule is checked against every earlier entry. The first conflict throws and
            // nothing is added.
            foreach (VendorKeyEntry loE in _moEntries)
            {
                if (string.Equals(loE.Name, lsName, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Der Name '" + lsName + "' kommt doppelt vor.", "psName");

                if (loE.VendorGuid == pgVendorGuid)
                    throw new ArgumentException(
                        "Eintrag '" + lsName + "': Die Hersteller-GUID hat schon '" + loE.Name + "'.",
                        "pgVendorGuid");

                // Comparing the bytes instead of the input XML catches the same key written with
                // different spacing or element order.
                if (SameBytes(loE.Modulus, lModulus) && SameBytes(loE.Exponent, lExponent))
                    throw new ArgumentException(
                        "Eintrag '" + lsName + "': Denselben Schlüssel hat schon '" + loE.Name + "'.",
                        "psPublicKeyXml");

                // Zwei Schlüssel derselben Generation derselben Familie wären mehrdeutig.
                if (loE.Family == lsFamily && loE.Generation == piGeneration)
                    throw new ArgumentException(
                        "Eintrag '" + lsName + "': Die Generation " + piGeneration + " der Familie '" + lsFamily + "' hat schon '" + loE.Name + "'.",
                        "piGeneration");
            }

            VendorKeyEntry loEntry = new VendorKeyEntry(peStatus, lsName, lsFamily, piGeneration, poMinApplicationVersion,
                pgVendorGuid, lsNormalized, lModulus, lExponent);
            _moEntries.Add(loEntry);
            return loEntry;
        }

        /// <summary>
        /// Prüft das Register vor dem Schreiben: genau ein aktiver Schlüssel, mit Mindestversion des Programms
        /// und der höchsten Generation seiner Familie.
        /// </summary>
        public void Validate()
        {
            // Zero active keys and two or more both fail, and the message reports the count found.
            VendorKeyEntry[] laActive = _moEntries.Where(poE => poE.Status == KeyStatus.Active).ToArray();
            if (laActive.Length != 1)
                throw new InvalidOperationException(
                    "Das Register muss genau einen aktiven Schlüssel enthalten, gefunden: " + laActive.Length + ".");

            VendorKeyEntry loKey = laActive[0];
            // Legacy entries may leave the minimum version null, but the active key may not.
            if (loKey.MinApplicationVersion == null)
                throw new InvalidOperationException(
                    "Der aktive Schlüssel '" + loKey.Name + "' hat keine Mindestversion des Programms.");
            // AddVendorKey already refuses an equal generation in the same family, so only higher
            // generations need checking. With the active key at generation 2, a generation 3 in
            // the same family fails, while a generation 3 in another family does not.
            if (_moEntries.Any(poE => poE.Family == loKey.Family && poE.Generation > loKey.Generation))
                throw new InvalidOperationException(
                    "Der aktive Schlüssel '" + loKey.Name + "' hat nicht die höchste Generation der Familie '" + loKey.Family + "'.");
        }

        /// <summary>
        /// Schreibt das Register mit dem Master-Key verschlüsselt.
        /// </summary>
        public void SaveEncrypted(string psFilename, VendorKey poMasterKey, string psKeyName = null)
        {
            // Validation and the master-key checks happen in BuildStore, before SaveEncrypted is
            // called.
            ItemStore loStore = BuildStore(poMasterKey, psKeyName);
            loStore.SaveEncrypted(psFilename, poMasterKey, psKeyName);
        }

        private ItemStore BuildStore(VendorKey poMasterKey, string psKeyName)
        {
            if (poMasterKey == null)
                throw new ArgumentNullException("poMasterKey");

            Validate();

            // Der Master-Key darf nicht selbst im Register stehen: das Register wäre dann mit seinem eigenen Schlüssel signierbar.
            string lsMaster = KeyText.NormalizePublicKey(poMasterKey.GetPublicKey(), "poMasterKey");
            // A match on either the GUID or the normalized key text refuses the master key.
            if (_moEntries.Any(poE => poE.VendorGuid == poMasterKey.Guid || poE.PublicKeyXml == lsMaster))
                throw new InvalidOperationException(
                    "Der Master-Key steht selbst im Register. Das Register wird nie mit einem seiner Herstellerschlüssel signiert.");

            ItemStore loStore = new ItemStore();

            // Datenblock: Hersteller-GUID -> Eintrag mit Status, Familie, Generation, Mindestversion und Schlüssel.
            DataBlock loKeys = loStore.AddDataBlock(DataBlockId.DORVITEC_OAVendorKeys);
            // The entries are added in the order they were created. GUIDs are unique, so the item
            // keys never collide.
            foreach (VendorKeyEntry loE in _moEntries)
            {
                // Der Schlüssel ist wohlgeformtes XML, FormatEntry gliedert es in den Wert ein.
                loKeys.AddItem(loE.VendorGuid.ToString("D"), FormatEntry(loE));
            }

            DataBlock loMeta = loStore.AddDataBlock(DataBlockId.DORVITEC_OAVendorKeyInfos);
            // The Version item is left out when the property is null or blank.
            if (!string.IsNullOrWhiteSpace(Version))
                loMeta.AddItem("Version", Version.Trim());
            // This timestamp is taken separately from the CreatedAt in StoreMeta, so the two can
            // differ slightly.
            loMeta.AddItem("CreatedAt", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            if (!string.IsNullOrWhiteSpace(CreatedBy))
                loMeta.AddItem("CreatedBy", CreatedBy.Trim());

            // StoreMeta mit den Angaben des Creators und der Anzahl der Schlüssel
            _moMeta.WriteTo(loStore, StoreMetaValues.Standard(
                StoreMetaFields.ContentTypeRegister, psKeyName,
                new KeyValuePair<string, int>(StoreMetaFields.KeyCount, _moEntries.Count)));

            return loStore;
        }
        // Ein Datensatz ist ein Schlüssel und ein Text. Der Schlüssel ist die GUID; der Text ein VendorKey-Element
        // mit den Feldern als Attributen und dem öffentlichen Schlüssel als Kind-Element.
        private static string FormatEntry(VendorKeyEntry poEntry)
        {
            // Generation is written with the invariant culture so that readers see plain digits.
            XElement loElement = new XElement("VendorKey",
                new XAttribute("Guid", poEntry.VendorGuid.ToString("D")),
                new XAttribute("Name", poEntry.Name),
                new XAttribute("Status", poEntry.Status.ToString()),
                new XAttribute("Family", poEntry.Family),
                new XAttribute("Generation", poEntry.Generation.ToString(CultureInfo.InvariantCulture)));
            // Version.ToString writes only the components that were set, so new Version(2, 1)
            // becomes "2.1".
            if (poEntry.MinApplicationVersion != null)
                loElement.Add(new XAttribute("MinApplicationVersion", poEntry.MinApplicationVersion.ToString()));
            // The key goes in as a child element, not as escaped text.
            loElement.Add(XElement.Parse(poEntry.PublicKeyXml));
            // DisableFormatting keeps the value on one line, without indentation whitespace.
            return loElement.ToString(SaveOptions.DisableFormatting);
        }

        private static bool SameBytes(byte[] poA, byte[] poB)
        {
            // Arrays of different lengths never match, so a key with an extra leading zero byte
            // counts as a different key.
            if (poA.Length != poB.Length)
                return false;
            for (int liI = 0; liI < poA.Length; liI++)
                if (poA[liI] != poB[liI]) return false;
            return true;
        }
    }
}
