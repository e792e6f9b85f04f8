using System;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Localized root directory for project resources.
    /// </summary>
    [Serializable]
    public class LocalRootFolder : BaseRootFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalRootFolder"/> for serialization.
        /// </summary>
        protected LocalRootFolder() { }


        /// <summary>
        /// Initializes a new instance of the <see cref="LocalRootFolder"/> class.
        /// </summary>
        /// <param name="directory"></param>
        public LocalRootFolder(string directory) : base(directory) { }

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
            // The new folder gets this root as its parent, so its IsOnNetwork answer comes from
            // this class.
            Entries.Add(new ResourceFolder(directory, this));
        }

        /// <summary>
        /// Returns true if the root folder is located on a network share.
        /// </summary>
        /// <returns></returns>
        public override bool IsOnNetwork()
        {
            // Local roots report false, and every ResourceFolder below inherits this through its
            // parent chain.
            return false;
        }

        /// <summary>
        /// Returns the correct image key for the folder.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Available selects the icon; the unavailable variant lets the tree mark a root whose
            // state is not available.
            if (Available)
            {
                return "share_folder";
            }

            return "share_folder_unavailable";
        }


    }
}
