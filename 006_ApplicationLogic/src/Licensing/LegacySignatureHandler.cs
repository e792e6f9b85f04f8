using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using static ApplicationLogic.Application;
using OAAppFrame.Licensing;
using SignedStoreHandler;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// Checks signatures of applications against legacy lists. Each *.leg file in the
    /// certificates directory is a store signed with the Master key that carries legacy vendor
    /// keys and the signatures listed for them.
    ///
    /// Only the block written for the guid of the verification is read, and the signature is
    /// verified with the certificate stored under that guid.
    ///
    /// 7201: no file could be used.
    /// 7202: no file was found.
    /// 7214: a file is not signed with the Master key or carries an active vendor key. It is
    /// skipped and logged, so another file of the directory can still check.
    /// </summary>
    public sealed class LegacySignatureHandler
    {
        public const string FileExtension = ".leg";

        public const string DirectoryName = "certificates";

        private readonly IReadOnlyList<ItemStore> _stores;

        private LegacySignatureHandler(IReadOnlyList<ItemStore> stores, int unavailableReason, IReadOnlyList<LoadProblem> loadProblems)
        {
            _stores = stores;
            // As soon as one store loaded, the reason is 0, whatever reason was passed in.
            UnavailableReason = stores.Count > 0 ? 0 : unavailableReason;
            LoadProblems = loadProblems;
        }

        public IReadOnlyList<LoadProblem> LoadProblems
        {
            get;
        }

        public int UnavailableReason
        {
            get;
        }

        /// <summary>
        /// The certificates directory below the repository sub directory of the application
        /// startup path.
        /// </summary>
        public static string DirectoryOf(string applicationStartupPath, string repositorySubDir)
        {
            return Path.Combine(applicationStartupPath, repositorySubDir, DirectoryName);
        }

        /// <summary>
        /// Reads the directory once. A file that cannot be opened, is not signed by the Master key
        /// or carries an active vendor key is skipped and its reason is logged.
        /// </summary>
        public static LegacySignatureHandler Load(string directory)
        {
            var stores = new List<ItemStore>();
            var problems = new List<LoadProblem>();

            // A blank or missing directory reports 7202, the same as a directory without any list
            // file.
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                LogMissing(directory);
                problems.Add(new LoadProblem(directory, 7202));
                return new LegacySignatureHandler(stores, 7202, problems);
            }

            string[] files;

            try
            {
                // On Windows a three-letter pattern such as "*.leg" also matches longer extensions
                // like ".legx", which the exact check in the loop filters out.
                files = Directory.GetFiles(directory, "*" + FileExtension, SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogNotUsable(directory);
                problems.Add(new LoadProblem(directory, 7201));
                return new LegacySignatureHandler(stores, 7201, problems);
            }

            // Sorted ignoring case, so the stores are asked in the same order on every run.
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);

            var legCandidates = 0;

            foreach (string file in files)
            {
                if (!string.Equals(Path.GetExtension(file), FileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                legCandidates++;

                // A store is rejected when it holds a block for any currently active vendor guid,
                // even if it is Master-signed.
                if (!VendorKeyRegistry.TryOpenMasterSigned(file, out ItemStore opened) ||
                    (VendorKeyRegistry.ActiveVendorGuids.Any(guid => opened.ContainsIdentifier(DataBlockType.OAApps, guid.ToString("D")))))
                {
                    LogSkipped(file);
                    problems.Add(new LoadProblem(file, 7214));
                    continue;
                }

                stores.Add(opened);
            }

            // Only a directory with no candidates gets 7202. When candidates existed but all were
            // skipped, the handler reports 7201.
            if (legCandidates == 0)
            {
                LogMissing(directory);
                problems.Add(new LoadProblem(directory, 7202));
            }

            return new LegacySignatureHandler(stores, legCandidates == 0 ? 7202 : 7201, problems);
        }

        public LegacySignatureHandler.Result Check(Guid vendorGuid, string signatureData, string signature)
        {
            // Empty signature data still goes on to the check; only null is refused here.
            if (_stores.Count == 0 || signatureData == null || string.IsNullOrWhiteSpace(signature))
            {
                return Result.NotListed;
            }

            string normalized;

            try
            {
                // Items are stored in normalized form, so the lookup uses the same normalization.
                // A signature that cannot be normalized counts as not listed.
                normalized = SignatureListFormat.NormalizeSignature(signature).Base64;
            }
            catch (FormatException)
            {
                return Result.NotListed;
            }

            var guid = vendorGuid.ToString("D");
            var anyMatch = false;

            foreach (ItemStore store in _stores)
            {
                // Only the block of this vendor guid is read. A signature listed under another
                // guid does not count.
                IdentifierEntry certificate = store.GetIdentifierEntry(DataBlockType.OAApps, guid);

                if (string.IsNullOrWhiteSpace(certificate?.Value) || !store.ContainsItem(DataBlockType.OAApps, guid, normalized))
                {
                    continue;
                }

                // Set before verifying, so a listed signature that fails verification in every
                // store ends as Mismatch, not NotListed.
                anyMatch = true;

                try
                {
                    // The first store that verifies decides, and the remaining stores are not
                    // asked.
                    if (new dorlaVik.VerifyHandler().VerifySignature(signatureData, normalized, certificate.Value))
                    {
                        return Result.Accepted;
                    }
                }
                catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is XmlException)
                {
                    // A block that carries a wrong certificate or a mangled signature is not valid.
                    // The remaining files of the directory are asked as well.
                }
            }

            // Mismatch means listed for this guid in some store, but no certificate verified it.
            return anyMatch ? Result.Mismatch : Result.NotListed;
        }

        private static void LogNotUsable(string path)
        {
            ApplicationLogger.Error($"A file is not used: '{path}'. Internal error number 7201.");
        }

        private static void LogSkipped(string file)
        {
            ApplicationLogger.Error($"A required file cannot be used: '{file}'. Internal error number 7214.");
        }

        private static void LogMissing(string directory)
        {
            ApplicationLogger.Warn($"A required file was not found in '{directory}'. Internal error number 7202.");
        }

        public enum Result
        {
            NotListed = 0,
            Accepted = 1,
            Mismatch = 2
        }

        public sealed record LoadProblem(string Path, int ErrorCode);
    }
}
