using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelraDor.Providers;
using ApplicationLogic;

namespace TelraDor;

/// <summary>
/// A short, deterministic identifier: a prefix plus a hex-SHA256 prefix.
///
/// The prefixes are what stops a node id from being mistaken for an app id: they name the
/// <i>namespace</i>, not the kind, so the two lists must be able to grow without one of them
/// stepping on the other.
///
/// <para>
/// <b>The full hash is the identity; the short form is a display concern that grows until it is
/// unique.</b> An id is exactly what the instance serialised, so a change in how it was derived is
/// visible as a change of the id rather than silently mapping one node to another.
/// </para>
/// </summary>
internal sealed class OaxIdHashIndex
{
    /// <summary>Length of a hex SHA-256 digest.</summary>
    private const int FullHashLength = 64;

    /// <summary>
    /// Only grows: ids are never removed, so a collision at a shorter length persists, and Rebuild,
    /// which restarts from the minimum, never settles below the previous value.
    /// </summary>
    private readonly char _prefix;
    private readonly int _minLength;
    private int _length;

    /// <summary>full id → its 64-char hash.</summary>
    private readonly Dictionary<string, string> _hashByFull = new(StringComparer.Ordinal);

    /// <summary>Lower-case full id → the id exactly as first supplied, for handing back to the instance.</summary>
    private readonly Dictionary<string, string> _originalByFull = new(StringComparer.Ordinal);

    /// <summary>prefix + short hash → full lower-case id.</summary>
    private Dictionary<string, string> _fullByShort = new(StringComparer.Ordinal);

    /// <summary>
    /// A mutable copy, for a scope that will add to it without disturbing the frozen original
    /// (<see cref="OaxIdScope"/>). Rebuilds on its own copies, so the two never share an object.
    /// </summary>
    internal OaxIdHashIndex(OaxIdHashIndex other)
    {
        _prefix = other._prefix;
        _minLength = other._minLength;
        _length = other._length;
        // The dictionaries are copied, so a scope adding ids never writes into the original.
        _hashByFull = new Dictionary<string, string>(other._hashByFull, StringComparer.Ordinal);
        _originalByFull = new Dictionary<string, string>(other._originalByFull, StringComparer.Ordinal);
        _fullByShort = new Dictionary<string, string>(other._fullByShort, StringComparer.Ordinal);
    }

    public OaxIdHashIndex(char prefix, int minPrefixLength = 8)
    {
        _prefix = prefix;
        // Kept within one hash: 0 becomes 1, 100 becomes 64.
        _minLength = Math.Clamp(minPrefixLength, 1, FullHashLength);
        _length = _minLength;
    }

    /// <summary>
    /// The lengths tried in order: the configured minimum, then successively longer prefixes in
    /// steps of four, and finally the full 64-character hash — which cannot collide, since two
    /// distinct identifiers have distinct SHA-256 digests.
    /// </summary>
    private IEnumerable<int> Lengths()
    {
        // With a minimum of 8 this tries 8, 12, …, 60 and then 64; with 62 it tries 62 and then
        // 64.
        for (int length = _minLength; length < FullHashLength; length += 4)
            yield return length;
        yield return FullHashLength;
    }

    /// <summary>Number of identifiers currently known to this index.</summary>
    public int Count => _hashByFull.Count;

    /// <summary>The short form's current length. Diagnostic only.</summary>
    public int PrefixLength => _length;

    /// <summary>Records one identifier. Recomputes the prefix length if that would make the short form ambiguous.</summary>
    public void Add(string fullId)
    {
        // Record returns false for empty or already known ids, so repeats cost no rebuild.
        if (Record(fullId))
            Rebuild();
    }

    /// <summary>Records several at once — one recomputation rather than one per identifier.</summary>
    public void AddRange(IEnumerable<string> fullIds)
    {
        // A null sequence is ignored; empty elements are skipped by Record.
        if (fullIds is null)
            return;

        bool changed = false;
        foreach (string fullId in fullIds)
            changed |= Record(fullId);

        if (changed)
            Rebuild();
    }

