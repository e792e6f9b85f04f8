namespace TelraDor;

/// <summary>A tool provider whose tools are offered only under a condition.</summary>
public interface IOaxConditionalToolProvider
{
    /// <summary>
    /// When this is false, the tools of this provider are not offered.
    /// </summary>
    bool IsOffered();
}
