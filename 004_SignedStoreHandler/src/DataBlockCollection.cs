/*
 * Keeps a store's groups in list order and also in a dictionary keyed by DataBlockId, so lookups
 * by Id need no scan. Every insert, replace, remove and clear goes through the overridden
 * Collection hooks, which validate first, then change the list and the index, and finally set or
 * reset the group's Owner. A set Owner makes DataBlock.Id read-only, so an Id cannot drift from
 * its index entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SignedStoreHandler
{
    /// <summary>
    /// Typisierte Collection der <see cref="DataBlock"/>-Gruppen mit Index über die DataBlockId.
    /// </summary>
    public sealed class DataBlockCollection : Collection<DataBlock>
    {
        #region Member Variables

        private readonly Dictionary<DataBlockId, DataBlock> _moIndex = new Dictionary<DataBlockId, DataBlock>();

        #endregion

        #region Class Methods

        /// <summary>Gruppe zur Id liefern — falls vorhanden — sonst null.</summary>
        internal DataBlock FindById(DataBlockId peId)
        {
            // Returns null instead of throwing when no group has this Id.
            return _moIndex.TryGetValue(peId, out var loGroup) ? loGroup : null;
        }

        #endregion

        #region Overridden Collection Methods

        protected override void InsertItem(int piIndex, DataBlock poGroup)
        {
            // Validation runs before any change, so a rejected group leaves both the list and the
            // index untouched.
            Validate(poGroup, replaced: null);

            base.InsertItem(piIndex, poGroup);
            _moIndex.Add(poGroup.Id, poGroup);
            poGroup.Owner = this;
        }

        protected override void SetItem(int piIndex, DataBlock poGroup)
        {
            DataBlock loOld = base[piIndex];
            // Assigning a group to its own slot does nothing; without this check Validate would
            // reject it, because its Owner is already set.
            if (ReferenceEquals(loOld, poGroup))
                return;

            Validate(poGroup, replaced: loOld);

            base.SetItem(piIndex, poGroup);
            // The old entry is removed before the new one is stored, so a replacement with the
            // same Id ends with exactly one index entry.
            _moIndex.Remove(loOld.Id);
            _moIndex[poGroup.Id] = poGroup;
            loOld.Owner      = null;
            poGroup.Owner    = this;
        }

        protected override void RemoveItem(int piIndex)
        {
            DataBlock loGroup = base[piIndex];

            base.RemoveItem(piIndex);
            _moIndex.Remove(loGroup.Id);
            loGroup.Owner = null;
        }

        protected override void ClearItems()
        {
            // Owners are released before base.ClearItems, because after clearing there is nothing
            // left to enumerate.
            foreach (DataBlock loGroup in this)
                loGroup.Owner = null;

            base.ClearItems();
            _moIndex.Clear();
        }

        private void Validate(DataBlock poGroup, DataBlock replaced)
        {
            if (poGroup == null)
                throw new System.ArgumentNullException(nameof(poGroup));

            if (!System.Enum.IsDefined(typeof(DataBlockId), poGroup.Id))
                throw new System.ArgumentException("Unbekannte DataBlockId '" + poGroup.Id + "'.", nameof(poGroup));

            if (poGroup.Owner != null)
                throw new System.InvalidOperationException("Die DataBlock '" + poGroup.Id + "' ist bereits einem Store zugeordnet.");

            // If a replacement keeps the Id of the group it replaces, that Id is already in the
            // index, so the duplicate check is skipped for this case only.
            if (replaced == null || replaced.Id != poGroup.Id)
            {
                if (_moIndex.ContainsKey(poGroup.Id))
                    throw new System.ArgumentException("Die DataBlock '" + poGroup.Id + "' ist bereits vorhanden.", nameof(poGroup));
            }
        }

        #endregion
    }
}