    /// <summary>
    /// Idempotent: an identifier already known neither changes the count nor triggers a rebuild,
    /// which is what makes the catalogue's rewrite of the index safe. Everything else stays
    /// ordinal by necessity — hashing and prefix lookup are defined on the exact characters.
    /// </summary>
    private bool Record(string fullId)
    {
        if (string.IsNullOrEmpty(fullId))
            return false;

        // Case-folded: "ABC" and "abc" are one identity, hashed from the lower-case form, and the
        // first spelling supplied is the one Resolve hands back.
        string key = fullId.ToLowerInvariant();
        if (_hashByFull.ContainsKey(key))
            return false;

        _hashByFull[key] = Hash(key);
        _originalByFull[key] = fullId;
        return true;
    }

    /// <summary>Whether this identifier has already been recorded. Used to decide whether a scope must first make its own copy.</summary>
    public bool Contains(string fullId)
        => !string.IsNullOrEmpty(fullId) && _hashByFull.ContainsKey(fullId.ToLowerInvariant());

    /// <summary>The short, prefixed form of one identifier. Registers it if it was not known yet.</summary>
    public string Shorten(string fullId)
    {
        // Empty input gets no short id and is not recorded.
        if (string.IsNullOrEmpty(fullId))
            return null;

        string key = fullId.ToLowerInvariant();
        if (!_hashByFull.TryGetValue(key, out string hash))
        {
            // Adding can lengthen the short form for every id. A short id handed out earlier at
            // the shorter length still resolves through the prefix scan in Resolve, unless it now
            // matches two hashes.
            Add(fullId);
            hash = _hashByFull[key];
        }

        // Cut at the current length, which may have just grown.
        return _prefix + hash[.._length];
    }

    /// <summary>
    /// Accepts either a full original id or a namespace's own short id (or a longer prefix of the
    /// hash) and returns the instance's original id so lookups against the host still match what
    /// they were sent.
    /// </summary>
    /// <remarks>
    /// The namespace check comes first, for a reason that only matters once two namespaces
    /// exist: an id carrying the <i>other</i> namespace's prefix is reported as such, rather
    /// than being measured against this namespace's keys and coming back as a generic failure.
    /// Telling a client it used the wrong kind of id is exactly what the scheme buys; a
    /// blanket "not found" would throw that away.
    /// </remarks>
    public OaxIdResolution Resolve(string incoming)
    {
        if (string.IsNullOrWhiteSpace(incoming))
            return OaxIdResolution.Fail(OaxIdFailure.Unknown);

        // Surrounding whitespace is ignored; the text is non-empty here, so key[0] below is safe.
        string key = incoming.Trim();

        // A full original id is checked first — discriminating on the prefix alone would turn a
        // legitimate full app id into a "wrong kind of id" refusal.
        if (_originalByFull.TryGetValue(key.ToLowerInvariant(), out string original))
            return OaxIdResolution.Ok(original);

        if (key[0] != _prefix)
            return IsShortForm(key)
                // Carries the other namespace's prefix — far more likely a mis-sent id than junk,
                // and the one failure the caller can act on without re-reading anything.
                ? OaxIdResolution.Fail(OaxIdFailure.WrongNamespace)
                : OaxIdResolution.Fail(OaxIdFailure.Unknown);

        // Exact short form at the current length.
        if (_fullByShort.TryGetValue(key, out string resolved))
            return OaxIdResolution.Ok(_originalByFull[resolved]);

        // A longer prefix, or one handed out before the length grew, is matched by scanning the
        // hashes.
        string hashPart = key[1..];
        if (hashPart.Length == 0 || !IsHex(hashPart))
            return OaxIdResolution.Fail(OaxIdFailure.Unknown);

        // Stored hashes are lower case, so upper-case hex input still matches.
        string needle = hashPart.ToLowerInvariant();
        string match = null;
        // Linear over all ids; stops at the second match.
        foreach (var candidate in _hashByFull)
        {
            if (!candidate.Value.StartsWith(needle, StringComparison.Ordinal))
                continue;
            if (match != null)
                return OaxIdResolution.Fail(OaxIdFailure.NotUnique);  // ambiguous short prefix
            match = candidate.Key;
        }

        return match != null
            ? OaxIdResolution.Ok(_originalByFull[match])
            : OaxIdResolution.Fail(OaxIdFailure.Unknown);
    }

