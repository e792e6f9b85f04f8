namespace TelraDor.Contracts;

/// <summary>What oax_show_node did in the user's tree.</summary>
public sealed record OaxShownNodeContract(
    OaxNodeId LocalId,
    string Name,
    bool BroughtIntoView,
    bool Selected,
    bool SubtreeExpanded,
    string Next);
