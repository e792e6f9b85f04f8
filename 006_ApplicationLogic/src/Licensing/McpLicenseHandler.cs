using static ApplicationLogic.Application;
using dorlaVik;
using OAAppFrame.Licensing;

namespace ApplicationLogic.Licensing
{
  /// <summary>
  /// Evaluates the MCP licenses that are obtained.
  /// MCP licenses unlock optional shares: the license name (e.g. ResultStatistics)
  /// is the share that is allowed in addition to the mandatory base share.
  /// Unlike application licenses, MCP licenses are not part of an application:
  /// they are looked up by their scope (License.Scope = Mcp).
  /// </summary>
  public sealed partial class McpLicenseHandler
  {
    //License-file keys
    private const string ScopeKey = "License.Scope";
    /// <summary>
    /// Compared ordinally with License.Scope, so the value must match exactly, including case.
    /// </summary>
    private const string Scope = "Mcp";
    private const string ProductKey = "Mcp.Product";
    private const string ExpiryDateKey = "Mcp.ExpiryDate";

    //License-file IDs of MCP licenses
    public const string Base = "Base";
    public const string ProjectStructure = "ProjectStructure";
    public const string ResultStatistics = "ResultStatistics";
    public const string ProjectExecution = "ProjectExecution";
    public const string ResourcePool = "ResourcePool";
    public const string SourceCode = "SourceCode";
    /// <summary>
    /// The mandatory data classes: a valid MCP license entitles every user,
    /// independent of obtaining an optional license share or not.
    /// </summary>
    public const string BaseDataClasses = "InstanceInfo;AppStoreMetadata;ConceptDocs;AppDocs";

    /// <summary>
    /// Specifies which license is the prerequisite of a license and
    /// in what order the license names shall be listed / disabled.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Prerequisites =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
          [Base] = null,
          [ProjectStructure] = Base,
          [ResultStatistics] = ProjectStructure,
          [ProjectExecution] = ProjectStructure,
          [ResourcePool] = ProjectStructure,
          [SourceCode] = ProjectStructure
        };

    /// <summary>
    /// Lists every key of Prerequisites, with each prerequisite placed before the licenses that
    /// depend on it.
    /// </summary>
    private static readonly string[] NameOrder = { Base, ProjectStructure, ResultStatistics, ProjectExecution, ResourcePool, SourceCode };

    /// <summary>
    /// Holds only names whose whole prerequisite chain has a valid file. It is empty when there is
    /// no directory, no file or no valid license.
    /// </summary>
    public IReadOnlyCollection<string> ActiveLicenses { get; }

    /// <summary>
    /// True if at least one valid MCP license is obtained, i.e. the installation is an MCP licensed installation.
    /// </summary>
    public bool IsMcpLicensed => ActiveLicenses.Contains(Base);

    /// <summary>
    /// The full, semicolon separated list of data classes the MCP server exposes,
    /// i.e. base data classes plus data classes of the obtained optional licenses.
    /// Empty if the installation is not MCP licensed.
    /// </summary>
    public string AllowedDataClasses =>
        IsMcpLicensed
            ? string.Join(";", new[] { BaseDataClasses }.Concat(OrderedNames(ActiveLicenses).Where(name => name != Base)))
            : string.Empty;

    /// <summary>
    /// Instances are created only by Load.
    /// </summary>
    private McpLicenseHandler(IReadOnlyCollection<string> activeLicenses)
    {
      ActiveLicenses = activeLicenses;
    }

    /// <summary>
    /// Searches the given directory for MCP license
    /// files, checks them and determines the obtained MCP licenses.
    /// </summary>
    public static McpLicenseHandler Load(string directory)
    {
      string[] files;
      try
      {
        // A missing or unset directory is not an error. It yields an unlicensed handler without a
        // log entry.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
          return new McpLicenseHandler(Array.Empty<string>());
        }

        // Only files directly in the directory are read, not subdirectories.
        files = Directory.GetFiles(directory, "*.oamlx", SearchOption.TopDirectoryOnly);
      }
      catch (Exception expt)
      {
        // Failing to list the files is logged and treated as having no licenses, so Load never
        // throws for it.
        ApplicationLogger.Warn(expt, $"The MCP licenses could not be listed in '{directory}'.");
        return new McpLicenseHandler(Array.Empty<string>());
      }

      if (files.Length == 0)
      {
        return new McpLicenseHandler(Array.Empty<string>());
      }

      //First, check all given licenses.
      Dictionary<string, List<(string File, int Generation)>> byName = new Dictionary<string, List<(string File, int Generation)>>(StringComparer.Ordinal);
      foreach (string file in files)
      {
        // Check returns null on any failed check. The error code then tells which check failed.
        string name = Check(file, out int errorCode, out int generation);
        if (name == null)
        {
          ApplicationLogger.Error($"The MCP license '{file}' is not used. Internal error number {errorCode}.");
          continue;
        }

        if (!byName.TryGetValue(name, out List<(string File, int Generation)> list))
        {
          byName.Add(name, list = new List<(string File, int Generation)>());
        }

        // The list grows only for files that passed Check, so every key of byName has at least one
        // valid file.
        list.Add((file, generation));
      }

