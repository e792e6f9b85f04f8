using System;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// UNC based root directory for project resources.
    /// </summary>
    [Serializable]
    public class NetworkRootFolder : BaseRootFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkRootFolder"/> for serialization.
        /// </summary>
        protected NetworkRootFolder() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkRootFolder"/> class.
        /// </summary>
        /// <param name="directory"></param>
        internal NetworkRootFolder(string directory) : base(directory) { }

        /// <summary>
        /// Resource pool-specific path string that is shown in the UI below the resource
        /// folder and file names (e.g. for warning messages when a file is not found).
        /// </summary>
        public override string ResourcePathDisplay => ResourcePath;

        /// <summary>
        /// Removes the root folder from the resource pool.
        /// </summary>
        public override void Remove()
        {
        }

        /// <summary>
        /// Adds a new resource folder. (With relative path!)
        /// </summary>
        /// <param name="directory"></param>
        public override void AddResourceFolder(string directory)
        {
            // Nested folders take this root as their parent and so report IsOnNetwork as true.
            Entries.Add(new ResourceFolder(directory, this));
        }

        /// <summary>
        /// Returns true if the root folder is located on a network share.
        /// </summary>
        /// <returns></returns>
        public override bool IsOnNetwork()
        {
            // Always true; ResourceFolder.IsOnNetwork walks up to this answer for every folder
            // below it.
            return true;
        }

        /// <summary>
        /// Returns the correct image key for the folder.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Uses the group share icons, so network roots look different from local roots, which
            // use share_folder.
            if (Available)
            {
                return "share_folder_group";
            }

            return "share_folder_group_unavailable";
        }
    }
}
