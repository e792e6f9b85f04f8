using System.IO;

namespace SignedStoreHandler.Tests;

public class ItemStoreTests
{
    static ItemStore NewStore(PayloadEncoding peEncoding)
    {
        var oStore = new ItemStore { PayloadEncoding = peEncoding };
        DataBlock oApps = oStore.AddDataBlock(DataBlockId.HFPv1_OALegacyAppSignatures);
        oApps.AddItem("c2lnbmF0dXJlMQ==", null);
        oApps.AddItem("Schlüssel 2", "Wert <mit> & \"Zeichen\"\r\nund Zeile");
        DataBlock oKeys = oStore.AddDataBlock(DataBlockId.DORVITEC_OAVendorKeys);
        oKeys.AddItem("3f2504e0-4f89-11d3-9a0c-0305e82c3301", "<VendorKey Name=\"A\" />");
        oStore.AddIdentifierEntry(DataBlockType.OAApps, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "<RSAKeyValue />", DataBlockId.HFPv1_OALegacyAppSignatures);
        oStore.AddIdentifierEntry(DataBlockType.AELicenses, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "x", DataBlockId.DORVITEC_OAVendorKeys);
        return oStore;
    }

    [Theory]
    [InlineData(PayloadEncoding.Xml)]
    [InlineData(PayloadEncoding.Base64)]
    public void SaveEncrypted_OpenWithPublicKey_GivesSameContent(PayloadEncoding peEncoding)
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        string sFile = oDir.File("store.lst");
        ItemStore oStore = NewStore(peEncoding);
        oStore.SaveEncrypted(sFile, oKey, "  Master 2026 ");

        ItemStore oOpened = ItemStore.OpenEncrypted(sFile, oKey.GetPublicKey());

        Assert.Equal(oStore.ToXml(), oOpened.ToXml());
        Assert.Equal(peEncoding, oOpened.PayloadEncoding);
        Assert.Equal("Master 2026", oOpened.KeyName);
        Assert.Equal(oStore.SignedAt, oOpened.SignedAt);
        Assert.Equal("Wert <mit> & \"Zeichen\"\r\nund Zeile", oOpened.GetItemValues(DataBlockId.HFPv1_OALegacyAppSignatures)["Schlüssel 2"]);
        Assert.True(oOpened.ContainsItem(DataBlockType.OAApps, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "c2lnbmF0dXJlMQ=="));
        Assert.False(oOpened.ContainsItem(DataBlockType.AEFunctions, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "c2lnbmF0dXJlMQ=="));
        Assert.Equal("x", oOpened.GetIdentifierValues(DataBlockType.AELicenses)["3f2504e0-4f89-11d3-9a0c-0305e82c3301"]);

