/*
 * Exposes three tools that describe the installed apps: a paged catalogue, a free-text search and
 * the parameter signature of one app. GetTools yields each tool's definition with a JSON schema
 * built from the constants and the category enum, and binds it to GetCatalogueAsync, FindAsync or
 * GetDetailAsync. Each handler checks its arguments through OaxToolArguments and ReadLanguage,
 * takes one store snapshot from the context, and asks the relevant apps for their documentation in
 * the requested language. It then maps that documentation to a contract, passing the free texts
 * through OaxRedactor. App ids go out shortened through the context's IdHashes and are resolved
 * again through ResolveAppOrThrow, so an id a caller received can be passed back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ApplicationLogic.Apps;
using TelraDor.Contracts;

namespace TelraDor.Providers
{
    /// <summary>
    /// Answers the tools <c>oax_get_catalogue</c>, <c>oax_find_apps</c> and <c>oax_get_app</c>:
    /// what the instance offers and what parameters an app has.
    /// </summary>
    /// <remarks>
    /// All three read the same application-wide app store (<see cref="IOaxMcpContext.GetAppStoreSnapshotAsync"/>),
    /// which is what the GUI's app catalogue is filled from. They have to share that source: a tool
    /// that asks <c>ApplicationLogic</c> directly and a GUI action reading the store must not disagree
    /// about how many apps exist.
    ///
    /// The free texts go through <see cref="OaxRedactor"/>. App texts, parameter texts and
    /// keywords come from app assemblies the user may have installed themselves.
    /// </remarks>
    public sealed class AppStoreToolProvider : IOaxSubToolProvider
    {
        /// <summary>
        /// These bounds feed both the schemas the caller sees and the argument readers, so the
        /// advertised limits and the enforced ones come from one place.
        /// </summary>
        private const int MaxCatalogueLimit = 500;
        private const int DefaultCatalogueLimit = 200;
        private const int MaxSearchLimit = 50;
        private const int DefaultSearchLimit = 15;
        private const int MaxQueryLength = 100;
        private const int MaxIdLength = 200;
        /// <summary>
        /// ReadLanguage applies this bound to the language argument of all three tools.
        /// </summary>
        private const int MaxLanguageLength = 16;

        /// <summary>
        /// Computed once for the type. The same array lists the allowed values in the catalogue
        /// schema and validates the category argument, so both follow the enum.
        /// </summary>
        private static readonly string[] CategoryNames = Enum.GetNames<BaseApp.Categories>();

        /// <summary>
        /// The only state the provider holds. Every handler gets its snapshot, id hashing and
        /// curated texts from it.
        /// </summary>
        private readonly IOaxMcpContext _context;

        public AppStoreToolProvider(IOaxMcpContext context)
        {
            // A null context fails at construction rather than on the first tool call.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Reports the data class of everything these tools return: metadata from the app store.
        /// </summary>
        public OaxDataClass DataClass { get { return OaxDataClass.AppStoreMetadata; } }

        /// <summary>
        /// This is an iterator, so each enumeration builds fresh definitions and parses the schemas
        /// again. The schemas are verbatim interpolated strings, which is why JSON braces are
        /// doubled; a malformed schema surfaces as a JsonException from Schema when the definitions
        /// are enumerated.
        /// </summary>
        public IEnumerable<OaxToolDefinition> GetTools()
        {
            // The catalogue definition. Its schema enum is filled from CategoryNames, and its
            // description steers the caller to the search and explanation tools for task-driven
            // questions.
            yield return new OaxToolDefinition
            {
                Name = "oax_get_catalogue",
                Title = "List all openAnalyzerX apps",
                Description =
                    "Lists the apps (Bausteine) installed in the running openAnalyzerX instance with a short "
                    + "description, their category, their role in a processing chain and the inputs they consume. "
                    + "Use this first to get an overview before recommending an app or a chain of apps. Results "
                    + "are paginated: repeat with the returned nextOffset while hasMore is true.\n\n"
                    + "Where to go from here: oax_find_apps searches the same set by free text and is the better "
                    + "start when the user describes a task in their own words - do not page through the whole "
                    + "catalogue for that. For one app, oax_get_app gives its parameters and oax_explain_app the "
                    + "curated explanation of what it does, what it needs and which wrong results are typical for "
                    + "it. Recommend an app from that explanation, not from the short description here.",
                InputSchema = Schema($@"{{
  ""type"": ""object"",
  ""properties"": {{
    ""category"": {{ ""type"": ""string"", ""enum"": [{string.Join(", ", CategoryNames.Select(n => $"\"{n}\""))}],
                  ""description"": ""Restrict the result to one category."" }},
    ""offset"": {{ ""type"": ""integer"", ""minimum"": 0, ""description"": ""Number of entries to skip."" }},
    ""limit"": {{ ""type"": ""integer"", ""minimum"": 1, ""maximum"": {MaxCatalogueLimit},
               ""description"": ""Maximum number of entries (default {DefaultCatalogueLimit})."" }},
    ""includeUnlicensed"": {{ ""type"": ""boolean"", ""description"": ""Include apps without a valid licence (default true)."" }},
    ""language"": {{ ""type"": ""string"", ""description"": ""Language id for the texts, e.g. 'de-DE'. Defaults to the UI language."" }}
  }},
  ""additionalProperties"": false
}}"),
                Handler = GetCatalogueAsync
            };

            // The schema marks query as required and caps it at MaxQueryLength, and FindAsync
            // passes the same requirement and cap to GetString.
            yield return new OaxToolDefinition
            {
                Name = "oax_find_apps",
                Title = "Search apps by free text",
                Description =
                    "Searches the installed apps by free text over name, description, keywords and parameter "
                    + "texts, and returns the matches with a score. Use it when the user describes a task in "
                    + "their own words. The search is deliberately broad - judge the candidates yourself: "
                    + "oax_explain_app tells what an app actually does and where it typically goes wrong, so "
                    + "read it before you recommend one; oax_get_app lists its parameters. If the search comes "
                    + "back empty or with nothing that fits, the user's words are probably not the ones used "
                    + "here: read the list of documented apps in oax_list_app_profiles - what each one is for, "
                    + "with its keywords - and match the user's wording to it yourself. If the user is asking "
                    + "'what is there at all', use oax_get_catalogue.",
                InputSchema = Schema($@"{{
  ""type"": ""object"",
  ""properties"": {{
    ""query"": {{ ""type"": ""string"", ""maxLength"": {MaxQueryLength},
               ""description"": ""Search text; words are matched individually. Not a regular expression."" }},
    ""limit"": {{ ""type"": ""integer"", ""minimum"": 1, ""maximum"": {MaxSearchLimit},
               ""description"": ""Maximum number of hits (default {DefaultSearchLimit})."" }},
    ""language"": {{ ""type"": ""string"", ""description"": ""Language id for the texts, e.g. 'de-DE'."" }}
  }},
  ""required"": [""query""],
  ""additionalProperties"": false
}}"),
                Handler = FindAsync
            };

            // The schema requires neither globalId nor name. GetDetailAsync demands at least one
            // at run time and prefers globalId when both are given.
            yield return new OaxToolDefinition
            {
                Name = "oax_get_app",
                Title = "The parameters of one app (its signature)",
                Description =
                    "Returns the SIGNATURE of one app: its role, its input contract and every parameter with "
                    + "type, whether it is optional, and the selectable values of value lists. It does NOT say "
                    + "what the app does to the data, which results it produces or where it typically goes "
                    + "wrong - that is the curated explanation in oax_explain_app, and 'next' in the answer "
                    + "says when there is one. Read it before you recommend an app; use this one to tell the "
                    + "user how to fill the parameters. Identify the app by globalId (preferred) or by name.\n\n"
                    + "An optional parameter can carry 'optionalValue': that is what the app works with while "
                    + "the field is left empty, so empty is NOT off. Say what it does - \"leave it empty and it "
                    + "groups in 30 day steps\" - and never report such a parameter as having no effect. Measured "
                    + "over the installed apps, half of all optional parameters carry one. At a project node the "
                    + "same value shows up as 'value' with 'valueSource': 'optionalValue' beside "
                    + "'isAssigned': false. There is no default value here on purpose: how a parameter is "
                    + "pre-filled when the app is inserted can be overridden by the app's assignment history, so "
                    + "it is not something to tell a user.\n\n"
                    + "Two version fields, and only one of them is a requirement: 'version' is the app's own "
                    + "version, 'minRequiredOaxVersion' is the lowest openAnalyzerX version it runs on (null "
                    + "means any). Compare the latter against 'version' from oax_get_instance_info, which is "
                    + "this running instance - never read that one as a requirement.",
                InputSchema = Schema($@"{{
  ""type"": ""object"",
  ""properties"": {{
    ""globalId"": {{ ""type"": ""string"", ""maxLength"": {MaxIdLength},
                  ""description"": ""Global id of the app as returned by the catalogue."" }},
    ""name"": {{ ""type"": ""string"", ""maxLength"": {MaxIdLength},
              ""description"": ""Display name of the app; used when no globalId is known."" }},
    ""language"": {{ ""type"": ""string"", ""maxLength"": {MaxLanguageLength},
                  ""description"": ""Language id for the texts, e.g. 'de-DE'."" }}
  }},
  ""additionalProperties"": false
}}"),
                Handler = GetDetailAsync
            };
        }

        /// <summary>
        /// Lists one page of the filtered, ordered store. Example: 450 matching apps with offset
        /// 200 and limit 200 give entries 200 to 399, NextOffset 400 and HasMore true. The
        /// follow-up call with offset 400 gives 50 entries, NextOffset 450 and HasMore false.
        /// </summary>
        private async Task<object> GetCatalogueAsync(OaxToolArguments args, CancellationToken ct)
        {
            // Null when no category was given, which turns the category filter below off;
            // otherwise one of CategoryNames.
            string? category = args.GetEnumValue("category", CategoryNames);
            // GetInt takes a default and a range: offset defaults to 0 within 0 to 100000, and
            // limit defaults to DefaultCatalogueLimit within 1 to MaxCatalogueLimit. An offset
            // past the end yields an empty page.
            int offset = args.GetInt("offset", 0, 0, 100000);
            int limit = args.GetInt("limit", DefaultCatalogueLimit, 1, MaxCatalogueLimit);
            // Licensing is read from IsNotLicensedToolTip, the same flag whose negation fills
            // Licensed in each entry.
            bool includeUnlicensed = args.GetBool("includeUnlicensed", true);
            // Null when absent. GetDocumentation then receives null, and the answer reports the
            // loaded UI language instead.
            string? language = ReadLanguage(args);

            // ConfigureAwait(false) resumes without the caller's synchronisation context; nothing
            // after this line depends on it.
            IReadOnlyList<BaseApp> snapshot = await _context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);

            // One snapshot per call, filtered and ordered, so that offsets stay meaningful across pages.
            List<BaseApp> ordered = snapshot
                .Where(app => app != null)
                .Where(app => category == null || string.Equals(app.Category.ToString(), category, StringComparison.OrdinalIgnoreCase))
                .Where(app => includeUnlicensed || !app.IsNotLicensedToolTip)
                .OrderBy(app => app.Category.ToString(), StringComparer.OrdinalIgnoreCase)
                .ThenBy(app => SafeDisplayName(app), StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // Documentation is fetched only for the apps on the requested page, not for the whole
            // ordered list.
            var entries = new List<OaxCatalogueEntryContract>();
            foreach (BaseApp app in ordered.Skip(offset).Take(limit))
            {
                // Checked before each app, so a cancelled call stops between documentation lookups
                // rather than finishing the page.
                ct.ThrowIfCancellationRequested();
                AppDocumentationDto documentation = app.GetDocumentation(language);
                entries.Add(new OaxCatalogueEntryContract(
                    GlobalId: _context.IdHashes.ShortenApp(documentation.GlobalId),
                    Name: OaxRedactor.Sanitize(documentation.Name, 200),
                    Category: documentation.Category,
                    Role: documentation.Role,
                    Version: documentation.Version,
                    ShortDescription: OaxRedactor.Shorten(documentation.Description, 400),
                    Keywords: SanitizeKeywords(documentation.Keywords),
                    Licensed: !app.IsNotLicensedToolTip,
                    Io: OaxIoProfileBuilder.Build(documentation)));
            }

            // Counts what was actually returned. A short last page, or an empty page past the end,
            // therefore leaves NextOffset equal to offset plus returned entries and HasMore false.
            int nextOffset = offset + entries.Count;
            // Total counts the filtered list, not the whole store. Language falls back to the
            // loaded UI language, and becomes null when LanguageHandler is null.
            return new OaxCatalogueContract(
                Total: ordered.Count,
                Offset: offset,
                Count: entries.Count,
                NextOffset: nextOffset,
                HasMore: nextOffset < ordered.Count,
                Language: language ?? ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
                Apps: entries);
        }

        /// <summary>
        /// Ranks every non-null app in the snapshot by Score against the query tokens. Unlike the
        /// catalogue, it applies no category or licence filter and has no offset.
        /// </summary>
        private async Task<object> FindAsync(OaxToolArguments args, CancellationToken ct)
        {
            // Passes required: true and the MaxQueryLength cap to the reader, so a missing query
            // is rejected before any tokenizing.
            string query = args.GetString("query", MaxQueryLength, required: true);
            int limit = args.GetInt("limit", DefaultSearchLimit, 1, MaxSearchLimit);
            string? language = ReadLanguage(args);

            // Blank tokens from repeated spaces are dropped, and a single one-letter token would match
            // almost everything and swamp the ranking - a two-letter minimum.
            string[] tokens = query
                .Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(token => token.ToLowerInvariant())
                .Where(token => token.Length > 1)
                .Distinct()
                .Take(10)
                .ToArray();

            // Example: "Sum, by  month a" splits into sum, by, month and a. The token a is dropped
            // for its length, leaving three tokens. "a b" leaves none and ends here. Distinct and
            // Take(10) keep at most ten different words.
            if (tokens.Length == 0)
            {
                throw new OaxArgumentException("The search text must contain at least one word of two or more characters.");
            }

            // A fresh snapshot per call, so hits can change between calls when the store changes.
            IReadOnlyList<BaseApp> snapshot = await _context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);

            var hits = new List<OaxSearchHitContract>();
            // Every app is scored, so the work grows with the number of apps times the number of
            // tokens.
            foreach (BaseApp app in snapshot)
            {
                ct.ThrowIfCancellationRequested();
                if (app == null)
                {
                    continue;
                }

                // Documentation in the requested language, so names, descriptions and keywords,
                // and thus scores, depend on that language.
                AppDocumentationDto doc = app.GetDocumentation(language);
                (int score, List<string> matchedFields) = Score(doc, tokens);
                // Apps without any match are not hits. Once any token matches any field, the score
                // is at least 1.
                if (score <= 0)
                {
                    continue;
                }

                hits.Add(new OaxSearchHitContract(
                    GlobalId: _context.IdHashes.ShortenApp(doc.GlobalId),
                    Name: OaxRedactor.Sanitize(doc.Name, 200),
                    Category: doc.Category,
                    Role: doc.Role,
                    Version: doc.Version,
                    ShortDescription: OaxRedactor.Shorten(doc.Description, 400),
                    Score: score,
                    MatchedIn: matchedFields));
            }

            // Equal scores fall back to name order in the current culture, so ties come out in a
            // fixed order for the same data.
            var ranked = hits.OrderByDescending(hit => hit.Score).ThenBy(hit => hit.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            // Total and HasMore describe all hits, so a caller can see that more than limit
            // matched; only a narrower query or a higher limit reaches the rest.
            var returned = ranked.Take(limit).ToList();
            return new OaxSearchResultContract(
                Total: ranked.Count,
                Count: returned.Count,
                HasMore: ranked.Count > returned.Count,
                Language: language ?? ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
                ReadBeforeRecommending: SearchReadBeforeRecommending,
                Hits: returned);
        }

        /// <summary>
        /// Carried in the <c>oax_find_apps</c> answer. A search hit is matched text, not knowledge:
        /// the curated text of an app is not its description, so recommending from the hits alone
        /// reads fluent and is wrong in a way the reader cannot see.
        /// </summary>
        private const string SearchReadBeforeRecommending =
            "These hits are text matches, NOT explanations: a short description says neither how to set an "
            + "app up nor where it typically goes wrong. Before you recommend an app or say how to set it "
            + "up, read it with oax_explain_app - also when you have seen it in an earlier search. Only where "
            + "an app has no curated explanation is oax_get_app all there is.";

        /// <summary>
        /// Resolves one app by globalId or by name. It returns the app's visible parameters, the
        /// state of its curated explanation, and how the match was made together with how many apps
        /// matched.
        /// </summary>
        private async Task<object> GetDetailAsync(OaxToolArguments args, CancellationToken ct)
        {
            string? globalId = args.GetString("globalId", MaxIdLength);
            string? name = args.GetString("name", MaxIdLength);
            string? language = ReadLanguage(args);

            // Whitespace-only values count as absent for both arguments.
            if (string.IsNullOrWhiteSpace(globalId) && string.IsNullOrWhiteSpace(name))
            {
                throw new OaxArgumentException("Either 'globalId' or 'name' must be provided.");
            }

            IReadOnlyList<BaseApp> snapshot = await _context.GetAppStoreSnapshotAsync(ct).ConfigureAwait(false);

            List<BaseApp> matches;
            string lookup;
            // globalId wins when both are given, and name is then ignored entirely.
            if (!string.IsNullOrWhiteSpace(globalId))
            {
                // Hashed ids are resolved before the lookup.
                string resolvedId = _context.IdHashes.ResolveAppOrThrow(globalId);
                lookup = "globalId";
                matches = snapshot
                    .Where(app => app != null && string.Equals(app.GlobalID, resolvedId, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                // An id that resolves but matches no installed app fails here; the name is not
                // tried as a fallback.
                if (matches.Count == 0)
                {
                    throw new OaxArgumentException("No app with this globalId is installed.");
                }
            }
            else
            {
                lookup = "name";
                // Reached only when globalId is blank, so the check above guarantees that name is
                // not blank here.
                matches = snapshot.Where(app => app != null && NameMatches(app, name!)).ToList();
                if (matches.Count == 0)
                {
                    throw new OaxArgumentException("No app with this name is installed. Use oax_find_apps to search.");
                }

                if (matches.Count > 1)
                {
                    // Ambiguous: the newest version is the most useful default; matchCount reports the
                    // ambiguity so the caller can ask again with a globalId.
                    matches = matches.OrderByDescending(app => app.AppVersion).ToList();
                }
            }

            // In the globalId branch, several matches keep snapshot order and the first wins. In
            // both branches matches.Count is still reported as matchCount.
            BaseApp chosen = matches[0];
            AppDocumentationDto documentation = chosen.GetDocumentation(language);

            // The curated explanation of the exact app build, if there is one. Resolved from the same
            // instance documentation the explain tool reads, so the two tools cannot disagree about it.
            OaxAppDocumentation? curated = _context.TryGetCuratedDocumentation(documentation.GlobalId, documentation.Version);
            // Example: a curated text for 1.2 with 1.3 installed gives "curatedForVersion:1.2", a
            // matching version gives "curated", and no text gives "none". The hint follows the
            // same three cases and is null when there is no curated text.
            string explanationState = curated == null
                ? "none"
                : curated.VersionMatches ? "curated" : ("curatedForVersion:" + curated.Version);
            string? explanationHint = curated == null ? null
                : curated.VersionMatches
                    ? "A curated explanation of this app exists. Read it with oax_explain_app before you recommend "
                      + "the app or say what it does - this answer holds only its parameters."
                    : $"A curated explanation of this app exists, written for version {curated.Version} "
                      + $"(installed: {documentation.Version}). Read it with oax_explain_app before you "
                      + "recommend the app or say what it does - this answer holds only its parameters, and "
                      + "where the two disagree on a parameter, this answer is the installed state.";

            // Hidden parameters stay out: an MCP caller has no use for one it can neither see nor set.
            List<OaxParameterContract> parameters = (documentation.Parameters ?? new List<AppParameterDto>())
                .Where(parameter => !parameter.IsHidden)
                .Select(ToContract)
                .ToList();

            // The arguments are positional, so their order must follow the OaxAppDetailContract
            // constructor. The minimum required version is null when blank, and otherwise trimmed
            // and sanitized.
            return new OaxAppDetailContract(
                _context.IdHashes.ShortenApp(documentation.GlobalId),
                OaxRedactor.Sanitize(documentation.Name, 200),
                documentation.Category,
                documentation.Role,
                documentation.Version,
                string.IsNullOrWhiteSpace(chosen.MinRequiredApplicationVersion)
                    ? null
                    : OaxRedactor.Sanitize(chosen.MinRequiredApplicationVersion.Trim(), MaxSearchLimit),
                OaxRedactor.Sanitize(documentation.Description, 4000),
                SanitizeKeywords(documentation.Keywords),
                chosen.OS_Compatibilty?.DisplayString,
                !chosen.IsNotLicensedToolTip,
                language ?? ApplicationLogic.Application.LanguageHandler?.LoadedLanguage,
                curated == null ? null : OaxRedactor.Sanitize(curated.Text, 4000),
                explanationState,
                explanationHint,
                lookup,
                matches.Count,
                OaxIoProfileBuilder.Build(documentation),
                parameters);
        }

        /// <summary>
        /// Copies one parameter into its contract and sanitizes every free text. IsArray is derived
        /// as MaxAssignments &gt; 1, so 1 gives false and 3 gives true. A null value list, column
        /// mapping or file reference stays null. It is called only on visible parameters, so
        /// IsHidden arrives false.
        /// </summary>
        private static OaxParameterContract ToContract(AppParameterDto parameter)
        {
            return new OaxParameterContract(
                Name: parameter.Name,
                DisplayText: OaxRedactor.Sanitize(parameter.DisplayText, 200),
                Description: OaxRedactor.Sanitize(parameter.Description, 4000),
                SubDescription: OaxRedactor.Sanitize(parameter.SubDescription, 4000),
                Type: parameter.Type,
                IsOptional: parameter.IsOptional,
                IsHidden: parameter.IsHidden,
                IsArray: parameter.MaxAssignments > 1,
                MaxAssignments: parameter.MaxAssignments,
                CanBeReferenced: parameter.CanBeReferenced,
                MustBeReferenced: parameter.MustBeReferenced,
                ValueListIsDynamic: parameter.ValueListIsDynamic,
                ValueListIsBinding: parameter.ValueListIsBinding,
                ValueListItems: parameter.ValueListItems?
                    .Select(item => new OaxValueListItemContract(
                        OaxRedactor.Sanitize(item.Value, 200)!,
                        OaxRedactor.Sanitize(item.DisplayValue, 200)))
                    .ToList(),
                ColumnMapping: parameter.ColumnMapping == null ? null : new OaxColumnMappingContract(
                    AllowedColumnType: parameter.ColumnMapping.AllowedColumnType,
                    MinColumns: parameter.ColumnMapping.MinColumns,
                    MaxColumns: parameter.ColumnMapping.MaxColumns,
                    CanFilter: parameter.ColumnMapping.CanFilter,
                    CanAggregate: parameter.ColumnMapping.CanAggregate,
                    CanSort: parameter.ColumnMapping.CanSort,
                    IsImportMapping: parameter.ColumnMapping.IsImportMapping),
                FileReference: parameter.FileReference == null ? null : new OaxFileReferenceContract(
                    FilePatterns: parameter.FileReference.FilePatterns,
                    FolderOnly: parameter.FileReference.FolderOnly,
                    FileHasToExist: parameter.FileReference.FileHasToExist),
                OptionalValue: OaxRedactor.Sanitize(parameter.OptionalValue?.Value, 200),
                OptionalDisplayValue: OaxRedactor.Sanitize(parameter.OptionalValue?.DisplayValue, 200));
        }

        /// <summary>
        /// Scores one app against the query. The weights only decide the order inside a result list;
        /// <c>matchedFields</c> carries the reason, so the ranking does not have to be trusted blindly.
        /// </summary>
        private static (int Score, List<string> MatchedFields) Score(AppDocumentationDto documentation, string[] tokens)
        {
            // All four texts are lowercased with the invariant culture, matching how FindAsync
            // lowercases the tokens. A null field becomes empty and matches no token.
            string name = documentation.Name?.ToLowerInvariant() ?? string.Empty;
            string description = documentation.Description?.ToLowerInvariant() ?? string.Empty;
            // Keywords and parameter texts are joined with spaces. A token never contains a space,
            // so it cannot match across two keywords.
            string keywords = documentation.Keywords == null
                ? string.Empty
                : string.Join(' ', documentation.Keywords).ToLowerInvariant();
            // Hidden parameters are left out here, as in GetDetailAsync, so a hit never rests on
            // text the caller cannot see.
            string parameters = documentation.Parameters == null
                ? string.Empty
                : string.Join(' ', documentation.Parameters.Where(p => !p.IsHidden).Select(p => $"{p.DisplayText} {p.Description} {p.SubDescription}")).ToLowerInvariant();

            int score = 0;
            // A set, so a field matched by several tokens is listed once.
            HashSet<string> fields = new HashSet<string>(StringComparer.Ordinal);
            // Each token adds at most once per field, however often it occurs, and substring
            // matching lets group hit grouping. Example: name "Date Grouping", description "groups
            // rows by date", tokens date and group. Date scores 8 + 3 and group scores 8 + 3, for
            // a total of 22 in name and description.
            foreach (string token in tokens)
            {
                if (name.Contains(token, StringComparison.Ordinal))
                {
                    // Scores 12 only when the token equals the whole lowercased name, so an
                    // exactly typed one-word name ranks above names that merely contain it.
                    score += name.Equals(token, StringComparison.Ordinal) ? 12 : 8;
                    fields.Add("name");
                }

                if (keywords.Contains(token, StringComparison.Ordinal))
                {
                    score += 5;
                    fields.Add("keywords");
                }

                if (description.Contains(token, StringComparison.Ordinal))
                {
                    score += 3;
                    fields.Add("description");
                }

                if (parameters.Contains(token, StringComparison.Ordinal))
                {
                    score += 1;
                    fields.Add("parameters");
                }
            }

            // Sorted ordinally, so matchedFields has a fixed order regardless of which token
            // matched first.
            return (score, fields.OrderBy(entry => entry, StringComparer.Ordinal).ToList());
        }

        /// <summary>
        /// Compares the given name to the display name, then the trimmed TemplateName, then the
        /// trimmed Name, ignoring case in the current culture. The first equal one returns true.
        /// </summary>
        private static bool NameMatches(BaseApp app, string name)
        {
            if (string.Equals(SafeDisplayName(app), name, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            // TemplateName is the name the app is inserted under.
            if (!string.IsNullOrWhiteSpace(app.TemplateName)
                && string.Equals(app.TemplateName.Trim(), name, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return !string.IsNullOrWhiteSpace(app.Name)
                && string.Equals(app.Name.Trim(), name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Gives a display name for sorting and matching without letting an exception escape. It
        /// uses the localized name, else Name, else empty; if localization throws, it uses Name or
        /// empty instead. One app whose localization throws therefore cannot fail a whole catalogue
        /// sort or name lookup.
        /// </summary>
        private static string SafeDisplayName(BaseApp app)
        {
            try
            {
                return app.GetLocalizedAppDisplayName(false) ?? app.Name ?? string.Empty;
            }
            catch
            {
                return app.Name ?? string.Empty;
            }
        }

        /// <remarks>Public steering information, not a secret - <c>internal</c> so sandbox tests can reach it.</remarks>
        internal static List<string> SanitizeKeywords(List<string>? keywords)
        {
            // Null gives an empty list, so the contracts built here carry a list rather than null.
            if (keywords == null)
            {
                return new List<string>();
            }

            // Blank keywords are dropped before the cap. Up to 30 non-blank keywords remain, each
            // passed to the redactor with a length bound of 60.
            return keywords
                .Where(keyword => !string.IsNullOrWhiteSpace(keyword))
                .Select(keyword => OaxRedactor.Sanitize(keyword, 60)!)
                .Take(30)
                .ToList();
        }

        /// <summary>
        /// Shared by all three handlers. Returns null for absent or blank input; otherwise returns
        /// the text from GetString after checking that it holds only ASCII letters, digits, hyphens
        /// and underscores. Example: de-DE and pt_BR pass, while "de DE" or "de.DE" throw
        /// OaxArgumentException.
        /// </summary>
        internal static string? ReadLanguage(OaxToolArguments args)
        {
            string? language = args.GetString("language", MaxLanguageLength);
            if (string.IsNullOrWhiteSpace(language))
            {
                return null;
            }

            foreach (char c in language)
            {
                if (!char.IsAsciiLetterOrDigit(c) && c != '-' && c != '_')
                {
                    throw new OaxArgumentException("Argument 'language' must be a language id such as 'de-DE'.");
                }
            }

            return language;
        }

        /// <summary>
        /// Parses schema text into a JsonElement that outlives its document. RootElement is valid
        /// only while the JsonDocument is undisposed, so Clone copies it before the using
        /// declaration disposes the document.
        /// </summary>
        private static JsonElement Schema(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            return document.RootElement.Clone();
        }
    }
}
