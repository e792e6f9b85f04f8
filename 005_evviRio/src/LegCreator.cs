using System;
using System.Collections.Generic;
using System.IO;
using dorlaVik;
using SignedStoreHandler;

namespace evviRio
{
    /// <summary>
    /// Erfasst die Legacy-Liste der openAnalyzerX-Programme und schreibt sie verschlüsselt.
    /// <para>
    /// Die Liste hält Legacy-Herstellerschlüssel (Hersteller-GUID und öffentlicher Schlüssel) und die Signaturen,
    /// die gegen diese Schlüssel prüfbar bleiben sollen. Signiert wird mit einem Schlüssel, der nicht selbst in der Liste steht.
    /// </para>
    /// </summary>
    public sealed class LegCreator
    {
        /// <summary>
        /// The keys are the normalized signatures and the values are null. Vendor key entries are
        /// attached to this block by its id.
        /// </summary>
        private readonly DataBlock _moSignatures;
        private readonly ItemStore _moStore = new ItemStore();

        // Hersteller-GUIDs und normalisierte Schlüssel, für die Prüfungen beim Speichern.
        private readonly HashSet<Guid> _moVendorGuids = new HashSet<Guid>();
        /// <summary>
        /// Ordinal comparison is enough because KeyText returns one canonical text per key.
        /// </summary>
        private readonly HashSet<string> _moVendorKeys = new HashSet<string>(StringComparer.Ordinal);

        // Angaben für StoreMeta: frei gesetzte und die vom Creator beim Speichern geschriebenen.
        private readonly StoreMetaValues _moMeta = new StoreMetaValues();

        public LegCreator()
        {
            // This runs once per instance, so AddVendorKey can always refer to the signatures
            // block.
            _moSignatures = _moStore.AddDataBlock(DataBlockId.HFPv1_OALegacyAppSignatures);
        }

        /// <summary>Anzahl der eindeutigen Signaturen in der Liste.</summary>
        public int SignatureCount { get { return _moSignatures.Count; } }

        /// <summary>Anzahl der enthaltenen Hersteller-Schlüssel.</summary>
        public int VendorKeyCount { get { return _moVendorGuids.Count; } }

        // Nimmt einen Hersteller-Schlüssel auf. Er wird als Identifier-Eintrag (Hersteller-GUID, Schlüssel)
        // am Datenblock der Signaturen abgelegt, nicht an einer einzelnen Signatur.
        public void AddVendorKey(Guid pgVendorGuid, string psPublicKeyXml)
        {
            if (pgVendorGuid == Guid.Empty)
                throw new ArgumentException("Es wurde keine Hersteller-GUID angegeben.", "pgVendorGuid");
            // All checks and the normalization come before the store is touched, so a rejected key
            // leaves the store and both sets unchanged.
            if (_moVendorGuids.Contains(pgVendorGuid))
                throw new ArgumentException("Die Hersteller-GUID " + pgVendorGuid.ToString("D") + " ist bereits enthalten.", "pgVendorGuid");

            string lsNormalizedKey = KeyText.NormalizePublicKey(psPublicKeyXml, "psPublicKeyXml");

            _moStore.AddIdentifierEntry(DataBlockType.OAApps, pgVendorGuid.ToString("D"), lsNormalizedKey, DataBlockId.HFPv1_OALegacyAppSignatures);

            _moVendorGuids.Add(pgVendorGuid);
            _moVendorKeys.Add(lsNormalizedKey);
        }

        // Nimmt eine Signatur (Base64) auf. Eine schon vorhandene ergibt false, keine Ausnahme.
        public bool AddSignature(string psSignature)
        {
            // Normalizing first makes the same bytes count as one signature, however the Base64
            // text was spaced.
            string lsNormalized = KeyText.NormalizeSignature(psSignature, "psSignature");

            if (_moSignatures.ContainsKey(lsNormalized))
                return false;

            _moSignatures.AddItem(lsNormalized, null);
            return true;
        }

        // Setzt ein frei gewähltes Feld in StoreMeta. Die Felder, die der Creator selbst schreibt, sind ausgenommen.
        public void SetStoreMeta(string psKey, string psValue)
        {
            _moMeta.Set(psKey, psValue, "psKey");
        }

        /// <summary>Die frei gesetzten Felder für StoreMeta.</summary>
        public IReadOnlyDictionary<string, string> StoreMeta { get { return _moMeta.Values; } }

