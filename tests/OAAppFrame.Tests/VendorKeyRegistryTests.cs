/*
 * Tests the encrypted vendor key register and the licence check built on it. A register written by
 * LstCreator is checked against the master key that encrypted it. A shared fixture loads the
 * process-wide register once, first from a missing path, then from a file signed by a test master.
 * The licence tests then build ApplicationLicenseHandler against that state and expect it to
 * refuse a missing file, an unregistered vendor and a registered GUID with a foreign key.
 */
using System.Reflection;
using System.Xml.Serialization;
using dorlaVik;
using evviRio;
using OAAppFrame.GeneralTypes;
using OAAppFrame.Handlers;
using OAAppFrame.Licensing;

namespace OAAppFrame.Tests;

public class VendorKeyRegisterFileTests
{
    [Fact]
    public void RegisterFromLstCreator_PassesWithItsMaster_FailsWithBuiltInMaster()
    {
        using var oDir = new TempDir();
        var oMaster = new TestVendorKey();
        Guid gActive = Guid.NewGuid();
        string sFile = oDir.File(VendorKeyRegistry.RegisterFileName);
        var oCreator = new LstCreator { Version = "3", CreatedBy = "Tests" };
        // A legacy entry without a version and an active one with version 2.0, each with its own
        // fresh public key.
        oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "Old", "Main", 1, null, Guid.NewGuid(), new TestVendorKey().GetPublicKey());
        oCreator.AddVendorKey(LstCreator.KeyStatus.Active, "New", "Main", 2, new Version(2, 0), gActive, new TestVendorKey().GetPublicKey());
        oCreator.SaveEncrypted(sFile, oMaster, "TestMaster");

        // With the test master's public key the file reads without error; entries keep the order
        // they were added in, and the version string set on the creator comes back.
        VendorKeyRegistry.RegisterFileInfo oInfo = VendorKeyRegistry.CheckRegisterFile(sFile, oMaster.GetPublicKey());

        Assert.Equal(0, oInfo.ErrorCode);
        Assert.Equal(new[] { "Old", "New" }, oInfo.Entries.Select(e => e.Name));
        Assert.Equal(VendorKeyRegistry.KeyStatus.Active, oInfo.Entries.Single(e => e.VendorGuid == gActive).Status);
        Assert.Equal("3", oInfo.Version);
        // Without a key argument the check uses the built-in master, which did not encrypt this
        // file, giving 7212.
        Assert.Equal(7212, VendorKeyRegistry.CheckRegisterFile(sFile).ErrorCode);
        // A missing file gives 7211 even with the right master.
        Assert.Equal(7211, VendorKeyRegistry.CheckRegisterFile(oDir.File("missing.dll"), oMaster.GetPublicKey()).ErrorCode);
        Assert.False(VendorKeyRegistry.IsRegisterMasterKey(oMaster.GetPublicKey()));
    }
}

/// <summary>
/// The register is loaded once per process, so everything that depends on its state runs against
/// this one fixture: first a load of a missing file, then a register signed with a test master
/// (through the overload that takes the master key).
/// </summary>
public sealed class LoadedRegisterFixture : IDisposable
{
    public TempDir Dir { get; } = new TempDir();
    public string MissingPath { get; }
    public VendorKeyRegistryException? MissingLoadError { get; }
    public Guid RegisteredGuid { get; } = Guid.NewGuid();

    public LoadedRegisterFixture()
    {
        MissingPath = Dir.File("missing." + VendorKeyRegistry.RegisterFileName);
        // Record.Exception captures the throw instead of failing the fixture; the cast leaves null
        // if nothing is thrown or the error is of another type.
        MissingLoadError = Record.Exception(() => VendorKeyRegistry.Load(MissingPath)) as VendorKeyRegistryException;

        var oMaster = new TestVendorKey();
        var oCreator = new LstCreator();
        oCreator.AddVendorKey(LstCreator.KeyStatus.Active, "Vendor", "Main", 1, new Version(1, 0), RegisteredGuid, new TestVendorKey().GetPublicKey());
        string sFile = Dir.File(VendorKeyRegistry.RegisterFileName);
        oCreator.SaveEncrypted(sFile, oMaster);
        // The non-public overload is picked by its two string parameters and given the test
        // master's public key, so the test-signed register is accepted.
        typeof(VendorKeyRegistry).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static, [typeof(string), typeof(string)])!
            .Invoke(null, [sFile, oMaster.GetPublicKey()]);
    }

    public void Dispose() => Dir.Dispose();
}

public class ApplicationLicenseTests : IClassFixture<LoadedRegisterFixture>
{
    readonly LoadedRegisterFixture _fixture;

    public ApplicationLicenseTests(LoadedRegisterFixture poFixture) => _fixture = poFixture;

    /// <summary>A licence of the product's scope, signed by the given key (which is never a registered one).</summary>
    string WriteLicence(VendorKey poSigner)
    {
        var oLicence = LicenseFile.CreateNew();
        oLicence.LicenseKeys.Add(new LicenseKeyString("License.Scope", "dorvitec openAnalyzerX"));
        // A fresh GUID per file keeps licences from different tests apart in the shared folder.
        string sFile = _fixture.Dir.File(Guid.NewGuid() + ".oaalx");
        oLicence.Save(sFile, poSigner);
        return sFile;
    }

    [Fact]
    public void LoadOfMissingRegister_Fails_With7211AndPath()
    {
        Assert.NotNull(_fixture.MissingLoadError);
        Assert.Equal(7211, _fixture.MissingLoadError!.ErrorCode);
        Assert.Equal(_fixture.MissingPath, _fixture.MissingLoadError.FilePath);
        // A failed load still counts as loaded, and any further Load call throws
        // InvalidOperationException.
        Assert.True(VendorKeyRegistry.IsLoaded);
        Assert.Throws<InvalidOperationException>(() => VendorKeyRegistry.Load(_fixture.MissingPath));
    }

    [Fact]
    public void MissingLicenceFile_IsRefused()
    {
        var oLang = new LanguageHandler();
        string sFile = _fixture.Dir.File("none.oaalx");

        var oEx = Assert.Throws<AppFrameException>(() => new ApplicationLicenseHandler(sFile, oLang));

        Assert.Equal(string.Format(oLang.AllText.Messages.Errors.T1_LicenseFileNotFound, sFile), oEx.Message);
    }

    [Fact]
    public void LicenceOfUnregisteredVendor_IsRefusedWith7413_ForeignKeyUnderRegisteredGuidWith7411()
    {
        var oLang = new LanguageHandler();
        string sUnregistered = WriteLicence(new TestVendorKey());
        // Carries the registered vendor's GUID but a key of its own.
        var oImpostor = new TestVendorKey { Guid = _fixture.RegisteredGuid };
        string sImpostor = WriteLicence(oImpostor);

        var oEx = Assert.Throws<AppFrameException>(() => new ApplicationLicenseHandler(sUnregistered, oLang));
        // A vendor that is not registered gives 7413 in the formatted message, with the file path
        // as detail.
        Assert.Contains(string.Format(oLang.AllText.Messages.Errors.T2_LicenseSignatureCheckFailed, 7413, sUnregistered), oEx.Message);
        Assert.Equal(sUnregistered, oEx.Detail);

        oEx = Assert.Throws<AppFrameException>(() => new ApplicationLicenseHandler(sImpostor, oLang));
        // The GUID matches a registered entry but the signing key does not, giving 7411.
        Assert.Contains(string.Format(oLang.AllText.Messages.Errors.T2_LicenseSignatureCheckFailed, 7411, sImpostor), oEx.Message);
    }
}
