/*
 * Adds an item name to an AppNodeReference. The reference counts as null when its node part is
 * null or ItemID is blank. Equality adds an ordinal, case-sensitive comparison of ItemID to the
 * base check, and the hash code combines the base hash with ItemID.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// Names an item (a result, property or parameter, by its name) of an app node.
    /// </summary>
    [Serializable]
    public class ItemReference : AppNodeReference
    {
        public string ItemID { get; set; }

        public ItemReference()
        {
        }

        public ItemReference(string nodeID, string itemID) : base(nodeID)
        {
            ItemID = itemID;
        }

        /// <summary>
        /// Not serialized, because it is computed from NodeID and ItemID.
        /// </summary>
        [XmlIgnore]
        public override bool IsNullReference => base.IsNullReference || string.IsNullOrWhiteSpace(ItemID);

        /// <summary>"NodeID;ItemID".</summary>
        public override string ToString()
        {
            // With no escaping, an ItemID that contains ";" makes the two parts ambiguous.
            return $"{NodeID};{ItemID}";
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && obj is ItemReference other && string.Equals(other.ItemID, ItemID, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), ItemID);
        }
    }
}
