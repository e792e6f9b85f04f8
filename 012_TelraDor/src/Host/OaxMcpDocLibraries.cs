/*
 * Builds in-memory documentation libraries from two folders of markdown files. LoadConcepts parses
 * each topic file line by line into a title, a purpose paragraph, headings and jump marks.
 * LoadAppDocs groups the documentation files by the part of the file name before the first dot and
 * turns `@` metadata lines into one profile per group. Both skip underscore files in the shared
 * enumeration, read them separately as the library description, and return null for a missing or
 * empty folder. Each returned TryGetText closes over a dictionary filled during the load, so later
 * lookups read no file.
 */
using System.Text.RegularExpressions;

namespace TelraDor.Host;

/// <summary>
/// Reads the two documentation libraries from their folders (McpSettings.ConceptDocsDir and
/// AppDocsDir) once. Concept topics: one <c>topic.md</c> each, its <c># title</c>, the first
/// paragraph as purpose, its <c>##</c> headings, and <c>{#mark}</c> at a heading's end as a jump
/// mark; <c>_about.md</c> describes the library. App documentation: <c>globalId.md</c> or
/// <c>globalId.culture.md</c> with <c>@OAX...</c> metadata lines; <c>_format.md</c> carries
/// <c>@DocVersion</c>, <c>@note</c> and <c>@examples</c>.
/// </summary>
public static class OaxMcpDocLibraries
{
    /// <summary>
    /// Matches a trailing mark with optional whitespace around it, for example "Joins {#joins}".
    /// Group 1 is "joins", and the match index is at the space before the brace, so cutting there
    /// leaves "Joins".
    /// </summary>
    private static readonly Regex MarkPattern = new(@"\s*\{#([A-Za-z0-9_\-]+)\}\s*$", RegexOptions.CultureInvariant);
    private static readonly Regex MetaPattern = new(@"^@(\w+)\s*(.*)$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Ordinal sorting gives the same order whatever the file system lists. A null, blank or
    /// missing folder yields nothing instead of throwing.
    /// </summary>
    private static IEnumerable<string> MarkdownFiles(string? dir) =>
        string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir)
            ? []
            : Directory.GetFiles(dir, "*.md").Where(f => !Path.GetFileName(f).StartsWith('_')).OrderBy(f => f, StringComparer.Ordinal);

    /// <summary>The concept library, or null where the folder holds no topic.</summary>
    public static OaxConceptLibrary? LoadConcepts(string? dir, string? language, string? appliesTo)
    {
        // Keyed by file name without extension and compared case-sensitively, so TryGetText needs
        // the topic's exact case.
        var texts = new Dictionary<string, string>(StringComparer.Ordinal);
        var topics = new List<OaxConceptTopicInfo>();
        // One list for all topics; the same mark in two topics gives two entries.
        var marks = new List<OaxConceptMark>();
        foreach (var file in MarkdownFiles(dir))
        {
            string topic = Path.GetFileNameWithoutExtension(file);
            string text = File.ReadAllText(file);
            texts[topic] = text;
            string? title = null, purpose = null;
            var headings = new List<string>();
            var paragraph = new List<string>();
            // Splitting on '\n' and then trimming '\r' accepts both LF and CRLF files.
            foreach (var raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r').Trim();
                // Only the first "# " line becomes the title. "##" lines never match here because
                // their second character is '#'.
                if (line.StartsWith("# ") && title == null)
                {
                    title = line[2..].Trim();
                    continue;
                }

                // Also catches "###" and deeper headings, since TrimStart strips every leading
                // '#'.
                if (line.StartsWith("##"))
                {
                    string heading = line.TrimStart('#').Trim();
                    var mark = MarkPattern.Match(heading);
                    if (mark.Success)
                    {
                        marks.Add(new OaxConceptMark { Mark = mark.Groups[1].Value, Topic = topic });
                        heading = heading[..mark.Index];
                    }

                    headings.Add(heading);
                    // A heading closes the opening paragraph even without a blank line before it.
                    // If no text came before the first heading, purpose stays null and the first
                    // paragraph under that heading becomes it. For example, "# T", "## A",
                    // "Text.", "" gives purpose "Text.".
                    purpose ??= paragraph.Count > 0 ? string.Join(" ", paragraph) : null;
                    continue;
                }

                // Blank lines before any text are ignored. The first blank line after text joins
                // the collected lines with spaces into the purpose.
                if (purpose == null && line.Length > 0)
                    paragraph.Add(line);
                else if (purpose == null && paragraph.Count > 0)
                    purpose = string.Join(" ", paragraph);
            }

            // Covers a file that ends inside its first paragraph, with no blank line after it.
            purpose ??= paragraph.Count > 0 ? string.Join(" ", paragraph) : null;
            topics.Add(new OaxConceptTopicInfo { Topic = topic, Title = title, Purpose = purpose, Headings = headings });
        }

        // Topics can only come from an existing folder, so dir is set whenever this check passes.
        if (topics.Count == 0)
            return null;
        string about = Path.Combine(dir!, "_about.md");
        return new OaxConceptLibrary
        {
            Language = language,
            About = File.Exists(about) ? File.ReadAllText(about).Trim() : null,
            AppliesTo = appliesTo,
            Topics = topics,
            Marks = marks,
            TryGetText = topic => topic != null && texts.TryGetValue(topic, out var text) ? text : null,
        };
    }