        /// <summary>
        /// Schreibt die Liste verschlüsselt, liest sie zur Probe zurück und löscht die Datei, wenn die Probe fehlschlägt.
        /// </summary>
        public void Save(string psFilename, VendorKey poVendorKey, string psKeyName = null)
        {
            // This runs before StoreMeta is written, so a rejected signing key leaves the store as
            // it was.
            EnsureComplete(poVendorKey);

            // StoreMeta mit den Angaben des Creators und den Zählern, vor dem Schreiben festgelegt.
            _moMeta.WriteTo(_moStore, StoreMetaValues.Standard(
                StoreMetaFields.ContentTypeLegacyList, psKeyName,
                new KeyValuePair<string, int>(StoreMetaFields.SignatureCount, SignatureCount),
                new KeyValuePair<string, int>(StoreMetaFields.KeyCount, VendorKeyCount)));

            // The counts were fixed just above. With 3 signatures and 2 vendor keys, StoreMeta
            // holds SignatureCount "3" and KeyCount "2".
            _moStore.SaveEncrypted(psFilename, poVendorKey, psKeyName);

            // The file is read back with the public key of the same VendorKey that wrote it. Any
            // failure while opening or checking it counts as a failed probe.
            try { Verify(ItemStore.OpenEncrypted(psFilename, poVendorKey.GetPublicKey())); }
            catch (Exception loVerifyEx)
            {
                // Die Datei ist geschrieben, aber falsch: sie wird entfernt, damit niemand sie für gültig hält.
                try { File.Delete(psFilename); }
                catch (Exception loDeleteEx) when (loDeleteEx is IOException || loDeleteEx is UnauthorizedAccessException)
                {
                    // Löschen geht nicht: das wird mit dem Dateinamen gemeldet.
                    throw new InvalidDataException(loVerifyEx.Message + " Die Datei ist ungültig und konnte nicht gelöscht werden: " + psFilename, loVerifyEx);
                }
                // If the delete succeeded, the original probe exception is rethrown with its stack
                // intact.
                throw;
            }
        }

        private void EnsureComplete(VendorKey poVendorKey)
        {
            if (poVendorKey == null)
                throw new ArgumentNullException("poVendorKey");
            // This order decides which message a caller sees when several things are missing.
            if (_moVendorGuids.Count == 0)
                throw new InvalidOperationException(
                    "Die Liste enthält keinen Legacy-Schlüssel: openAnalyzerX fände keine Signatur.");
            if (_moSignatures.Count == 0)
                throw new InvalidOperationException("Die Liste enthält keine Signatur.");

            // Nie mit einem Schlüssel signieren, für den die Liste selbst bürgt. Die GUID und der Schlüssel
            // zählen beide.
            if (_moVendorGuids.Contains(poVendorKey.Guid)
                || _moVendorKeys.Contains(KeyText.NormalizePublicKey(poVendorKey.GetPublicKey(), "poVendorKey")))
            {
                // The GUID and the normalized key are checked separately, so a listed key under a
                // new GUID is still refused. An unusable signing key already fails in
                // NormalizePublicKey, under "poVendorKey".
                throw new InvalidOperationException(
                    "Der Schlüssel zum Signieren ist selbst als Legacy-Schlüssel in der Liste. Eine Liste wird nie mit einem Schlüssel signiert, für den sie bürgt.");
            }
        }

        // Prüft die zurückgelesene Datei: die Anzahl der Signaturen muss stimmen, jede Signatur muss
        // unter jeder Hersteller-GUID auffindbar sein und StoreMeta muss dem Geschriebenen entsprechen.
        private void Verify(ItemStore poWritten)
        {
            DataBlock loSignatures = poWritten.GetDataBlock(DataBlockId.HFPv1_OALegacyAppSignatures);
            // A missing block and a wrong count fail in the same way.
            if (loSignatures == null || loSignatures.Count != _moSignatures.Count)
                throw new InvalidDataException("Probe der Legacy-Liste: Die Anzahl der Signaturen stimmt nicht.");

            // Every pair is looked up. 2 GUIDs and 3 signatures give 6 lookups.
            foreach (Guid loGuid in _moVendorGuids)
            {
                string lsGuid = loGuid.ToString("D");
                foreach (CollectionItem loSignature in _moSignatures.Items)
                {
                    if (!poWritten.ContainsItem(DataBlockType.OAApps, lsGuid, loSignature.Key))
                        throw new InvalidDataException(
                            "Probe der Legacy-Liste: Eine Signatur ist über die Hersteller-GUID " + lsGuid + " nicht auffindbar.");
                }
            }

            // The read-back fields are compared with those recorded by WriteTo during this Save.
            _moMeta.Verify(poWritten, "Legacy-Liste");
        }
    }
}