    /// <summary>
    /// Recomputes the prefix length. Called whenever an id is added: the keys of
    /// <see cref="_fullByShort"/> are unique at the current length, or the length is increased.
    /// No partial state where two ids can briefly share one short form.
    /// </summary>
    private void Rebuild()
    {
        // Each attempt fills a fresh dictionary, so _fullByShort is replaced only once a length
        // has proved unique.
        foreach (int length in Lengths())
        {
            var candidate = new Dictionary<string, string>(_hashByFull.Count, StringComparer.Ordinal);
            bool unique = true;

            foreach (var entry in _hashByFull)
            {
                // Every stored hash is 64 characters, so Math.Min never cuts further than length.
                string key = _prefix + entry.Value[..Math.Min(length, entry.Value.Length)];
                // A failed add means two ids share this short form, so the next length is tried.
                if (!candidate.TryAdd(key, entry.Key))
                { unique = false; break; }
            }

            if (!unique)
                continue;

            _length = length;
            _fullByShort = candidate;
            return;
        }

        // Unreachable in practice: the full 64-character hash is unique by construction,
        // so the last length attempted always wins.
        throw new InvalidOperationException(
            "Two identifiers produced the same SHA-256 hash; the short id namespace cannot be built.");
    }

    /// <summary>
    /// Lower-case hex, the same case as the needle Resolve searches with.
    /// </summary>
    private static string Hash(string value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();

    /// <summary>
    /// Any letter followed by at least one hex digit: a node index seeing "a9c2f81ab" reports
    /// WrongNamespace, while "xyz" reports Unknown.
    /// </summary>
    private static bool IsShortForm(string value)
        => value.Length >= 2 && char.IsLetter(value[0]) && IsHex(value[1..]);

    /// <summary>
    /// True for an empty string; callers check the length first.
    /// </summary>
    private static bool IsHex(string value)
    {
        foreach (char c in value)
            if (!char.IsAsciiHexDigit(c))
                return false;
        return true;
    }
}

/// <summary>
/// What a resolve attempt learned about an incoming identifier.
/// </summary>
public readonly record struct OaxIdResolution(string FullId, OaxIdFailure Failure)
{
    /// <summary>True iff <see cref="FullId"/> carries a usable original id.</summary>
    public bool Resolved => Failure == OaxIdFailure.None && FullId != null;

    internal static OaxIdResolution Ok(string fullId) => new(fullId, OaxIdFailure.None);

    internal static OaxIdResolution Fail(OaxIdFailure failure) => new(null, failure);
}

/// <summary>
/// The two identifier namespaces the hash protocol defines.
///
/// <para>
/// Two namespaces, never merged: an app id describes a <i>version of a package in a
/// store</i>, a node id a <i>position in a project tree</i>. They differ in what they invalidate and
/// when, which is why they cannot share a register.
/// </para>
/// </summary>
public sealed class OaxIdHashHandler
{
    /// <summary>Prefix of every short node id, e.g. <c>n7f29c1ab</c>.</summary>
    internal const char NodePrefix = 'n';

    /// <summary>Prefix of every short app id, e.g. <c>a9c2f81ab</c>.</summary>
    internal const char AppPrefix = 'a';

    /// <summary>Width of the children checksum, in hex digits.</summary>
    private const int GroupChecksumLength = 4;

    private readonly int _minPrefixLength;

    /// <summary>The app-store namespace; <see langword="null"/> until the first store read.</summary>
    private OaxIdHashIndex _apps;

    /// <summary>The project-tree namespace; <see langword="null"/> until the first tree read.</summary>
    private OaxNodeRegister _nodes;

    /// <summary>
    /// Guards _apps only; the node register is published through Volatile instead.
    /// </summary>
    private readonly object _gate = new();

    public OaxIdHashHandler(int minPrefixLength = 8)
    {
        _minPrefixLength = minPrefixLength;
    }

    /// <summary>True once an app namespace has been built.</summary>
    public bool HasAppRegister
    {
        get { lock (_gate) return _apps is not null; }
    }

    public int AppCount
    {
        get { lock (_gate) return _apps?.Count ?? 0; }
    }

    /// <summary>(Re)builds the app namespace from the given globalIds. Called when the store changes.</summary>
    public void SetApps(IEnumerable<string> globalIds)
    {
        // Built outside the lock so readers are not held up by hashing; the finished index is
        // swapped in whole.
        var index = new OaxIdHashIndex(AppPrefix, _minPrefixLength);
        index.AddRange(globalIds);

        lock (_gate)
            _apps = index;
    }

    /// <summary>Drops the app namespace.</summary>
    public void InvalidateApps()
    {
        lock (_gate)
            _apps = null;
    }