        SignatureInfo oInfo = ItemStore.PeekEncryptedSignatureInfo(sFile);
        Assert.Equal("Master 2026", oInfo.KeyName);
        Assert.Equal(oStore.SignedAt, oInfo.SignedAt);
    }

    [Theory]
    [InlineData(PayloadEncoding.Xml)]
    [InlineData(PayloadEncoding.Base64)]
    public void OpenEncrypted_WrongKey_IsRefused(PayloadEncoding peEncoding)
    {
        using var oDir = new TempDir();
        string sFile = oDir.File("store.lst");
        NewStore(peEncoding).SaveEncrypted(sFile, new TestVendorKey());

        Assert.Throws<SignatureVerificationException>(() => ItemStore.OpenEncrypted(sFile, new TestVendorKey().GetPublicKey()));
        Assert.False(ItemStore.TryOpenEncrypted(sFile, new TestVendorKey().GetPublicKey(), out ItemStore? oStore, out string? sError));
        Assert.Null(oStore);
        Assert.Equal("Die Signatur ist ungültig oder passt nicht zum angegebenen Public Key.", sError);
    }

    [Fact]
    public void OpenEncrypted_DamagedFile_IsRefused()
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        string sFile = oDir.File("store.lst");
        NewStore(PayloadEncoding.Base64).SaveEncrypted(sFile, oKey);

        // The last byte of the second-to-last cipher block flips the padding byte of the last block.
        byte[] aData = File.ReadAllBytes(sFile);
        aData[aData.Length - 17] ^= 0xFF;
        File.WriteAllBytes(sFile, aData);
        Assert.Throws<InvalidDataException>(() => ItemStore.OpenEncrypted(sFile, oKey.GetPublicKey()));
        Assert.Throws<InvalidDataException>(() => ItemStore.PeekEncryptedSignatureInfo(sFile));

        File.WriteAllBytes(sFile, aData.AsSpan(0, 40).ToArray());
        Assert.Throws<InvalidDataException>(() => ItemStore.OpenEncrypted(sFile, oKey.GetPublicKey()));
        aData[0] = 2;
        File.WriteAllBytes(sFile, aData);
        Assert.Throws<NotSupportedException>(() => ItemStore.OpenEncrypted(sFile, oKey.GetPublicKey()));
    }

    [Theory]
    [InlineData(PayloadEncoding.Xml, "changed value", typeof(SignatureVerificationException))]
    [InlineData(PayloadEncoding.Base64, "changed value", typeof(SignatureVerificationException))]
    [InlineData(PayloadEncoding.Xml, "no signature", typeof(SignatureVerificationException))]
    [InlineData(PayloadEncoding.Xml, "changed key text", typeof(InvalidDataException))]
    [InlineData(PayloadEncoding.Xml, "old version", typeof(NotSupportedException))]
    [InlineData(PayloadEncoding.Xml, "unknown element", typeof(InvalidDataException))]
    [InlineData(PayloadEncoding.Xml, "not xml", typeof(InvalidDataException))]
    public void OpenEncrypted_ContentChangedBehindEncryption_IsRefused(PayloadEncoding peEncoding, string psChange, Type poExpected)
    {
        using var oDir = new TempDir();
        var oKey = new TestVendorKey();
        string sFile = oDir.File("store.lst");
        NewStore(peEncoding).SaveEncrypted(sFile, oKey);
        string sXml = StoreFile.Decrypt(sFile);

        if (peEncoding == PayloadEncoding.Base64)
        {
            // Base64: change the payload bytes themselves.
            int iStart = sXml.IndexOf("\">", sXml.IndexOf("<Payload", StringComparison.Ordinal), StringComparison.Ordinal) + 2;
            int iEnd = sXml.IndexOf("</Payload>", StringComparison.Ordinal);
            string sPayload = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(sXml[iStart..iEnd]));
            Assert.Contains("Value=\"x\"", sPayload);
            sPayload = sPayload.Replace("Value=\"x\"", "Value=\"y\"");
            sXml = sXml[..iStart] + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sPayload)) + sXml[iEnd..];
        }
        else
        {
            string sChanged = psChange switch
            {
                "changed value" => sXml.Replace("Value=\"x\"", "Value=\"y\""),
                "no signature" => System.Text.RegularExpressions.Regex.Replace(sXml, "<Signature>[^<]*</Signature>", "<Signature />"),
                "changed key text" => sXml.Replace("c2lnbmF0dXJlMQ==", "c2lnbmF0dXJlMg=="),
                "old version" => sXml.Replace("Version=\"2\"", "Version=\"1\""),
                "unknown element" => sXml.Replace("</ItemStore>", "<Extra /></ItemStore>"),
                _ => "<SignedItemStore FormatVersion=\"1\"><Payload Encoding=\"Xml\"><ItemStore",
            };
            Assert.NotEqual(sXml, sChanged);
            sXml = sChanged;
        }
        StoreFile.Encrypt(sFile, sXml);

        Assert.IsType(poExpected, Record.Exception(() => ItemStore.OpenEncrypted(sFile, oKey.GetPublicKey())));
    }

    [Fact]
    public void StoreRules_EntriesNeedTheirBlock_KeysAreUnique()
    {
        var oStore = new ItemStore();
        Assert.Throws<ArgumentException>(() => oStore.AddIdentifierEntry(DataBlockType.OAApps, "id", "v", DataBlockId.StoreMeta));

        DataBlock oMeta = oStore.AddDataBlock(DataBlockId.StoreMeta);
        oMeta.AddItem("Key", "1");
        Assert.Throws<ArgumentException>(() => oMeta.AddItem("Key", "2"));
        Assert.Throws<ArgumentException>(() => oStore.AddDataBlock(DataBlockId.StoreMeta));
        Assert.Same(oMeta, oStore.GetOrAddDataBlock(DataBlockId.StoreMeta));

        oStore.AddIdentifierEntry(DataBlockType.OAApps, "id", "v", DataBlockId.StoreMeta);
        Assert.Throws<ArgumentException>(() => oStore.AddIdentifierEntry(DataBlockType.OAApps, "id", "w", DataBlockId.StoreMeta));
        oStore.AddIdentifierEntry(DataBlockType.AEFunctions, "id", "w", DataBlockId.StoreMeta);
        Assert.Equal("1", oStore.GetItem(DataBlockType.AEFunctions, "id", "Key")!.Value);

        Assert.True(oStore.RemoveDataBlock(DataBlockId.StoreMeta));
        Assert.Empty(oStore.IdentifierEntries);
        Assert.False(oStore.ContainsIdentifier(DataBlockType.OAApps, "id"));
    }
}
