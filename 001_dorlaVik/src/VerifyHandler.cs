/*
 * Checks an RSA signature with SHA-256 over text or bytes, taking the public key as an RSA XML
 * string and the signature as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace dorlaVik
{
	public class VerifyHandler
    {
		private int MI_keySize;
		public VerifyHandler()
		{
            // Size of the key the provider is built with. FromXmlString replaces that key with the
            // imported one.
            MI_keySize = 4096;
		}

        public bool VerifySignature(string psContentUTF8, string psSignatureB64, string psPublicKeyUTF8)
		{
			// Text is checked as its UTF-8 bytes, so it verifies only if it was signed in the same
			// encoding.
			byte[] loByte = System.Text.Encoding.UTF8.GetBytes(psContentUTF8);
			return VerifySignature(loByte, psSignatureB64, psPublicKeyUTF8);
        }

        public bool VerifySignature(byte[] poContent, string psSignatureB64, string psPublicKey)
        {
            RSACryptoServiceProvider oRSA = new RSACryptoServiceProvider(MI_keySize);

            HashHandler oHash = new HashHandler();

            oRSA.FromXmlString(psPublicKey);
            byte[] oSignatuer = Convert.FromBase64String(psSignatureB64);
            // VerifyData hashes the content with SHA-256 and checks the signature. A mismatch
            // gives false, while malformed Base64 or key XML throws before this point.
            bool lbValid = oRSA.VerifyData(poContent, new SHA256Managed(), oSignatuer);

            return lbValid;
        }
    }
}