    /// <summary>Short, instance-prefixed id for one globalId — a projection of it, never its identity.</summary>
    public TelraDor.Contracts.OaxAppId ShortenApp(string globalId)
    {
        // Locked because Shorten may record an unknown globalId and rebuild. Without an app
        // namespace the id wraps null.
        lock (_gate)
            return new TelraDor.Contracts.OaxAppId(_apps?.Shorten(globalId));
    }

    /// <summary>
    /// Resolves an incoming app id — either the full id or its short form — back to
    /// the original globalId so it can be echoed safely.
    /// </summary>
    public OaxIdResolution ResolveApp(string incoming)
    {
        // Before the first store read every app id is Unknown.
        lock (_gate)
            return _apps is null ? OaxIdResolution.Fail(OaxIdFailure.Unknown) : _apps.Resolve(incoming);
    }

    /// <summary>
    /// Resolves an incoming app id and throws the refusal returned to the client otherwise. The
    /// refusal messages are part of the tool contract — a client tells "too short" from "unknown"
    /// by which one it reads. A node id sent where an app id was expected clearly means the
    /// client is holding a node, and says so.
    /// </summary>
    public string ResolveAppOrThrow(string incoming)
    {
        var resolution = ResolveApp(incoming);
        if (resolution.Resolved)
            return resolution.FullId;

        throw new OaxArgumentException(DescribeAppFailure(resolution.Failure));
    }

    /// <summary>The message for an unresolved app id.</summary>
    public static string DescribeAppFailure(OaxIdFailure failure) => failure switch
    {
        OaxIdFailure.NotUnique =>
            "This app id is too short to be unique. Use it exactly as it was returned.",
        OaxIdFailure.WrongNamespace =>
            "This is a node id of a project, not an app id. App ids start with 'a' and come from " +
            "oax_get_catalogue, oax_find_apps or oax_list_app_profiles.",
        _ =>
            "No app with this id is installed on this instance. Call oax_get_catalogue or " +
            "oax_find_apps for the ids that exist here.",
    };

    // -- nodes --------------------------------------------------------------------------------------

    /// <summary>
    /// The namespace a request scope reads against: the project registration's own one when there
    /// is one, an empty mutable namespace otherwise — a synthetic container id needs something to
    /// hold it even where no project is open.
    /// </summary>
    public OaxIdScope CreateScope(OaxNodeRegister nodes)
        => new(nodes?.Index ?? new OaxIdHashIndex(NodePrefix, _minPrefixLength), nodes, this);

    /// <summary>The minimum short-prefix length this namespace is built with.</summary>
    public int MinPrefixLength => _minPrefixLength;

    /// <summary>
    /// Enumerates the tree and builds one complete namespace from it, consistent at one project version.
    /// </summary>
    public OaxNodeRegister BuildNodeRegister(Project project, int version)
        => OaxProjectTreeBuilder.BuildNodeRegister(this, project, version);

    public OaxNodeRegister Nodes
    {
        // Volatile: the register is swapped while requests on other threads read it.
        get => System.Threading.Volatile.Read(in _nodes);
    }

    public void SetNodes(OaxNodeRegister nodes)
    {
        System.Threading.Volatile.Write(ref _nodes, nodes);
    }

    public void InvalidateNodes()
    {
        System.Threading.Volatile.Write(ref _nodes, null);
    }

    /// <summary>
    /// The checksum a container's short id carries: a hash over its children's local ids, in order.
    /// </summary>
    public static string GroupChecksum(IEnumerable<string> childLocalIds)
    {
        // Null ids count as empty and case is folded. Order matters, and the newline separator
        // keeps ["ab","c"] and ["a","bc"] apart.
        string joined = string.Join('\n', (childLocalIds ?? []).Select(id => id?.ToLowerInvariant() ?? string.Empty));
        string digest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(joined))).ToLowerInvariant();
        // Four hex digits give 65,536 possible values; this is a checksum, not an identity.
        return digest[..GroupChecksumLength];
    }
}

/// <summary>One request's view of the namespaces.</summary>
public sealed class OaxIdScope
{
    private readonly OaxIdHashHandler _handler;
    private readonly OaxNodeRegister _register;
    private OaxIdHashIndex _nodes;

