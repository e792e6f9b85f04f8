using System.Security.Cryptography;
using dorlaVik;

namespace OAAppFrame.Tests;

/// <summary>A VendorKey over a fresh RSA key pair made by the test (never through CreateNew).</summary>
sealed class TestVendorKey : VendorKey
{
    public TestVendorKey() : base(NewPrivateKeyXml(), new OwnerKeyInfo()) { }

    static string NewPrivateKeyXml()
    {
        using var oRsa = RSA.Create(2048);
        return oRsa.ToXmlString(true);
    }
}

public sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("OAAppFrame.Tests.").FullName;
    public string File(string psName) => System.IO.Path.Combine(Path, psName);
    public void Dispose() => Directory.Delete(Path, true);
}
