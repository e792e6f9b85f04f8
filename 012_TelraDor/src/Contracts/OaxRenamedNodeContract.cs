using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>What oax_rename_node wrote, and the name the tree shows now.</summary>
public sealed record OaxRenamedNodeContract(
    OaxNodeId NodeId,
    string NodeType,
    string DisplayName,
    string PreviousName,
    bool NameCleaned,
    bool Applied,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? NotAppliedReason,
    string Next);
