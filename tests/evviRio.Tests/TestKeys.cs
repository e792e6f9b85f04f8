using System.Security.Cryptography;
using dorlaVik;

namespace evviRio.Tests;

/// <summary>A VendorKey over a fresh RSA key pair made by the test (never through CreateNew).</summary>
sealed class TestVendorKey : VendorKey
{
    public TestVendorKey() : base(NewPrivateKeyXml(), new OwnerKeyInfo()) { }

    public static string NewPublicKeyXml() => new TestVendorKey().GetPublicKey();

    static string NewPrivateKeyXml()
    {
        using var oRsa = RSA.Create(2048);
        return oRsa.ToXmlString(true);
    }
}

sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("evviRio.Tests.").FullName;
    public string File(string psName) => System.IO.Path.Combine(Path, psName);
    public void Dispose() => Directory.Delete(Path, true);
}
