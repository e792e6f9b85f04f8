/*
 * Exposes one paginated tool that lists the resource pool's base folders and entries. ListAsync
 * takes a snapshot from the context and maps every base folder and row into contract records,
 * passing names and folder paths through OaxRedactor.Sanitize. It then cuts one page out of the
 * full entry list. The stamp is hashed over the full sanitized lists rather than over the page, so
 * consecutive pages of an unchanged pool carry the same stamp. ScopeHint adds an explanation only
 * when the snapshot says the user's own folders are withheld, and InsertsAs turns the insert kind
 * into the names the tool description explains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ApplicationLogic.ResourcePools.Entries;
using TelraDor.Contracts;

namespace TelraDor.Providers
{
    /// <summary>
    /// The resource pool - the folders and files the user keeps as input for their
    /// openAnalyzerX projects, listed by name, type and size, never by path.
    /// </summary>
    public sealed class ResourcePoolToolProvider : IOaxSubToolProvider
    {
        /// <summary>
        /// Page size bounds: limit defaults to 200 and may not exceed 500. Both values also reach
        /// the schema text through interpolation.
        /// </summary>
        private const int MaxLimit = 500;
        private const int DefaultLimit = 200;
        /// <summary>
        /// Caps passed to Sanitize: 260 characters for names, 2000 for an entry's folder path.
        /// </summary>
        private const int MaxNameLength = 260;
        private const int MaxFolderPathLength = 2000;

        private readonly IOaxMcpContext _context;

        /// <summary>
        /// A missing context fails at construction rather than on the first listing.
        /// </summary>
        public ResourcePoolToolProvider(IOaxMcpContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public OaxDataClass DataClass => OaxDataClass.ResourcePool;

        /// <summary>
        /// An iterator: each enumeration builds a new definition and parses the schema again.
        /// </summary>
        public IEnumerable<OaxToolDefinition> GetTools()
        {
            yield return new OaxToolDefinition
            {
                Name = "oax_list_resource_pool",
                Title = "List the resource pool",
                Description =
                    "Lists the folders and files of the user's resource pool in openAnalyzerX - the panel where they " +
                    "keep the input files for their projects - by name, type and size, never by path. Use it when the " +
                    "user needs data to work with, test data above all, or asks where a file is. Use it rather than " +
                    "looking at the file system yourself.\n\n" +
                    "'scope' says what the list holds. \"testDataOnly\": only the test data shipped with the " +
                    "program; the user's own folders are listed only once they switch on a release level for " +
                    "them, and 'scopeHint' says so when they have any. \"full\": everything the pool shows.\n\n" +
                    "The list is what the program shows as of its last refresh. If the user misses a file they just " +
                    "stored, ask them to click \"Aktualisieren\" (refresh) in the resource pool and call again - do " +
                    "not look for it elsewhere.\n\n" +
                    "Every entry names the folder it lies in ('folderPath', from the name of its base folder on) - " +
                    "use it to tell the user where to find a file in the pool. 'base' points into 'baseFolders'. A " +
                    "folder can appear twice when the user added it as a base folder of its own as well.\n\n" +
                    "'insertsAs' says what a file can become in the project. textImport, excelImport, dorvitecImport, " +
                    "resourceTable and tableBackup create a step that reads the file on every run, so later changes " +
                    "to the file reach the project; the user inserts it with the pool command " +
                    "\"Verknüpfung ins Projekt einfügen\", with Ctrl+double-click or by dragging it onto a node of the " +
                    "project tree. branchCopy inserts a saved analysis as a copy of its steps - once, with no link to " +
                    "the file afterwards - by Ctrl+double-click. notInsertable is a document kept alongside, such as " +
                    "a PDF, and can never be a data source.\n\n" +
                    "Paginated: repeat with nextOffset while hasMore is true. If 'poolStamp' changes between two " +
                    "pages, the pool was refreshed in between - start again at offset 0.",
                InputSchema = Schema(
                    $$"""
                    {
                      "type": "object",
                      "properties": {
                        "offset": { "type": "integer", "minimum": 0, "description": "Number of entries to skip." },
                        "limit": { "type": "integer", "minimum": 1, "maximum": {{MaxLimit}},
                                   "description": "Maximum number of entries (default {{DefaultLimit}})." }
                      },
                      "additionalProperties": false
                    }
                    """),
                Handler = ListAsync
            };
        }

        private async Task<object> ListAsync(OaxToolArguments args, System.Threading.CancellationToken ct)
        {
            // Offset defaults to 0 and is bounded by 0 and 1000000 as passed here; limit defaults
            // to DefaultLimit and is bounded by 1 and MaxLimit.
            var offset = args.GetInt("offset", 0, 0, 1000000);
            var limit = args.GetInt("limit", DefaultLimit, 1, MaxLimit);

            // One snapshot serves the whole call, so page, total and stamp all describe the same
            // state.
            var pool = await _context.GetResourcePoolAsync(ct).ConfigureAwait(false);

            // The base folder list is sent in full with every page, because each entry's Base is
            // an index into it.
            var baseFolders = pool.BaseFolders.Select(folder => new OaxResourceBaseFolderContract(
                Name: OaxRedactor.Sanitize(folder.Name, MaxNameLength),
                Origin: folder.Shipped ? "shipped" : "user",
                Location: folder.OnNetwork ? "network" : "local",
                ReadOnly: folder.ReadOnly,
                Reachable: folder.Reachable)).ToList();

            // Every row is mapped, not only the page, because the total and the stamp need the
            // full list. Folders get null for type, size and insertsAs; a file with no type gets
            // an empty string instead of null.
            var entries = pool.Rows.Select(row => new OaxResourcePoolEntryContract(
                Kind: row.IsFolder ? "folder" : "file",
                Base: row.BaseIndex,
                FolderPath: OaxRedactor.Sanitize(row.FolderPath, MaxFolderPathLength),
                Name: OaxRedactor.Sanitize(row.Name, MaxNameLength),
                Type: row.IsFolder ? null : (row.Type ?? string.Empty),
                SizeBytes: row.IsFolder ? null : row.SizeBytes,
                InsertsAs: row.IsFolder ? null : InsertsAs(row.InsertKind))).ToList();

            // Example: 450 entries, offset 400, limit 200 gives a page of 50, nextOffset 450 and
            // hasMore false. An offset past the end gives an empty page, with nextOffset equal to
            // the offset.
            var page = entries.Skip(offset).Take(limit).ToList();
            var nextOffset = offset + page.Count;

            // Any scope other than Full is reported as testDataOnly.
            return new OaxResourcePoolContract(
                Scope: pool.Scope == OaxResourcePoolScope.Full ? "full" : "testDataOnly",
                ScopeHint: ScopeHint(pool),
                PoolStamp: Stamp(baseFolders, entries),
                Total: entries.Count,
                Offset: offset,
                Count: page.Count,
                NextOffset: nextOffset,
                HasMore: nextOffset < entries.Count,
                BaseFolders: baseFolders,
                Entries: page);
        }

        /// <summary>
        /// Null when there is nothing to say. Otherwise it names - in the program's own
        /// words - what is being withheld and where to switch it on, because a client
        /// that believes the list is the whole pool will go on to say a file "is not in
        /// the pool" about one that is sitting in the user's own folders.
        /// </summary>
        private static string? ScopeHint(OaxResourcePoolSnapshot pool)
        {
            // All three must hold: only test data is listed, own folders are actually withheld,
            // and a release level is offered that would show them. Failing any one yields null.
            if (pool.Scope != OaxResourcePoolScope.TestDataOnly ||
                !pool.OwnFoldersWithheld ||
                !pool.LevelOffered)
            {
                return null;
            }

            // Every label comes from the snapshot rather than being written here, so the hint uses
            // the program's own menu wording.
            var level =
                $"the release level \"{pool.LevelLabel}\" under \"{pool.LevelsMenuLabel}\" in the " +
                $"\"{pool.ReleaseSwitchLabel}\" menu of openAnalyzerX";

            // Two wordings. If the project is already released, only the level still has to be
            // switched on. Otherwise the release switch comes first, then the level.
            var reachable = pool.ProjectReleased
                ? $"they are listed once the user switches on {level}. It is not part of the release itself and is switched off again whenever another project is opened."
                : $"they are listed only once the user switches on \"{pool.ReleaseSwitchLabel}\" for the open " +
                  $"project and then {level}.";

            return "Only the test data shipped with openAnalyzerX are listed. The user keeps resource folders of " +
                   "their own as well; " + reachable +
                   " Ask for it only if the user's own files matter for what they want.";
        }

        /// <summary>
        /// The name under which the tool description explains what a file becomes when
        /// it is inserted into the project; anything else is "notInsertable".
        /// </summary>
        private static string? InsertsAs(ResourceInsertKind? kind) => kind switch
        {
            ResourceInsertKind.TextImport => "textImport",
            ResourceInsertKind.ExcelImport => "excelImport",
            ResourceInsertKind.DorvitecImport => "dorvitecImport",
            ResourceInsertKind.ResourceTable => "resourceTable",
            ResourceInsertKind.TableBackup => "tableBackup",
            ResourceInsertKind.BranchCopy => "branchCopy",
            _ => "notInsertable"
        };

        /// <summary>
        /// A short hash over the base folders and every entry, so a client paging
        /// through the list can tell that the pool was refreshed in between.
        /// </summary>
        private static string Stamp(List<TelraDor.Contracts.OaxResourceBaseFolderContract> baseFolders,
            List<TelraDor.Contracts.OaxResourcePoolEntryContract> entries)
        {
            // Fields are separated by the ASCII unit separator and records by the record
            // separator, so neighbouring values are kept apart in the hashed text.
            var material = new StringBuilder();

            foreach (var folder in baseFolders)
            {
                // Only the name and reachability of a base folder go into the hash; origin,
                // location and read-only status do not.
                material.Append(folder.Name).Append('\u001F')
                    .Append(folder.Reachable).Append('\u001E');
            }

            foreach (var entry in entries)
            {
                // For folders, the null Type and SizeBytes append nothing, which leaves empty
                // fields between the separators.
                material.Append(entry.Base).Append('\u001F')
                    .Append(entry.FolderPath).Append('\u001F')
                    .Append(entry.Kind).Append('\u001F')
                    .Append(entry.Name).Append('\u001F')
                    .Append(entry.Type).Append('\u001F')
                    .Append(entry.SizeBytes).Append('\u001E');
            }

            // Only the first 4 bytes of the SHA-256 digest are kept, giving 8 lowercase hex
            // characters. That is enough to notice a change between pages, not to identify a pool.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(material.ToString()));
            return Convert.ToHexString(hash, 0, 4).ToLowerInvariant();
        }

        /// <summary>
        /// Clone keeps the root element usable after the document is disposed.
        /// </summary>
        private static JsonElement Schema(string json)
        {
            using var document = JsonDocument.Parse(json);
            return document.RootElement.Clone();
        }
    }
}
