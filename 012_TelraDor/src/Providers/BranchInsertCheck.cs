namespace TelraDor.Providers;

/// <summary>
/// Validation for <c>oax_insert_branch</c>.
///
/// A raw branch is a persistence tree: each entry names either an app or a group, an entry
/// shaped like both is rejected, and a position beyond the parent's children is rejected too.
///
/// Nothing here caches the installed apps: every lookup below asks the installed instance.
/// </summary>
internal static class BranchInsertCheck
{
  /// <summary>A branch describes at most this many nodes, groups included (BRN-R-32-08 Q7).</summary>
  internal const int MaxNodes = 25;

  /// <summary>A described branch may be at most this deep, counting its root as the first (Q7).</summary>
  internal const int MaxDepth = 10;

  /// <summary>The longest name a node may carry.</summary>
  internal const int MaxNameLength = 200;

  // The most complaints a verdict reports; any beyond this are only counted.
  private const int MaxReportedComplaints = 40;

  /// <summary>
  /// The keys an entry of a <c>children</c> list may carry.
  /// </summary>
  internal static readonly string[] NodeFields = new[] { "appId", "groupName", "displayName", "children" };

  /// <summary>
  /// Checks a whole branch without touching the tree, and returns what a repaired call
  /// would look like.
  /// </summary>
  /// <remarks>
  /// Described limits (the 25 nodes, the 10 levels) throw rather than report: a branch of
  /// that size is not something to return in pieces, it is something to build against a node
  /// the call created. A malformed or unusable entry is collected into the verdict, so one
  /// mistake in one entry reports the whole branch's read.
  /// </remarks>
  internal static OaxBranchVerdict Check(OaxProjectAccess access, OaxIdHashHandler hashes, OaxToolArguments root, string parentNodeId, int index)
  {
    List<string> complaints = new();
    List<OaxBranchNode> nodes = new();
    int deepest = 0;

    // The root has no parent in the list, hence -1. It counts as depth 1, so a root with one child
    // and one grandchild gives deepest 3.
    Walk(access, hashes, root, -1, 1, nodes, complaints, ref deepest);

    // 25 is a limit, not a target: a branch of exactly 25 passes, 26 is rejected (Q7 counts
    // groups as nodes). The error outranks the complaints deliberately - a right-sized branch
    // full of unknown ids is mostly rejected already, and the count is the one thing the
    // caller is guaranteed to have to change.
    if (nodes.Count > MaxNodes)
    {
      throw new OaxArgumentException(
        $"A branch may describe at most {MaxNodes} nodes, groups included, and this call " +
        "describes more than that. Send a smaller branch and call again against a node this call created - a large raw tree is meant to be built in stages.");
    }

    // Returning here skips resolving the parent, so an out-of-range index is reported only once
    // every entry is usable.
    if (complaints.Count > 0)
    {
      // Complaints keeps every complaint and only the excess over 40 is counted: 45 complaints
      // give 5 suppressed, and Reported trims the list to 40.
      return new OaxBranchVerdict(complaints, Suppressed(complaints), nodes, deepest);
    }

    ApplicationLogic.Tree.BaseNodeHandler? parent = OaxProjectTreeBuilder.ResolveNodeHandler(access, parentNodeId);

    // A given index beyond the parent's children is reported rather than obeyed.
    if (index >= 0)
    {
      // A negative index means append and skips this check. A missing parent, or one with no
      // children, counts as 0, so then only index 0 passes.
      int childCount = parent?.Children?.Count ?? 0;
      // Equal to the count is allowed because that is the end position: with 3 children, 0 to 3
      // are accepted.
      if (index > childCount)
      {
        throw new OaxArgumentException(
          $"'index' is {index}, but that node has {childCount} {(childCount == 1 ? "child" : "children")}, so the highest position that can " +
          $"be addressed is {childCount}. Omit 'index' to append.");
      }
    }

    return new OaxBranchVerdict(complaints, 0, nodes, deepest);
  }

  /// <summary>
  /// Walks one entry and its children, naming the parent inside the same list.
  /// </summary>
  private static void Walk(OaxProjectAccess access, OaxIdHashHandler hashes, OaxToolArguments entry, int parentNodeId, int depth, List<OaxBranchNode> nodes, List<string> complaints, ref int deepest)
  {
    // Depth is checked before the node count, so an over-deep entry throws even after the node
    // limit has been passed.
    if (depth > MaxDepth)
    {
      throw new OaxArgumentException(
        $"A described branch may be at most {MaxDepth} levels deep, counting its root as the " +
        $"first, and '{entry.PathOfElement}' is deeper. If the branch really has to be " +
        "deeper, insert it in stages: call again against a node this call created.");
    }

    if (depth > deepest)
    {
      deepest = depth;
    }

    // With 25 nodes, one more is still added, making 26. That is just enough for Check to throw.
    // Later entries are skipped and never described.
    if (nodes.Count > MaxNodes)
    {
      return;
    }

    // The entry is described whether or not it is usable.
    int index = nodes.Count;
    nodes.Add(Describe(access, hashes, entry, index, parentNodeId, complaints));

    foreach (OaxToolArguments child in entry.GetObjectList("children", MaxNodes, NodeFields))
    {
      Walk(access, hashes, child, index, depth + 1, nodes, complaints, ref deepest);
    }
  }

