/*
 * Holds a group's items in order plus an ordinal dictionary from KeyHash to item, so lookups and
 * removals by hash need no scan. Additions, replacements, removals and clears all pass through the
 * Collection hooks, which validate, update the list and then the index, and set or reset Owner.
 * While Owner is set, CollectionItem refuses changes to KeyHash and Key, so each item stays under
 * the hash it was indexed by.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace SignedStoreHandler
{
    /// <summary>
    /// Typisierte Collection der Items einer <see cref="DataBlock"/>.
    /// <para>Die interne Hash-Index-Kapselung über <see cref="_moIndex"/> (Dictionary KeyHash → Item) ist in dieser Klasse
    /// gekapselt.</para>
    /// </summary>
    public sealed class ItemCollection : Collection<CollectionItem>
    {
        #region Member Variables

        /// <summary>
        /// Ordinal comparison matches the exact hex text, so two hashes that differ only in letter
        /// case count as different keys.
        /// </summary>
        private readonly Dictionary<string, CollectionItem> _moIndex
            = new Dictionary<string, CollectionItem>(StringComparer.Ordinal);

        #endregion

        #region Class Methods

        /// <summary>Item zu KeyHash — falls vorhanden — sonst null.</summary>
        internal CollectionItem FindByHash(string psKeyHash)
        {
            // A blank key arrives here as null through TryKeyHash and gives null instead of the
            // exception Dictionary throws for a null key.
            if (psKeyHash == null)
                return null;

            return _moIndex.TryGetValue(psKeyHash, out var loItem) ? loItem : null;
        }

        /// <summary>Item zu KeyHash entfernen — falls vorhanden. True bei Erfolg.</summary>
        internal bool RemoveByHash(string psKeyHash)
        {
            CollectionItem loItem = FindByHash(psKeyHash);
            // Removal goes through Collection.Remove and so through RemoveItem, which also updates
            // the index and Owner.
            return loItem != null && Remove(loItem);
        }

        #endregion

        #region Overridden Collection Methods

        protected override void InsertItem(int piIndex, CollectionItem poItem)
        {
            Validate(poItem, psReplacedKeyHash: null);

            base.InsertItem(piIndex, poItem);
            _moIndex.Add(poItem.KeyHash, poItem);
            poItem.Owner = this;
        }

        protected override void SetItem(int piIndex, CollectionItem poItem)
        {
            CollectionItem loOld = base[piIndex];
            // Putting an item into its own slot does nothing; Validate would otherwise reject it
            // as already owned.
            if (ReferenceEquals(loOld, poItem))
                return;

            // Passing the old hash lets a replacement with the same key through the duplicate
            // check.
            Validate(poItem, psReplacedKeyHash: loOld.KeyHash);

            base.SetItem(piIndex, poItem);
            _moIndex.Remove(loOld.KeyHash);
            _moIndex[poItem.KeyHash] = poItem;
            loOld.Owner      = null;
            poItem.Owner     = this;
        }

        protected override void RemoveItem(int piIndex)
        {
            CollectionItem loItem = base[piIndex];

            base.RemoveItem(piIndex);
            _moIndex.Remove(loItem.KeyHash);
            loItem.Owner = null;
        }

        protected override void ClearItems()
        {
            foreach (CollectionItem loItem in this)
                loItem.Owner = null;

            base.ClearItems();
            _moIndex.Clear();
        }

        private void Validate(CollectionItem poItem, string psReplacedKeyHash)
        {
            if (poItem == null)
                throw new ArgumentNullException(nameof(poItem));

            if (poItem.KeyHash == null)
                throw new ArgumentException("Ein Item benötigt einen Key.", nameof(poItem));

            if (poItem.Owner != null)
                throw new InvalidOperationException("Das Item ist bereits einer Gruppe zugeordnet.");

            // On insert the replaced hash is null while KeyHash is not, so the index is always
            // checked; on replace, if old and new item have the same KeyHash, the check is skipped
            // because that key belongs to the slot being overwritten.
            if (!String.Equals(poItem.KeyHash, psReplacedKeyHash, StringComparison.Ordinal) &&
                _moIndex.ContainsKey(poItem.KeyHash))
            {
                throw new ArgumentException("Der Key ist in dieser Gruppe bereits vorhanden.", nameof(poItem));
            }
        }

        #endregion
    }
}
