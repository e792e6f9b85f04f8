using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// The shared meta data of every list this product builds, with one set of keys and one
    /// spelling per value.
    /// </summary>
    public static class LegacyListMeta
    {
        public const string ModeOatx = "Oatx";

        public const string ModeProjects = "Projects";

        public const string ModeRegister = "Register";

        public const string ModeOaxReviewed = "OaxReviewed";

        public const string KindDorvitecPool = "DorvitecPool";

        public const string KindCustom = "Custom";

        /// <summary>
        /// The prefix of the meta key that lists the versions of one application.
        /// </summary>
        public const string AppVersionsPrefix = "App|";

        /// <summary>
        /// The keys every list writes.
        /// </summary>
        public static Dictionary<string, string> Common(string creator, string creatorMode, string runId)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal) { ["Creator"] = creator, ["CreatorMode"] = creatorMode, ["RunId"] = runId };
        }

        /// <summary>
        /// The names of the folders, in one spelling.
        /// </summary>
        public static string FolderNames(IEnumerable<string> folders)
        {
            return string.Join("; ", folders.Select(FolderName));
        }

        /// <summary>
        /// Adds one key per application that lists its versions, each with the number of
        /// signatures where it has more than one.
        /// </summary>
        public static void AddAppVersions(IDictionary<string, string> meta, IEnumerable<AppSignatureEntry> entries)
        {
            // Entries without a GlobalId are grouped under the empty key, which is written as "-".
            foreach (IGrouping<string, AppSignatureEntry> folder in entries.GroupBy(e => e.GlobalId ?? "", StringComparer.Ordinal))
            {
                IEnumerable<string> versions = folder.GroupBy(e => e.Version ?? "", StringComparer.Ordinal)
                    .OrderBy(v => { return System.Version.TryParse(v.Key, out System.Version parsed) ? parsed : null; })
                    .ThenBy(v => v.Key, StringComparer.Ordinal)
                    .Select(v => Version(v.Key, v.Select(e => e.Signature).Distinct(StringComparer.Ordinal).Count()));

                // Example: entries for app X with version 1.2 once and 1.10 with two signatures
                // give key "App|X" and value "1.2;1.10 (2)".
                meta[AppVersionsPrefix + (folder.Key.Length == 0 ? "-" : folder.Key)] = string.Join(";", versions);
            }
        }

        /// <summary>
        /// The source archives that went into the list, in one spelling.
        /// </summary>
        public static string FileNames(IEnumerable<string> files)
        {
            return string.Join("; ", files.Select(Path.GetFileName));
        }

        /// <summary>
        /// How many items a list has, spelled one way everywhere.
        /// </summary>
        public static string Count(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string FolderName(string folder)
        {
            // Trimming the trailing separator makes "C:\a\b\" yield "b". A root such as "C:\" has
            // no file name and is written whole.
            string trimmed = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            string name = Path.GetFileName(trimmed);

            return string.IsNullOrEmpty(name) ? trimmed : name;
        }

        internal static string Version(string version, int signatures)
        {
            // Example: ("2.0", 3) gives "2.0 (3)"; ("2.0", 1) and ("2.0", 0) give "2.0".
            return signatures <= 1 ? version : version + " (" + signatures.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