    /// <summary>
    /// True while <see cref="_nodes"/> is the register's own namespace rather than a private copy of
    /// it. The first node this scope has to record copies the namespace instead of writing into the
    /// shared one: a temporary must never be able to take a short id the register then never answers to.
    /// </summary>
    private bool _shared;

    internal OaxIdScope(OaxIdHashIndex nodes, OaxNodeRegister register, OaxIdHashHandler handler)
    {
        _nodes = nodes;
        _register = register;
        // Only a register's index is shared. The fallback index is created for this scope alone
        // and is written directly.
        _shared = register != null;
        _handler = handler;
    }

    private void Mutable()
    {
        if (!_shared)
            return;

        // Copies at most once per scope; later writes go to the copy.
        _nodes = new OaxIdHashIndex(_nodes);
        _shared = false;
    }

    public int NodeCount => _nodes.Count;

    public int NodePrefixLength => _nodes.PrefixLength;

    /// <summary>Records one node, copying the register's namespace first if nothing has been recorded yet.</summary>
    public void RegisterNode(string localId)
    {
        // Known ids need no write, so they never force a copy.
        if (_nodes.Contains(localId))
            return;

        Mutable();
        _nodes.Add(localId);
    }

    public void RegisterNodes(IEnumerable<string> localIds)
    {
        if (localIds is null)
            return;

        // Copies even when every id is already known.
        Mutable();
        _nodes.AddRange(localIds);
    }

    /// <summary>
    /// A node's short id. A node already registered keeps its register id; one this scope meets for
    /// the first time is recorded in the scope's own copy.
    /// </summary>
    public TelraDor.Contracts.OaxNodeId ShortenNode(string localId)
    {
        // The copy must come first, because Shorten records an id it does not know.
        if (!string.IsNullOrEmpty(localId) && !_nodes.Contains(localId))
            Mutable();

        return new TelraDor.Contracts.OaxNodeId(_nodes.Shorten(localId));
    }

    /// <summary>
    /// The id a synthetic container gets — taken as given, not from the index.
    /// </summary>
    public TelraDor.Contracts.OaxNodeId Literal(string syntheticId) => new(syntheticId);

    /// <summary>An app's short id. Alias of <see cref="OaxIdHashHandler.ShortenApp"/>, so a scope
    /// is a complete vocabulary on its own.</summary>
    public TelraDor.Contracts.OaxAppId ShortenApp(string globalId) => _handler.ShortenApp(globalId);

    /// <summary>
    /// Ids this scope recorded resolve here only, not in the register or in other scopes.
    /// </summary>
    public OaxIdResolution ResolveNode(string incoming) => _nodes.Resolve(incoming);

    public OaxIdResolution ResolveApp(string incoming) => _handler.ResolveApp(incoming);
}

/// <summary>
/// The project-tree namespace as it stands after one enumeration: an id for every known node.
/// </summary>
public sealed class OaxNodeRegister
{
    /// <summary>localId → original-case name, for descriptions.</summary>
    private readonly Dictionary<string, string> _names;

    internal OaxNodeRegister(OaxIdHashIndex index, Dictionary<string, string> names, int version)
    {
        Index = index;
        // A missing name map becomes an empty, case-insensitive one; a supplied map keeps its own
        // comparer.
        _names = names ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Version = version;
    }

    /// <summary>The register's own namespace — shared by every scope over it.</summary>
    internal OaxIdHashIndex Index { get; }

    public int Version { get; }

    public int Count => Index.Count;

    /// <summary>
    /// The short id and display name of one registered node; false for a local id that is not registered.
    /// </summary>
    public bool TryDescribe(string localId, out TelraDor.Contracts.OaxNodeId shortId, out string displayName)
    {
        shortId = default;
        displayName = null;

        // Checking Contains first means the Shorten below never records into the shared index.
        if (string.IsNullOrEmpty(localId) || !Index.Contains(localId))
            return false;

        shortId = new TelraDor.Contracts.OaxNodeId(Index.Shorten(localId));
        // displayName stays null when no name was recorded for the node.
        _names.TryGetValue(localId, out displayName);
        return true;
    }
}

