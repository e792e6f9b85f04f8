/*
 * Represents a directory in a resource pool and builds its Entries list from disk. ReloadEntries
 * is the central step: it clears the list and, if the directory exists, adds typed entries for the
 * three pool extensions, then document entries for all other files subject to the application's
 * extension white list, and finally hands subdirectories to the abstract AddResourceFolder.
 * Rename, Move and Copy operate on the whole directory and reload where the listing changes.
 * Entries is not serialized, so a deserialized folder starts empty until ReloadEntries runs.
 */
using OAAppFrame.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    [Serializable]
    [XmlInclude(typeof(BaseRootFolder))]
    public abstract class BaseResourceFolder : BaseResourcePoolEntry
    {
        public abstract void Remove();
        public abstract void AddResourceFolder(string directory);

        [XmlIgnore]
        public override string Name
        {
            get => Path.GetFileName(ResourcePath);
            set { if (value != this.Name) Rename(value); }
        }

        [XmlIgnore]
        public override string Extension { get => string.Empty; }
        
        [XmlIgnore]
        public override string ExtensionDisplay { get => string.Empty; }

        [XmlIgnore]
        public override string SizeDisplay { get => string.Empty; }

        /// <summary>
        /// Rebuilt completely by ReloadEntries; excluded from XML, so it is not persisted with the
        /// folder.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<BaseResourcePoolEntry> Entries { get; set; }

        // empty ctor for serialization
        protected BaseResourceFolder() { this.Entries = new ObservableCollection<BaseResourcePoolEntry>(); }

        /// <summary>
        /// Loads the listing immediately, so constructing a folder scans the directory and hands
        /// each subdirectory to AddResourceFolder.
        /// </summary>
        internal BaseResourceFolder(string directory) : this()
        {
            this.ResourcePath = directory;
            ReloadEntries();
        }

        public bool IsExtensionAccepted(string extension)
        {
            // Accepts any extension that is not null or blank; filtering by white list happens in
            // ReloadEntries instead.
            if (String.IsNullOrWhiteSpace(extension)) return false;
            return true;
        }

        public bool ContainsDirectory(ref string directory)
        {
            // Matches only when the paths are equal ignoring case; a subdirectory of this folder
            // does not count. The ref parameter is only read.
            return string.Equals(directory, ResourcePath, StringComparison.OrdinalIgnoreCase);
        }

        public override bool IsAvailable()
        {
            this._Available = Directory.Exists(ResourcePath);
            return this._Available;
        }

        public void GetFolderStructure(ref List<BaseResourceFolder> folders)
        {
            // Depth-first pre-order: this folder is added before its subfolders, recursively.
            folders.Add(this);
            foreach (BaseResourcePoolEntry entry in Entries)
            {
                if (entry is BaseResourceFolder resFolder) resFolder.GetFolderStructure(ref folders);
            }
        }

        private bool IsVisibleFile(FileInfo file)
        {
            // Any failure reading the attributes counts as not visible, so unreadable files are
            // skipped.
            if (file == null) return false;

            try
            {
                FileAttributes attrs = file.Attributes;

                if ((attrs & FileAttributes.Hidden) == FileAttributes.Hidden) return false;
                if ((attrs & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed) return false;
                if ((attrs & FileAttributes.Temporary) == FileAttributes.Temporary) return false;
                if ((attrs & FileAttributes.System) == FileAttributes.System) return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void ReloadEntries()
        {
            // Clearing first means a missing directory leaves an empty list.
            this.Entries.Clear();

            if (this.IsAvailable())
            {
                DirectoryInfo dirInfo = new DirectoryInfo(ResourcePath);

                foreach (FileInfo file in dirInfo.GetFiles("*.oabk")) 
                { 
                    BaseResourceFile res = BaseResourceFile.CreateEntryFromFile(file, this);
                    if (res != null) this.Entries.Add(res);
                }

                foreach (FileInfo file in dirInfo.GetFiles("*.oaap")) 
                { 
                    BaseResourceFile res = BaseResourceFile.CreateEntryFromFile(file, this); 
                    if (res != null) this.Entries.Add(res);
                }

                foreach (FileInfo file in dirInfo.GetFiles("*.oaan"))
                { 
                    BaseResourceFile res = BaseResourceFile.CreateEntryFromFile(file, this); 
                    if (res != null) this.Entries.Add(res);
                }

                // check if there is a white list and if yes use it
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    // With a non-empty white list, a file needs an extension in that list
                    // (compared lowercased without the dot, so ".PDF" matches "pdf") and must not
                    // be hidden, system, temporary or marked not-content-indexed; without a white
                    // list every file goes on to the document factory, which still rejects the
                    // pool extensions.
                    if (Application.ResourcePoolExtWhiteList != null && Application.ResourcePoolExtWhiteList.Count > 0)
                    {
                        string extension = file.Extension;
                        if (String.IsNullOrWhiteSpace(extension)) continue;
                        else
                        {
                            extension = extension.Trim().ToLower().TrimStart('.');
                            if (!Application.ResourcePoolExtWhiteList.Contains(extension)) continue;
                            if (!IsVisibleFile(file)) continue;
                        }
                    }

                    BaseResourceFile res = BaseResourceFile.CreateEntryFromDocumentFile(file, this);
                    if (res != null) this.Entries.Add(res);
                }

                // Subfolders are added after all files, so files come first in Entries.
                foreach (string folder in Directory.GetDirectories(ResourcePath)) 
                { 
                    AddResourceFolder(folder); 
                }
            }
        }

        /// <summary>
        /// deletes all content of the folder
        /// </summary>
        public bool ClearFolder()
        {
            try
            {
                // Deletes the directory with everything in it and recreates it empty; any failure
                // returns false, possibly after the deletion already happened.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(ResourcePath, Microsoft.VisualBasic.FileIO.DeleteDirectoryOption.DeleteAllContents);
                Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(ResourcePath);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public override bool Rename(string newName)
        {
            string newFolder = Path.Combine(Path.GetDirectoryName(this.ResourcePath), newName);
            if (Directory.Exists(newFolder))
            {
                return false; // another folder with same name exists
            }
            else
            {
                // Entries is cleared before the move since its children still carry the old paths;
                // the parent's reload then creates a fresh folder object for the new path, so this
                // instance is no longer in the parent's list.
                this.Entries.Clear();
                Directory.Move(this.ResourcePath, newFolder);
                this.ResourcePath = newFolder;
                this.ParentFolder.ReloadEntries();
            }

            return true;
        }

        public override bool Move(string newLocation)
        {
            string folder = Path.Combine(newLocation, this.Name);
            if (Directory.Exists(folder))
            {
                return false;
            }
            else
            {
                string sourceRoot = Path.GetPathRoot(ResourcePath);
                string targetRoot = Path.GetPathRoot(folder);

                // Directory.Move cannot cross volumes, so a different path root means a recursive
                // copy followed by deleting the source; on the same root a plain move is used.
                if (sourceRoot != targetRoot)
                {
                    IOHelper.CopyDirectory(this.ResourcePath, folder, true);
                    Directory.Delete(ResourcePath, true);
                }
                else
                {
                    Directory.Move(ResourcePath, folder);
                }

                // Only this folder is reloaded; the old and new parent folders keep their current
                // listings.
                this.ResourcePath = folder;
                ReloadEntries();
            }

            return true;
        }

        public override bool Copy(string newLocation)
        {
            string folder = Path.Combine(newLocation, this.Name);
            if (Directory.Exists(folder))
            {
                return false;
            }
            else
            {
                IOHelper.CopyDirectory(this.ResourcePath, folder, true);
            }

            return true;
        }
    }
}
