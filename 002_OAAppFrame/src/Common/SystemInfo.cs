namespace OAAppFrame.Common
{
    /// <summary>
    /// Information about the machine the program runs on, kept by the application; no member is
    /// used yet.
    /// </summary>
    public class SystemInfo
    {
    }
}
