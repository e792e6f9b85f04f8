using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// Preview of what would run if the author triggered this node or its branch.
/// </summary>
/// <param name="ProjectTitle">Project the preview covers.</param>
/// <param name="LocalId">Starting node.</param>
/// <param name="NodeType">Type of the starting node.</param>
/// <param name="IsFrozen">True when the node keeps its stored output.</param>
/// <param name="SingleRun">Preview for triggering just this one node.</param>
/// <param name="BranchRun">Preview for triggering it plus everything downstream.</param>
/// <param name="FrozenNodesKept">Nodes in the branch that stay frozen and skip re-running.</param>
/// <param name="ReferencesToNodesWithoutResults">
/// Downstream nodes that name a behind-node without a result.
/// </param>
/// <param name="ReferenceNote">Note on the reference list.</param>
/// <param name="ReferencesOmitted">True when the reference list is withheld.</param>
public sealed record OaxExecutionPreviewContract(
    [property: JsonPropertyName("projectTitle")] string ProjectTitle,
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("nodeType")] string NodeType,
    [property: JsonPropertyName("isFrozen")] bool IsFrozen,
    [property: JsonPropertyName("singleRun")] OaxSingleRunPreviewContract SingleRun,
    [property: JsonPropertyName("branchRun")] OaxBranchRunPreviewContract BranchRun,
    [property: JsonPropertyName("frozenNodesKept")] int FrozenNodesKept,
    [property: JsonPropertyName("referencesToNodesWithoutResults")]
    OaxRows<OaxExecutionReferenceContract> ReferencesToNodesWithoutResults,
    [property: JsonPropertyName("referenceNote")] string ReferenceNote,
    [property: JsonPropertyName("referencesOmitted")] bool ReferencesOmitted);

/// <summary>
/// A behind-node that fails in a preview.
/// </summary>
/// <param name="LocalId">Node canvas id.</param>
/// <param name="DisplayName">Node display name.</param>
public sealed record OaxExecutionFailureContract(
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("displayName")] string DisplayName);

/// <summary>
/// A behind-node that halts its wire in a preview.
/// </summary>
/// <param name="LocalId">Node canvas id.</param>
/// <param name="DisplayName">Node display name.</param>
public sealed record OaxExecutionAbortContract(
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("displayName")] string DisplayName);

/// <summary>
/// A behind-node that runs to nothing in a preview.
/// </summary>
/// <param name="LocalId">Node canvas id.</param>
/// <param name="DisplayName">Node display name.</param>
public sealed record OaxExecutionPredecessorContract(
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("displayName")] string DisplayName);

/// <summary>
/// Wall values of a node in a preview.
/// </summary>
/// <param name="LocalId">Node canvas id.</param>
/// <param name="DisplayName">Node display name.</param>
/// <param name="Walls">Wall entries of the node.</param>
public sealed record OaxExecutionWallContract(
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("displayName")] string DisplayName,
    [property: JsonPropertyName("walls")] List<string> Walls);

/// <summary>
/// File-fillable wall parameters with no binding.
/// </summary>
/// <param name="LocalId">Node canvas id.</param>
/// <param name="DisplayName">Node display name.</param>
/// <param name="Parameters">Parameter names not yet bound.</param>
public sealed record OaxExecutionFillableContract(
    [property: JsonPropertyName("localId")] OaxNodeId LocalId,
    [property: JsonPropertyName("displayName")] string DisplayName,
    [property: JsonPropertyName("parameters")] List<string> Parameters);
