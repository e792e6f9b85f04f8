using System.Reflection;
using System.Security.Cryptography;
using dorlaVik;

namespace SignedStoreHandler.Tests;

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

sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("SignedStoreHandler.Tests.").FullName;
    public string File(string psName) => System.IO.Path.Combine(Path, psName);
    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>The store's own (internal) file cipher, to change a file's content behind the encryption.</summary>
static class StoreFile
{
    static readonly Type _moCipher = typeof(ItemStore).Assembly.GetType("SignedStoreHandler.StoreCipher", true)!;

    public static string Decrypt(string psFile)
    {
        var aPlain = (byte[])_moCipher.GetMethod("Decrypt")!.Invoke(null, new object[] { File.ReadAllBytes(psFile) })!;
        return System.Text.Encoding.UTF8.GetString(aPlain);
    }

    public static void Encrypt(string psFile, string psXml)
    {
        byte[] aPlain = System.Text.Encoding.UTF8.GetBytes(psXml);
        File.WriteAllBytes(psFile, (byte[])_moCipher.GetMethod("Encrypt")!.Invoke(null, new object[] { aPlain, 0, aPlain.Length })!);
    }
}
