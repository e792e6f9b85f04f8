/*
 * Links a hashed identifier, its optional plaintext, a value, a type and a DataBlockId in one
 * entry, and holds such entries in order plus a dictionary keyed by the pair of type and
 * identifier hash. Inserting, replacing, removing and clearing go through the Collection hooks,
 * which validate, update the list and the index, and set or reset Owner. While Owner is set, the
 * setters of KeyHash, Identifier, Type and DataBlockId throw, so the fields that form the index
 * key cannot change beneath the dictionary; Value stays writable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SignedStoreHandler
{
    /// <summary>
    /// Ein Eintrag des Typ-Index: Verbindet einen Identifier (Hash + optionaler Klartext) mit einem
    /// Datentyp, einem Wert und einer <see cref="DataBlockId"/>.
    /// </summary>
    public class IdentifierEntry
    {
        /// <summary>
        /// Holds the lowercase hex SHA-256 of the identifier, which the collection indexes together
        /// with the type.
        /// </summary>
        private string _msKeyHash;
        private string _msIdentifier;
        private DataBlockType _meType;
        private DataBlockId _meDataBlockId;

        /// <summary>Collection, die diesen Eintrag hält (null = frei).</summary>
        internal IdentifierEntryCollection Owner;

        /// <summary>
        /// Parameterless constructor for the XML serializer, which then fills the fields through
        /// the property setters.
        /// </summary>
        public IdentifierEntry()
        { }

        /// <summary>
        /// Owner is still null here, so none of the setters throw; Type and DataBlockId still pass
        /// their Enum.IsDefined checks.
        /// </summary>
        public IdentifierEntry(DataBlockType peType, string psIdentifier, string psValue, DataBlockId peDataBlockId)
        {
            Type = peType;
            // The hash is computed directly rather than assigned through the KeyHash setter;
            // HashHelper.KeyHash throws ArgumentException for a null, empty or whitespace
            // identifier.
            _msKeyHash   = HashHelper.KeyHash(psIdentifier);
            _msIdentifier = psIdentifier;
            Value = psValue;
            DataBlockId = peDataBlockId;
        }

        #region XML-Mapping-Member

        /// <summary>SHA-256-Hash (Hex) des Identifiers — der eigentliche Schlüssel des Eintrags.</summary>
        [System.Xml.Serialization.XmlAttribute( "Key")]
        public string KeyHash
        {
            get { return _msKeyHash; }
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            set
            {
                if (Owner != null)
                    throw new InvalidOperationException("Der Identifier kann nicht geändert werden, solange der Entry einem Store zugeordnet ist.");

                // Only 64 lowercase hex characters pass, which is the form Sha256Hex produces, so
                // a hash read back from XML compares ordinally with a freshly computed one; an
                // uppercase hash is rejected.
                if (!HashHelper.IsKeyHash(value))
                    throw new System.IO.InvalidDataException("Ungültiger Identifier '" + value + "': erwartet wird ein SHA-256-Hash (64 Hex-Zeichen).");

                _msKeyHash = value;
            }
        }

        /// <summary>Klartext des Identifiers.</summary>
        [System.Xml.Serialization.XmlAttribute("KeyText")]
        public string Identifier
        {
            get { return _msIdentifier; }
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            set
            {
                if (Owner != null)
                    throw new InvalidOperationException("Der Identifier kann nicht geändert werden, solange der Entry einem Store zugeordnet ist.");

                _msIdentifier = value;
            }
        }

        /// <summary>Der Wert des Eintrags.</summary>
        [System.Xml.Serialization.XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>Kontrolle, dass der Klartext-Identifier zum aktuellen KeyHash passt.</summary>
        internal bool IdentifierMatchesHash()
        {
            // Returns false for a blank plaintext; otherwise the identifier is hashed again and
            // compared ordinally, so an entry loaded with a KeyText that does not belong to its
            // Key attribute yields false.
            return !String.IsNullOrWhiteSpace(_msIdentifier) &&
                   String.Equals(HashHelper.KeyHash(_msIdentifier), _msKeyHash, StringComparison.Ordinal);
        }

        /// <summary>Datentyp des Eintrags.</summary>
        [System.Xml.Serialization.XmlAttribute("Type")]
        public DataBlockType Type
        {
            get { return _meType; }
            set
            {
                if (Owner != null)
                    throw new InvalidOperationException("Der Typ kann nicht geändert werden, solange der Entry einem Store zugeordnet ist.");

                // Enum.IsDefined rejects numeric values that have no named member, such as an
                // integer cast to the enum.
                if (!Enum.IsDefined(typeof(DataBlockType), value))
                    throw new ArgumentException("Unbekannter DataBlockType '" + value + "'.");

                _meType = value;
            }
        }

        /// <summary>Gruppe, in der der identifizierte Block zu finden ist.</summary>
        [System.Xml.Serialization.XmlAttribute("DataBlock")]
        public DataBlockId DataBlockId
        {
            get { return _meDataBlockId; }
            set
            {
                if (Owner != null)
                    throw new InvalidOperationException("Die Gruppe kann nicht geändert werden, solange der Entry einem Store zugeordnet ist.");

                if (!Enum.IsDefined(typeof(DataBlockId), value))
                    throw new ArgumentException("Unbekannte DataBlockId '" + value + "'.");

                _meDataBlockId = value;
            }
        }
        #endregion

        #region Implementation of Object Methods

        public override string ToString()
        {
            // Shows the plaintext identifier if present, otherwise the value, otherwise the hash.
            return _meType + ": " + (_msIdentifier ?? Value ?? _msKeyHash) + " -> " + _meDataBlockId;
        }

        #endregion
    }

/// <summary>
    /// Typisierte Collection der Typ-Index-Einträge mit Index über Typ und Identifier-Hash.
    /// </summary>
    public sealed class IdentifierEntryCollection : Collection<IdentifierEntry>
    {
        #region Member Variables

        /// <summary>
        /// The key combines type and hash, so the same identifier can occur once for each
        /// DataBlockType.
        /// </summary>
        private readonly Dictionary<(DataBlockType Type, string KeyHash), IdentifierEntry> _moIndex
            = new Dictionary<(DataBlockType, string), IdentifierEntry>();

        #endregion

        #region Class Methods

        /// <summary>Eintrag zu Typ + Identifier-Hash — falls vorhanden — sonst null.</summary>
        internal IdentifierEntry Find(DataBlockType peType, string psKeyHash)
        {
            // A null hash, which TryKeyHash returns for a blank identifier, finds nothing.
            if (psKeyHash == null)
                return null;

            return _moIndex.TryGetValue((peType, psKeyHash), out var loEntry) ? loEntry : null;
        }

        /// <summary>Den Eintrag zu Typ + Identifier-Hash entfernen — falls vorhanden.</summary>
        internal bool Remove(DataBlockType peType, string psKeyHash)
        {
            IdentifierEntry loEntry = Find(peType, psKeyHash);
            // Goes through Collection.Remove and thus RemoveItem, so the index and Owner are
            // updated as well; returns false if no entry matched.
            return loEntry != null && Remove(loEntry);
        }

        private static (DataBlockType Type, string KeyHash) IndexKey(IdentifierEntry poEntry)
        {
            return (poEntry.Type, poEntry.KeyHash);
        }

        #endregion

        #region Overridden Collection Methods

        protected override void InsertItem(int piIndex, IdentifierEntry poEntry)
        {
            // Validation comes before every change, so a rejected entry leaves the list and the
            // index as they were.
            Validate(poEntry, replaced: null);

            base.InsertItem(piIndex, poEntry);
            _moIndex.Add(IndexKey(poEntry), poEntry);
            poEntry.Owner = this;
        }

        protected override void SetItem(int piIndex, IdentifierEntry poEntry)
        {
            IdentifierEntry loOld = base[piIndex];
            // Reassigning an entry to its own slot is ignored; otherwise Validate would reject it
            // as already owned.
            if (ReferenceEquals(loOld, poEntry))
                return;

            Validate(poEntry, replaced: loOld);

            base.SetItem(piIndex, poEntry);
            // The old key is removed before the new one is written, so a replacement with equal
            // type and hash ends with one index entry.
            _moIndex.Remove(IndexKey(loOld));
            _moIndex[IndexKey(poEntry)] = poEntry;
            loOld.Owner = null;
            poEntry.Owner = this;
        }

        protected override void RemoveItem(int piIndex)
        {
            IdentifierEntry loEntry = base[piIndex];

            base.RemoveItem(piIndex);
            _moIndex.Remove(IndexKey(loEntry));
            loEntry.Owner = null;
        }

        protected override void ClearItems()
        {
            // Owners are released before clearing, because afterwards the enumeration is empty.
            foreach (IdentifierEntry loEntry in this)
                loEntry.Owner = null;

            base.ClearItems();
            _moIndex.Clear();
        }

        private void Validate(IdentifierEntry poEntry, IdentifierEntry replaced)
        {
            if (poEntry == null)
                throw new System.ArgumentNullException(nameof(poEntry));

            if (poEntry.KeyHash == null)
                throw new System.ArgumentException("Ein IdentifierEntry benötigt einen Identifier.", nameof(poEntry));

            if (poEntry.Owner != null)
                throw new System.InvalidOperationException("Der IdentifierEntry ist bereits einem Store zugeordnet.");

            // Duplicates are checked unless the replacement has the same type and hash as the
            // entry it replaces, whose key is already in the index.
            if (replaced == null || !IndexKey(replaced).Equals(IndexKey(poEntry)))
            {
                if (_moIndex.ContainsKey(IndexKey(poEntry)))
                    throw new System.ArgumentException("Der Identifier ist für den Typ '" + poEntry.Type + "' bereits vorhanden.", nameof(poEntry));
            }
        }

        #endregion
    }
}
