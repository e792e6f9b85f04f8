/*
 * Tests LegCreator, which collects vendor keys by GUID, signatures as base64 strings and extra
 * metadata, then saves a signed list. ItemStore.OpenEncrypted reads that list back with the
 * signer's public key. The tests check the stored items, the metadata counts and key name, and
 * Save's refusal of incomplete lists or lists holding the signer itself. They also check that bad
 * input to the Add and Set calls is refused without changing the counts.
 */
using SignedStoreHandler;

namespace evviRio.Tests;

public class LegCreatorTests
{
    [Fact]
    public void Save_WritesLegacyList_ThatOpensWithThePublicKey()
    {
        using var oDir = new TempDir();
        var oSigner = new TestVendorKey();
        Guid gVendor1 = Guid.NewGuid(), gVendor2 = Guid.NewGuid();
        string sKey1 = TestVendorKey.NewPublicKeyXml();
        var oCreator = new LegCreator();
        // A newline is inserted before Modulus, yet the value read back equals the untouched XML,
        // so the key is normalised when it is added.
        oCreator.AddVendorKey(gVendor1, sKey1.Replace("<Modulus>", "\n  <Modulus>"));
        oCreator.AddVendorKey(gVendor2, TestVendorKey.NewPublicKeyXml());
        // Whitespace inside base64 is dropped, so "AQID BA==" is stored as "AQIDBA=="; adding the
        // compact form again counts as a duplicate and returns false.
        Assert.True(oCreator.AddSignature("AQID BA=="));
        Assert.False(oCreator.AddSignature("AQIDBA=="));
        Assert.True(oCreator.AddSignature(Convert.ToBase64String(new byte[] { 9, 8, 7 })));
        oCreator.SetStoreMeta("Release", "2026.1");
        string sFile = oDir.File("apps.leg");

        // The third argument is the signing key name, which shows up both as the store's KeyName
        // and in the metadata.
        oCreator.Save(sFile, oSigner, "Leg-Key 1");

        ItemStore oList = ItemStore.OpenEncrypted(sFile, oSigner.GetPublicKey());
        Assert.Equal("Leg-Key 1", oList.KeyName);
        // Only two signatures are stored because the duplicate was refused; each one is listed
        // under every vendor GUID.
        Assert.Equal(2, oList.GetDataBlock(DataBlockId.HFPv1_OALegacyAppSignatures)!.Count);
        foreach (Guid gVendor in new[] { gVendor1, gVendor2 })
        {
            Assert.True(oList.ContainsItem(DataBlockType.OAApps, gVendor.ToString("D"), "AQIDBA=="));
            Assert.True(oList.ContainsItem(DataBlockType.OAApps, gVendor.ToString("D"), "CQgH"));
        }
        // The stored key value is compared with the original XML, without the inserted newline.
        Assert.Equal(sKey1, oList.GetIdentifierEntry(DataBlockType.OAApps, gVendor1.ToString("D"))!.Value);

        IReadOnlyDictionary<string, string> oMeta = oList.GetItemValues(DataBlockId.StoreMeta);
        // The metadata counts the distinct entries (2 signatures, 2 keys) and also holds the
        // signing key name and the custom Release field.
        Assert.Equal(StoreMetaFields.ContentTypeLegacyList, oMeta[StoreMetaFields.ContentType]);
        Assert.Equal("2", oMeta[StoreMetaFields.SignatureCount]);
        Assert.Equal("2", oMeta[StoreMetaFields.KeyCount]);
        Assert.Equal("Leg-Key 1", oMeta[StoreMetaFields.SigningKey]);
        Assert.Equal("2026.1", oMeta["Release"]);
        // Opening with an unrelated public key must fail signature verification.
        Assert.Throws<SignatureVerificationException>(() => ItemStore.OpenEncrypted(sFile, TestVendorKey.NewPublicKeyXml()));
    }

    [Fact]
    public void Save_RefusesIncompleteListAndListedSigningKey()
    {
        using var oDir = new TempDir();
        string sFile = oDir.File("apps.leg");
        var oSigner = new TestVendorKey();

        var oCreator = new LegCreator();
        // Save refuses a list with no keys and a list with keys but no signatures.
        Assert.Throws<InvalidOperationException>(() => oCreator.Save(sFile, oSigner));
        oCreator.AddVendorKey(Guid.NewGuid(), TestVendorKey.NewPublicKeyXml());
        Assert.Throws<InvalidOperationException>(() => oCreator.Save(sFile, oSigner));
        oCreator.AddSignature("AQID");

        // The signer's own GUID as a vendor is refused, and so is the signer's public key under
        // another GUID.
        var oByGuid = new LegCreator();
        oByGuid.AddVendorKey(oSigner.Guid, TestVendorKey.NewPublicKeyXml());
        oByGuid.AddSignature("AQID");
        Assert.Throws<InvalidOperationException>(() => oByGuid.Save(sFile, oSigner));

        var oByKey = new LegCreator();
        oByKey.AddVendorKey(Guid.NewGuid(), oSigner.GetPublicKey());
        oByKey.AddSignature("AQID");
        Assert.Throws<InvalidOperationException>(() => oByKey.Save(sFile, oSigner));

        // None of the refused saves may leave a file behind.
        Assert.False(File.Exists(sFile));
    }

    [Fact]
    public void Add_RefusesBadInput()
    {
        var oCreator = new LegCreator();
        Guid gVendor = Guid.NewGuid();
        oCreator.AddVendorKey(gVendor, TestVendorKey.NewPublicKeyXml());

        // Refused inputs: a repeated GUID, the empty GUID, XML holding a private key, and a key
        // whose modulus is not readable.
        Assert.Throws<ArgumentException>(() => oCreator.AddVendorKey(gVendor, TestVendorKey.NewPublicKeyXml()));
        Assert.Throws<ArgumentException>(() => oCreator.AddVendorKey(Guid.Empty, TestVendorKey.NewPublicKeyXml()));
        using (var oRsa = System.Security.Cryptography.RSA.Create(1024))
            Assert.Throws<ArgumentException>(() => oCreator.AddVendorKey(Guid.NewGuid(), oRsa.ToXmlString(true)));
        Assert.Throws<ArgumentException>(() => oCreator.AddVendorKey(Guid.NewGuid(), "<RSAKeyValue><Modulus>??</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"));
        // A value that is not base64, the reserved KeyCount field, and a field name with a leading
        // space are refused too.
        Assert.Throws<ArgumentException>(() => oCreator.AddSignature("not base64!"));
        Assert.Throws<ArgumentException>(() => oCreator.SetStoreMeta(StoreMetaFields.KeyCount, "9"));
        Assert.Throws<ArgumentException>(() => oCreator.SetStoreMeta(" Release", "1"));
        // The failed calls leave only the first vendor key and no signatures.
        Assert.Equal(1, oCreator.VendorKeyCount);
        Assert.Equal(0, oCreator.SignatureCount);
    }
}
