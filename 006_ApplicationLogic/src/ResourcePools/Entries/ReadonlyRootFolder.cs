using System;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Readonly root directory for project resources.
    /// </summary>
    [Serializable]
    public class ReadonlyRootFolder : BaseRootFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadonlyRootFolder"/> for serialization.
        /// </summary>
        protected ReadonlyRootFolder() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadonlyRootFolder"/> class.
        /// </summary>
        /// <param name="directory"></param>
        public ReadonlyRootFolder(string directory) : base(directory) { }

        /// <summary>
        /// Resource pool-specific path string that is shown in the UI below the resource
        /// folder and file names (e.g. for warning messages when a file is not found).
        /// </summary>
        public override string ResourcePathDisplay => ResourcePath;

        /// <summary>
        /// Adds a new resource folder. (With relative path!)
        /// </summary>
        /// <param name="directory"></param>
        public override void AddResourceFolder(string directory) { }

        /// <summary>
        /// Returns true if the root folder is located on a network share.
        /// </summary>
        /// <returns></returns>
        public override bool IsOnNetwork()
        {
            // Any ResourceFolder whose parent chain ends at this root also reports true.
            return true;
        }

        /// <summary>
        /// Removes the readonly root folder from the resource pool.
        /// </summary>
        public override void Remove()
        {
            // Not possible for readonly folder.
        }

        /// <summary>
        /// Returns the correct image key for the folder.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Uses the same icon keys as LocalRootFolder, so readonly and local roots look alike
            // in the tree.
            if (Available)
            {
                return "share_folder";
            }

            return "share_folder_unavailable";
        }
    }
}