      //If more licenses entitle the same license name, the license with the greatest vendor key generation wins
      //(a newer key version may replace an older one), the others are not used.
      foreach (List<(string File, int Generation)> candidates in byName.Values.Where(list => list.Count > 1))
      {
        (string File, int Generation) winner = candidates.OrderByDescending(c => c.Generation).First();
        // Duplicates do not change which names become active. This only decides which files get
        // the warning. OrderByDescending is stable, so on equal generations the first listed file
        // wins.
        foreach ((string File, int Generation) duplicate in candidates.Where(c => c.File != winner.File))
        {
          ApplicationLogger.Warn($"The MCP license '{duplicate.File}' is not used: " +
              $"the MCP license '{winner.File}' is used for the same license name.");
        }
      }

      //Then, an optional license is only active if its prerequisite (or all its prerequisites) is also valid.
      List<string> activeLicenses = new List<string>();
      // Prerequisites are checked against all names with a valid file, not against activeLicenses.
      // For example, ResultStatistics needs valid ProjectStructure and Base files.
      foreach (string name in OrderedNames(byName.Keys))
      {
        if (IsPrerequisiteMet(name, byName.Keys))
        {
          activeLicenses.Add(name);
        }
        else
        {
          // Only the first missing link of the chain is named. For example, ResultStatistics with
          // Base but no ProjectStructure reports ProjectStructure.
          ApplicationLogger.Info($"The MCP license '{name}' is not active: it needs the MCP license '{MissingPrerequisite(name, byName.Keys)}'.");
        }
      }

      // Nothing is logged when no license is active.
      if (activeLicenses.Count > 0)
      {
        ApplicationLogger.Info($"MCP licenses in force: {string.Join(", ", activeLicenses)}.");
      }

      return new McpLicenseHandler(activeLicenses);
    }

    /// <summary>
    /// Checks an MCP license file (signature, vendor key, scope, product, expiry date, bindings).
    /// Returns the license name, if the license is valid.
    /// </summary>
    private static string Check(string file, out int errorCode, out int generation)
    {
      // Set first so that every failing path returns generation 0.
      generation = 0;
      try
      {
        LicenseFile licenseFile = LicenseFile.Load(file);

        string verificationKeyXml = null;
        // The vendor key must be found first, because the signature can only be verified with it.
        if (!VendorKeyRegistry.TryGetLicenseVerificationKey(licenseFile.VendorKeyGuid, out verificationKeyXml))
        {
          errorCode = 0x1D08;  //7432
          return null;  //License Error - Vendor key is unknown.
        }

        if (!licenseFile.VerifySignature(verificationKeyXml))
        {
          errorCode = 0x1D07;  //7431
          return null;  //License Error - Wrong signature.
        }

        // Product must be a key of Prerequisites. So Check only returns known names, and the
        // Prerequisites indexer in MissingPrerequisite cannot fail.
        string product = licenseFile.LicenseKeyExists(ProductKey) ? Convert.ToString(licenseFile.GetLicenseKey(ProductKey).Value) : null;
        if (!licenseFile.LicenseKeyExists(ScopeKey) ||
            Convert.ToString(licenseFile.GetLicenseKey(ScopeKey).Value) != Scope ||
            product == null || !Prerequisites.ContainsKey(product))
        {
          errorCode = 0x1D0B;  //7435
          return null;  //License Error. Unknown license scope.
        }

        if (licenseFile.LicenseKeyExists(ExpiryDateKey))
        {
          // A value that is not a DateTime throws here and is reported as a wrong format (0x1D0C).
          DateTime expiryDate = (DateTime)licenseFile.GetLicenseKey(ExpiryDateKey).Value;
          // 1900-01-01 means no expiry. The check uses local time, and a date equal to now already
          // counts as expired.
          if (expiryDate != new DateTime(1900, 1, 1) && expiryDate <= DateTime.Now)
          {
            errorCode = 0x1D09;  //7433
            return null;  //License Error. License expired.
          }
        }

        if (!licenseFile.CheckBindings())
        {
          errorCode = 0x1D0A;  //7434
          return null;  //License Error. Wrong binding.
        }

        // The generation is read only for licenses that passed every check.
        generation = VendorKeyRegistry.GetKeyGeneration(licenseFile.VendorKeyGuid);
        errorCode = 0;
        return product;
      }
      catch (Exception)
      {
        // Any exception during loading or reading keys, not only a parse error, ends up with this
        // code.
        errorCode = 0x1D0C;  //7436
        return null;  //License Error. Wrong license file format.
      }
    }

    /// <summary>
    /// True if all prerequisites of a license are valid.
    /// </summary>
    private static bool IsPrerequisiteMet(string name, IEnumerable<string> valid)
    {
      return MissingPrerequisite(name, valid) == null;
    }

    /// <summary>
    /// The missing, directly specified prerequisite of a license, i.e. the license name
    /// that is the first in the chain of prerequisites and is not valid.
    /// </summary>
    private static string MissingPrerequisite(string name, IEnumerable<string> valid)
    {
      // The chain ends at Base, whose prerequisite is null. The table has no cycles, so the loop
      // terminates.
      string current = Prerequisites[name];
      while (current != null)
      {
        if (!valid.Contains(current))
        {
          return current;
        }

        current = Prerequisites[current];
      }

      return null;
    }
  }
}
