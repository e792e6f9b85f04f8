/*
 * Holds the list of resource pool root folders and keeps it consistent. Pools is the serialized
 * state; after loading, SetupAfterLoad has to run so every root reloads its non-serialized entries
 * from disk. User roots are added through AddRootDirectory with a normalized path and a duplicate
 * check, while read-only roots are replaced as a block by SetupReadonlyRootFolders. The remaining
 * methods walk the folder trees depth first to find or enumerate folders and entries.
 */
using ApplicationLogic.ResourcePools.Entries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools
{
    [Serializable]
    public class ResourcePoolHandler
    {
        public ObservableCollection<BaseRootFolder> Pools { get; set; }

        public ResourcePoolHandler()
        {
            Pools = new ObservableCollection<BaseRootFolder>();
        }

        internal void SetupAfterLoad()
        {
            foreach (BaseRootFolder pool in Pools)
            {
                // Entries is excluded from XML, so without this reload every deserialized pool
                // would appear empty.
                pool.ReloadEntries();
            }
        }

        public BaseResourceFolder AddRootDirectory(string directory)
        {
            // check if exists
            if (!Directory.Exists(directory))
            {
                throw new DirectoryNotFoundException(String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DirectoryDoesNotExist, directory));
            }

            // normalize path
            directory = Path.GetFullPath(directory).TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            // check if directory is alredy within a pool
            if (DirectoryInPool(ref directory))
            {
                // The path was normalized before this check, e.g. a trailing separator removed,
                // yet the check only finds an exact root match, not a folder nested inside an
                // existing pool.
                throw new Exception(String.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_DataPoolAlreadyExists, directory));
            }

            // add as root dir
            BaseRootFolder newDir = BaseRootFolder.CreateRootFolder(directory);
            // Creating the root scans the directory before it is added to Pools.
            Pools.Add(newDir);

            return newDir;
        }

        internal void SetupReadonlyRootFolders(params string[] directories)
        {
            // insertIndex starts at the first existing read-only pool, or 0 if there is none, so
            // the new read-only roots take the place of the old ones; e.g. [L1, R1, L2, R2]
            // becomes [L1, N1, N2, L2] for two new directories.
            int insertIndex = 0;
            for (int i = 0; i < Pools.Count; i++)
            {
                if (Pools[i] is ReadonlyRootFolder)
                {
                    insertIndex = i;
                    break;
                }
            }

            // Removing backwards keeps the remaining indexes valid; all removals are at or after
            // insertIndex, so it still points to the right slot.
            for (int i = Pools.Count - 1; i >= 0; i--)
            {
                if (Pools[i] is ReadonlyRootFolder)
                {
                    Pools.RemoveAt(i);
                }
            }

            foreach (string dir in directories)
            {
                if (String.IsNullOrWhiteSpace(dir))
                {
                    continue;
                }

                // If normalization fails, the raw path is used and only a warning is logged.
                string normalized = dir;
                try
                {
                    normalized = Path.GetFullPath(dir);
                }
                catch (Exception ex)
                {
                    Application.ApplicationLogger.Warn(ex, "Resource pool: could not normalize read-only base folder '{0}'", dir);
                }

                normalized = normalized.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

                try
                {
                    // A root whose construction throws is logged and skipped without advancing
                    // insertIndex, so the order of the others is kept.
                    Pools.Insert(insertIndex, new ReadonlyRootFolder(normalized));
                    insertIndex++;
                }
                catch (Exception ex)
                {
                    Application.ApplicationLogger.Error(ex, "Resource pool: could not read read-only base folder '{0}'", normalized);
                }
            }
        }

        public static bool IsInApplicationRepository(string directory, string repositorySubDir)
        {
            // Blank input returns false rather than throwing.
            if (String.IsNullOrWhiteSpace(directory) || String.IsNullOrWhiteSpace(repositorySubDir))
            {
                return false;
            }

            // normalize the subdir path to this system's separator (a '\\' is no separator on Linux)
            string subDir = repositorySubDir.Trim().Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

            // remove leading dots (\. or .\), remove all starting separators and trim strings
            subDir = subDir.TrimStart('.').Trim().TrimStart(Path.DirectorySeparatorChar).Trim().TrimEnd(Path.DirectorySeparatorChar).Trim();

            // get the physical path
            string appDataPath = Path.GetFullPath(Path.Combine(Application.ApplicationStartupPath, subDir)).TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            // Example: a sub directory "./data/" becomes "data" and is resolved under the startup
            // path, with trailing separators removed from both paths; the directory matches if it
            // equals that path or lies below it, and the appended separator keeps a sibling such
            // as data2 from matching.
            string directoryFull = Path.GetFullPath(directory).TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            // check if matching
            if (directoryFull.Equals(appDataPath, StringComparison.OrdinalIgnoreCase) || directoryFull.StartsWith(appDataPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static IEnumerable<(string Path, BaseResourcePoolEntry Entry)> EnumerateInDisplayOrder(BaseRootFolder root)
        {
            // Yields each entry lazily with the backslash-joined names of its containing folders,
            // starting at the root's Name; the root itself is not yielded. E.g. root Pool with
            // subfolder A holding x.oabk gives (Pool, A) and then (Pool\A, x.oabk).
            if (root == null)
            {
                yield break;
            }

            foreach (var item in EnumerateFolder(root, root.Name))
            {
                yield return item;
            }
        }

        private static IEnumerable<(string Path, BaseResourcePoolEntry Entry)> EnumerateFolder(BaseResourceFolder folder, string folderPath)
        {
            foreach (BaseResourcePoolEntry entry in folder.Entries)
            {
                // Pre-order: a folder entry is yielded before its contents.
                yield return (folderPath, entry);

                if (entry is BaseResourceFolder subFolder)
                {
                    foreach (var item in EnumerateFolder(subFolder, folderPath + "\\" + subFolder.Name))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it.
        /// </summary>
        public void GetAllFolders(ref List<BaseResourceFolder> result)
        {
            foreach (BaseRootFolder rootFolder in Pools)
            {
                rootFolder.GetFolderStructure(ref result);
            }
        }

        public List<BaseResourceFolder> GetFoldersByPath(string directory)
        {
            List<BaseResourceFolder> result = new List<BaseResourceFolder>();
            if (String.IsNullOrWhiteSpace(directory))
            {
                return result;
            }

            // Collects every folder of every pool, then keeps those whose path equals the argument
            // ignoring case; the argument is not normalized, so a trailing separator or a relative
            // path finds nothing.
            List<BaseResourceFolder> allFolders = new List<BaseResourceFolder>();
            foreach (BaseRootFolder rootFolder in Pools)
            {
                rootFolder.GetFolderStructure(ref allFolders);
            }

            foreach (BaseResourceFolder folder in allFolders)
            {
                if (String.Equals(folder.ResourcePath, directory, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(folder);
                }
            }

            return result;
        }

        // helper
        private bool DirectoryInPool(ref string directory)
        {
            bool isContained = false;

            foreach (BaseRootFolder rootDirectory in Pools)
            {
                if (rootDirectory.ContainsDirectory(ref directory))
                {
                    isContained = true; break;
                }
            }

            return isContained;
        }

        public void RemoveRootDir(BaseRootFolder dir)
        {
            // Only removes the root from the list; nothing on disk is touched.
            Pools.Remove(dir);
        }

        public bool IsRootDirectory(BaseResourceFolder dir)
        {
            // True only for the root objects themselves, not for folders nested inside a pool.
            return Pools.Contains(dir);
        }
    }
}
