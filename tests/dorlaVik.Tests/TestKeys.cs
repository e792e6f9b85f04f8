/*
 * Test helpers. TestVendorKey signs with a new 2048-bit RSA pair per instance, so two instances
 * never verify each other. TempDir gives a test its own temporary directory, deleted with its
 * contents on Dispose.
 */
using System.Security.Cryptography;
using dorlaVik;

namespace dorlaVik.Tests;

/// <summary>A VendorKey over a fresh RSA key pair made by the test (never through CreateNew).</summary>
sealed class TestVendorKey : VendorKey
{
    public TestVendorKey() : base(NewPrivateKeyXml(), new OwnerKeyInfo("Test", "Key", "Tests", "", "", "")) { }

    static string NewPrivateKeyXml()
    {
        using var oRsa = RSA.Create(2048);
        return oRsa.ToXmlString(true);
    }
}

sealed class TempDir : IDisposable
{
    /// <summary>
    /// Path ends with a separator so callers can append file names directly.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("dorlaVik.Tests.").FullName + System.IO.Path.DirectorySeparatorChar;
    public string File(string psName, string psContent)
    {
        string sFile = Path + psName;
        System.IO.File.WriteAllText(sFile, psContent);
        return sFile;
    }
    public void Dispose() => Directory.Delete(Path, true);
}
