namespace ApplicationLogic.Licensing
{
    /// <summary>
    /// One reviewed custom application signature.
    /// </summary>
    public sealed record CustomAppReview(string SignatureHash, string GlobalId, string Version, string ReviewedBy, System.DateTime ReviewedAtUtc, string Via);
}
