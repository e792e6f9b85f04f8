/*
 * An immutable positional record that carries one project tree result: scope and detail settings,
 * node counts, truncation details with the ids to continue from, progress, and rows of nodes and
 * references.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>
/// As a record, it compares every field by value, but the two List fields compare by reference, so
/// equal contents in separate lists don't count as equal.
/// </summary>
public sealed record OaxProjectTreeContract(
    string ProjectTitle,
    string Language,
    string Scope,
    OaxNodeId RootLocalId,
    string DetailLevel,
    string Select,
    int NodeCount,
    int NodeCountInScope,
    int OmittedNodeCount,
    int MaxDepthReached,
    bool Truncated,
    string TruncationReason,
    List<OaxNodeId> ContinueFrom,
    List<string> UnknownLocalIds,
    string ValuePolicy,
    OaxProjectProgressContract Progress,
    OaxRows<OaxProjectNodeContract> Nodes,
    OaxRows<OaxProjectReferenceContract> References,
    bool ReferencesOmitted);
