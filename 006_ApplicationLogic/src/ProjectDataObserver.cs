/*
 * Tracks *.oabk files by a fingerprint per file so that changes between scans can be found.
 * ImportFolder records a fingerprint for each file in FileMd5FingerprintDict under a
 * "folderkey/FileName" key. CalcNeededDictKeysForDirectory collects the same keys, with full
 * paths, for what is on disk now. FindObsoleteKeys and FindUpdateKeys compare those against the
 * recorded dictionary to give the keys that vanished and the keys that are new or changed. The
 * fingerprint hashes the key, the last-write time and the size, not the file content.
 */
using ApplicationLogic.Helper;
using OAAppFrame.GeneralTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ApplicationLogic
{
	public class ProjectDataObserver
	{
		/// <summary>
		/// Only the folder part of each key is lowercased; the file name keeps its case.
		/// </summary>
		public SerializableDictionary<string, string> FileMd5FingerprintDict;

		public ProjectDataObserver()
		{

			this.FileMd5FingerprintDict = new SerializableDictionary<string, string>();
		}

		public void Reset()
		{
			this.FileMd5FingerprintDict.Clear();
		}

		/// <summary>
		/// Adds "key/FileName" to resultKeys, and key to full path to resultDict, for each *.oabk
		/// file; null collections are created and handed back through ref. A blank key or path, or
		/// a missing folder, adds nothing. With flagRecursive, only direct subfolders are visited,
		/// because the nested calls pass false. E.g. "Templates" with subfolder "A" yields keys
		/// under "templates" and "templates/a".
		/// </summary>
		public void CalcNeededDictKeysForDirectory(string path, string key, ref SortedSet<string> resultKeys, ref Dictionary<string, string> resultDict, bool flagRecursive = false)
		{
			if (resultKeys == null)
			{
				resultKeys = new SortedSet<string>();
			}
			if (resultDict == null)
			{
				resultDict = new Dictionary<string, string>();
			}
			// check if key and path are given and path exists
			if (!string.IsNullOrWhiteSpace(key) &&
				!string.IsNullOrWhiteSpace(path) &&
				System.IO.Directory.Exists(path.Trim()))
			{
				key = key.Trim().ToLower();
				path = path.Trim();
				var di = new DirectoryInfo(path);
				foreach (FileInfo fi in di.GetFiles("*.oabk"))
				{
					var tmpKey = $"{key}/{fi.Name}";
					resultKeys.Add(tmpKey);
					// If a key already has a path, that path is kept, so the first path collected
					// wins.
					if (!resultDict.ContainsKey(tmpKey))
					{
						resultDict.Add(tmpKey, fi.FullName);
					}
				}
				//return right after processing files if not flagRecursive is true
				if (!flagRecursive)
				{
					return;
				}
				foreach (var dir in di.GetDirectories())
				{
					var tmpKey = $"{key}/{dir.Name}".Trim().ToLower();
					CalcNeededDictKeysForDirectory(dir.FullName, tmpKey, ref resultKeys, ref resultDict, false);
				}
			}
		}

		/// <summary>
		/// Returns the recorded keys that are absent from neededKeys, that is, files seen before
		/// that are no longer present.
		/// </summary>
		public SortedSet<string> FindObsoleteKeys(SortedSet<string> neededKeys)
		{
			SortedSet<string> resultObsoleteKeys = new SortedSet<string>();
			if (this.FileMd5FingerprintDict.Count > 0)
			{
				foreach (string key in this.FileMd5FingerprintDict.Keys)
				{
					if (!neededKeys.Contains(key))
					{
						resultObsoleteKeys.Add(key);
					}
				}
			}
			return resultObsoleteKeys;
		}

		/// <summary>
		/// A key is returned when nothing is recorded for it or when its fresh fingerprint differs
		/// from the recorded one. A path whose file no longer exists gives an empty fingerprint and
		/// is skipped.
		/// </summary>
		public SortedSet<string> FindUpdateKeys(Dictionary<string, string> currentDataDict)
		{
			SortedSet<string> resultToBeUpdatedKeys = new SortedSet<string>();
			foreach (string currentKey in currentDataDict.Keys)
			{//could be updated because no existing entry was found or the fingerprint does not match
				if (this.FileMd5FingerprintDict.Count > 0 && this.FileMd5FingerprintDict.ContainsKey(currentKey))
				{// Check if fingerprint differs
					var fi = new FileInfo(currentDataDict[currentKey]);
					// currentKey must be the same full key that ImportFolder stored, because the
					// key is part of the hash.
					var fingerPrint = CalcFileMd5Fingerprint(fi, currentKey);
					if (!string.IsNullOrWhiteSpace(fingerPrint) &&
						!string.Equals(this.FileMd5FingerprintDict[currentKey], fingerPrint))
					{
						resultToBeUpdatedKeys.Add(currentKey);
					}
				}
				else
				{// No existing entry found
					resultToBeUpdatedKeys.Add(currentKey);
				}
			}
			return resultToBeUpdatedKeys;
		}

		/// <summary>
		/// Uses the same traversal and key rules as CalcNeededDictKeysForDirectory, but stores
		/// fingerprints, overwriting any earlier one for the same key.
		/// </summary>
		public void ImportFolder(string path, string key, bool flagRecursive = false)
		{
			// check if key and path are given and path exists
			if (!string.IsNullOrWhiteSpace(key) &&
				!string.IsNullOrWhiteSpace(path) &&
				System.IO.Directory.Exists(path.Trim()))
			{
				key = key.Trim().ToLower();
				path = path.Trim();
				var di = new DirectoryInfo(path);
				foreach (FileInfo fi in di.GetFiles("*.oabk"))
				{
					this.AddOrUpdateDataFile(fi, key);
				}
				//return right after processing files if not flagRecursive is true
				if (!flagRecursive)
				{
					return;
				}

				//process next folders
				foreach (var dir in di.GetDirectories())
				{
					var tmpKey = $"{key}/{dir.Name}".Trim().ToLower();
					this.ImportFolder(dir.FullName, tmpKey, flagRecursive: false);
				}
			}
		}


		private void AddOrUpdateDataFile(FileInfo fi, string key)
		{
			if (!string.IsNullOrWhiteSpace(key) &&
				File.Exists(fi.FullName))
			{
				key = key.Trim().ToLower();
				var indexedKey = $"{key}/{fi.Name}";
				var fingerPrint = this.CalcFileMd5Fingerprint(fi, indexedKey);
				if (!this.FileMd5FingerprintDict.ContainsKey(indexedKey))
				{
					this.FileMd5FingerprintDict.Add(indexedKey, fingerPrint);
				}
				else
				{
					this.FileMd5FingerprintDict[indexedKey] = fingerPrint;
				}
			}
		}


		public string CalcFileMd5Fingerprint(FileInfo fi, string folderKey)
		{
			if (!string.IsNullOrWhiteSpace(folderKey) && File.Exists(fi.FullName))
			{
				folderKey = folderKey.Trim();
				List<string> fieldsList = new List<string>();
				fieldsList.Add($"{folderKey}"); // Folder - like: "Project Templates"
				// The time is formatted as default DateTime text in the current culture, which
				// carries no fraction of a second, so the hash also depends on that culture.
				fieldsList.Add($"LastWriteTicks:={fi.LastWriteTimeUtc}"); // Date of last modification 
				fieldsList.Add($"SizeBytes:={fi.Length}"); // Size of File in bytes
				return StringHelper.GetMD5HashString(string.Join("|", fieldsList));
			}
			else
			{
				// A blank key or a missing file gives an empty string, which FindUpdateKeys treats
				// as no change.
				return string.Empty;
			}
		}






	}

}
