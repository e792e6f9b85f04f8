namespace OAAppFrame.Common
{
    /// <summary>
    /// The badge a tree node shows for a reference; the application keeps at most one per node.
    /// </summary>
    public class ReferenceBadgeData
    {
    }
}
