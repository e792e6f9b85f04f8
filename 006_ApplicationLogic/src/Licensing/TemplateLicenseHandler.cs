/*
 * Loads the vendor key and all template license files at construction, then answers whether a
 * developer may edit or take over an app and whether an app may run. ReloadLicenseKeys verifies
 * each license's signature with a key from VendorKeyRegistry and keeps only files scoped to
 * "Template". It checks their expiry and bindings and groups them by a license id built from the
 * vendor key family and the product group. One file wins per id and goes to the usable or the
 * skipped dictionary, the latter with a set of reason flags. Both reload methods replace the state
 * they own and can be called again later.
 */
using dorlaVik;
using OAAppFrame.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ApplicationLogic.Licensing
{
    public class TemplateLicenseHandler
    {

        /// <summary>
        /// Both paths come from the constructor; LoadVendorKey can replace the vendor key path,
        /// which ReloadVendorKey reads on each call.
        /// </summary>
        private string _VerdorKeyPath = "";
        private string _TemplateKeyPath = "";

        /// <summary>
        /// One file competing for a license id: Generation is the vendor key's generation, and
        /// Usable is false when expiry or bindings failed, with those reasons collected in
        /// SkipReasons.
        /// </summary>
        private sealed record LicenseCandidate(
            LicenseContainer License,
            string LicenseId,
            int Generation,
            bool Usable,
            TemplateLicenseError SkipReasons,
            DateTime? ExpiryDate);

        public VendorKeyContainer VendorKeyContainer { get; private set; }
        private Dictionary<string, LicenseContainer> _LicenseKeyList;
        /// <summary>
        /// Returns the dictionary itself; ReloadLicenseKeys builds new dictionaries, so a reference
        /// kept from before a reload still shows the old contents.
        /// </summary>
        public Dictionary<string, LicenseContainer>LicenseKey
        {
            get { return _LicenseKeyList; }
        }

        private Dictionary<string, LicenseContainer> _SkippedLicenseKeyList;
        public Dictionary<string, LicenseContainer> SkippedLicenseKey
        {
            get { return _SkippedLicenseKeyList; }
        }

        /// <summary>
        /// Has an entry for every key in _SkippedLicenseKeyList, since both are filled together.
        /// </summary>
        private Dictionary<string, TemplateLicenseError> _SkippedLicenseKeyReasons;

        /// <summary>
        /// Expiry date of each winning license that carries one, whether it ended up usable or
        /// skipped.
        /// </summary>
        private Dictionary<string, DateTime> _LicenseKeyExpireDate;

        private Application _Application;
        private const string _mcLicenseScope = "License.Scope";
        private const string UserBindingCheck = "CheckWinUser";

        /// <summary>
        /// Reads "Template.Product" from each usable license; ids include the vendor key family, so
        /// two families licensing the same product yield that group twice.
        /// </summary>
        public List<string> GetLicencedLicenseGroups()
        {
            List<string> loRet = new List<string>();
            foreach(LicenseContainer loLicense in _LicenseKeyList.Values)
                loRet.Add(loLicense.LicenseFile.GetLicenseKey("Template.Product").Value as string);
            return loRet;
        }

        

        


        /// <summary>
        /// The vendor key is loaded before the licenses, and an exception from reading the license
        /// directory reaches the caller.
        /// </summary>
        public TemplateLicenseHandler(Application poApplication, string psVendorKeyPath,string psTemplateLicensePath)
        {
            _VerdorKeyPath = psVendorKeyPath;
            _TemplateKeyPath = psTemplateLicensePath;
            _Application = poApplication;
            ReloadVendorKey();
            ReloadLicenseKeys();
        }

        /// <summary>
        /// Needs both the developer flag and an exact match between the loaded key's guid and the
        /// app's vendor guid; no vendor info or no loaded key gives false.
        /// </summary>
        public bool HasEditRights(ApplicationLogic.Apps.BaseApp app, bool isDeveloper)
        {
            if (app?.VendorInfo == null)
                return false;
            if ((VendorKeyContainer != null && VendorKeyContainer.KeyGuid == app.VendorInfo.VendorGuid) && isDeveloper)
                return true;
            return false;
        }

        /// <summary>
        /// Non-developers always get false; otherwise VendorKeyRegistry.IsPredecessorKey decides,
        /// with the app's vendor guid first and the loaded key's guid second.
        /// </summary>
        public bool HasTakeOverRights(ApplicationLogic.Apps.BaseApp app, bool isDeveloper)
        {
            if (!isDeveloper)
                return false;

            if (app?.VendorInfo != null && VendorKeyContainer != null)
                return VendorKeyRegistry.IsPredecessorKey(app.VendorInfo.VendorGuid, VendorKeyContainer.KeyGuid);

            return false;
        }

        /// <summary>
        /// An app runs when a usable license exists under its TemplateLicenseID, or when the loaded
        /// vendor key is in the same key family as the app's vendor; skipped licenses do not count.
        /// </summary>
        public bool HasExecuteRights (ApplicationLogic.Apps.BaseApp app)
        {
            if (LicenseExists(app.TemplateLicenseID) || (VendorKeyContainer!= null && OAAppFrame.Licensing.VendorKeyRegistry.IsSameKeyFamily(VendorKeyContainer.KeyGuid, app.VendorInfo.VendorGuid)))
                return true;
            return false;
        }

        public void ReloadLicenseKeys()
        {
            OAAppFrame.Logging.TraceEnterMethods();
            // Only the top directory is searched, and every dictionary is rebuilt from scratch, so
            // licenses whose files were removed disappear on reload.
            var files = System.IO.Directory.GetFiles(this._TemplateKeyPath, "*.oatlx", System.IO.SearchOption.TopDirectoryOnly);
            _LicenseKeyList = new Dictionary<string, LicenseContainer>();
            _SkippedLicenseKeyList = new Dictionary<string, LicenseContainer>();
            _SkippedLicenseKeyReasons = new Dictionary<string, TemplateLicenseError>();
            _LicenseKeyExpireDate = new Dictionary<string, DateTime>();

            Application.ApplicationLogger.Info($"Load Template Licenses in Directory: {this._TemplateKeyPath}. Found {files.Length} Licenses");

            // candidates collects, per license id, files with a valid signature and the "Template"
            // scope. invalidSignatureLicenses keeps the first bad-signature file per id, used only
            // when no valid candidate shares that id.
            var candidates = new Dictionary<string, List<LicenseCandidate>>();
            var invalidSignatureLicenses = new Dictionary<string, LicenseContainer>();

            foreach (var file in files)
            {
                Application.ApplicationLogger.Info("Load Template License: " + file);
                var loLicense = new LicenseContainer(file, LicenseFile.Load(file));
                // A file whose vendor key has no verification key in the registry is logged and
                // dropped, so it appears in neither dictionary.
                if (!VendorKeyRegistry.TryGetLicenseVerificationKey(loLicense.LicenseFile.VendorKeyGuid, out var verificationKey))
                {
                    LogLicenseSignatureCheckFailed(file, 7402);
                    continue;
                }

                if (!loLicense.LicenseFile.VerifySignature(verificationKey))
                {
                    LogLicenseSignatureCheckFailed(file, 7401);
                    // Reading the product may throw on a damaged file; the exception is swallowed
                    // and that file is then only logged.
                    try
                    {
                        string licenseGroup = loLicense.LicenseFile.GetLicenseKey("Template.Product").Value as string;
                        string invalidSignatureLicenseId = GetLicenseId(loLicense.LicenseFile.VendorKeyGuid, licenseGroup);
                        invalidSignatureLicenses.TryAdd(invalidSignatureLicenseId, loLicense);
                    }
                    catch { }

                    continue;
                }
                
                // Files without the scope key, or with another scope, are logged and dropped
                // without entering any dictionary.
                if (loLicense.LicenseFile.LicenseKeyExists(_mcLicenseScope))
                {
                    if (((Object)loLicense.LicenseFile.GetLicenseKey(_mcLicenseScope).Value).ToString() == "Template")
                    {
                        string license_group = loLicense.LicenseFile.GetLicenseKey("Template.Product").Value as string;
                        string license_id = GetLicenseId(loLicense.LicenseFile.VendorKeyGuid, license_group);

                        bool lbSkip = false;
                        TemplateLicenseError loSkipReason = TemplateLicenseError.None;
                        DateTime? loExpire = null;
                        // A future expiry date keeps the license usable, and so does exactly 1
                        // January 1900; any other date marks it expired, and a license without
                        // this key never expires.
                        if (loLicense.LicenseFile.LicenseKeyExists("Template.ExpiryDate"))
                        {
                            DateTime ldExpirDate = (DateTime)loLicense.LicenseFile.GetLicenseKey("Template.ExpiryDate").Value;
                            loExpire = ldExpirDate;
                            if (ldExpirDate> DateTime.Now)
                                lbSkip = false;
                            else if (ldExpirDate == new DateTime(1900,1,1))
                                lbSkip = false;
                            else
                            {
                                lbSkip = true;
                                loSkipReason |= TemplateLicenseError.Expired;
                            }
                               
                        }


                        // Only logs the bound user names and the current user, so a username
                        // mismatch can be traced.
                        if (loLicense.LicenseFile.LicenseBindingExists("WindowsUserName"))
                        {
                            Application.ApplicationLogger.Info($"Usernames in License {file}: {loLicense.LicenseFile.GetLicenseBinding("WindowsUserName").Value}");
                            Application.ApplicationLogger.Info("Current WinUser: " + loLicense.LicenseFile.GetCurrentUserName());
                        }

                        // Binding flags are added to any expiry flag, so an expired license bound
                        // to another user carries both.
                        var bindingFailure = CheckBindings(loLicense.LicenseFile, file);
                        if (bindingFailure != TemplateLicenseError.None)
                        {
                            lbSkip = true;
                            loSkipReason |= bindingFailure;
                        }

                        if (!candidates.TryGetValue(license_id, out var licenseCandidates))
                            candidates.Add(license_id, licenseCandidates = new List<LicenseCandidate>());

                        licenseCandidates.Add(new LicenseCandidate(
                            loLicense,
                            license_id,
                            VendorKeyRegistry.GetKeyGeneration(loLicense.LicenseFile.VendorKeyGuid),
                            !lbSkip,
                            loSkipReason,
                            loExpire));
                    }
                    else
                    {
                        Application.ApplicationLogger.Info("Wrong License Scope");
                    }
                }
                else
                {
                    Application.ApplicationLogger.Info("License Scope Key does not exist");
                }
            }

            foreach (var licenseCandidates in candidates.Values)
            {
                // The highest key generation wins even when it is unusable; only within equal
                // generations is a usable file preferred. So a generation 2 expired file beats a
                // generation 1 valid one, and the id ends up skipped. Ties keep directory order,
                // as LINQ ordering is stable.
                var winner = licenseCandidates
                    .OrderByDescending(c => c.Generation)
                    .ThenBy(c => c.Usable ? 0 : 1)
                    .First();

                // Losing files are only logged and are not added to the skipped dictionary.
                foreach (var discarded in licenseCandidates.Where(c => c != winner))
                {
                    Application.ApplicationLogger.Warn(
                        $"The license file '{discarded.License.Filename}' is not used: the license file '{winner.License.Filename}' is used for the same license group.");
                }

                if (winner.ExpiryDate is { } expiryDate)
                    _LicenseKeyExpireDate.Add(winner.LicenseId, expiryDate);

                // Each id occurs once in candidates, so these Add calls cannot meet a duplicate.
                if (winner.Usable)
                {
                    Application.ApplicationLogger.Debug("Added License for " + winner.LicenseId);
                    _LicenseKeyList.Add(winner.LicenseId, winner.License);
                }
                else
                {
                    Application.ApplicationLogger.Debug("Skipped License for " + winner.LicenseId);
                    _SkippedLicenseKeyList.Add(winner.LicenseId, winner.License);
                    _SkippedLicenseKeyReasons.Add(winner.LicenseId, winner.SkipReasons);
                }
            }

            // A bad-signature file shows as skipped with InvalidSignature only when no valid
            // candidate shares its id, whatever its scope. Any valid candidate, usable or not,
            // takes precedence.
            foreach (var invalidLicense in invalidSignatureLicenses)
            {
                if (!candidates.ContainsKey(invalidLicense.Key))
                {
                    _SkippedLicenseKeyList.Add(invalidLicense.Key, invalidLicense.Value);
                    _SkippedLicenseKeyReasons.Add(invalidLicense.Key, TemplateLicenseError.InvalidSignature);
                }
            }

            OAAppFrame.Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Uses the vendor key family when the registry knows one, otherwise the guid's text,
        /// joined by an underscore: family "F" and group "Reports" give "F_Reports".
        /// </summary>
        public static string GetLicenseId(Guid vendorGuid, string licenseGroup)
        {
            return (VendorKeyRegistry.GetKeyFamily(vendorGuid) ?? vendorGuid.ToString()) + "_" + licenseGroup;
        }

        /// <summary>
        /// Returns everything after the first underscore, so "F_Reports" gives "Reports"; an id
        /// without an underscore comes back whole.
        /// </summary>
        public static string GetLicenseGroup(string licenseId)
        {
            return licenseId.Substring(licenseId.IndexOf('_') + 1);
        }

        /// <summary>
        /// Turns failed checks into flags. A failed CheckWinUser gives UsernameNotFound, and any
        /// other failed check adds BindingCheckFailed: {CheckWinUser} yields only UsernameNotFound,
        /// while {CheckWinUser, X} yields both. A failure naming no check, or an exception, gives
        /// BindingCheckFailed.
        /// </summary>
        private static TemplateLicenseError CheckBindings(LicenseFile license, string licenseFile)
        {
            try
            {
                if (license.CheckBindings())
                    return TemplateLicenseError.None;

                var error = TemplateLicenseError.None;
                if (license.BindingCheckErrors.Contains(UserBindingCheck))
                    error |= TemplateLicenseError.UsernameNotFound;

                if (error == TemplateLicenseError.None || license.BindingCheckErrors.Any(check => check != UserBindingCheck))
                    error |= TemplateLicenseError.BindingCheckFailed;

                return error;
            }
            catch (Exception ex)
            {
                Application.ApplicationLogger.Warn(ex, "The bindings of the app license '" + licenseFile + "' could not be checked.");
                return TemplateLicenseError.BindingCheckFailed;
            }
        }

        private static void LogLicenseSignatureCheckFailed(string licenseFile, int errorCode)
        {
            Application.ApplicationLogger.Error($"Signature check failed for the app license '{licenseFile}'. Internal error number {errorCode}.");
        }

        /// <summary>
        /// True only when a vendor key file existed and the registry refused it for signing; a
        /// missing file leaves it false with no key loaded.
        /// </summary>
        public bool VendorKeyRejected { get; private set; }

        public void ReloadVendorKey()
        {
            OAAppFrame.Logging.TraceEnterMethods();
            // State is cleared first, so an empty path, a missing file or a refused key all leave
            // VendorKeyContainer null.
            VendorKeyContainer = null;
            VendorKeyRejected = false;

            if (string.IsNullOrEmpty(_VerdorKeyPath))
                return;

            if (File.Exists(_VerdorKeyPath))
            {
                VendorKey lpVendorKey = VendorKey.Load(_VerdorKeyPath);
                if (VendorKeyRegistry.IsAllowedForSigning(lpVendorKey))
                {
                    VendorKeyContainer = new VendorKeyContainer(lpVendorKey);
                }
                else
                {
                    VendorKeyRejected = true;
                    Application.ApplicationLogger.Error($"The vendor key '{_VerdorKeyPath}' is not used. Internal error number {7301}.");
                }
            }
            OAAppFrame.Logging.TraceLeaveMethods();
        }

        /// <summary>
        /// Unlike ReloadVendorKey this throws on a refused key, after clearing the path so a later
        /// reload does not retry it; a missing file does not throw and only leaves no key loaded.
        /// </summary>
        public void LoadVendorKey(string file)
        {
            _VerdorKeyPath = file;
            ReloadVendorKey();
            if (VendorKeyRejected)
            {
                _VerdorKeyPath = string.Empty;
                throw new ApplicationLogic.Exceptions.OAException(
                    string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_VendorKeyNotSupported, 7301),
                    100);
            }
        }

        /// <summary>
        /// Returns null for an id that is absent or only skipped.
        /// </summary>
        public LicenseContainer GetLicense (string licenseId)
        {
            if (LicenseExists(licenseId))
            {
                return this._LicenseKeyList[licenseId];
            }
            return null;
        }

        public LicenseContainer GetSkippedLicense(string licenseId)
        {
            if (LicenseSkipped(licenseId))
            {
                return this._SkippedLicenseKeyList[licenseId];
            }
            return null;
        }

        public bool LicenseExists (string licenseId)
        {
            return this._LicenseKeyList.ContainsKey(licenseId);
        }

        public bool LicenseSkipped(string licenseId)
        {
            return this._SkippedLicenseKeyList.ContainsKey(licenseId);
        }
        /// <summary>
        /// Returns None for unknown ids and for usable ones; the flags can combine, for example
        /// Expired with UsernameNotFound.
        /// </summary>
        public TemplateLicenseError LicenseSkippedReasons(string licenseId)
        {
            if (_SkippedLicenseKeyReasons.ContainsKey(licenseId))
                return _SkippedLicenseKeyReasons[licenseId];
            else
                return TemplateLicenseError.None;
        }

    }

}
