/*
 * Immutable record pairing a tree node with a reason and highlight kind, Approval unless given.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes;

namespace ApplicationLogic.Tree
{
    public sealed record NodeHighlight(BaseNodeHandler Node, string Reason, NodeHighlightKind Kind = NodeHighlightKind.Approval);
}
