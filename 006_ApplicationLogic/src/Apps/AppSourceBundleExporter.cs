/*
 * Writes an app's metadata, parameter signature and scripts as plain text into a folder named
 * after the app's global id, under a given root folder. Export checks the app first, then computes
 * a SHA-256 content hash. If the hash matches the one stored in an existing app.json, nothing is
 * written. Otherwise all files go into a sibling working folder, which then replaces the old app
 * folder. The hash is stored as "contentHash" in app.json, so the next run can compare against it.
 * The hash and the metadata share the same keyword and script ordering.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using NLog;

namespace ApplicationLogic.Apps;

/// <summary>
/// Erzeugt aus einer Projekt-App einen pruefbar Klartext-Ordner (app.json, Skripte).
/// </summary>
public static class AppSourceBundleExporter
{
    /// <summary>
    /// Used only when an existing app.json cannot be read.
    /// </summary>
    private static readonly NLog.Logger Logger = LogManager.GetLogger("Apps");


    /// <summary>Metadaten-Datei im erzeugten Ordner.</summary>
    public const string MetadataFileName = "app.json";

    /// <summary>Signatur der Parameter im erzeugten Ordner.</summary>
    public const string ParameterSignatureFileName = "parameters.json";

    /// <summary>Unterordner mit den Skript-Dateien.</summary>
    public const string ScriptsFolderName = "scripts";

    /// <summary>
    /// The working folder sits beside the final folder, e.g. "root/ABC.exporting" for "root/ABC",
    /// so the last step is a move within the same root.
    /// </summary>
    private const string WorkingFolderSuffix = ".exporting";
    /// <summary>
    /// UTF-8 without a byte order mark, used for the JSON files and for the bytes that are hashed.
    /// </summary>
    private static readonly UTF8Encoding JsonFileEncoding = new(false);
    /// <summary>
    /// Null properties are still written, so app.json always contains every record property,
    /// including "contentHash" in camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never
    };


    /// <summary>
    /// Ordnername einer App im Export: die <see cref="BaseApp.GlobalID"/>,
    /// ungueltige Dateinamenzeichen werden durch '_' ersetzt.
    /// </summary>
    public static string GetFolderName(BaseApp app)
    {
        // A null app or blank id yields an empty name, which GetFolderPath passes on as an empty
        // path.
        if (app == null || string.IsNullOrWhiteSpace(app.GlobalID))
        {
            return string.Empty;
        }

        // The id is trimmed first, then each invalid character becomes '_'. On Windows, for
        // example, "Foo:Bar/1" becomes "Foo_Bar_1". The invalid set depends on the platform.
        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
        StringBuilder name = new StringBuilder();
        string globalId = app.GlobalID.Trim();
        for (int i = 0; i < globalId.Length; i++)
        {
            char character = globalId[i];
            name.Append(Array.IndexOf(invalidFileNameChars, character) >= 0 ? '_' : character);
        }

        return name.ToString();
    }

    /// <summary>
    /// Pfad des App-Ordners unter dem Ziel-Wurzelordner.
    /// </summary>
    public static string GetFolderPath(BaseApp app, string targetRootFolder)
    {
        string folderName = GetFolderName(app);
        // Export checks the id and the root beforehand, so there this path is never empty.
        if (string.IsNullOrWhiteSpace(folderName) || string.IsNullOrWhiteSpace(targetRootFolder))
        {
            return string.Empty;
        }

        // Only the root is trimmed here; the name was already trimmed in GetFolderName.
        return Path.Combine(targetRootFolder.Trim(), folderName);
    }

    /// <summary>
    /// Prueft, ob eine App exportiert werden kann; <paramref name="reason"/> begruendet ein Auslassen.
    /// </summary>
    public static bool CanExport(BaseApp app, out AppSourceBundleSkipReason reason)
    {
        // These are the same checks as Export's early returns. True does not mean Export will
        // write, since an unchanged hash still skips and a blank root throws.
        reason = AppSourceBundleSkipReason.None;
        if (app == null || string.IsNullOrWhiteSpace(app.GlobalID))
        {
            reason = AppSourceBundleSkipReason.MissingGlobalId;
            return false;
        }
        if (app.GetScriptSourceFiles().Count == 0)
        {
            reason = AppSourceBundleSkipReason.NoScripts;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Erzeugt den App-Ordner (ersetzt einen vorhandenen Ordner derselben App).
    /// </summary>
    /// <param name="app">Zu exportierende App.</param>
    /// <param name="targetRootFolder">Wurzelordner, in den der App-Ordner gelegt wird.</param>
    public static AppSourceBundleExportResult Export(BaseApp app, string targetRootFolder)
    {
        // A missing id is reported in the result, while a blank or whitespace root throws instead.
        if (app == null || string.IsNullOrWhiteSpace(app.GlobalID))
        {
            return new AppSourceBundleExportResult(false, string.Empty, 0, AppSourceBundleSkipReason.MissingGlobalId);
        }
        if (string.IsNullOrWhiteSpace(targetRootFolder))
        {
            throw new ArgumentNullException(nameof(targetRootFolder));
        }

        // The list is fetched once and used for the hash, the metadata and the written files, so
        // all three agree.
        List<AppScriptSourceFile> scriptFiles = app.GetScriptSourceFiles();
        if (scriptFiles.Count == 0)
        {
            return new AppSourceBundleExportResult(false, string.Empty, 0, AppSourceBundleSkipReason.NoScripts);
        }

        string bundleFolder = GetFolderPath(app, targetRootFolder);
        string workingFolder = bundleFolder + WorkingFolderSuffix;
        string parameterSignature = app.GetBundleDescription()?.Trim();
        // The hash is computed before anything is written, and the same value is stored in the new
        // app.json.
        string contentHash = ComputeContentHash(app, scriptFiles, parameterSignature);

        // ReadContentHash returns null when there is no folder or no readable hash, which never
        // equals the computed hash, so the export proceeds. A match returns success false with the
        // existing path and zero scripts.
        if (string.Equals(ReadContentHash(bundleFolder), contentHash, StringComparison.OrdinalIgnoreCase))
        {
            return new AppSourceBundleExportResult(false, bundleFolder, 0, AppSourceBundleSkipReason.Unchanged);
        }
        try
        {
            //Immer in einen Arbeitsordner schreiben und erst am Ende austauschen,
            //damit ein abgebrochener Lauf keinen halben Ordner im Export hinterlaesst.
            if (Directory.Exists(workingFolder))
            {
                // Removes a working folder left over from an aborted earlier run before writing
                // fresh content.
                Directory.Delete(workingFolder, true);
            }
            Directory.CreateDirectory(workingFolder);

            File.WriteAllText(
                Path.Combine(workingFolder, MetadataFileName),
                BuildMetadataJson(app, scriptFiles, contentHash),
                JsonFileEncoding);
            File.WriteAllText(
                Path.Combine(workingFolder, ParameterSignatureFileName),
                parameterSignature,
                JsonFileEncoding);

            string scriptsFolder = Path.Combine(workingFolder, ScriptsFolderName);
            Directory.CreateDirectory(scriptsFolder);
            foreach (AppScriptSourceFile scriptFile in scriptFiles)
            {
                //Skripte liegen als einfacher Text vor, geschrieben als UTF-8.
                File.WriteAllText(
                    Path.Combine(scriptsFolder, scriptFile.FileName),
                    scriptFile.Source,
                    Encoding.UTF8);
            }

            if (Directory.Exists(bundleFolder))
            {
                // Directory.Move throws if the destination exists, so the old folder must be
                // deleted before the move.
                Directory.Delete(bundleFolder, true);
            }
            Directory.Move(workingFolder, bundleFolder);
        }
        catch
        {
            //Halbfertigen Arbeitsordner entfernen, der alte Ordner bleibt unangetastet.
            try
            {
                // Errors during cleanup are swallowed so that the throw below rethrows the
                // original exception with its stack trace.
                if (Directory.Exists(workingFolder))
                {
                    Directory.Delete(workingFolder, true);
                }
            }
            catch
            {
            }
            throw;
        }

        // Success reports the folder and the number of script files written.
        return new AppSourceBundleExportResult(true, bundleFolder, scriptFiles.Count, AppSourceBundleSkipReason.None);
    }

    /// <summary>
    /// Fingerabdruck des Inhalts einer App fuer den Erkennung-Geaendert-Vergleich.
    /// Die Reihenfolge der fachlichen Aufzaehlungen und die Zeilenenden der Skripte werden dabei vereinheitlicht.
    /// </summary>
    public static string ComputeContentHash(BaseApp app, List<AppScriptSourceFile> scriptFiles, string parameterSignature)
    {
        if (app == null)
        {
            // Export never reaches this with a null app.
            return string.Empty;
        }

        // Every value is followed by '\n', so adjacent fields cannot run together: name "ab" with
        // version "c" differs from "a" with "bc". A null value adds nothing but still adds its
        // separator.
        StringBuilder builder = new StringBuilder();
        builder.Append(app.GlobalID?.Trim()).Append('\n');
        builder.Append(app.Name?.Trim()).Append('\n');
        builder.Append(app.VersionString).Append('\n');
        builder.Append(app.Category.ToString()).Append('\n');
        builder.Append(app.GetAppRole()).Append('\n');
        builder.Append(app.OS_Compatibilty?.DisplayString?.Trim()).Append('\n');
        builder.Append(app.Language.ToString()).Append('\n');
        // Keywords come sorted, so ["b","A"] and ["A","b"] hash the same.
        foreach (string keyword in GetBundleKeywords(app))
        {
            builder.Append(keyword).Append('\n');
        }
        builder.Append(parameterSignature?.Trim()).Append('\n');
        foreach (AppScriptSourceFile scriptFile in GetBundleScriptOrder(scriptFiles))
        {
            builder.Append(scriptFile?.FileName).Append('\n');
            // Trimming and turning "\r\n" into "\n" means the same script saved with Windows line
            // endings or extra surrounding whitespace gives the same hash. A lone "\r" is left as
            // it is.
            builder.Append(scriptFile?.Source?.Trim().Replace("\r\n", "\n")).Append('\n');
        }

        // SHA-256 gives 32 bytes, rendered as 64 lowercase hex characters.
        byte[] hash = SHA256.HashData(JsonFileEncoding.GetBytes(builder.ToString()));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Keywords in fester Reihenfolge, damit der Hash nicht von der Eingabe-Reihenfolge abhaengt.
    /// </summary>
    private static List<string> GetBundleKeywords(BaseApp app)
    {
        List<string> keywords = new List<string>();
        if (app?.Keywords == null)
        {
            return keywords;
        }
        foreach (string keyword in app.Keywords)
        {
            // Blank keywords are dropped and the rest trimmed before sorting, the same list that
            // BuildMetadataJson writes.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                keywords.Add(keyword.Trim());
            }
        }
        keywords.Sort(StringComparer.OrdinalIgnoreCase);
        return keywords;
    }

    /// <summary>
    /// Skripte nach Dateiname sortiert.
    /// </summary>
    private static List<AppScriptSourceFile> GetBundleScriptOrder(List<AppScriptSourceFile> scriptFiles)
    {
        // Sorts a copy, so the caller's list keeps its order. A null list gives an empty result.
        List<AppScriptSourceFile> ordered = scriptFiles == null ? new List<AppScriptSourceFile>() : new List<AppScriptSourceFile>(scriptFiles);
        ordered.Sort((AppScriptSourceFile left, AppScriptSourceFile right) =>
            string.Compare(left?.FileName, right?.FileName, StringComparison.OrdinalIgnoreCase));
        return ordered;
    }

    /// <summary>
    /// Inhalts-Fingerabdruck aus einem vorhandenen App-Ordner; <c>null</c> wenn er nicht gelesen werden kann.
    /// </summary>
    private static string? ReadContentHash(string bundleFolder)
    {
        if (string.IsNullOrWhiteSpace(bundleFolder))
        {
            return null;
        }
        string metadataFilePath = Path.Combine(bundleFolder, MetadataFileName);
        if (!File.Exists(metadataFilePath))
        {
            return null;
        }
        try
        {
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(metadataFilePath));
            // Only a string property "contentHash" on a root object counts; any other shape
            // returns null and leads to a new export.
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("contentHash", out JsonElement element)
                && element.ValueKind == JsonValueKind.String)
            {
                return element.GetString();
            }
        }
        catch (Exception exception)
        {
            // Read or parse errors are logged and treated as a missing hash rather than thrown.
            Logger.Warn("Content hash of bundle '" + metadataFilePath + "' could not be read, the bundle is exported again: " + exception.Message);
        }
        return null;
    }


    /// <summary>
    /// Metadaten-Datei (<see cref="MetadataFileName"/>) als Text aufbauen.
    /// </summary>
    private static string BuildMetadataJson(BaseApp app, List<AppScriptSourceFile> scriptFiles, string contentHash)
    {
        // ExportedUtc and OaxVersion are not part of the content hash, so a new timestamp or
        // application version alone never triggers a new export.
        BundleMetadata metadata = new BundleMetadata(
            GlobalId: app.GlobalID?.Trim(),
            Name: app.Name?.Trim(),
            Version: app.VersionString,
            Category: app.Category.ToString(),
            Role: app.GetAppRole(),
            //Sortiert, damit der Inhalts-Fingerabdruck nicht von der Eingabe-Reihenfolge abhaengt.
            Keywords: GetBundleKeywords(app),
            OsCompatibility: app.OS_Compatibilty?.DisplayString?.Trim(),
            Language: app.Language.ToString(),
            Scripts: GetBundleScriptOrder(scriptFiles).Select((AppScriptSourceFile f) => f.FileName).ToList(),
            ExportedUtc: DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            OaxVersion: Application.ApplicationVersion,
            ContentHash: contentHash);

        // Camel case turns ContentHash into "contentHash", the property name that ReadContentHash
        // looks up.
        return JsonSerializer.Serialize(metadata, JsonOptions);
    }

    /// <summary>
    /// Inhalt der Metadaten-Datei <see cref="MetadataFileName"/>.
    /// </summary>
    private sealed record BundleMetadata(
        string GlobalId,
        string Name,
        string Version,
        string Category,
        string Role,
        List<string> Keywords,
        string OsCompatibility,
        string Language,
        List<string> Scripts,
        string ExportedUtc,
        string OaxVersion,
        string ContentHash);
}
