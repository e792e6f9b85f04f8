/*
 * Defines the common shape of every resource pool entry: a path on disk, a parent folder, a cached
 * availability flag and abstract operations for naming, display, availability checks and
 * file-system changes. IsNetworkPath decides from a path's root whether it lies on a network
 * location.
 */
using OAAppFrame.Common;
using System;
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    [Serializable]
    [XmlInclude(typeof(BaseResourceFolder))]
    public abstract class BaseResourcePoolEntry
    {
        public string ResourcePath { get; set; }

        [XmlIgnore]
        public BaseResourceFolder ParentFolder { get; protected set; }

        /// <summary>
        /// Set by the IsAvailable overrides; Available only reports the last checked value and
        /// stays false until the first check.
        /// </summary>
        protected bool _Available = false;

        public bool Available { get => _Available; }

        public bool Editable { get => true; }

        [XmlIgnore]
        public abstract string Name { get; set; }
        [XmlIgnore]
        public abstract string ResourcePathDisplay { get; }
        [XmlIgnore]
        public abstract string Extension { get; }
        [XmlIgnore]
        public abstract string ExtensionDisplay { get; }
        [XmlIgnore]
        public abstract string SizeDisplay { get; }

        public abstract bool IsAvailable();
        public abstract bool IsOnNetwork();
        public abstract bool Rename(string newName);
        public abstract bool Move(string newLocation);
        public abstract bool Copy(string newLocation);
        public abstract string GetImageKey();

        // empty ctor for serialization
        protected BaseResourcePoolEntry() { }

        internal BaseResourcePoolEntry(string file) { ResourcePath = file; }

        /// <summary>
        /// A UNC root starting with two backslashes counts as network; otherwise the drive type of
        /// the root decides, so a mapped network drive letter also returns true.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            string root = Path.GetPathRoot(path);
            if (!String.IsNullOrEmpty(root) && root.StartsWith(@"\\"))
            {
                return true;
            }

            DriveInfo driveInfo = new DriveInfo(root);
            return driveInfo.DriveType == DriveType.Network;
        }
    }
}
