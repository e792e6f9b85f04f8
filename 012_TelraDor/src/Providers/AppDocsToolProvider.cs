/*
 * Serves three tools over the app documentation library the context supplies: a paged list of
 * profiles in a short or full view, the explanation text of one app compared against the installed
 * version, and the documentation's vocabulary. Every handler first passes through RequireLibrary,
 * so a missing library gives one error everywhere. The list and explain handlers then read the app
 * store snapshot, which also registers every documented id with the id hashes so that shortened
 * ids of uninstalled apps resolve. Names and descriptions go out capped through OaxRedactor, and
 * app ids go out in their shortened form.
 */
using System.Text.Json;
using ApplicationLogic.Apps;
using TelraDor.Contracts;

namespace TelraDor.Providers;

/// <summary>
/// Serves the curated app documentation: <c>oax_list_app_profiles</c>, <c>oax_explain_app</c> and
/// <c>oax_explain_doc_format</c>. Like the concept tools it reads documentation shipped with the
/// application (<see cref="IOaxMcpContext.GetAppDocLibrary"/>), not the project; the app store is
/// read only for what the documentation cannot know: the installed version and the keywords.
/// </summary>
public sealed class AppDocsToolProvider : IOaxSubToolProvider
{
    /// <summary>
    /// Used in the schemas, when reading the arguments and when echoing unresolved ids back, so all
    /// three agree on the cap.
    /// </summary>
    private const int MaxIdLength = 200;
    /// <summary>
    /// Only the explain schema advertises this cap here.
    /// </summary>
    private const int MaxLanguageLength = 16;
    /// <summary>
    /// At most 50 ids per list request, in the schema and in GetStringList alike.
    /// </summary>
    private const int MaxRequestedIds = 50;
    /// <summary>
    /// The limit ranges from 1 to 500 and defaults to 200, matching the numbers interpolated into
    /// the list schema.
    /// </summary>
    private const int MaxListLimit = 500;
    private const int DefaultListLimit = 200;

    // An explanation is a few kilobytes; this only keeps a damaged file from travelling out whole.
    private const int MaxMarkdownLength = 65536;

    /// <summary>
    /// The view names feed both the schema's enum and GetEnumValue, so the advertised values and
    /// the accepted ones cannot drift apart.
    /// </summary>
    private const string TermsView = "terms";
    private const string FullView = "full";
    private static readonly string[] Views = [TermsView, FullView];

    /// <summary>
    /// Declares a tool that takes no arguments at all.
    /// </summary>
    private static readonly JsonElement EmptyObjectSchema =
        ParseSchema("""{"type":"object","properties":{},"additionalProperties":false}""");

    /// <summary>
    /// With $$, doubled braces interpolate the C# constants and single braces stay literal JSON.
    /// </summary>
    private static readonly JsonElement ListSchema = ParseSchema($$"""
{
  "type": "object",
  "properties": {
    "view": { "type": "string", "enum": ["{{TermsView}}", "{{FullView}}"],
              "description": "'{{TermsView}}' (default): what each app is for, its keywords and extension titles. '{{FullView}}': the effect profile - what the app does to rows and columns, what it looks at and what it produces. Ask for '{{FullView}}' with the globalIds of your few candidates." },
    "globalIds": { "type": "array", "maxItems": {{MaxRequestedIds}}, "items": { "type": "string", "maxLength": {{MaxIdLength}} },
                   "description": "Restrict the list to these apps. Ids that have no documentation come back in 'notListedGlobalIds'." },
    "offset": { "type": "integer", "minimum": 0, "description": "Number of entries to skip." },
    "limit": { "type": "integer", "minimum": 1, "maximum": {{MaxListLimit}}, "description": "Maximum number of entries (default {{DefaultListLimit}})." }
  },
  "additionalProperties": false
}
""");

