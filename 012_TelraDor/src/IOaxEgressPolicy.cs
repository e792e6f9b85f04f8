namespace TelraDor;

/// <summary>Decides which classes of data may leave the instance.</summary>
public interface IOaxEgressPolicy
{
    /// <summary>
    /// This is asked per data class, and a class that is not allowed must not leave the instance.
    /// </summary>
    bool IsAllowed(OaxDataClass dataClass);

    string Describe();
}
