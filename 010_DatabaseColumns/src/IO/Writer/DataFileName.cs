namespace Database.IO.Writer;

internal static class DataFileName
{
    /// <summary>A new, unused data file name beside path: "&lt;path&gt;_&lt;guid&gt;.dat".</summary>
    internal static string New(string path) => $"{path}_{Guid.NewGuid():N}.dat";
}