    /// <summary>
    /// Only globalId is required; a missing language falls back to the UI language in
    /// ExplainAppAsync.
    /// </summary>
    private static readonly JsonElement ExplainSchema = ParseSchema($$"""
{
  "type": "object",
  "properties": {
    "globalId": { "type": "string", "maxLength": {{MaxIdLength}},
                  "description": "Global id of the app, as returned by the catalogue, the search, the profiles or a project node." },
    "language": { "type": "string", "maxLength": {{MaxLanguageLength}},
                  "description": "Language id of the documentation, e.g. 'de-DE'. Defaults to the UI language; where the app is not documented in that language, the documentation of its main language or the app's neutral one is returned." }
  },
  "required": ["globalId"],
  "additionalProperties": false
}
""");

    /// <summary>
    /// Sent only with the terms view, whose entries are the short descriptions this text warns
    /// about.
    /// </summary>
    private const string ReadBeforeRecommending =
        "These are short descriptions, NOT explanations: they say what an app is for, neither how to set it "
        + "up nor where it typically goes wrong. Before you recommend an app or say what it does, read it "
        + "with oax_explain_app.";

    /// <summary>
    /// Also sent only with the terms view, pointing the client to the full view for a narrowed set.
    /// </summary>
    private const string NextStep =
        "For your few candidates, call oax_list_app_profiles again with view 'full' and their globalIds for "
        + "the effect profile; oax_explain_doc_format decodes the vocabulary the profiles use.";

    private readonly IOaxMcpContext _context;

    public OaxDataClass DataClass => OaxDataClass.AppDocs;

