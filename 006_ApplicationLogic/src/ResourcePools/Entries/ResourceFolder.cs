using System.IO;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// A folder containing resource files.
    /// </summary>
    public class ResourceFolder : BaseResourceFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceFolder"/> class using
        /// the specified directory and the specified parent.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="parent"></param>
        public ResourceFolder(string directory, BaseResourceFolder parent) : base(directory)
        {
            // Must not be null, because Remove and IsOnNetwork both dereference ParentFolder and
            // would throw.
            ParentFolder = parent;
        }

        /// <summary>
        /// Resource pool-specific path string that is shown in the UI below the resource
        /// folder and file names (e.g. for warning messages when a file is not found).
        /// </summary>
        public override string ResourcePathDisplay => string.Empty;

        /// <summary>
        /// Removes the resource folder from the resource pool.
        /// </summary>
        public override void Remove()
        {
            // Detaches from the tree first, so the entry is gone from the pool even if deleting
            // the directory fails below.
            ParentFolder.Entries.Remove(this);

            try
            {
                // The recursive delete removes the directory and all its contents on disk; any
                // exception is swallowed, which leaves the files in place but the folder out of
                // the pool.
                Directory.Delete(ResourcePath, true); // Deletes also any subfolders or files.
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a new resource folder. (With relative path!)
        /// </summary>
        /// <param name="directory"></param>
        public override void AddResourceFolder(string directory)
        {
            Entries.Add(new ResourceFolder(directory, this));
        }

        /// <summary>
        /// Returns true if the root folder is located on a network share.
        /// </summary>
        /// <returns></returns>
        public override bool IsOnNetwork()
        {
            // Recurses up the parent chain until a root folder gives the final answer.
            return ParentFolder.IsOnNetwork();
        }

        /// <summary>
        /// Returns the correct image key for the folder.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Plain folder icon, with no unavailable variant unlike the root folders.
            return "folder";
        }
    }
}
