/*
 * Holds a signed license made of named keys, file signatures and machine bindings, and checks it
 * against the running machine. A vendor key signs a text built from the three lists when the
 * license is saved or turned into XML, and VerifySignature rebuilds that same text to check it.
 * CheckAll runs three steps in order: the signature, then the bindings (user, MAC, machine name,
 * domain, drive), then the file signatures. The drive check keeps a static, lock-guarded cache of
 * WMI disk data, shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using static Microsoft.VisualBasic.CompilerServices.Operators;

namespace dorlaVik
{
	[Serializable()]
	public class LicenseFile
	{
		private Guid moVendorKeyGuid;
		private Guid moGuid;

		private DateTime moCreatedAt;

		private List<LicenseKey> moKeyList;

		private List<FileSignature> moFileList;

		private string msSignature;
		private List<LicenseBinding> moBindings;

		/// <summary>
		/// Selects the signed-content format: 0 uses the XML form in MeToStringOld, any other value
		/// uses the "Name=Value," form.
		/// </summary>
		private int moLicenseFileVersion;



		private HashHandler moHashHandler;

		/// <summary>
		/// Names of the binding checks that failed in the last CheckBindings run, such as
		/// "CheckMAC", kept sorted and without duplicates.
		/// </summary>
		private SortedSet<string> moBindingErrors;

		[XmlIgnore()]
		public SortedSet<string> BindingCheckErrors
		{
			get
			{
				return moBindingErrors;
			}
		}

		/// <summary>
		/// Leaves LicenseFileVersion at 0, which selects the old content format. Only CreateNew
		/// sets it to 1.
		/// </summary>
		protected LicenseFile() : base()
		{
			moKeyList = new List<LicenseKey>();
			moFileList = new List<FileSignature>();
			moBindings = new List<LicenseBinding>();
			moLicenseFileVersion = 0;
			moHashHandler = new HashHandler();
			moBindingErrors = new SortedSet<string>();
		}
		/// <summary>
		/// Stamps the creation time and the new-format version. Pass false to set Guid yourself
		/// afterwards; until then it stays Guid.Empty.
		/// </summary>
		public static LicenseFile CreateNew(bool AutoLicenseGuid = true)
		{

			var f = new LicenseFile();
			f.moCreatedAt = DateTime.Now;
			f.LicenseFileVersion = 1;
			if(AutoLicenseGuid)
				f.Guid = Guid.NewGuid();
			return f;
		}

		public int LicenseFileVersion
		{
			get
			{
				return moLicenseFileVersion;
			}
			set
			{
				moLicenseFileVersion = value;
			}
		}

		public DateTime CreatedAt
		{
			get
			{
				return moCreatedAt;
			}
			set
			{
				moCreatedAt = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return moGuid;
			}
			set
			{
				moGuid = value;
			}
		}

		public Guid VendorKeyGuid
		{
			get
			{
				return moVendorKeyGuid;
			}
			set
			{
				moVendorKeyGuid = value;
			}
		}

		public List<LicenseKey> LicenseKeys
		{
			get
			{
				return moKeyList;
			}
			set
			{
				moKeyList = value;
			}
		}

		public List<FileSignature> FileSignatures
		{
			get
			{
				return moFileList;
			}
			set
			{
				moFileList = value;
			}
		}

		public List<LicenseBinding> LicenseBindings
		{
			get
			{
				return moBindings;
			}
			set
			{
				moBindings = value;
			}
		}

		public string Signature
		{
			get
			{
				return msSignature;
			}
			// The setter ignores any value once a signature is stored. ToXml and Save write
			// msSignature directly, so re-signing still replaces it.
			set
			{
				// Nur lesbar: setzen ist nur erlaubt, solange keine Signatur vorhanden ist, danach lässt sich das Feld nicht mehr ändern
				if (string.IsNullOrEmpty(msSignature))
				{
					msSignature = value;
				}
			}
		}



		/// <summary>
		/// Rebuilds the content from the current lists and checks it against the stored signature.
		/// Any change to a key, file or binding after signing makes this fail.
		/// </summary>
		public bool VerifySignature(string psPublicKey)
		{
            VerifyHandler o = new VerifyHandler();
			return o.VerifySignature(GetSignatureContent(), msSignature, psPublicKey);
		}
		public bool VerifySignature(VendorKey poOwnerKey)
		{
			return poOwnerKey.VerifySignature(GetSignatureContent(), msSignature);
		}

		/// <summary>
		/// Matches names case-insensitively and returns the first match, so with duplicate names
		/// the earlier entry wins. Returns null when there is no match. A key with a null Name
		/// throws.
		/// </summary>
		public LicenseKey GetLicenseKey(string psName)
		{
			var selectQuery = from element in moKeyList where element.Name.ToUpper() == psName.ToUpper() select element;

			foreach (LicenseKey k in selectQuery)
			{
				return k;
			}


			return null;

		}

		public bool LicenseKeyExists(string psName)
		{

			var selectQuery = from element in moKeyList where element.Name.ToUpper() == psName.ToUpper() select element;


			foreach (LicenseKey k in selectQuery)
			{
				return true;
			}

			return false;
		}

		public bool LicenseBindingExists(string psName)
		{

			var selectQuery = from element in moBindings where element.Name.ToUpper() == psName.ToUpper() select element;


			foreach (LicenseBinding k in selectQuery)
			{
				return true;
			}

			return false;
		}

		public LicenseBinding GetLicenseBinding(string psName)
		{

			var selectQuery = from element in moBindings where element.Name.ToUpper() == psName.ToUpper() select element;


			foreach (LicenseBinding k in selectQuery)
			{
				return k;
			}

			

			return null;

		}

		/// <summary>
		/// Stops at the first file that fails. An empty FileSignatures list passes.
		/// </summary>
		public bool VerifyFileSignatures(string psBasePath, VendorKey poOwnerKey)
		{
			foreach (var oSingature in moFileList)
			{
				if (oSingature.Verifiy(psBasePath, poOwnerKey) == false)
				{
					return false;
				}
			}
			return true;
		}

		public bool VerifyFileSignatures(string psBasePath, string psPublicKey)
		{
			foreach (var oSingature in moFileList)
			{
				if (oSingature.Verifiy(psBasePath, psPublicKey) == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs all five checks without stopping at the first failure, so BindingCheckErrors lists
		/// every failing check. It is cleared first, so it only shows this run.
		/// </summary>
		public bool CheckBindings()
		{
			var b = true;
			moBindingErrors.Clear();

			if (!CheckWinUser())
			{
				b = false;
			}

			if (!CheckMAC())
			{
				 b = false;
			}

			if (!CheckMachineName())
			{
				b = false;
			}

			if (!CheckDomain())
			{
				b = false;
			}

			if (!CheckHardDriveID())
			{
				b = false;
			}

			return b;
		}

		/// <summary>
		/// A missing "WindowsUserName" binding means no restriction. The value is upper-cased
		/// through a late-bound ToUpper call and split on commas. Entries are not trimmed, so
		/// "ANNA, BOB" holds " BOB" with a leading space, which never matches.
		/// </summary>
		private bool CheckWinUser()
		{
			bool bFoundLicensedToUseAPP = false;

			if (LicenseBindingExists("WindowsUserName") == true)
			{
				var sUsers = Conversions.ToString(NewLateBinding.LateGet(GetLicenseBinding("WindowsUserName").Value, null, "ToUpper", Array.Empty<object>(), null, null, null)).Split(",");
				var sCurUser = GetCurrentUserName();

				foreach (var sUser in sUsers)
				{
					if (String.CompareOrdinal(sCurUser, sUser) == 0)
					{
						bFoundLicensedToUseAPP = true;
						break;
					}
				}
			}
			else
			{
				bFoundLicensedToUseAPP = true;
			}

			if (!bFoundLicensedToUseAPP)
			{
				moBindingErrors.Add("CheckWinUser");
			}
			return bFoundLicensedToUseAPP;
		}


		/// <summary>
		/// Any platform not listed is handled as Windows, so its user name takes the
		/// backslash-stripping path.
		/// </summary>
		private OSPlatform GetOSPlatform()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return OSPlatform.Windows;
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return OSPlatform.Linux;
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				return OSPlatform.OSX;
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.FreeBSD))
			{
				return OSPlatform.FreeBSD;
			}
			else
				return OSPlatform.Windows;
		}

		/// <summary>
		/// Keeps only the part after the first backslash. "CORP\jdoe" becomes "JDOE". With no
		/// backslash, IndexOf gives -1, so the substring starts at 0 and the whole name is kept.
		/// </summary>
		private string GetWindowsUserName(string input)
		{
			if (!string.IsNullOrEmpty(input))
			{
				return input.Substring(input.IndexOf(@"\") + 1).ToUpper(); // Entferne den Domänennamen und trennt durch "\"
			}
			else
			{
				return input;
			}
		}
		private string GetLinuxUserName(string input)
		{

			if (!string.IsNullOrEmpty(input))
			{
				return input.ToUpper();
			}
			else
			{
				return input;
			}
		}

		/// <summary>
		/// Returns the name upper-cased so it can be compared ordinally with the upper-cased
		/// binding list. A blank user name yields a fixed placeholder string instead.
		/// </summary>
		public string GetCurrentUserName()
		{
			var UserName = System.Environment.UserName;
			var CurrentOSPlatform = GetOSPlatform();
			if (!String.IsNullOrWhiteSpace(UserName))
			{
				if (CurrentOSPlatform == OSPlatform.Windows)
					return GetWindowsUserName(UserName);
				else if (CurrentOSPlatform == OSPlatform.Linux)
					return GetLinuxUserName(UserName);
				else
					return UserName.ToUpper();
			}
			else
			{
				return "_!UNKNOWN_USER!_";
			}
		}

		/// <summary>
		/// Works like CheckWinUser, using Environment.MachineName and the "MachineName" binding.
		/// </summary>
		private bool CheckMachineName()
		{
			bool bFoundLicensedToUseAPP = false;

			if (LicenseBindingExists("MachineName") == true)
			{
				var sMachineNames = Conversions.ToString(NewLateBinding.LateGet(GetLicenseBinding("MachineName").Value, null, "ToUpper", Array.Empty<object>(), null, null, null)).Split(",");
				var sMachineName = System.Environment.MachineName.ToUpper();

				foreach (var sMachine in sMachineNames)
				{
					if (String.CompareOrdinal(sMachineName, sMachine) == 0)
					{
						bFoundLicensedToUseAPP = true;
						break;
					}
				}
			}
			else
			{
				bFoundLicensedToUseAPP = true;
			}

			if (!bFoundLicensedToUseAPP)
			{

				moBindingErrors.Add("CheckMachineName");
			}

			return bFoundLicensedToUseAPP;


		}

		/// <summary>
		/// Works like CheckWinUser, using Environment.UserDomainName and the "Domain" binding.
		/// </summary>
		private bool CheckDomain()
		{
			bool bFoundLicensedToUseAPP = false;

			if (LicenseBindingExists("Domain") == true)
			{
				var sDomainNames = Conversions.ToString(NewLateBinding.LateGet(GetLicenseBinding("Domain").Value, null, "ToUpper", Array.Empty<object>(), null, null, null)).Split(",");  
				var sDomainName = System.Environment.UserDomainName.ToUpper();

				foreach (var sDomain in sDomainNames)
				{
					if (String.CompareOrdinal(sDomainName, sDomain) == 0)
					{
						bFoundLicensedToUseAPP = true;
						break;
					}
				}
			}
			else
			{
				bFoundLicensedToUseAPP = true;
			}

			if (!bFoundLicensedToUseAPP)
			{
				moBindingErrors.Add("CheckDomain");
			}

			return bFoundLicensedToUseAPP;

		}

		/// <summary>
		/// Passes when any network adapter found through WMI has an address that matches a licensed
		/// entry. Adapters without an address are skipped.
		/// </summary>
		private bool CheckMAC()
		{
			bool bFoundLicensedToUseAPP = false;

			if (LicenseBindingExists("MAC") == true)
			{
				bFoundLicensedToUseAPP = false;

				// LicensedMacs
				var sMACs = Conversions.ToString(NewLateBinding.LateGet(GetLicenseBinding("MAC").Value, null, "ToUpper", Array.Empty<object>(), null, null, null)).Split(",");

				// Current Server MAC Adresses
				var nics = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration").GetInstances();

				var smCurMacs = new List<string>();

				// Both sides go through this replace, so separators are stripped before comparing.
				// "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
				string pattern = @"[^0-9,^A-F/i]";

				foreach (System.Management.ManagementObject nic in nics)
				{
					if (nic["MacAddress"] != null)
					{
						smCurMacs.Add(System.Text.RegularExpressions.Regex.Replace(nic["MacAddress"].ToString(), pattern, "").ToUpper());
					}
				}

				foreach (string s in smCurMacs)
				{
					foreach (var sMac in sMACs)
					{
						if (String.CompareOrdinal(s, System.Text.RegularExpressions.Regex.Replace(sMac, pattern, "")) == 0)
						{
							bFoundLicensedToUseAPP = true;
							break;
						}
						else
						{
							if (bFoundLicensedToUseAPP)
							{
								break;
							}
						}
					}
				}
			}
			else
			{
				bFoundLicensedToUseAPP = true;
			}


			if(!bFoundLicensedToUseAPP)
			{
				moBindingErrors.Add("CheckMAC");
			}

			return bFoundLicensedToUseAPP;
		}

		/// <summary>
		/// The "DriveSignature" binding must hold exactly two non-empty comma-separated entries.
		/// Any other count fails at once and records "CheckHardDriveID".
		/// </summary>
		private bool CheckHardDriveID()
		{
			var bFoundLicensedToUseAPP = false;

			if (LicenseBindingExists("DriveSignature") == true)
			{
				bFoundLicensedToUseAPP = false;

				// RemoveEmptyEntries together with TrimEntries drops blank pieces, so "ABC, ,123"
				// splits into two parts and passes the count check.
				var parts = Conversions.ToString(NewLateBinding.LateGet(GetLicenseBinding("DriveSignature").Value, null, "ToUpper", Array.Empty<object>(), null, null, null)).Split(",",StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

				// Storing the parts in a set means a value repeated on both sides ("ABC,ABC")
				// collapses to one entry. A single matching drive property then satisfies it.
				var lookforValues = new HashSet<string>();
				if (parts.Length == 2)
				{
					if (!string.IsNullOrWhiteSpace(parts[0]))
						lookforValues.Add(parts[0].Trim().ToUpper());
					if (!string.IsNullOrWhiteSpace(parts[1]))
						lookforValues.Add(parts[1].Trim().ToUpper());
				}
				else
				{
					moBindingErrors.Add("CheckHardDriveID");
					return false;
				}

				if (lookforValues.Count == 0)
				{
					moBindingErrors.Add("CheckHardDriveID");
					return false;
				}

				bFoundLicensedToUseAPP = IsDrivePresent(lookforValues);
			}
			else
			{
				bFoundLicensedToUseAPP = true;
			}

			if(!bFoundLicensedToUseAPP)
			{
				moBindingErrors.Add("CheckHardDriveID");
			}
			return bFoundLicensedToUseAPP;
		}

		/// <summary>
		/// Guards the static drive cache and query timestamps, which every LicenseFile instance and
		/// thread shares.
		/// </summary>
		private static readonly object moDriveLock = new object();

		/// <summary>
		/// Drives seen by any earlier query. Entries are only ever added, never removed, so a drive
		/// stays known after it is detached.
		/// </summary>
		private static readonly List<DriveIdentity> moSeenDrives = new List<DriveIdentity>();

		// Whether we've ever attempted a WMI query. Lets us tell "first
		// probe" apart from "drives really still missing after re-query".
		private static bool mbDrivesQueried = false;

		private static long mlLastDriveQueryMs = 0L;

		/// <summary>
		/// Minimum gap between WMI queries when the wanted drive is still missing.
		/// </summary>
		private const long DriveRequeryIntervalMs = 5000L;

		private struct DriveIdentity
		{
			public string SerialNumber;

			public string Signature;
		}

		/// <summary>
		/// Example: the first call misses, queries WMI and still finds nothing. Calls within the
		/// next 5000 ms then return false without querying again, and a later call queries once
		/// more.
		/// </summary>
		private static bool IsDrivePresent(HashSet<string> lookforValues)
		{
			lock (moDriveLock)
			{
				// 1. Check what we already know — no WMI traffic.
				if (ContainsDrive(moSeenDrives, lookforValues))
					return true;

				// 2. Throttle: if we've checked recently and still found
				// nothing, don't query Win32_DiskDrive again on every bind check.
				if (mbDrivesQueried && (Environment.TickCount64 - mlLastDriveQueryMs) < DriveRequeryIntervalMs)
					return false;

				// 3. Re-query. Union the fresh results in rather than
				// replacing, so drives seen earlier stay known.
				var current = QueryDrives();
				// Records the time before the results are merged, so the 5000 ms wait counts from
				// this query.
				mlLastDriveQueryMs = Environment.TickCount64;
				mbDrivesQueried = true;
				foreach (DriveIdentity d in current)
				{
					// The struct uses field-by-field value equality, so a drive with the same
					// serial and signature is stored only once.
					if (!moSeenDrives.Contains(d))
						moSeenDrives.Add(d);
				}

				return ContainsDrive(moSeenDrives, lookforValues);
			}
		}

		/// <summary>
		/// One drive must match every wanted value by itself. With {"ABC","123"}, a drive with
		/// serial ABC and signature 123 brings the count from 2 to 0 and passes. A drive with only
		/// serial ABC leaves 1 and fails.
		/// </summary>
		private static bool ContainsDrive(List<DriveIdentity> drives, HashSet<string> lookforValues)
		{
			foreach (DriveIdentity d in drives)
			{
				int iLookfor = lookforValues.Count;
				if (!string.IsNullOrWhiteSpace(d.SerialNumber) && lookforValues.Contains(d.SerialNumber))
					iLookfor = iLookfor - 1;
				if (!string.IsNullOrWhiteSpace(d.Signature) && lookforValues.Contains(d.Signature))
					iLookfor = iLookfor - 1;
				if (iLookfor <= 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Reads every Win32_DiskDrive instance. Serial and signature are upper-cased and trimmed,
		/// and stay empty strings when WMI does not supply them.
		/// </summary>
		private static List<DriveIdentity> QueryDrives()
		{
			var result = new List<DriveIdentity>();

			using (var physicalDisks = new System.Management.ManagementClass("Win32_DiskDrive"))
			{
				using (var physicalDisksCollection = physicalDisks.GetInstances())
				{
					foreach (System.Management.ManagementObject physicalDisk in physicalDisksCollection)
					{
						using (physicalDisk)
						{
							var d = new DriveIdentity();
							d.SerialNumber = string.Empty;
							d.Signature = string.Empty;

							// Whether "SerialNumber"/"Signature" exist depends on the
							// WMI provider -- walk the Properties collection and
							// compare names instead of reading a key directly.
							foreach (System.Management.PropertyData prop in physicalDisk.Properties)
							{
								// Skips properties that are nameless, null or blank, so a blank
								// WMI value never overwrites the empty default.
								if (string.IsNullOrWhiteSpace(prop.Name) || prop.Value == null)
									continue;

								string propName = prop.Name.Trim().ToUpper();
								string propValue = prop.Value.ToString();
								if (string.IsNullOrWhiteSpace(propValue))
									continue;

								if (propName.Equals("SERIALNUMBER"))
									d.SerialNumber = propValue.Trim().ToUpper();
								if (propName.Equals("SIGNATURE"))
									d.Signature = propValue.Trim().ToUpper();
							}

							result.Add(d);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Later steps run only if earlier ones pass. When the signature fails, CheckBindings is
		/// skipped and BindingCheckErrors keeps its previous contents.
		/// </summary>
		public bool CheckAll(VendorKey poOwnerKey, string psBasePath)
		{
			bool bRet = true; 

			if(VerifySignature(poOwnerKey) == false)
			{
				bRet = false;
			}
			else
            {
				if (!CheckBindings())
				{
					bRet = false;
				}
				else
                {
					if (VerifyFileSignatures(psBasePath, poOwnerKey)==false)
					{
						bRet = false;
					}
                }
			}

			return bRet;

		}

		public bool CheckAll(string psPublicKey, string psBasePath)
		{
			bool bRet = true;

			if (VerifySignature(psPublicKey) == false)
			{
				bRet = false;
			}
			else
			{
				if (!CheckBindings())
				{
					bRet = false;
				}
				else
				{
					if (VerifyFileSignatures(psBasePath, psPublicKey) == false)
					{
						bRet = false;
					}
				}
			}

			return bRet;

		}


		/// <summary>
		/// Records the vendor key's Guid and re-signs the current content before serializing, so
		/// the XML always carries a signature over the lists as they are now.
		/// </summary>
		public string ToXml(VendorKey poVendorKey)
		{
			XmlSerilizationHandler<LicenseFile> oXML = new XmlSerilizationHandler<LicenseFile>();
			moVendorKeyGuid = poVendorKey.Guid;
			msSignature = CreateLicenseSignature(poVendorKey);
			return oXML.SerializeToString(this);
		}

		/// <summary>
		/// Also resets CreatedAt to now. CreatedAt is not part of the signed content, so this does
		/// not change the signature.
		/// </summary>
		public void Save(string psFilename, VendorKey poVendorKey)
		{
			XmlSerilizationHandler<LicenseFile> oXML = new XmlSerilizationHandler<LicenseFile>();
			moVendorKeyGuid = poVendorKey.Guid;
			moCreatedAt = DateTime.Now;
			msSignature = CreateLicenseSignature(poVendorKey);
			oXML.SerializeToFile(psFilename, this);
			return;
		}

		public static LicenseFile Load(string psFilename)
		{
			XmlSerilizationHandler<LicenseFile> oXML = new XmlSerilizationHandler<LicenseFile>();
			return oXML.LoadFromFile(psFilename);
		}

		public static LicenseFile LoadFromXmlString(string psXML)
		{
			XmlSerilizationHandler<LicenseFile> oXML = new XmlSerilizationHandler<LicenseFile>();
			return oXML.LoadFromString( psXML);
		}


		private string CreateLicenseSignature(VendorKey poVendorKey)
		{
			return poVendorKey.CreateSignature(GetSignatureContent());

		}

		/// <summary>
		/// The text must be built the same way when signing and when verifying. Reordering a list
		/// or changing the format invalidates every signature made before. Guid, CreatedAt and
		/// VendorKeyGuid are not included.
		/// </summary>
		private string GetSignatureContent()
		{
			string s = "";
			if(LicenseFileVersion == 0)
			{
                s = MeToStringOld();
			}
			else
			{

				// Example: key Users=5, file a.dll with signature XYZ and binding MAC=AA give
				// "Users=5,a.dll=XYZ,MAC=AA,". Date keys use the fixed "dd.MM.yyyy HH:mm:ss"
				// pattern.
				foreach (LicenseKey o in moKeyList)
				{

					if(o is LicenseKeyDateTime)
					{
						s = s + o.Name + "=" + Conversions.ToDate(((LicenseKeyDateTime)o).Value).ToString("dd.MM.yyyy HH:mm:ss") + ",";
					}
					else
					s = s + o.Name + "=" + o.Value.ToString() + ",";

				}

				foreach (FileSignature o in moFileList)
					s = s + o.Filename + "=" + o.SignatureString + ",";


				foreach (LicenseBinding o in moBindings)
					s = s + o.Name + "=" + o.Value + ",";
			}
			return s;
		}

		/// <summary>
		/// Concatenates the XML forms of the three lists for version-0 files.
		/// </summary>
		private string MeToStringOld()
		{
			var s = "";

			var ser1 = new XmlSerilizationHandler<List<LicenseKey>>();
			var ser2 = new XmlSerilizationHandler<List<FileSignature>>();
			var ser3 = new XmlSerilizationHandler<List<LicenseBinding>>();

			s = s + ser1.SerializeToString(moKeyList) + ser2.SerializeToString(moFileList) + ser3.SerializeToString(moBindings);

			// Puts the two namespace attributes in one fixed order, so the text matches whichever
			// order the serializer writes them in.
			s = Strings.Replace(s,
				"xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"",
				"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");

			return s;
		}

		/// <summary>
		/// On first call, nothing is stored, so the current time is saved and returned. Later calls
		/// parse the stored string as a date.
		/// </summary>
		public DateTime GetFirstStartupDate()
		{
			DateTime dRet;
			
			RegistryHandler oHandler = new RegistryHandler();
			string sDate = oHandler.GetFirstStartupDate();

			if (sDate == null)
			{
				var sCurDate = DateTime.Now; 
				oHandler.SetFirstStartupDate(sCurDate);
				dRet = sCurDate;
			}
			else
			{
				dRet = Conversions.ToDate(sDate);
			}
			return dRet;
		}
	}
}