    public AppDocsToolProvider(IOaxMcpContext context)
    {
        // A null context fails at construction rather than at the first tool call.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// JsonDocument is disposed when the using ends; Clone detaches the root element so the static
    /// schema stays valid afterwards.
    /// </summary>
    private static JsonElement ParseSchema(string json)
    {
        using var document = JsonDocument.Parse(json);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Each definition binds its handler to this instance, so every call sees the same context.
    /// </summary>
    public IEnumerable<OaxToolDefinition> GetTools()
    {
        yield return new OaxToolDefinition
        {
            Name = "oax_list_app_profiles",
            Title = "The documented apps and their profiles",
            Description =
                "Lists every app that has curated documentation, with what it is for, its keywords and the titles "
                + "of its extensions. Read it when oax_find_apps misses or the user's words are not the ones used "
                + "here, and match their wording to it yourself. For your few candidates, the same tool with view "
                + "'full' and their globalIds gives the effect profile - what an app does to rows and columns, its "
                + "scope, what it looks at and which results exist after it ran - which is what you need to narrow "
                + "candidates further or to chain apps. oax_explain_doc_format decodes the vocabulary of the "
                + "profiles. Either way, fetch the full text of the app you are about to recommend with "
                + "oax_explain_app rather than deciding from a short description. Results are paginated: repeat "
                + "with the returned nextOffset while hasMore is true.",
            InputSchema = ListSchema,
            Handler = ListProfilesAsync
        };

        yield return new OaxToolDefinition
        {
            Name = "oax_explain_app",
            Title = "The curated explanation of one app",
            Description =
                "Returns the curated documentation of one app as markdown: what the app is for, what every "
                + "parameter controls, which results it produces and, above all, which wrong results are typical "
                + "for it - the part no structure or naming reveals. Look an app up here before you say what it "
                + "does. 'profile' is the structured effect profile behind the same text.\n\n"
                + "The text has a version of its own: 'docAppVersion' is the app version it was written for, "
                + "'appVersion' the one installed here, and 'isCurrent' compares the two - against the INSTALLED "
                + "app, not against a project, whose steps can run yet another version. A version step practically "
                + "never reverses what an app does: use the text, and say where it may not match exactly. For the "
                + "parameter list of the installed app, oax_get_app is authoritative.",
            InputSchema = ExplainSchema,
            Handler = ExplainAppAsync
        };

        // ExplainDocFormat runs before Task.FromResult is reached, so a missing library or format
        // throws straight out of the handler rather than inside a returned task.
        yield return new OaxToolDefinition
        {
            Name = "oax_explain_doc_format",
            Title = "How to read the app documentation",
            Description =
                "Decodes the vocabulary the app profiles and explanations use: each axis with what it describes, "
                + "its type and its values with their meaning, and the note on how the documentation is worded. "
                + "The examples are wording guides, not a catalogue of apps.",
            InputSchema = EmptyObjectSchema,
            Handler = (args, ct) => Task.FromResult<object>(ExplainDocFormat())
        };
    }

    /// <summary>
    /// Reads view, ids, offset (0 to 100000) and limit (1 to 500, default 200) through the bounds
    /// passed to the argument reader.
    /// </summary>
    private async Task<object> ListProfilesAsync(OaxToolArguments args, CancellationToken ct)
    {
        string view = args.GetEnumValue("view", Views, TermsView);
        IReadOnlyList<string> requested = args.GetStringList("globalIds", MaxRequestedIds, MaxIdLength);
        int offset = args.GetInt("offset", 0, 0, 100000);
        int limit = args.GetInt("limit", DefaultListLimit, 1, MaxListLimit);

        var library = RequireLibrary();
        // Must run before the ids are resolved: it registers the documented ids, so a shortened id
        // of a documented but uninstalled app resolves below.
        var installed = await InstalledAppsAsync(library, ct).ConfigureAwait(false);

        // Profiles without an id are dropped here, so they are never counted or paged.
        var profiles = library.Profiles.Where(profile => !string.IsNullOrEmpty(profile?.GlobalId)).ToList();
        var notListed = new List<string>();
        if (requested.Count > 0)
        {
            // Each id as it was sent: resolved to its globalId, and kept in 'notListedGlobalIds'
            // where it names no documented app.
            var wanted = new List<OaxAppProfileInfo>();
            // The result follows the request order. Two ids naming the same app give one entry,
            // and unknown ids are echoed back sanitized.
            foreach (string id in requested)
            {
                var resolution = _context.IdHashes.ResolveApp(id);
                var profile = resolution.Resolved
                    ? profiles.FirstOrDefault(p => string.Equals(p.GlobalId, resolution.FullId, StringComparison.OrdinalIgnoreCase))
                    : null;
                if (profile == null)
                    notListed.Add(OaxRedactor.Sanitize(id, MaxIdLength)!);
                else if (!wanted.Contains(profile))
                    wanted.Add(profile);
            }

            // From here on, the total and the paging refer to the requested subset only.
            profiles = wanted;
        }

        // With 450 profiles, offset 0 and limit 200, the page holds 200, nextOffset is 200 and
        // hasMore is true. With offset 400 the page holds 50, nextOffset is 450 and hasMore is
        // false. An offset past the end gives an empty page.
        var page = profiles.Skip(offset).Take(limit).ToList();
        int nextOffset = offset + page.Count;
        bool hasMore = nextOffset < profiles.Count;

        // The full view carries the whole effect profile per app and leaves out the guidance
        // texts.
        if (view == FullView)
        {
            return new OaxAppProfileListContract(view, profiles.Count, page.Count, hasMore, nextOffset,
                library.DocVersion, notListed, page.Select(profile => ToProfile(profile, installed)).ToList());
        }

        // The terms entry uses the role, or else the summary, shortened to 400 characters.
        // Extensions appear by name and title only.
        return new OaxAppTermsListContract(view, profiles.Count, page.Count, hasMore, nextOffset,
            library.DocVersion, ReadBeforeRecommending, NextStep, notListed,
            page.Select(profile => new OaxAppTermsContract(
                _context.IdHashes.ShortenApp(profile.GlobalId),
                OaxRedactor.Sanitize(profile.Name, 200),
                OaxRedactor.Shorten(profile.Role ?? profile.Summary, 400),
                KeywordsOf(profile.GlobalId, installed),
                (profile.Extensions ?? []).Select(extension => new OaxAppExtensionTitleContract(
                    OaxRedactor.Sanitize(extension.Name, 200),
                    OaxRedactor.Sanitize(extension.Title, 300))).ToList())).ToList());
    }

    private async Task<object> ExplainAppAsync(OaxToolArguments args, CancellationToken ct)
    {
        string id = args.GetString("globalId", MaxIdLength, required: true);
        // An explicit language argument wins, otherwise the loaded UI language applies; either may
        // be null, and null becomes an empty culture below.
        string? language = AppStoreToolProvider.ReadLanguage(args) ?? ApplicationLogic.Application.LanguageHandler?.LoadedLanguage;

        var library = RequireLibrary();
        var installed = await InstalledAppsAsync(library, ct).ConfigureAwait(false);
        // An id that is neither installed nor documented is refused here with the same words as
        // every other app tool.
        string globalId = _context.IdHashes.ResolveAppOrThrow(id);

        // The library falls back from the culture to its language and then to the neutral text.
        string? text = library.TryGetText(globalId, language ?? string.Empty);
        // Whitespace-only text counts as no explanation.
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new OaxUnavailableException(
                "This app has no curated explanation on this instance.",
                "oax_get_app gives its parameters, and at a project node oax_get_app_localization the app "
                + "author's own texts. Say that there is no curated explanation rather than inferring from the "
                + "name what the app does.");
        }

        // Compared ignoring case like the library's keys; a missing profile only leaves the
        // profile out of the answer.
        var profile = library.Profiles.FirstOrDefault(p => string.Equals(p?.GlobalId, globalId, StringComparison.OrdinalIgnoreCase));
        installed.TryGetValue(globalId, out var app);
        // Null when the app is not installed, which also makes isCurrent false below.
        string? appVersion = app?.VersionString;
        // The version comes from the text actually chosen for the language, not from the profile's
        // metadata.
        string? docAppVersion = Host.OaxMcpDocLibraries.DocumentedVersion(text);
        // Compared against the installed app only; a text that names no version counts as current.
        bool isCurrent = app != null
            && (docAppVersion == null || string.Equals(docAppVersion, appVersion, StringComparison.OrdinalIgnoreCase));
        // Three cases. An uninstalled app gets a note, naming the documented version when there is
        // one. A current text gets no note. Otherwise both versions are named: a text for "2.1"
        // with "2.3" installed reads "written for version 2.1, the installed app is version 2.3".
        string? versionNote = app == null
            ? "This app is not installed on this instance; the explanation describes the app as documented"
              + (docAppVersion == null ? "." : $" in version {docAppVersion}.")
            : isCurrent
                ? null
                : $"The explanation was written for version {docAppVersion}, the installed app is version {appVersion}. "
                  + "A version step practically never reverses what an app does: use it, and say that the "
                  + "description may not match this version exactly.";

        // The name falls back from the profile to the installed app to the raw id, and the
        // markdown is capped at 64 KiB.
        return new OaxAppExplanationContract(
            _context.IdHashes.ShortenApp(globalId),
            OaxRedactor.Sanitize(profile?.Name ?? app?.Name ?? globalId, 200),
            null,
            OaxRedactor.Sanitize(text, MaxMarkdownLength),
            isCurrent,
            appVersion,
            docAppVersion,
            library.DocVersion,
            versionNote,
            profile == null ? null : ToProfile(profile, installed));
    }

    /// <summary>
    /// Null lists of axes, examples and values are read as empty rather than failing the call.
    /// </summary>
    private object ExplainDocFormat()
    {
        var format = RequireLibrary().DocFormat
            ?? throw new OaxUnavailableException(
                "The description of the documentation format is not installed on this instance.",
                "Read the profiles by their field names and the explanations as plain text, and say that the "
                + "format description is missing rather than guessing what a value means.");

        return new OaxDocFormatContract(
            format.DocVersion,
            OaxRedactor.Sanitize(format.Note, 4000),
            OaxRedactor.Sanitize(format.ExamplesAreNotACatalogue, 4000),
            (format.Axes ?? []).Select(axis => new OaxDocFormatAxisContract(
                OaxRedactor.Sanitize(axis.Axis, 200),
                OaxRedactor.Sanitize(axis.Purpose, 2000),
                axis.Type,
                OaxRedactor.Sanitize(axis.NotToConfuseWith, 2000),
                (axis.TrueExamples ?? []).Select(example => OaxRedactor.Sanitize(example, 200)!).ToList(),
                (axis.Values ?? []).Select(value => new OaxDocFormatValueContract(
                    OaxRedactor.Sanitize(value.Value, 200),
                    OaxRedactor.Sanitize(value.Meaning, 2000),
                    OaxRedactor.Sanitize(value.NotToConfuseWith, 2000),
                    (value.Examples ?? []).Select(example => OaxRedactor.Sanitize(example, 200)!).ToList(),
                    value.Status)).ToList())).ToList());
    }

    /// <summary>
    /// Keywords come only from the installed app, and null lists in the profile become empty ones.
    /// </summary>
    private OaxAppProfileContract ToProfile(OaxAppProfileInfo profile, IReadOnlyDictionary<string, BaseApp> installed)
    {
        return new OaxAppProfileContract(
            _context.IdHashes.ShortenApp(profile.GlobalId),
            OaxRedactor.Sanitize(profile.Name, 200),
            OaxRedactor.Sanitize(profile.Role, 400),
            OaxRedactor.Sanitize(profile.Summary, 2000),
            KeywordsOf(profile.GlobalId, installed),
            (profile.Consumes ?? []).ToList(),
            profile.RowEffect,
            profile.ColumnEffect is null ? null : new OaxColumnEffectContract(
                profile.ColumnEffect.InputColumns,
                profile.ColumnEffect.AddsColumns,
                profile.ColumnEffect.ModifiesExistingValues,
                profile.ColumnEffect.DynamicColumnNames),
            profile.Scope,
            profile.OrderDependent,
            (profile.Operation ?? []).ToList(),
            (profile.Produces ?? []).Select(produced =>
                new OaxAppProducesContract(produced.Kind, OaxRedactor.Sanitize(produced.Name, 500))).ToList(),
            (profile.Extensions ?? []).Select(extension => new OaxAppExtensionContract(
                OaxRedactor.Sanitize(extension.Name, 200),
                OaxRedactor.Sanitize(extension.Title, 300),
                OaxRedactor.Sanitize(extension.Summary, 2000))).ToList(),
            (profile.LocalVocabulary ?? []).Select(word => new OaxLocalVocabularyContract(
                word.Axis,
                word.Field,
                OaxRedactor.Sanitize(word.Value, 200),
                OaxRedactor.Sanitize(word.Meaning, 2000))).ToList());
    }

    /// <summary>The keywords of the installed app in the UI language; none for an app not installed.</summary>
    private static List<string> KeywordsOf(string globalId, IReadOnlyDictionary<string, BaseApp> installed)
    {
        // An app that is only documented has no store entry to take keywords from.
        if (!installed.TryGetValue(globalId, out var app))
            return [];
        // Any failure while localizing keywords gives an empty list, so one app's keywords cannot
        // fail a whole listing or explanation.
        try
        {
            return AppStoreToolProvider.SanitizeKeywords(app.GetLocalizedAppKeywords());
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// The installed apps by globalId. Reading the store rebuilds the app ids, so the documented
    /// apps are registered afterwards: their ids resolve whether or not the app is installed.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, BaseApp>> InstalledAppsAsync(OaxAppDocLibrary library, CancellationToken ct)
    {
        // A null snapshot is treated as an empty store.
        var snapshot = await _context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);
        // Keys ignore case to match the library's lookups; TryAdd keeps the first app for a
        // repeated id.
        var installed = new Dictionary<string, BaseApp>(StringComparer.OrdinalIgnoreCase);
        foreach (var app in snapshot ?? [])
        {
            if (!string.IsNullOrEmpty(app?.GlobalID))
                installed.TryAdd(app.GlobalID, app);
        }

        // ShortenApp is called here only to register each documented id with the id hashes; its
        // result is not used.
        foreach (var profile in library.Profiles)
        {
            if (!string.IsNullOrEmpty(profile?.GlobalId))
                _context.IdHashes.ShortenApp(profile.GlobalId);
        }

        return installed;
    }

    /// <summary>
    /// The library comes from the context on every call rather than being cached in this provider.
    /// </summary>
    private OaxAppDocLibrary RequireLibrary()
    {
        // All three tools go through this check, so a missing library gives the same error and hint
        // from each of them.
        return _context.GetAppDocLibrary()
            ?? throw new OaxUnavailableException(
                "The app documentation is not installed on this instance.",
                "oax_get_app gives an app's parameters and oax_find_apps searches the installed apps. Say that "
                + "there is no curated explanation here rather than inferring from its name what an app does.");
    }
}
