namespace OAAppFrame.Common
{
    /// <summary>
    /// Information about the program assembly, kept by the application; no member is used yet.
    /// </summary>
    public class AssemblyInfo
    {
    }
}
