/*
 * Round-trip tests of signed licence files. NewLicence fills a licence with one key of each value
 * type and two bindings. It also adds file signatures over two files written into a temporary
 * directory, one of them in a subdirectory. Save or ToXml signs the licence with a TestVendorKey,
 * and Load or LoadFromXmlString reads it back. VerifySignature, VerifyFileSignatures and CheckAll
 * must pass against the key or its public part, and fail once a signed value, a file or the key
 * changes.
 */
using dorlaVik;

namespace dorlaVik.Tests;

public class LicenseFileTests
{
    /// <summary>
    /// piVersion sets LicenseFileVersion so the theory below can run the signature checks with both
    /// 1 and 0.
    /// </summary>
    static LicenseFile NewLicence(TempDir poDir, VendorKey poKey, int piVersion = 1)
    {
        LicenseFile oLicence = LicenseFile.CreateNew();
        oLicence.LicenseFileVersion = piVersion;
        oLicence.LicenseKeys.Add(new LicenseKeyBoolean("EnableMcpServer", true));
        oLicence.LicenseKeys.Add(new LicenseKeyDateTime("ValidUntil", new DateTime(2031, 5, 17, 13, 45, 0)));
        oLicence.LicenseKeys.Add(new LicenseKeyInteger("MaxUsers", 5));
        oLicence.LicenseKeys.Add(new LicenseKeyString("Edition", "Professional"));
        oLicence.LicenseKeys.Add(new LicenseKeyDecimal("Price", 1234.5m));
        oLicence.LicenseBindings.Add(new LicenseBindingString("MachineName", Environment.MachineName));
        oLicence.LicenseBindings.Add(new LicenseBindingInteger("Seats", 3));

        // The factory is rooted at the directory path, so the stored filenames are relative to it,
        // as the later Filename assertion shows.
        var oFactory = new FileSignatureFactory(poDir.Path, poKey);
        oLicence.FileSignatures.Add(oFactory.CreateFileSignature(poDir.File("app.dll", "app content")));
        // The subdirectory must exist before File writes into it; Path ends with a separator, so
        // the concatenation yields a folder inside the temp directory.
        Directory.CreateDirectory(poDir.Path + "sub");
        oLicence.FileSignatures.Add(oFactory.CreateFileSignature(poDir.File("sub/data.bin", "data content")));
        return oLicence;
    }

    [Fact]
    public void LicenceFile_SavedSigned_LoadsAndVerifies_ChangedFileFails()
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        string sFile = oDir.Path + "test.oaalx";
        NewLicence(oDir, oKey).Save(sFile, oKey);

        LicenseFile oLoaded = LicenseFile.Load(sFile);

        Assert.Equal(oKey.Guid, oLoaded.VendorKeyGuid);
        Assert.True(oLoaded.VerifySignature(oKey.GetPublicKey()));
        Assert.True(oLoaded.VerifySignature(oKey));
        // Key lookup ignores case, since the key was added as EnableMcpServer; the values come
        // back with their original types: bool, DateTime, int, string, decimal.
        Assert.Equal(true, oLoaded.GetLicenseKey("enablemcpserver").Value);
        Assert.Equal(new DateTime(2031, 5, 17, 13, 45, 0), oLoaded.GetLicenseKey("ValidUntil").Value);
        Assert.Equal(5, oLoaded.GetLicenseKey("MaxUsers").Value);
        Assert.Equal("Professional", oLoaded.GetLicenseKey("Edition").Value);
        Assert.Equal(1234.5m, oLoaded.GetLicenseKey("Price").Value);
        // An unknown key gives null rather than throwing.
        Assert.Null(oLoaded.GetLicenseKey("Missing"));
        Assert.Equal(3, oLoaded.GetLicenseBinding("Seats").Value);
        // The stored name uses the platform separator even though the file was written with a
        // forward slash.
        Assert.Equal("sub" + Path.DirectorySeparatorChar + "data.bin", oLoaded.FileSignatures[1].Filename);
        Assert.True(oLoaded.VerifyFileSignatures(oDir.Path, oKey.GetPublicKey()));
        Assert.True(oLoaded.VerifyFileSignatures(oDir.Path, oKey));
        Assert.True(oLoaded.CheckAll(oKey.GetPublicKey(), oDir.Path));

        // One changed character in a signed file breaks the file check, and CheckAll fails with
        // it, here called with the key object instead of its public part.
        File.WriteAllText(oDir.Path + "sub/data.bin", "data c0ntent");
        Assert.False(oLoaded.VerifyFileSignatures(oDir.Path, oKey.GetPublicKey()));
        Assert.False(oLoaded.VerifyFileSignatures(oDir.Path, oKey));
        Assert.False(oLoaded.CheckAll(oKey, oDir.Path));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void LicenceFile_ChangedValueOrOtherKey_FailsSignature(int piVersion)
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        // The XML is loaded afresh for each check, so a change made to one loaded copy does not
        // carry into another.
        string sXml = NewLicence(oDir, oKey, piVersion).ToXml(oKey);
        Assert.True(LicenseFile.LoadFromXmlString(sXml).VerifySignature(oKey.GetPublicKey()));

        Assert.False(LicenseFile.LoadFromXmlString(sXml).VerifySignature(new TestVendorKey().GetPublicKey()));
        // Replacing the Edition value in the text changes signed content, so the signature no
        // longer matches.
        LicenseFile oChanged = LicenseFile.LoadFromXmlString(sXml.Replace("Professional", "Enterprise"));
        Assert.False(oChanged.VerifySignature(oKey.GetPublicKey()));
        Assert.False(oChanged.CheckAll(oKey.GetPublicKey(), oDir.Path));

        // The file signatures are part of the signed content.
        LicenseFile oSwapped = LicenseFile.LoadFromXmlString(sXml);
        // Copying one file's signature over the other changes no key or binding, so only the
        // signed file-signature content can make this fail.
        oSwapped.FileSignatures[0].Signature = oSwapped.FileSignatures[1].Signature;
        Assert.False(oSwapped.VerifySignature(oKey.GetPublicKey()));
    }

    [Fact]
    public void FileSignature_MissingFileThrows_EmptySignatureFails()
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        FileSignature oSignature = new FileSignatureFactory(oDir.Path, oKey).CreateFileSignature(oDir.File("a.txt", "a"));
        File.Delete(oDir.Path + "a.txt");

        // A file that no longer exists throws with its full path rather than returning false,
        // while a signature that was never filled in returns false.
        var oEx = Assert.Throws<Exception>(() => oSignature.Verifiy(oDir.Path, oKey.GetPublicKey()));
        Assert.Equal("Error loading File: " + oDir.Path + "a.txt", oEx.Message);
        Assert.False(new FileSignature("a.txt").Verifiy(oDir.Path, oKey));
    }
}
