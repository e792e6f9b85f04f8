namespace TelraDor.Contracts
{
    /// <summary>One reference between items in the project catalog: what the source item uses (parameter name)
    /// pointing at what it resolves to (the target item's localId + name). <c>Kind</c> names the kind of reference.
    /// <c>Resolvable = false</c> rows are the "missing reference" rows — a source pointing at a target that isn't
    /// in the project. <c>FromInScope</c> / <c>ToInScope</c> say whether each endpoint is one whose details were read.</summary>
    public sealed record OaxProjectReferenceContract(
        OaxNodeId FromLocalId,
        string? FromParameterName,
        string Kind,
        OaxNodeId ToLocalId,
        string? ToItemName,
        bool Resolvable,
        bool FromInScope,
        bool ToInScope);
}
