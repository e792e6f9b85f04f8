using System;

namespace SignedStoreHandler
{
    /// <summary>
    /// Ein Element einer DataBlock: Key/Value-Paar.
    /// <para>KeyHash ist der SHA-256-Hash des Keys und der eigentliche Schlüssel.</para>
    /// Settable für den XML-Serializer; nach Aufnahme in eine <see cref="ItemCollection"/> sind
    /// <see cref="KeyHash"/> und <see cref="Key"/> read-only (ein Key-Swap unter der
    /// Hash-Index-tragenden Collection ist damit unmöglich).
    /// </summary>
    public sealed class CollectionItem
    {
        private string _msKeyHash;
        private string _msKey;

        /// <summary>Collection, die dieses Item hält (null = frei).</summary>
        internal ItemCollection Owner;

        #region Construction

        public CollectionItem()
        { }

        /// <summary>Item zum Klartext-Key anlegen; der KeyHash wird direkt gebildet.</summary>
        public CollectionItem(string psKey, string psValue)
        {
            // Throws ArgumentException for a null or whitespace key, so an item built here always
            // carries a valid 64-character lowercase hash.
            _msKeyHash = HashHelper.KeyHash(psKey);
            _msKey = psKey;
            Value = psValue;
        }

        #endregion

        #region Properties

        /// <summary>SHA-256-Hash (Hex) des Rohschlüssels — der eigentliche Identifikations-Schlüssel.</summary>
        [System.Xml.Serialization.XmlAttribute("Key")]
        public string KeyHash
        {
            get { return _msKeyHash; }
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            set
            {
                // The owning ItemCollection indexes items by this hash, so changing it while owned
                // would leave the item filed under its old hash. Only a free item may be changed.
                if (Owner != null)
                    throw new InvalidOperationException("Der Key eines Items kann nicht geändert werden, solange es einer Gruppe zugeordnet ist.");

                // Accepts only 64 lowercase hex characters, the form Sha256Hex produces. An
                // uppercase hash would never match a lookup, because the index compares ordinally.
                if (!HashHelper.IsKeyHash(value))
                    throw new System.IO.InvalidDataException("Ungültiger Item-Key '" + value + "': erwartet wird ein SHA-256-Hash (64 Hex-Zeichen).");

                _msKeyHash = value;
            }
        }

        /// <summary>Klartext-Schlüssel.</summary>
        [System.Xml.Serialization.XmlAttribute("KeyText")]
        public string Key
        {
            get { return _msKey; }
            [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            set
            {
                // The key text is not part of the index, but it is locked together with the hash
                // so that KeyMatchesHash keeps checking the pair that was added.
                if (Owner != null)
                    throw new InvalidOperationException("Der Key eines Items kann nicht geändert werden, solange es einer Gruppe zugeordnet ist.");

                _msKey = value;
            }
        }

        /// <summary>Wert des Items.</summary>
        [System.Xml.Serialization.XmlAttribute("Value")]
        public string Value { get; set; }

        #endregion

        #region Class Methods

        /// <summary>Kontrolle, dass der Klartext-Key zum aktuellen KeyHash passt.</summary>
        internal bool KeyMatchesHash()
        {
            // A null or whitespace key returns false here instead of letting KeyHash throw.
            return !String.IsNullOrWhiteSpace(_msKey) &&
                   String.Equals(HashHelper.KeyHash(_msKey), _msKeyHash, StringComparison.Ordinal);
        }

        /// <summary>Schreibt die signierte Item-Sicht (ohne KeyHash): KeyText, Value.</summary>
        internal void WriteSignedContent(SignedContentWriter poWriter)
        {
            poWriter.Write("KeyText", _msKey);
            poWriter.Write("Value",   Value);
        }

        #endregion

        #region Implementation of Object Methods

        public override string ToString()
        {
            // Substring(0, 12) needs at least 12 characters. Both the setter and the constructor
            // only store 64-character hashes.
            return (_msKey ?? (_msKeyHash == null ? "(ohne Key)" : _msKeyHash.Substring(0, 12) + "...")) + " = " + Value;
        }

        #endregion
    }

