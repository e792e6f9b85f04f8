/*
 * Models a single file in a resource pool folder and carries out file-level operations on disk.
 * The static factories turn a FileInfo into an entry: CreateEntryFromFile maps the three pool
 * extensions to their typed subclasses, while CreateEntryFromDocumentFile takes every other
 * extension the parent folder accepts as a document entry; both record the file size at creation.
 * Rename and Duplicate change the disk and then make the parent folder rebuild its Entries, so the
 * parent then holds new entry objects rather than this one. Move and Copy touch only the disk.
 */
using ApplicationLogic.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools.Entries
{
    public abstract class BaseResourceFile : BaseResourcePoolEntry
    {
        /// <summary>
        /// Name is the file name without its extension; setting a different value renames the file
        /// on disk, and since the bool result of Rename is not used, a name clash leaves the name
        /// unchanged without any error.
        /// </summary>
        public override string Name { 
            get => Path.GetFileNameWithoutExtension(this.ResourcePath);
            set { if (value != this.Name) Rename(value); }
        }

        public override string Extension
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ResourcePath))
                {
                    // Keeps the leading dot, so "report.oabk" gives ".oabk"; ExtensionDisplay
                    // strips the dot and lowercases it to "oabk".
                    return Path.GetExtension(ResourcePath).Trim();
                }

                return String.Empty;
            }
        }

        public override string ExtensionDisplay { get => this.Extension.Trim('.').ToLower(); }

        public override string ResourcePathDisplay { get => string.Empty; }

        /// <summary>
        /// Default for subclasses that do not override it; AnalysisResourceFile overrides it with
        /// BranchCopy.
        /// </summary>
        public virtual ResourceInsertKind InsertKind
        {
            get
            {
                return ResourceInsertKind.NotInsertable;
            }
        }

        [XmlIgnore]
        public long? SizeBytes { get; private set; }

        public override string SizeDisplay
        {
            get
            {
                if (SizeBytes.HasValue)
                {
                    return StringHelper.GetFileSizeString(SizeBytes.Value);
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Any failure reading the length, such as a missing file, leaves SizeBytes null rather
        /// than throwing.
        /// </summary>
        private void TakeSize(FileInfo file)
        {
            try
            {
                this.SizeBytes = file.Length;
            }
            catch
            {
                this.SizeBytes = null;
            }
        }

        /// <summary>
        /// Re-reads the size for the current ResourcePath; the outer catch covers an invalid path
        /// rejected by the FileInfo constructor.
        /// </summary>
        public void RefreshSize()
        {
            try
            {
                this.TakeSize(new FileInfo(this.ResourcePath));
            }
            catch
            {
                this.SizeBytes = null;
            }
        }


        public BaseResourceFile(string file, BaseResourceFolder folder)
        {
            this.ResourcePath = file;
            this.ParentFolder = folder;
        }

        public static DocumentResourceFile CreateEntryFromDocumentFile(FileInfo file, BaseResourceFolder parent)
        {
            // The three pool extensions are rejected here, case-insensitively, because
            // CreateEntryFromFile handles them; this keeps the catch-all pass in ReloadEntries
            // from adding them a second time.
            string ext = file.Extension;
            string extLower = ext.ToLowerInvariant();

            if (extLower is ".oabk" or ".oaap" or ".oaan")
            {
                return null;
            }

            if (parent.IsExtensionAccepted(ext))
            {
                DocumentResourceFile docRes = new DocumentResourceFile(file.FullName, parent);
                docRes.TakeSize(file);
                return docRes;
            }
            else
            {
                return null;
            }
        }

        public static BaseResourceFile CreateEntryFromFile(FileInfo file, BaseResourceFolder parent)
        {
            // Unknown extensions yield null, so callers must check the result; the size is read
            // only when an entry was created.
            BaseResourceFile res = file.Extension.ToLowerInvariant() switch
            {
                ".oabk" => new TableResourceFile(file.FullName, parent),
                ".oaap" => new ParameterResourceFile(file.FullName, parent),
                ".oaan" => new AnalysisResourceFile(file.FullName, parent),
                _ => null,
            };

            res?.TakeSize(file);

            return res;
        }

        public override bool IsAvailable()
        {
            // Also caches the result in _Available, which the Available property returns until the
            // next check.
            this._Available = File.Exists(this.ResourcePath);
            return this._Available;
        }

        public override bool IsOnNetwork()
        {
            return this.ParentFolder.IsOnNetwork();
        }

        public void Remove()
        {
            // Detaches the entry from the parent list before deleting the file; if File.Delete
            // throws, the entry is already gone from the list.
            this.ParentFolder.Entries.Remove(this);
            File.Delete(ResourcePath);
        }

        public string GetDuplicateName()
        {
            // Builds the set of sibling file names, lowercased and with extension, then counts up
            // from 2 until a name is free; e.g. with report.oabk and report(2).oabk present,
            // report(3).oabk is returned. Only the file name is returned, not a full path.
            HashSet<string> existingNames = new HashSet<string>();
            foreach (BaseResourcePoolEntry entry in ParentFolder.Entries)
            {
                if (entry is BaseResourceFile file) 
                { 
                    existingNames.Add(Path.GetFileName(file.ResourcePath).Trim().ToLower()); 
                }
            }

            string nameWoExt = Path.GetFileNameWithoutExtension(this.ResourcePath);
            string ext = Path.GetExtension(this.ResourcePath);
            int c = 2;
            string sugName = string.Format("{0}({1}){2}", nameWoExt, c, ext).Trim();

            while (existingNames.Contains(sugName.Trim().ToLower()))
            {
                c++;
                sugName = string.Format("{0}({1}){2}", nameWoExt, c, ext).Trim();
            }

            return sugName;
        }

        public string Duplicate(string targetFile)
        {
            // Never overwrites: an existing target gives an empty string, as does a copy that did
            // not produce the file.
            if (!File.Exists(targetFile))
            {
                File.Copy(ResourcePath, targetFile);
                if (File.Exists(targetFile))
                {
                    this.ParentFolder.ReloadEntries();
                    return targetFile;
                }
            }

            return string.Empty;
        }

        public override bool Rename(string newName)
        {
            // The new name keeps the current directory and extension, so renaming pool\a.oabk to
            // "b" targets pool\b.oabk.
            string newFile = Path.Combine(Path.GetDirectoryName(this.ResourcePath), newName + this.Extension);
            if (File.Exists(newFile))
            {
                return false; // another file with same name exists
            }
            else
            {
                File.Move(this.ResourcePath, newFile);
                this.ResourcePath = newFile;
                this.ParentFolder.ReloadEntries();
            }

            return true;
        }

        public override bool Move(string newLocation)
        {
            // Unlike Rename, Move and Copy do not reload any folder's entries, so neither the
            // source nor the target folder's Entries list is refreshed here.
            string file = Path.Combine(newLocation, this.Name + this.Extension);
            if (File.Exists(file))
            {
                return false;
            }
            else
            {
                File.Move(this.ResourcePath, file);
                this.ResourcePath = file;
            }

            return true;
        }

        public override bool Copy(string newLocation)
        {
            string file = Path.Combine(newLocation, this.Name + this.Extension);
            if (File.Exists(file))
            {
                return false;
            }
            else
            {
                File.Copy(this.ResourcePath, file);
            }

            return true;
        }
    }
}