/// <summary>
/// Projection of <see cref="TelraDor.Contracts.OaxIoProfileContract"/> from the
/// app documentation model in one pass.
///
/// <para>
/// Mapping: a mandatory visible <i>table reference</i> counts toward the first table count, an
/// optional one toward the second, and both add their slots; a <i>chart</i> sets the chart binding,
/// any column mapping sets the column-mapping flag, and a file reference counts as file input or,
/// when it is folder-only, as file output.
/// </para>
/// </summary>
internal static class OaxIoProfileBuilder
{
    /// <summary>Exact type strings the parameters are matched against.</summary>
    private const string TypeTableReference = "TableReference";
    private const string TypeChart = "Chart";
    private const string TypeFileReference = "FileReference";
    private const string TypeObject = "Object";

    /// <summary>
    /// Projects an app's documentation into the wire-format I/O profile.
    /// </summary>
    public static TelraDor.Contracts.OaxIoProfileContract Build(ApplicationLogic.Apps.AppDocumentationDto documentation)
    {
        int editableTables = 0;
        int sourceTables = 0;
        int sourceSlots = 0;
        bool hasColumnMapping = false;
        bool hasChartBinding = false;
        bool acceptsFileInput = false;
        bool producesFileOutput = false;
        bool hasLayoutOutput = false;
        bool hasObjectAssignments = false;
        var summaryParts = new List<string>();

        // Null parameters give an all-zero, all-false profile.
        foreach (var parameter in documentation.Parameters ?? [])
        {
            // Hidden parameters count toward nothing, including column mapping and file flags.
            if (parameter.IsHidden)
                continue;

            switch (parameter.Type)
            {
                case TypeTableReference:
                    if (parameter.IsOptional)
                        sourceTables++;
                    else
                        editableTables++;
                    // At least one slot per table reference: MaxAssignments 0 adds 1, 3 adds 3.
                    sourceSlots += Math.Max(1, parameter.MaxAssignments);
                    break;
                case TypeChart:
                    hasChartBinding = true;
                    break;
                case TypeObject:
                    hasObjectAssignments = true;
                    break;
            }

            // Ordinal suffix match, so any type name ending in "Layout" counts; "layout" does not.
            if (parameter.Type.EndsWith("Layout", StringComparison.Ordinal))
                hasLayoutOutput = true;

            if (parameter.ColumnMapping is { } mapping)
            {
                hasColumnMapping = true;
                // One summary line per mapped parameter, in parameter order.
                summaryParts.Add(Describe(parameter));
            }

            // A parameter may spell the file capability through either its type or a FileReference object.
            if (parameter.FileReference is not null || parameter.Type == TypeFileReference)
            {
                // A folder-only reference is output; a FileReference type with no FileReference
                // object counts as input.
                if (parameter.FileReference?.FolderOnly == true)
                    producesFileOutput = true;
                else
                    acceptsFileInput = true;
            }
        }

        return new TelraDor.Contracts.OaxIoProfileContract(
            editableTables,
            sourceTables,
            sourceSlots,
            hasColumnMapping,
            hasChartBinding,
            acceptsFileInput,
            producesFileOutput,
            hasObjectAssignments,
            hasLayoutOutput,
            summaryParts);
    }

    /// <summary>
    /// Compressed form of a required-column row: name, column count, type and the declared
    /// allowances. Deterministic, because a receiver checking its own mapping choices against
    /// this string must get the same bytes.
    /// </summary>
    private static string Describe(ApplicationLogic.Apps.AppParameterDto parameter)
    {
        var mapping = parameter.ColumnMapping!;
        var sb = new StringBuilder();
        sb.Append(parameter.DisplayText).Append(": ");
        // E.g. 1 and 1 give "1 column"; 2 and 5 give "2-5 columns".
        if (mapping.MinColumns == mapping.MaxColumns)
        {
            sb.Append(mapping.MinColumns).Append(mapping.MinColumns == 1 ? " column" : " columns");
        }
        else
        {
            sb.Append(mapping.MinColumns).Append('-').Append(mapping.MaxColumns).Append(" columns");
        }
        sb.Append(", type ").Append(mapping.AllowedColumnType);

        var allowances = new List<string>();
        // Fixed order keeps the string byte-identical for identical mappings.
        if (mapping.CanFilter) allowances.Add("filter");
        if (mapping.CanAggregate) allowances.Add("aggregate");
        if (mapping.CanSort) allowances.Add("sort");
        if (mapping.IsImportMapping) allowances.Add("import mapping");
        if (allowances.Count > 0)
            sb.Append(" (").Append(string.Join(", ", allowances)).Append(')');

        if (parameter.IsOptional)
            sb.Append(" [optional]");

        return sb.ToString();
    }
}
