using System.Text;
using System.Text.Json;
using ICSharpCode.SharpZipLib.Zip;
using lanvaRix.Data;
using lanvaRix.Template;

namespace lanvaRix.Engine;

/// <summary>
/// Reads and writes a chart container file (<c>.hfpctp</c>).
///
/// <para><b>Container format</b> (.hfpctp = ZIP archive, Level 9 compression):</para>
/// <list type="bullet">
///   <item><c>manifest.json</c>    — format version, renderer name, creation timestamp</item>
///   <item><c>template.hfpctp</c>  — complete layout &amp; design via <see cref="ChartTemplateSerializer"/><br/>
///         (falls back to the legacy <c>template.json</c> for containers written by an
///         earlier version, so existing classic templates keep loading)</item>
///   <item><c>data.json</c>        — columnar data via <see cref="ChartDataSerializer"/></item>
/// </list>
/// </summary>
public sealed class ChartContainerFile
{
    // ── ZIP entry names ──────────────────────────────────────────────────────

    /// <summary>ZIP entry: manifest — format version, renderer name, creation timestamp.</summary>
    private const string EntryManifest = "manifest.json";

    /// <summary>ZIP entry: template — new .hfpctp format.</summary>
    private const string EntryTemplate = "template.hfpctp";

    /// <summary>ZIP entry: template legacy — backward compatibility name.</summary>
    private const string EntryTemplateLegacy = "template.json";

    /// <summary>ZIP entry: chart data (<see cref="ChartDataContainer"/>) via <see cref="ChartDataSerializer"/>.</summary>
    private const string EntryData = "data.json";

    /// <summary>Current format version written to the manifest.</summary>
    private const string FormatVersion = "1.0";

    // ── Public properties ──────────────────────────────────────────────────

    /// <summary>Chart template — defines layout, colors, labels and axis configuration.</summary>
    public ChartTemplate Template { get; }

    /// <summary>Data container — holds bound data columns referenced by the template.</summary>
    public ChartDataContainer Data { get; }

    /// <summary>Internal name of the renderer this container is written for.</summary>
    public string RendererName { get; }

    /// <summary>UTC timestamp recorded when the container was created.</summary>
    public DateTime CreatedAt { get; }

    // ── Constructor ───────────────────────────────────────────────────────

    private ChartContainerFile(
        ChartTemplate       template,
        ChartDataContainer  data,
        string              rendererName,
        DateTime            createdAt)
    {
        // Only Create and LoadFromZip call this. Create checks the arguments, while the load path
        // passes values as read from the archive.
        Template     = template;
        Data         = data;
        RendererName = rendererName;
        CreatedAt    = createdAt;
    }

    // ── Factory method ────────────────────────────────────────────────────

    /// <summary>
    /// Creates a new container from the supplied template and data.
    /// The creation timestamp is set to the current UTC time.
    /// </summary>
    /// <param name="template">Initialized chart template (never <see langword="null"/>).</param>
    /// <param name="data">Initialized data container (never <see langword="null"/>).</param>
    /// <param name="rendererName">Name of the target renderer (never <see langword="null"/> or empty).</param>
    /// <exception cref="ArgumentNullException">Any parameter is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="rendererName"/> is empty or whitespace.</exception>
    public static ChartContainerFile Create(
        ChartTemplate       template,
        ChartDataContainer  data,
        string              rendererName)
    {
        ArgumentNullException.ThrowIfNull(template, nameof(template));
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentException.ThrowIfNullOrWhiteSpace(rendererName, nameof(rendererName));

        // CreatedAt is always stored as UTC here, while loaded containers keep whatever Kind the
        // manifest string carries.
        return new ChartContainerFile(template, data, rendererName, DateTime.UtcNow);
    }

    // ── Save ──────────────────────────────────────────────────────────────

