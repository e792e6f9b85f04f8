/*
 * Tests LstCreator. It holds a register of vendor keys, each with a status, name, family,
 * generation, optional minimum application version, GUID and public key XML, and writes it with
 * SaveEncrypted so that ItemStore.OpenEncrypted reads it back with the master public key.
 * AddVendorKey checks each entry against those already added and names the parameter at fault.
 * Validate checks rules across all entries, and SaveEncrypted runs the same checks plus one on the
 * master key. Refused saves write no file.
 */
using System.Xml.Linq;
using SignedStoreHandler;

namespace evviRio.Tests;

public class LstCreatorTests
{
    [Fact]
    public void SaveEncrypted_WritesRegister_ThatOpensWithTheMasterKey()
    {
        using var oDir = new TempDir();
        var oMaster = new TestVendorKey();
        Guid gActive = Guid.NewGuid(), gLegacy = Guid.NewGuid();
        string sActiveKey = TestVendorKey.NewPublicKeyXml();
        // Version and names are trimmed: " 7 " is read back as "7", and " Neu " as "Neu".
        var oCreator = new LstCreator { Version = " 7 ", CreatedBy = "Tests" };
        // Argument order: status, name, family, generation, minimum application version or null,
        // GUID, public key XML.
        oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "Alt", "Main", 1, null, gLegacy, TestVendorKey.NewPublicKeyXml());
        oCreator.AddVendorKey(LstCreator.KeyStatus.Active, " Neu ", "Main", 2, new Version(2, 1), gActive, sActiveKey);
        oCreator.Validate();
        string sFile = oDir.File("keys.lst");

        oCreator.SaveEncrypted(sFile, oMaster, "Master");

        // Each key is stored under its GUID in "D" form as an XML element with Name, Status and
        // Generation attributes around a nested RSAKeyValue.
        ItemStore oRegister = ItemStore.OpenEncrypted(sFile, oMaster.GetPublicKey());
        IReadOnlyDictionary<string, string> oKeys = oRegister.GetItemValues(DataBlockId.DORVITEC_OAVendorKeys);
        Assert.Equal(2, oKeys.Count);
        XElement oActive = XElement.Parse(oKeys[gActive.ToString("D")]);
        Assert.Equal("Neu", (string?)oActive.Attribute("Name"));
        Assert.Equal("Active", (string?)oActive.Attribute("Status"));
        Assert.Equal("2", (string?)oActive.Attribute("Generation"));
        Assert.Equal("2.1", (string?)oActive.Attribute("MinApplicationVersion"));
        // The nested key, written without formatting, must equal the input string character for
        // character.
        Assert.Equal(sActiveKey, oActive.Element("RSAKeyValue")!.ToString(SaveOptions.DisableFormatting));
        // A null minimum version leaves the attribute out instead of writing an empty value.
        Assert.Null(XElement.Parse(oKeys[gLegacy.ToString("D")]).Attribute("MinApplicationVersion"));