    /// <summary>
    /// Identifizierbare Sammlung von Key/Value-Paaren.
    /// </summary>
    public class DataBlock
    {
        #region Member Variables

        private DataBlockId _meId;

        /// <summary>Store, der diese Gruppe hält (null = freie Gruppe).</summary>
        internal DataBlockCollection Owner;

        #endregion

        #region Properties

        /// <summary>Die beinhalteten Items.</summary>
        [System.Xml.Serialization.XmlElement("Item")]
        public ItemCollection Items { get; } = new ItemCollection();

        #endregion

        #region Construction

        public DataBlock()
        { }

        /// <summary>Gruppe mit der übergebenen Id anlegen.</summary>
        public DataBlock(DataBlockId peId)
        {
            // Goes through the Id setter, so an undefined DataBlockId throws here as well.
            Id = peId;
        }

        #endregion

        #region Properties

        /// <summary>Die DataBlockId der Gruppe.</summary>
        /// <remarks>Bleibt settable für den XML-Serializer, nach Aufnahme in den Store aber
        /// read-only (die Store-Gruppen-Map ist ein Index über diese Id).</remarks>
        [System.Xml.Serialization.XmlAttribute("Id")]
        public DataBlockId Id
        {
            get { return _meId; }
            set
            {
                // DataBlockCollection indexes blocks by this Id, so changing it while owned would
                // break lookups through FindById.
                if (Owner != null)
                    throw new InvalidOperationException("Die Id kann nicht geändert werden, solange die Gruppe einem Store zugeordnet ist.");

                // Only declared enum members pass. A number cast to DataBlockId is rejected unless
                // a member with that value exists.
                if (!Enum.IsDefined(typeof(DataBlockId), value))
                    throw new ArgumentException("Unbekannte DataBlockId '" + value + "'.");

                _meId = value;
            }
        }

        /// <summary>Anzahl der beinhalteten Items.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get { return Items.Count; }
        }

        #endregion

        #region Class Methods

        /// <summary>Ein Item mit dem Key-Klartext der Gruppe hinzufügen.</summary>
        public CollectionItem AddItem(string psKey, string psValue)
        {
            // A null or whitespace key throws before anything is added. A key already present
            // makes Items.Add throw, and the new item stays free.
            CollectionItem loItem = new CollectionItem(psKey, psValue);
            Items.Add(loItem);
            return loItem;
        }

        /// <summary>Das Item mit dem Key-Klartext aus der Gruppe entfernen.</summary>
        public bool RemoveItem(string psKey)
        {
            // TryKeyHash yields null for an empty key, so removal then returns false rather than
            // throwing.
            return Items.RemoveByHash(HashHelper.TryKeyHash(psKey));
        }

        /// <summary>Prüft, ob der Key-Klartext in der Gruppe vorhanden ist.</summary>
        public bool ContainsKey(string psKey)
        {
            return GetItem(psKey) != null;
        }

        /// <summary>Liefert das Item zum Key-Klartext — falls vorhanden — sonst null.</summary>
        public CollectionItem GetItem(string psKey)
        {
            // Same null path as RemoveItem: an empty key finds nothing.
            return Items.FindByHash(HashHelper.TryKeyHash(psKey));
        }

        /// <summary>Prüft, ob der Key-Klartext in der Gruppe vorhanden ist und liefert dann das Item.</summary>
        public bool TryGetItem(string psKey, out CollectionItem poItem)
        {
            poItem = GetItem(psKey);
            return poItem != null;
        }

        #endregion

        #region Implementation of Object Methods

        public override string ToString()
        {
            return _meId.ToString() + " (" + Items.Count.ToString() + " Items)";
        }

        #endregion
    }
}
