namespace Database.IO.Writer;

/// <summary>
/// Writer of the text columns read through CachedVariableStringReader. The file layout is the one
/// of VariableStringWriter; the cache is on the reading side.
/// </summary>
public sealed class CachedVariableStringWriter(string path, int buffersize) : VariableStringWriter(path, buffersize)
{
}