        // Version and CreatedBy go to a separate info block; the metadata marks the store as a
        // register and counts 2 keys.
        IReadOnlyDictionary<string, string> oInfos = oRegister.GetItemValues(DataBlockId.DORVITEC_OAVendorKeyInfos);
        Assert.Equal("7", oInfos["Version"]);
        Assert.Equal("Tests", oInfos["CreatedBy"]);
        IReadOnlyDictionary<string, string> oMeta = oRegister.GetItemValues(DataBlockId.StoreMeta);
        Assert.Equal(StoreMetaFields.ContentTypeRegister, oMeta[StoreMetaFields.ContentType]);
        Assert.Equal("2", oMeta[StoreMetaFields.KeyCount]);
    }

    [Fact]
    public void AddVendorKey_RefusesDuplicateGuidKeyGenerationOrName()
    {
        var oCreator = new LstCreator();
        Guid gVendor = Guid.NewGuid();
        string sKey = TestVendorKey.NewPublicKeyXml();
        oCreator.AddVendorKey(LstCreator.KeyStatus.Active, "A", "Main", 1, new Version(1, 0), gVendor, sKey);

        // Each refusal is named by ParamName. A reused GUID fails, and so does a reused key even
        // after a space is added before Exponent. Generation 1 again in family "Main" fails.
        Assert.Equal("pgVendorGuid", Assert.Throws<ArgumentException>(() =>
            oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "B", "Other", 1, null, gVendor, TestVendorKey.NewPublicKeyXml())).ParamName);
        Assert.Equal("psPublicKeyXml", Assert.Throws<ArgumentException>(() =>
            oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "B", "Other", 1, null, Guid.NewGuid(), sKey.Replace("<Exponent>", " <Exponent>"))).ParamName);
        Assert.Equal("piGeneration", Assert.Throws<ArgumentException>(() =>
            oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "B", "Main", 1, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml())).ParamName);
        // " a" is refused against the existing "A", so names are compared after trimming and
        // without case. A family spelled "Ma_in" is refused on psFamily.
        Assert.Equal("psName", Assert.Throws<ArgumentException>(() =>
            oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, " a", "Other", 1, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml())).ParamName);
        Assert.Equal("psFamily", Assert.Throws<ArgumentException>(() =>
            oCreator.AddVendorKey(LstCreator.KeyStatus.Legacy, "B", "Ma_in", 1, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml())).ParamName);
        // The refused calls leave only the first entry.
        Assert.Single(oCreator.Entries);
    }

    [Fact]
    public void Validate_And_Save_RefuseWhatTheRegisterMustNotHold()
    {
        using var oDir = new TempDir();
        string sFile = oDir.File("keys.lst");
        var oMaster = new TestVendorKey();

        // A register with no active key fails Validate, and so does an active key without a
        // minimum application version.
        var oNoActive = new LstCreator();
        oNoActive.AddVendorKey(LstCreator.KeyStatus.Legacy, "A", "Main", 1, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        Assert.Throws<InvalidOperationException>(oNoActive.Validate);

        var oNoVersion = new LstCreator();
        oNoVersion.AddVendorKey(LstCreator.KeyStatus.Active, "A", "Main", 1, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        Assert.Throws<InvalidOperationException>(oNoVersion.Validate);

        // The active key must hold the highest generation in its own family. Generation 3 in
        // "Other" passes, but adding generation 2 to "Main" above the active generation 1 fails.
        // SaveEncrypted repeats that check.
        var oNotHighest = new LstCreator();
        oNotHighest.AddVendorKey(LstCreator.KeyStatus.Active, "A", "Main", 1, new Version(1, 0), Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        oNotHighest.AddVendorKey(LstCreator.KeyStatus.Legacy, "B", "Other", 3, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        oNotHighest.Validate();
        oNotHighest.AddVendorKey(LstCreator.KeyStatus.Legacy, "C", "Main", 2, null, Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        Assert.Throws<InvalidOperationException>(oNotHighest.Validate);
        Assert.Throws<InvalidOperationException>(() => oNotHighest.SaveEncrypted(sFile, oMaster));

        // Two active keys are refused even when they sit in different families.
        var oTwoActive = new LstCreator();
        oTwoActive.AddVendorKey(LstCreator.KeyStatus.Active, "A", "Main", 1, new Version(1, 0), Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        oTwoActive.AddVendorKey(LstCreator.KeyStatus.Active, "B", "Other", 1, new Version(1, 0), Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        Assert.Throws<InvalidOperationException>(oTwoActive.Validate);

        // The master's own public key passes Validate but is refused by SaveEncrypted, and no file
        // is written.
        var oWithMaster = new LstCreator();
        oWithMaster.AddVendorKey(LstCreator.KeyStatus.Active, "A", "Main", 1, new Version(1, 0), Guid.NewGuid(), oMaster.GetPublicKey());
        oWithMaster.Validate();
        Assert.Throws<InvalidOperationException>(() => oWithMaster.SaveEncrypted(sFile, oMaster));
        Assert.False(File.Exists(sFile));
    }
}
