namespace TelraDor;

/// <summary>A provider of tools that all serve one class of data.</summary>
public interface IOaxSubToolProvider
{
    /// <summary>
    /// This is the single class of data that every tool from GetTools serves.
    /// </summary>
    OaxDataClass DataClass { get; }

    IEnumerable<OaxToolDefinition> GetTools();
}
