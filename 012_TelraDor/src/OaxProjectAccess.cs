using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>
/// Read access to the open project, handed to a builder by <see cref="IOaxMcpContext.BuildFromProjectAsync{T}"/>.
/// Project, ids and release levels are always set; every accessor may be absent (null), and the
/// tools read an absent accessor as "the host does not expose the question".
/// </summary>
public sealed class OaxProjectAccess
{
    public required ApplicationLogic.Project Project { get; init; }
    public required OaxIdScope Ids { get; init; }
    public required OaxReleaseLevel Levels { get; init; }

    /// <summary>Whether column statistics are served to this connection at all.</summary>
    public bool StatisticsServed { get; init; }

    /// <summary>The node selected in the user's tree, or null.</summary>
    public BaseNodeHandler? SelectedNode { get; init; }

    /// <summary>True when the selection was last set by a tool (oax_show_node), not by the user.</summary>
    public bool SelectionCameFromTool { get; init; }

    public Func<BaseResult, OaxTableShape?>? TryGetTableShape { get; init; }
    public Func<BaseApp, BaseResult, int, int, IReadOnlyList<OaxTableColumn>?>? TryGetTableColumns { get; init; }
    public Func<BaseResult, IReadOnlyList<string>, OaxColumnStatisticsResult>? TryGetColumnStatistics { get; init; }
    public Func<BaseNodeHandler, bool?>? TryGetExpanded { get; init; }
    public Func<BaseParameterSignature, OaxParameterValue?>? DescribeParameterValue { get; init; }
    public Func<string, string?>? TryGetInstalledAppName { get; init; }
    public Func<string, string?>? TryGetInstalledAppVersion { get; init; }
    public Func<string, string, AppDocumentationDto?>? TryGetInstalledAppDocumentation { get; init; }
    public Func<string, string?>? TryGetDocumentedAppVersion { get; init; }
    public Func<string, OaxAppProfileInfo?>? TryGetAppProfile { get; init; }
    public Func<int?>? TryGetAppProfileDocVersion { get; init; }
}