  private static OaxBranchNode Describe(OaxProjectAccess access, OaxIdHashHandler hashes, OaxToolArguments entry, int position, int parentNodeId, List<string> complaints)
  {
    // appId is an id, not a name, so it is only length-limited and skips the name allowlist.
    string? appId = entry.GetString("appId", MaxNameLength);
    // Both names are cleaned before the entry's kind is known, so a rejected name is reported even
    // on an entry that fails for another reason.
    string? groupName = Cleaned(entry, "groupName", complaints);
    string? displayName = Cleaned(entry, "displayName", complaints);

    // A whitespace-only value counts as absent.
    bool hasApp = !string.IsNullOrWhiteSpace(appId);
    bool hasGroup = !string.IsNullOrWhiteSpace(groupName);

    if (hasApp && hasGroup)
    {
      complaints.Add(
        $"'{entry.PathOfElement}' carries both 'appId' and 'groupName'. An entry is either an app step or a group, " +
        "so send exactly one of the two.");

      // An unusable entry still takes its slot, so later positions and parent indices stay
      // aligned.
      return new OaxBranchNode(position, parentNodeId, false, null, null, null);
    }

    if (!hasApp && !hasGroup)
    {
      complaints.Add(
        $"'{entry.PathOfElement}' carries neither 'appId' nor 'groupName'. Send 'appId' for an app step, or 'groupName' for a group.");

      return new OaxBranchNode(position, parentNodeId, false, null, null, null);
    }

    // A group takes its name from 'groupName' and nothing else: a 'displayName' on one would
    // be silently dropped, so the repaired call says so rather than letting it quietly
    // disappear.
    if (hasGroup)
    {
      if (displayName is not null)
      {
        complaints.Add(
          $"'{entry.PathOfElement}' is a group and carries 'displayName'. A group is named by 'groupName'; drop the other one.");
      }

      return new OaxBranchNode(position, parentNodeId, true, null, null, groupName);
    }

    OaxIdResolution resolved = hashes.ResolveApp(appId!);
    if (!resolved.Resolved)
    {
      complaints.Add($"'{entry.Path}appId': {OaxIdHashHandler.DescribeAppFailure(resolved.Failure)}");
      return new OaxBranchNode(position, parentNodeId, false, null, null, displayName);
    }

    // Q1: the bare full id is what the tree is saved against, not the catalogue hash.
    string? installedName = access.TryGetInstalledAppName?.Invoke(resolved.FullId!);
    if (string.IsNullOrWhiteSpace(installedName))
    {
      complaints.Add(
        $"'{entry.Path}appId': no app with this id is installed on this instance, so there is nothing to insert for it. " +
        "Get valid ids from oax_get_catalogue or oax_find_apps.");

      // The resolved id is kept even though nothing is installed for it, and AppName stays null.
      return new OaxBranchNode(position, parentNodeId, false, resolved.FullId, null, displayName);
    }

    return new OaxBranchNode(position, parentNodeId, false, resolved.FullId, installedName, displayName);
  }

  /// <summary>
  /// A node name, checked against the plan's Q1 allowlist; a rejected name becomes a
  /// complaint and is returned unchanged so the rest of the verdict stays truthful.
  /// </summary>
  private static string? Cleaned(OaxToolArguments entry, string field, List<string> complaints)
  {
    string? raw = entry.GetString(field, MaxNameLength);
    OaxCleanedName cleaned = OaxNodeName.Clean(raw);

    if (!cleaned.Rejected)
    {
      return cleaned.Value;
    }

    complaints.Add($"'{entry.Path}{field}': {cleaned.Complaint}");
    // The raw value is returned, not a cleaned one, so the verdict shows what was actually sent.
    return raw;
  }

  private static int Suppressed(List<string> complaints) => complaints.Count > MaxReportedComplaints ? complaints.Count - MaxReportedComplaints : 0;

  /// <summary>The complaints a verdict reports, bounded as Q13 requires.</summary>
  internal static IEnumerable<string> Reported(List<string> complaints) => complaints.Take(MaxReportedComplaints);
}

/// <summary>
/// One entry's read: the fields the repaired node would carry, the kind of node, and its
/// place in the list as supplied.
/// </summary>
/// <remarks>
/// <c>GlobalId</c> and <c>AppName</c> name the node the insertion creates: <c>AppName</c> is
/// always the installed name, never the caller's own <c>displayName</c>. A group carries
/// <c>DisplayName</c> and has no GlobalId.
/// </remarks>
internal sealed record OaxBranchNode(int Index, int ParentIndex, bool IsGroup, string? GlobalId, string? AppName, string? DisplayName);

/// <summary>
/// A branch's read back: what the repaired call would insert, what did not survive, and
/// how deep the described branch goes.
/// </summary>
/// <remarks>
/// <c>SuppressedComplaints</c> counts complaints beyond those the verdict reports (Q13).
/// </remarks>
internal sealed record OaxBranchVerdict(List<string> Complaints, int SuppressedComplaints, List<OaxBranchNode> Nodes, int Depth);
