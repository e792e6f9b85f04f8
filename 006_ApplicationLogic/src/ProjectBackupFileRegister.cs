/*
 * Keeps a serializable register of backup entries, one per content fingerprint. Each
 * ProjectBackupFile derives an MD5 fingerprint from Path, Size, the last-write ticks and the three
 * version strings, so repeated backups of an unchanged file share one fingerprint. AddBackup
 * appends an entry and then collapses the list so each fingerprint keeps only its newest entry by
 * BackupFileCreatedTimeUtc. GetObsoleteBackupFileMD5 does the same collapse and also drops entries
 * whose "{fingerprint}_BAK.oapx" file is gone from the backup directory. It then removes entries
 * at or past an age limit from the register and returns their fingerprints and ages.
 */
using ApplicationLogic.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic
{
	[Serializable]
	public class ProjectBackupFileRegister
	{

		/// <summary>
		/// Both cleanup methods assign a new list here, so any reference held to the previous list
		/// no longer reflects the register.
		/// </summary>
		public List<ProjectBackupFile> BackupFileList { get; set; } = new List<ProjectBackupFile>();

		public ProjectBackupFileRegister() { }

		public void AddBackup(ProjectBackupFile bakFile)
		{
			// A null backup is ignored, and the list is left untouched.
			if (bakFile != null)
			{
				BackupFileList.Add(bakFile);
				// Runs after every add, so right after AddBackup the list holds one entry per
				// fingerprint.
				this.CleanupBackupFileList();
			}
		}

		/// <summary>
		/// Collapses BackupFileList to one entry per fingerprint. An entry that lacks a fingerprint
		/// gets one computed first. Among entries with equal fingerprints the later
		/// BackupFileCreatedTimeUtc wins, and on a tie the entry met first stays. E.g. two entries
		/// with the same fingerprint created at 10:00 and 11:00 leave only the 11:00 one.
		/// </summary>
		private void CleanupBackupFileList()
		{
			List<ProjectBackupFile> UniqueList = new List<ProjectBackupFile>();
			// Find for each fingerprint the last Backup
			Dictionary<string, ProjectBackupFile> fingerprints = new Dictionary<string, ProjectBackupFile>();
			foreach (ProjectBackupFile bakFile in this.BackupFileList)
			{
				// Needed before the fingerprint is used as a dictionary key, because entries read
				// back from stored data may not carry one.
				bakFile.Ensure_MD5_Fingerprint();
				if (!fingerprints.ContainsKey(bakFile.MD5_Fingerprint))
				{
					fingerprints.TryAdd(bakFile.MD5_Fingerprint, bakFile);
				}
				else
				{
					if (bakFile.BackupFileCreatedTimeUtc > fingerprints[bakFile.MD5_Fingerprint].BackupFileCreatedTimeUtc)
					{
						fingerprints[bakFile.MD5_Fingerprint] = bakFile;
					}
				}
			}
			// Add find ProjectBackupFiles to return list
			foreach (ProjectBackupFile bakFile in fingerprints.Values)
			{
				UniqueList.Add(bakFile);
			}
			// Set backupfilelist to filterd list
			this.BackupFileList = UniqueList;
		}

		/// <summary>
		/// Returns (fingerprint, age in days) for each surviving entry whose age reaches
		/// maxFileAgeDays, and leaves only the younger entries in BackupFileList. Entries whose
		/// backup file is missing from backupDir are dropped from the register and are not returned
		/// either. E.g. with maxFileAgeDays 30, an entry created 30.5 days ago yields its
		/// fingerprint with "30.5000" and leaves the register, while one created 12 days ago stays.
		/// </summary>
		public List<Tuple<string, string>> GetObsoleteBackupFileMD5(int maxFileAgeDays, string backupDir)
		{
			List<Tuple<string, string>> result = new List<Tuple<string, string>>();
			// Find obsolete backup-files and filter out BackupFileList for cleanup
			List<ProjectBackupFile> remainingItems = new List<ProjectBackupFile>();
			// Find for each fingerprint the last Backup
			Dictionary<string, ProjectBackupFile> fingerprints = new Dictionary<string, ProjectBackupFile>();
			foreach (ProjectBackupFile bakFile in this.BackupFileList)
			{
				// Make sure that the fingerprint is always set (could be missing from old backup files)
				bakFile.Ensure_MD5_Fingerprint();
				// only keep Entries if the Backup-File still exists
				if (System.IO.File.Exists(System.IO.Path.Combine(backupDir, $"{bakFile.MD5_Fingerprint}_BAK.oapx")))
				{
					if (!fingerprints.ContainsKey(bakFile.MD5_Fingerprint))
					{
						fingerprints.TryAdd(bakFile.MD5_Fingerprint, bakFile);
					}
					else
					{
						if (bakFile.BackupFileCreatedTimeUtc > fingerprints[bakFile.MD5_Fingerprint].BackupFileCreatedTimeUtc)
						{
							fingerprints[bakFile.MD5_Fingerprint] = bakFile;
						}
					}
				}
			}
			// Find obsolete backup-files and filter out BackupFileList for cleanup
			foreach (ProjectBackupFile bakFile in fingerprints.Values)
			{
				// An age equal to the limit already counts as obsolete, so maxFileAgeDays 0
				// selects every entry not dated in the future. An entry still holding
				// DateTime.MinValue as its creation time measures as extremely old.
				if (bakFile.BackupFileAge.TotalDays >= maxFileAgeDays)
				{
					// F4 formats with the current culture, so the decimal separator may be a
					// comma.
					result.Add(new Tuple<string, string>(bakFile.MD5_Fingerprint, $"{bakFile.BackupFileAge.TotalDays.ToString("F4")}"));
				}
				else
				{
					remainingItems.Add(bakFile); // only add if still needed
				}
			}
			// Set backupfilelist to filterd list
			this.BackupFileList = remainingItems;
			// Return result of obsolete files (by arg maxFileAgeDays)
			return result;
		}


	}

	/// <summary>
	/// One backup record; its public read-write properties carry the data, while BackupFileAge is
	/// recomputed on every read.
	/// </summary>
	[Serializable]
	public class ProjectBackupFile
	{
		public string Path { get; set; } = string.Empty;
		public long Size { get; set; }
		public string ProjectVersionFrom { get; set; } = string.Empty;
		public string ProjectVersionTo { get; set; } = string.Empty;
		public string ApplicationVersion { get; set; } = string.Empty;
		public DateTime OrgFileLastWriteTimeUtc { get; set; } = DateTime.MinValue;
		public DateTime BackupFileCreatedTimeUtc { get; set; } = DateTime.MinValue;
		/// <summary>
		/// Built from Path, Size, OrgFileLastWriteTimeUtc and the three version strings, but not
		/// from BackupFileCreatedTimeUtc, which is why repeated backups can collide here.
		/// </summary>
		public string MD5_Fingerprint { get; set; } = string.Empty;

		/// <summary>
		/// Kept out of XML because it depends on the current clock; it is UtcNow minus the creation
		/// time in ticks, and it goes negative for a creation time in the future.
		/// </summary>
		[XmlIgnore]
		public TimeSpan BackupFileAge
		{
			get
			{
				return new TimeSpan(DateTime.UtcNow.Ticks - this.BackupFileCreatedTimeUtc.Ticks);
			}
		}

		public ProjectBackupFile() { }

		/// <summary>
		/// Fills the record only when fi, project and project.ProjConvInfo are all non-null;
		/// otherwise every property keeps its default and the fingerprint stays empty until
		/// Ensure_MD5_Fingerprint runs later. The creation time is the moment of construction.
		/// </summary>
		public ProjectBackupFile(System.IO.FileInfo fi, Project project)
		{
			if (fi != null && project != null && project.ProjConvInfo != null)
			{
				this.Path = fi.FullName;
				this.Size = fi.Length;
				this.OrgFileLastWriteTimeUtc = fi.LastWriteTimeUtc;
				this.BackupFileCreatedTimeUtc = DateTime.UtcNow;
				this.ProjectVersionFrom = project.ProjConvInfo.ProjectVersionFrom;
				this.ProjectVersionTo = project.ProjConvInfo.ProjectVersionTo;
				this.ApplicationVersion = project.ProjConvInfo.CreatedUnderOAxVersion;
				// Must come after the assignments above, since the fingerprint is built from those
				// fields.
				this.Ensure_MD5_Fingerprint();
			}
		}

		/// <summary>
		/// Only sets Fingerprint if not Already set by reserialization
		/// </summary>
		public void Ensure_MD5_Fingerprint()
		{
			// A whitespace-only fingerprint counts as unset too.
			if (string.IsNullOrWhiteSpace(this.MD5_Fingerprint))
			{
				Set_MD5_Fingerprint();
			}
		}

		/// <summary>
		/// Joins the six fields with "|" before hashing, e.g. "a.oapx|2048|500|1.0|1.2|2.0".
		/// Changing the field order or separator would make newly computed fingerprints differ from
		/// stored ones and from the *_BAK.oapx names built from them.
		/// </summary>
		private void Set_MD5_Fingerprint()
		{
			List<string> arrFingerprint = new List<string>();
			arrFingerprint.Add(this.Path);
			arrFingerprint.Add(this.Size.ToString());
			arrFingerprint.Add(this.OrgFileLastWriteTimeUtc.Ticks.ToString());
			arrFingerprint.Add(this.ProjectVersionFrom);
			arrFingerprint.Add(this.ProjectVersionTo);
			arrFingerprint.Add(this.ApplicationVersion);
			this.MD5_Fingerprint = StringHelper.GetMD5HashString(string.Join("|", arrFingerprint));
		}

	}
}
