/*
 * Base for the top-level folders of resource pools; CreateRootFolder picks the network or local
 * subclass from the path, and the overrides below make every root refuse copy, move and rename by
 * returning false.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    [Serializable]
    [XmlInclude(typeof(LocalRootFolder))]
    [XmlInclude(typeof(NetworkRootFolder))]
    [XmlInclude(typeof(ReadonlyRootFolder))]
    public abstract class BaseRootFolder : BaseResourceFolder
    {
        // empty ctor for serialization
        protected BaseRootFolder() { }

        internal BaseRootFolder(string directory) : base(directory) { }

        /// <summary>
        /// Construction scans the directory at once through the folder constructor.
        /// </summary>
        public static BaseRootFolder CreateRootFolder(string directory)
        {
            if (IsNetworkPath(directory))
            {
                return new NetworkRootFolder(directory);
            }
            else
            {
                return new LocalRootFolder(directory);
            }
        }

        public override bool Copy(string newLocation)
        {
            return false;
        }

        public override bool Move(string newLocation)
        {
            return false;
        }

        public override bool Rename(string newName)
        {
            return false;
        }
    }
}