    private static Dictionary<string, string> Meta(string? text)
    {
        var meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in (text ?? string.Empty).Split('\n'))
        {
            var match = MetaPattern.Match(raw.Trim());
            if (match.Success && !meta.ContainsKey(match.Groups[1].Value))
                meta[match.Groups[1].Value] = match.Groups[2].Value.Trim();
        }

        return meta;
    }

    /// <summary>
    /// Splits on commas and semicolons, trims and drops empty entries, so "a, b;;c" gives [a, b,
    /// c]. A missing key gives an empty list.
    /// </summary>
    private static List<string> ListOf(Dictionary<string, string> meta, string key) =>
        meta.TryGetValue(key, out var value)
            ? value.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
            : [];

    /// <summary>The app version a documentation text was written for (<c>@OAXAppVersion</c>), or null.</summary>
    public static string? DocumentedVersion(string? text) =>
        Meta(text).TryGetValue("OAXAppVersion", out var version) && version.Length > 0 ? version : null;

    /// <summary>The app documentation library, or null where the folder holds no documentation.</summary>
    public static OaxAppDocLibrary? LoadAppDocs(string? dir)
    {
        // Unlike the concept texts, these keys ignore case. Only the last extension is removed, so
        // "app.de-DE.md" is stored as "app.de-DE".
        var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in MarkdownFiles(dir))
            texts[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
        // No documentation file (underscore files excluded) means no library.
        if (texts.Count == 0)
            return null;

        var profiles = new List<OaxAppProfileInfo>();
        // A profile per app: its culture-neutral file, or else its first culture file.
        foreach (var group in texts.GroupBy(entry => entry.Key.Split('.')[0], StringComparer.OrdinalIgnoreCase))
        {
            // When every key in the group has a dot, FirstOrDefault returns a default pair with a
            // null Value. The ?? then takes the group's first entry, so "X.md" wins over "X.de.md"
            // but "X.de.md" alone still yields a profile.
            var entry = group.FirstOrDefault(e => !e.Key.Contains('.'));
            var meta = Meta(entry.Value ?? group.First().Value);
            // Name falls back to the group key. OrderDependent is true only for "true" in any
            // case. Each produced entry splits at its first colon: "table:Summary" gives kind
            // "table" and name "Summary", and "chart" gives a null name.
            profiles.Add(new OaxAppProfileInfo
            {
                GlobalId = group.Key,
                Name = meta.GetValueOrDefault("OAXName") ?? group.Key,
                Role = meta.GetValueOrDefault("OAXRole"),
                Summary = meta.GetValueOrDefault("OAXSummary"),
                AppVersion = meta.GetValueOrDefault("OAXAppVersion"),
                RowEffect = meta.GetValueOrDefault("OAXRowEffect"),
                Scope = meta.GetValueOrDefault("OAXScope"),
                OrderDependent = string.Equals(meta.GetValueOrDefault("OAXOrderDependent"), "true", StringComparison.OrdinalIgnoreCase),
                Consumes = ListOf(meta, "OAXConsumes"),
                Operation = ListOf(meta, "OAXCategory"),
                Produces = ListOf(meta, "OAXProduces").Select(p => p.Split(':', 2))
                    .Select(p => new OaxAppProducesInfo { Kind = p[0].Trim(), Name = p.Length > 1 ? p[1].Trim() : null }).ToList(),
            });
        }

        // Reached only after files were found, so dir names an existing folder.
        string formatFile = Path.Combine(dir!, "_format.md");
        var format = Meta(File.Exists(formatFile) ? File.ReadAllText(formatFile) : null);
        // DocVersion is 0 when _format.md is missing or its value is not an integer.
        int docVersion = int.TryParse(format.GetValueOrDefault("DocVersion"), out var v) ? v : 0;
        // DocFormat stays null without _format.md even though DocVersion is then 0.
        return new OaxAppDocLibrary
        {
            Profiles = profiles,
            DocVersion = docVersion,
            DocFormat = File.Exists(formatFile)
                ? new OaxDocFormatInfo { DocVersion = docVersion, Note = format.GetValueOrDefault("note"), ExamplesAreNotACatalogue = format.GetValueOrDefault("examples") }
                : null,
            TryGetText = (globalId, culture) =>
            {
                // A null or empty id finds nothing rather than matching a neutral key.
                if (string.IsNullOrEmpty(globalId))
                    return null;
                // Lookups go from the exact culture to the language before '-' and then to the
                // neutral text. With id "G" and culture "de-DE", that tries "G.de-DE", "G.de",
                // then "G". A null culture tries "G." twice before "G". Key comparison ignores
                // case.
                foreach (var key in new[] { globalId + "." + culture, globalId + "." + (culture ?? string.Empty).Split('-')[0], globalId })
                {
                    if (texts.TryGetValue(key, out var text))
                        return text;
                }

                return null;
            },
        };
    }
}
