/*
 * Tests that a TestVendorKey's signature verifies both through the key and through VerifyHandler,
 * which needs only the exported public key. It fails once one bit of the data flips or another key
 * pair is used. The exported public key must hold the modulus but no private exponent.
 */
using System.Text;
using dorlaVik;

namespace dorlaVik.Tests;

public class SignatureTests
{
    [Fact]
    public void VendorKeySignature_VerifiesWithKeyAndPublicPart_FailsOnChangedByte()
    {
        var oKey = new TestVendorKey();
        byte[] aData = Encoding.UTF8.GetBytes("Programm-Lizenz für Test");
        string sSignature = oKey.CreateSignature(aData);

        Assert.True(oKey.VerifySignature(aData, sSignature));
        Assert.True(new VerifyHandler().VerifySignature(aData, sSignature, oKey.GetPublicKey()));
        Assert.True(oKey.VerifySignature("Programm-Lizenz für Test", oKey.CreateSignature("Programm-Lizenz für Test")));

        // Flipping the lowest bit of one byte is the smallest change, and it must already
        // invalidate the signature.
        aData[3] ^= 1;
        Assert.False(oKey.VerifySignature(aData, sSignature));
        Assert.False(new VerifyHandler().VerifySignature(aData, sSignature, oKey.GetPublicKey()));
        Assert.False(new VerifyHandler().VerifySignature(Encoding.UTF8.GetBytes("Programm-Lizenz für Test"), sSignature, new TestVendorKey().GetPublicKey()));
    }

    [Fact]
    public void PublicKey_HoldsNoPrivatePart()
    {
        string sPublic = new TestVendorKey().GetPublicKey();
        Assert.Contains("<Modulus>", sPublic);
        Assert.DoesNotContain("<D>", sPublic);
    }
}