    /// <summary>Writes the container as a ZIP-based file to <paramref name="filePath"/>.</summary>
    /// <exception cref="ArgumentException"><paramref name="filePath"/> is empty or whitespace.</exception>
    /// <exception cref="DirectoryNotFoundException">The parent directory does not exist.</exception>
    /// <exception cref="UnauthorizedAccessException">Write permission denied.</exception>
    /// <exception cref="IOException">An I/O error occurred during writing.</exception>
    public void Save(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath, nameof(filePath));

        // FileMode.Create truncates an existing file at this path before writing.
        using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        // IsStreamOwner false keeps the zip from closing the FileStream. The outer using closes
        // the FileStream after the zip is disposed, because usings unwind in reverse order.
        using var zip  = new ZipOutputStream(file) { IsStreamOwner = false };
        SaveToZip(zip);
    }

    /// <summary>Writes the container as a ZIP-based file to an arbitrary writable <paramref name="stream"/>.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    /// <exception cref="IOException">An I/O error occurred during writing.</exception>
    public void Save(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        // The caller's stream stays open after saving because IsStreamOwner is false, so the
        // caller must dispose it.
        using var zip = new ZipOutputStream(stream) { IsStreamOwner = false };
        SaveToZip(zip);
    }

    /// <summary>Writes all container entries into <paramref name="zip"/> using Level-9 deflate compression.</summary>
    private void SaveToZip(ZipOutputStream zip)
    {
        // Level 9 is maximum deflate compression; it is set before the first entry so every entry
        // uses it.
        zip.SetLevel(9);
        WriteEntry(zip, EntryManifest,  BuildManifestJson());
        WriteEntry(zip, EntryTemplate,  ChartTemplateSerializer.Serialize(Template));
        WriteEntry(zip, EntryData,      SerializeData(Data));
        // Finish writes the central directory that ZipFile needs to list entries; the underlying
        // stream is left open.
        zip.Finish();
    }

    // ── Load ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Loads a container from a ZIP-based file at <paramref name="filePath"/>.
    /// Throws an exception if any required entry is absent or any JSON is invalid.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="filePath"/> is empty or whitespace.</exception>
    /// <exception cref="FileNotFoundException">No file exists at the given path.</exception>
    /// <exception cref="InvalidDataException">An entry is missing, contains invalid JSON, or any required JSON property is absent or has an incompatible type.</exception>
    /// <exception cref="UnauthorizedAccessException">Read permission denied.</exception>
    /// <exception cref="IOException">An I/O error occurred during reading.</exception>
    public static ChartContainerFile Load(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath, nameof(filePath));

        // FileShare.ReadWrite lets other handles keep the file open for reading or writing while
        // it loads. ZipFile reads the central directory on construction, so a file that is not a
        // ZIP archive fails here.
        using var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var zf   = new ZipFile(file) { IsStreamOwner = false };
        return LoadFromZip(zf);
    }

    /// <summary>Loads a container from an arbitrary readable <paramref name="stream"/>.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidDataException">The stream content is not a valid container.</exception>
    /// <exception cref="IOException">An I/O error occurred during reading.</exception>
    public static ChartContainerFile Load(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        // ZipFile seeks to the central directory, so the stream must be seekable. Because
        // IsStreamOwner is false, the caller's stream stays open after loading.
        using var zf = new ZipFile(stream) { IsStreamOwner = false };
        return LoadFromZip(zf);
    }

    /// <summary>Parses all entries from an open <see cref="ZipFile"/> into a <see cref="ChartContainerFile"/>.</summary>
    /// <exception cref="InvalidDataException">Any entry is missing, contains invalid JSON, or any required property is absent.</exception>
    /// <exception cref="IOException">An I/O error occurred while reading a ZIP entry.</exception>
    private static ChartContainerFile LoadFromZip(ZipFile zf)
    {
        // manifest.json — rendererName
        string manifestRendererName;
        DateTime createdAt;
        using (var mDoc = JsonDocument.Parse(ReadEntry(zf, EntryManifest)))
        {
            var m = mDoc.RootElement;
            // rendererName is required; formatVersion is written on save but not read here.
            manifestRendererName = m.GetProperty("rendererName").GetString()
                ?? throw new InvalidDataException("manifest.json: 'rendererName' fehlt.");

            // createdAt is optional, and a container without it loads with DateTime.MinValue.
            // RoundtripKind keeps the Kind encoded by the "o" format, so a UTC value saved with a
            // Z suffix loads as Utc.
            createdAt = m.TryGetProperty("createdAt", out var createdAtEl)
                ? DateTime.Parse(createdAtEl.GetString()!, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind)
                : DateTime.MinValue;
        }

        // template — prefer template.hfpctp (new), fall back to template.json (legacy)
        string templateEntry = zf.GetEntry(EntryTemplate) != null ? EntryTemplate : EntryTemplateLegacy;
        ChartTemplate template;
        // A container holding neither template entry fails in OpenEntry with a message naming
        // template.json, the fallback.
        using (var s = OpenEntry(zf, templateEntry))
            template = ChartTemplateSerializer.Deserialize(s);

        // data
        ChartDataContainer data;
        // The data entry is required. Its stream is disposed here because the data serializer
        // leaves it open.
        using (var s = OpenEntry(zf, EntryData))
            data = ChartDataSerializer.Deserialize(s);

        return new ChartContainerFile(template, data, manifestRendererName, createdAt);
    }

    // ── ZIP helpers ───────────────────────────────────────────────────────

    /// <summary>Writes <paramref name="content"/> as a UTF-8 entry named <paramref name="name"/> into <paramref name="zip"/>.</summary>
    private static void WriteEntry(ZipOutputStream zip, string name, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        // CleanName normalizes the name to forward slashes with no leading separator. Size
        // declares the uncompressed length up front and must equal the bytes written below.
        var entry = new ZipEntry(ZipEntry.CleanName(name)) { Size = bytes.Length };
        zip.PutNextEntry(entry);
        zip.Write(bytes, 0, bytes.Length);
        zip.CloseEntry();
    }

    /// <summary>Reads the UTF-8 text content of the ZIP entry named <paramref name="name"/>.</summary>
    /// <exception cref="InvalidDataException">No entry with <paramref name="name"/> exists in the archive.</exception>
    /// <exception cref="IOException">An I/O error occurred while reading the entry.</exception>
    private static string ReadEntry(ZipFile zf, string name)
    {
        using var s = OpenEntry(zf, name);
        // The bytes are decoded as UTF-8, matching WriteEntry; a byte order mark, if present,
        // selects the encoding instead.
        using var r = new StreamReader(s, Encoding.UTF8);
        return r.ReadToEnd();
    }

    /// <summary>Opens a stream for the ZIP entry named <paramref name="name"/>.</summary>
    /// <exception cref="InvalidDataException">No entry with <paramref name="name"/> exists in the archive.</exception>
    /// <exception cref="IOException">An I/O error occurred while opening the entry.</exception>
    private static Stream OpenEntry(ZipFile zf, string name)
    {
        // A missing entry becomes InvalidDataException, so callers see one exception type for an
        // incomplete archive.
        var entry = zf.GetEntry(name)
                    ?? throw new InvalidDataException($"Container-Archiv enthält keinen Eintrag '{name}'.");
        return zf.GetInputStream(entry);
    }

    // ── JSON serialization ────────────────────────────────────────────────

    /// <summary>Serializes the manifest metadata to a formatted JSON string.</summary>
    private string BuildManifestJson()
    {
        var manifest = new
        {
            formatVersion = FormatVersion,
            rendererName  = RendererName,
            createdAt     = CreatedAt.ToString("o")
        };
        return JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true });
    }

    private static string SerializeData(ChartDataContainer data) =>
        ChartDataSerializer.Serialize(data);
}
