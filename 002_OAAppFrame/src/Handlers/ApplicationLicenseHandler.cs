/*
 * Loads a license file, checks its vendor signature, file signatures, scope, expiry and bindings,
 * and then exposes the license's keys and bindings to the application. All checks run in the
 * constructor, which throws an AppFrameException on the first failure, so a constructed handler
 * always holds a loaded license. Later calls read cached fields (trial period, expiry,
 * description, flags) or query the loaded license through GetKey and GetBinding. Each of these
 * returns a caller-supplied default when an entry is absent or null.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;


using dorlaVik;
using OAAppFrame;
using OAAppFrame.GeneralTypes;
using OAAppFrame.Handlers;

using NLog;

namespace OAAppFrame.Handlers;

   public class ApplicationLicenseHandler
    {
        private static readonly Logger _Logger = LogManager.GetLogger("Framework");

        /// <summary>
        /// The loaded license; set in the constructor before any other member reads it.
        /// </summary>
        private LicenseFile _moLicense;

        private string _msApplicationLicenseFile = "";
        /// <summary>
        /// The license's first start date, or 1 January 1900 when it cannot be read.
        /// </summary>
        private DateTime _FirstStartDate;
        /// <summary>
        /// Trial length in days from "License.TrialPeriod"; 0 or less means GetDaysLeft applies no
        /// trial limit.
        /// </summary>
        private Int64 _TrialPeriod;
        /// <summary>
        /// 1 January 1900 means the license has no expiry date; the constructor and GetDaysLeft
        /// both skip the date check for that value.
        /// </summary>
        private DateTime _ExpiryDate;
        private string _Description = "";
        private bool _EnableCommandline;
        private bool _EnableDemo;

        /// <summary> An example of a custom feature that is defined in the license. </summary>
        public bool MyPersonalBooleanExample
        {
            get
            {
                // The default must stay a bool, because the result is cast straight to bool.
                return (bool)GetKey("Application.MyPersonalBooleanExample", false);
            }
        }
        public string TrainingParticipants
        {
            get
            {
                return (string)GetKey("Training.Participants", "");
            }
        }
        public bool IsCurrentUserDeveloper
        {
            get
            {
                string lsCurrentUser = GetCurrentUser().ToLower();

                // The "DeveloperUsers" binding is a comma-separated list of user names; an absent
                // binding gives an empty list.
                string[] lsDevelopers = ((string)GetBinding("DeveloperUsers", "")).Split(',');

                if (string.IsNullOrWhiteSpace(lsCurrentUser))
                {
                    return false;
                }
                lsCurrentUser = lsCurrentUser.Trim();

                // Names are compared after trimming and lower-casing both sides, so " Alice" in
                // the list matches the user "alice"; empty list entries are skipped.
                foreach (string user in lsDevelopers)
                {
                    if (!string.IsNullOrWhiteSpace(user) && lsCurrentUser.Equals(user.Trim().ToLower()))
                    {
                        return true;
                    }
                }
                return false;
            
            }
        }

  


        public string FilePath
        {
            get { return _msApplicationLicenseFile; }

        }



    /// <summary>
    /// Logs the failure and returns the exception instead of throwing it, so each caller writes
    /// "throw SignatureCheckFailed(...)" with its own error code.
    /// </summary>
    private static AppFrameException SignatureCheckFailed(LanguageHandler langHandler, string licenseFile, int errorCode)
    {
        _Logger.Error($"Signature check failed for the program license '{licenseFile}'. Internal error number {errorCode}.");
        return new AppFrameException(
            string.Format(langHandler.AllText.Messages.Errors.T2_LicenseSignatureCheckFailed, errorCode, licenseFile));
    }

    /// <summary>
    /// Builds one line of non-empty identity bindings joined by ", ", with the description and a
    /// CRLF in front of it when there is one. Company and Name appear without a label and the
    /// others with one. For example, Company "X" and MachineName "PC1" with no description give "X,
    /// MachineName: PC1".
    /// </summary>
    public string GetLicenseInfoString
    {
        get
        {
            List<string> lsParts = new List<string>();
            if ((string)GetBinding("Company", "") != "")
            {
                lsParts.Add((string)GetBinding("Company", ""));
            }
            if ((string)GetBinding("Name", "") != "")
            {
                lsParts.Add((string)GetBinding("Name", ""));
            }

            if ((string)GetBinding("WindowsUserName", "") != "")
            {
                lsParts.Add("WindowsUser: " + (string)GetBinding("WindowsUserName", ""));
            }
            if ((string)GetBinding("MachineName", "") != "")
            {
                lsParts.Add("MachineName: " + (string)GetBinding("MachineName", ""));
            }
            if ((string)GetBinding("Domain", "") != "")
            {
                lsParts.Add("Domain: " + (string)GetBinding("Domain", ""));
            }
            if ((string)GetBinding("MAC", "") != "")
            {
                lsParts.Add("MAC: " + (string)GetBinding("MAC", ""));
            }
            if ((string)GetBinding("DriveSignature", "") != "")
            {
                lsParts.Add("Drive-ID: " + (string)GetBinding("DriveSignature", ""));
            }


            return ((string)Interaction.IIf(Description().Trim() != "", Description().Trim() + "\r\n", "") + string.Join(", ", lsParts.ToArray()));
        }
    }


        public string GetLicenseFile()
        {
            return _msApplicationLicenseFile;
        }
        public DateTime GetCreatedAt()
        {
            return _moLicense.CreatedAt;
        }
        /// <summary>
        /// Returns a new list on each call with trimmed names; null entries, blank names and null
        /// values are left out, and no bindings gives an empty list.
        /// </summary>
        public List<Tuple<string, object>> GetLicenseBindings()
        {
            List<Tuple<string, object>> loReturn = new List<Tuple<string, object>>();
            List<LicenseBinding> loBindings = _moLicense.LicenseBindings;
            if (loBindings != null && loBindings.Count > 0)
            {
                foreach (LicenseBinding loBinding in loBindings)
                {
                    if (loBinding != null)
                    {
                        string lsName = loBinding.Name;
                        if (lsName != null && !string.IsNullOrWhiteSpace(lsName) && loBinding.Value != null)
                        {
                            loReturn.Add(Tuple.Create(lsName.Trim(), (object)loBinding.Value));
                        }
                    }
                }
            }
            return loReturn;
        }
        /// <summary>
        /// Works like GetLicenseBindings, but over the license keys.
        /// </summary>
        public List<Tuple<string, object>> GetLicenseKeys()
        {
            List<Tuple<string, object>> loReturn = new List<Tuple<string, object>>();
            List<LicenseKey> loKeys = _moLicense.LicenseKeys;
            if (loKeys != null && loKeys.Count > 0)
            {
                foreach (LicenseKey loKey in loKeys)
                {
                    if (loKey != null)
                    {
                        string lsName = loKey.Name;
                        if (lsName != null && !string.IsNullOrWhiteSpace(lsName) && loKey.Value != null)
                        {
                            loReturn.Add(Tuple.Create(lsName.Trim(), (object)loKey.Value));
                        }
                    }
                }
            }
            return loReturn;
        }

    
        public DateTime ExpiryDate
        {
            get { return _ExpiryDate; }
        }
        /// <summary>
        /// Returns the smaller of the days left before expiry and the days left in the trial,
        /// clamped to 0. For example, with expiry 10 calendar days ahead the date part gives 10 + 1
        /// = 11, so the expiry day itself counts. A 30-day trial started 12 days ago gives 18, and
        /// the result is 11. With neither limit set, the result is 99999999.
        /// </summary>
        public long GetDaysLeft()
        {
            long lnDays = 99999999;


            if (!_ExpiryDate.Equals(new DateTime(1900, 1, 1)))
            {
                lnDays = Math.Min(lnDays, (long)DateAndTime.DateDiff(DateInterval.Day, DateTime.Now, _ExpiryDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1) + 1);


            }

            if (_TrialPeriod > 0)
            {
                // Days elapsed since the first start are counted in whole calendar days by
                // DateDiff, not in 24-hour periods.
                lnDays = Math.Min(lnDays, _TrialPeriod - (long)DateAndTime.DateDiff(DateInterval.Day, _FirstStartDate, DateTime.Now, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1));
            }



            if (lnDays > 0)
            {
                return lnDays;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the binding's Value when the binding exists and is non-null; otherwise it
        /// returns DefaultValue. Callers cast the result, so the default must have the same type as
        /// the stored value.
        /// </summary>
        public object GetBinding(string psName, object DefaultValue)
        {
            object loValue = DefaultValue;

            if (_moLicense.LicenseBindingExists(psName))
            {
                loValue = _moLicense.GetLicenseBinding(psName);
                if (loValue != null)
                {
                    loValue = ((LicenseBinding)loValue).Value;
                }
                else
                {
                    loValue = DefaultValue;
                }
            }
            else
            {
                loValue = DefaultValue;
            }

            return loValue;
        }
        /// <summary>
        /// The same lookup as GetBinding, applied to license keys.
        /// </summary>
        private object GetKey(string psName, object DefaultValue)
        {
            object loValue = DefaultValue;

            if (_moLicense.LicenseKeyExists(psName))
            {
                loValue = _moLicense.GetLicenseKey(psName);
                if (loValue != null)
                {
                    loValue = ((LicenseKey)loValue).Value;
                }
                else
                {
                    loValue = DefaultValue;
                }
            }
            else
            {
                loValue = DefaultValue;
            }

            return loValue;
        }

        public bool IsDemo()
        {
            return _EnableDemo;
        }
        public string GetCommandLineEnabledKey()
        {
            return "Application.EnableCommandLine";
        }
        public bool IsCommandLineEnabled()
        {
            return _EnableCommandline;
        }
        public string Description()
        {
            return _Description;
        }

        /// <summary>
        /// Checks run in a fixed order: the file exists, the file loads, the vendor verification
        /// key is found by the license's vendor GUID, the license signature verifies, the file
        /// signatures under the startup directory verify, and the scope key holds one of two
        /// accepted values. The expiry and binding checks follow. Cached fields are filled in
        /// between, since the expiry check needs _ExpiryDate.
        /// </summary>
        public ApplicationLicenseHandler(string psLicenseFile, LanguageHandler langHandler)
        {
            _msApplicationLicenseFile = psLicenseFile;
            

            if (!File.Exists(psLicenseFile))
            {
                throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseFileNotFound, psLicenseFile));
            }


            try
            {
                _moLicense = LicenseFile.Load(psLicenseFile);
                string vendorKey;
                if (!OAAppFrame.Licensing.VendorKeyRegistry.TryGetLicenseVerificationKey(_moLicense.VendorKeyGuid, out vendorKey))
                    throw SignatureCheckFailed(langHandler, psLicenseFile, 7413);
                if (!_moLicense.VerifySignature(vendorKey))
                    throw SignatureCheckFailed(langHandler, psLicenseFile, 7411);
                // File signatures are checked against paths under the application startup
                // directory, so the trailing backslash is appended before the call.
                if (!_moLicense.VerifyFileSignatures(Handler.ApplicationStartupDir + "\\", vendorKey))
                    throw SignatureCheckFailed(langHandler, psLicenseFile, 7412);

                if (!_moLicense.LicenseKeyExists("License.Scope"))
                {
                    throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseInvalidScope, psLicenseFile));
                }
                // Only two exact scope strings are accepted; the comparison is case-sensitive.
                if ((string)(object)_moLicense.GetLicenseKey("License.Scope").Value != "dorvitec auditAnalyzer" && (string)(object)_moLicense.GetLicenseKey("License.Scope").Value != "dorvitec openAnalyzerX")
                {
                    throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseInvalidScope2, psLicenseFile, "dorvitec auditAnalyzer"));
                }
            }
            catch (Exception ex)
            {
                throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseLoadError, ex.Message), psLicenseFile, ex);
            }

            try
            {
                _FirstStartDate = _moLicense.GetFirstStartupDate();
            }
            catch
            {
                // The 1900 sentinel keeps construction going when the first start date is
                // unavailable.
                _FirstStartDate = DateAndTime.DateSerial(1900, 1, 1);
            }

            _TrialPeriod = Convert.ToInt64(GetKey("License.TrialPeriod", 0));
            // The cast to DateTime requires "License.ExpiryDate" to be stored as a DateTime.
            _ExpiryDate = (DateTime)GetKey("License.ExpiryDate", null);
            _Description = (string)GetKey("License.Description", "");
            _EnableDemo = (bool)GetKey("Application.EnableDemo", false);

            // Expiry is compared with the current date and time, so a license expiring today fails
            // once its stored time has passed.
            if (_ExpiryDate != new DateTime(1900, 1, 1))
            {
                if (_ExpiryDate < DateTime.Now)
                {
                    throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseExpired, _ExpiryDate.ToString("D")));
                }
            }

            _EnableCommandline = (bool)GetKey(GetCommandLineEnabledKey(), false);

            // When the binding check fails, the constructor picks the error message. If the
            // current user is missing from the WindowsUserName binding, the message names that
            // user. Otherwise it reports a general binding failure. Either way, construction
            // fails.
            if (!_moLicense.CheckBindings())
            {


                List<string> loBindingList = new List<string>();

                foreach (LicenseBinding loBinding in _moLicense.LicenseBindings)
                {
                    // Each binding is flattened to "Name=Value" text, which is the format
                    // CheckBindingsForUserName parses.
                    loBindingList.Add(loBinding.Name + "=" + Convert.ToString(loBinding.Value));
                }
                string lookforUserName = GetCurrentUser();

                if (!CheckBindingsForUserName(loBindingList, lookforUserName))
                {
                    throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T2_WindowsUserNotInLicenseBinding, lookforUserName, psLicenseFile));
                }

                throw new AppFrameException(string.Format(langHandler.AllText.Messages.Errors.T1_LicenseBindingCheckFailed, psLicenseFile));

            }
        }

        /// <summary>
        /// Turns "Name=Value" entries into three display lines each: a blank line, "Name:", and the
        /// value with commas spaced as ", ". For example, "MachineName=PC1 ,PC2" gives "",
        /// "MachineName:", "PC1, PC2". ConcurrentUser entries, empty strings and entries without a
        /// leading "word=" are dropped.
        /// </summary>
        private List<string> GetBindingContentsReadable(List<string> loBindingList)
        {
            List<string> loBindingListReadable = new List<string>();

            if (loBindingList != null && loBindingList.Count > 0)
            {
                foreach (string lsContent in loBindingList)
                {
                    string lsContentReadable = lsContent;

                    if (!string.IsNullOrEmpty(lsContentReadable))
                    {
                        if (!lsContentReadable.Trim().StartsWith("ConcurrentUser="))
                        {
                            // \S+ is greedy, so with several "=" in the first word, the captured
                            // name runs up to the last of them.
                            Regex FirstWord = new Regex(@"^(\S+=)");
                            Regex ReplaceCommaWHitespaces = new Regex(@"\s*,\s*");
                            if (FirstWord.IsMatch(lsContentReadable))
                            {
                                Match FirstWordMatch = FirstWord.Match(lsContentReadable);

                                if (FirstWordMatch.Groups.Count > 1)
                                {
                                    string lsPropertyName = FirstWordMatch.Groups[1].Value;
                                    lsContentReadable = lsContentReadable.Replace(lsPropertyName, "").Trim();

                                    if (ReplaceCommaWHitespaces.IsMatch(lsContentReadable))
                                    {
                                        lsContentReadable = ReplaceCommaWHitespaces.Replace(lsContentReadable, ", ").Trim();
                                    }
                                    loBindingListReadable.Add("");
                                    loBindingListReadable.Add(lsPropertyName.Replace("=", "") + ":");
                                    loBindingListReadable.Add(lsContentReadable);

                                }
                            }
                        }
                    }
                }
            }
            return loBindingListReadable;
        }

        /// <summary>
        /// Returns true when any "WindowsUserName=" entry lists the user in its comma-separated
        /// values, ignoring case and surrounding spaces. For example, "WindowsUserName=alice, Bob"
        /// matches "bob". A null or empty list, or an empty user name, gives false.
        /// </summary>
        private bool CheckBindingsForUserName(List<string> loBindingList, string lookforUser)
        {


            if (loBindingList != null && loBindingList.Count > 0 && !string.IsNullOrEmpty(lookforUser))
            {
                foreach (string lsContent in loBindingList)
                {
                    if (!string.IsNullOrEmpty(lsContent))
                    {
                        if (lsContent.Trim().StartsWith("WindowsUserName="))
                        {

                            string[] lsUserParts = lsContent.Trim().Replace("WindowsUserName=", "").Trim().Split(",", StringSplitOptions.RemoveEmptyEntries);

                            if (lsUserParts.Length > 0)
                            {
                                foreach (string val in lsUserParts)
                                {
                                    if (!string.IsNullOrEmpty(val) && val.Trim().ToUpper().Equals(lookforUser.Trim().ToUpper()))
                                    {

                                        return true;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The user name comes from the loaded license, so this is only valid after the constructor
        /// has set _moLicense.
        /// </summary>
        public string GetCurrentUser()
        {
            return _moLicense.GetCurrentUserName();
        }


    }
