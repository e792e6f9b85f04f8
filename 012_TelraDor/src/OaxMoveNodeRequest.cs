using ApplicationLogic.Tree;

namespace TelraDor;

/// <summary>A request to move a tree node to <paramref name="Position"/> relative to <paramref name="Destination"/>.</summary>
public sealed record OaxMoveNodeRequest(BaseNodeHandler Node, BaseNodeHandler Destination, NodeMovePosition Position);
