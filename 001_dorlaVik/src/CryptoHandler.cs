/*
 * Turns strings into Base64 ciphertext and back with two schemes. The AES pair draws both key and
 * IV from Rfc2898DeriveBytes over a password, with the UTF-8 bytes of an IV string as salt. The
 * TripleDES pair uses a key and IV cut from SHA-1 hashes of fixed strings. The two-argument AES
 * overloads supply the class constant as that salt, so text decrypts only with the same password
 * and salt string used to encrypt it. AES failures are rethrown as a new Exception carrying only a
 * fixed message.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace dorlaVik
{
    class CryptoHandler
    {
        /// <summary>
        /// Default salt text for the AES overloads. Its 8 ASCII characters give 8 UTF-8 bytes, the
        /// minimum salt length Rfc2898DeriveBytes accepts. Changing it makes all earlier AES output
        /// undecryptable.
        /// </summary>
        private const string MS_initVector = "1928abef";

        public CryptoHandler()
        {

        }

        protected internal static string EncryptAES(string psUTF8String, string psPassword)
        {
            return EncryptAES(psUTF8String, psPassword, MS_initVector);
        }

        /// <summary>
        /// psInitVector is not used as the IV itself. Its bytes only salt the derivation, and the
        /// real IV is the bytes drawn from that derivation right after the key. A salt string
        /// shorter than 8 bytes makes the derivation constructor throw, which surfaces as the
        /// generic message.
        /// </summary>
        protected internal static string EncryptAES(string psUTF8String, string psPassword, string psInitVector)
        {
            MemoryStream oMemoryStream = null;
            AesCryptoServiceProvider oCryptoProvider = null;
            try
            {
                byte[] oKeyBytes = Encoding.UTF8.GetBytes(psPassword);
                byte[] oTextBytes = Encoding.UTF8.GetBytes(psUTF8String);
                byte[] oInitVectorBytes = Encoding.UTF8.GetBytes(psInitVector);
                oCryptoProvider = new AesCryptoServiceProvider();
                Rfc2898DeriveBytes oPassword = new Rfc2898DeriveBytes(psPassword, oInitVectorBytes);
                // Key and IV come from one derivation stream in this order: first 32 bytes for the
                // default 256-bit AES key, then 16 bytes for the IV. DecryptAES draws them in the
                // same order to rebuild the same pair.
                oCryptoProvider.Key = oPassword.GetBytes(oCryptoProvider.Key.Length);
                oCryptoProvider.IV = oPassword.GetBytes(oCryptoProvider.IV.Length);
                oMemoryStream = new MemoryStream();
                CryptoStream oCryptoStream = new CryptoStream(oMemoryStream, oCryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
                oCryptoStream.Write(oTextBytes, 0, oTextBytes.Length);
                // FlushFinalBlock pads and writes the last block. For example, 5 bytes of text
                // become one 16-byte block, which is 24 Base64 characters.
                oCryptoStream.FlushFinalBlock();
                oCryptoStream.Close();
                byte[] psBinaryResult = oMemoryStream.ToArray();
                oMemoryStream.Close();
                return Convert.ToBase64String(psBinaryResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while Encrypting");
            }
            finally
            {
                // Runs on success and on failure, so the provider is cleared even when derivation
                // or encryption throws.
                if (oCryptoProvider != null)
                    oCryptoProvider.Clear();
            }
        }

        protected internal static string DecryptAES(string psBase64String, string psPassword)
        {
            return DecryptAES(psBase64String, psPassword, MS_initVector);
        }

        protected internal static string DecryptAES(string psBase64String, string psPassword, string psInitVector)
        {
            // Null input gives null rather than an error, which lets a missing stored value pass
            // straight through.
            if (psBase64String is null)
                return null;
            MemoryStream oMemoryStream = null;
            AesCryptoServiceProvider oCryptoProvider = null;
            try
            {
                byte[] oPasswodyBytes = Encoding.UTF8.GetBytes(psPassword);
                byte[] oInitVectorBytes = Encoding.UTF8.GetBytes(psInitVector);
                // Invalid Base64 throws here, and padding errors from a wrong password or salt can
                // throw during decryption. Both reach the catch and its generic message.
                byte[] oTextBytes = Convert.FromBase64String(psBase64String);
                oCryptoProvider = new AesCryptoServiceProvider();
                Rfc2898DeriveBytes oPassword = new Rfc2898DeriveBytes(psPassword, oInitVectorBytes);
                oCryptoProvider.Key = oPassword.GetBytes(oCryptoProvider.Key.Length);
                oCryptoProvider.IV = oPassword.GetBytes(oCryptoProvider.IV.Length);
                oMemoryStream = new MemoryStream();
                CryptoStream oCryptostream = new CryptoStream(oMemoryStream, oCryptoProvider.CreateDecryptor(), CryptoStreamMode.Write);
                oCryptostream.Write(oTextBytes, 0, oTextBytes.Length);
                // Closing the CryptoStream flushes the decryptor's final block, removing padding,
                // before the buffer is read.
                oCryptostream.Close();
                byte[] psBinaryResult = oMemoryStream.ToArray();
                oMemoryStream.Close();
                return Encoding.UTF8.GetString(psBinaryResult);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while decrypting");
            }
            finally
            {
                if (oCryptoProvider != null)
                    oCryptoProvider.Clear();
            }
        }

        /// <summary>
        /// Builds the provider shared by both TripleDES methods. Key and IV are fixed, so the same
        /// plaintext always gives the same ciphertext.
        /// </summary>
        private static TripleDESCryptoServiceProvider getTripleDESCryptoServiceProvider()
        {
            TripleDESCryptoServiceProvider objTripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
            objTripleDESCryptoServiceProvider.Key = truncateHash("x%aI?qw", objTripleDESCryptoServiceProvider.KeySize / 8);
            objTripleDESCryptoServiceProvider.IV = truncateHash("", objTripleDESCryptoServiceProvider.BlockSize / 8);
            return objTripleDESCryptoServiceProvider;
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of key with SHA-1 (20 bytes) and copies the hash into a new
        /// array of the requested length. The 24-byte TripleDES key gets the 20 hash bytes followed
        /// by four zero bytes, and the 8-byte IV gets the first 8 hash bytes.
        /// </summary>
        private static byte[] truncateHash(string key, int length)
        {
            SHA1CryptoServiceProvider objSHA1CryptoServiceProvider = new SHA1CryptoServiceProvider();
            byte[] objBytes = Encoding.Unicode.GetBytes(key);
            return (byte[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(objSHA1CryptoServiceProvider.ComputeHash(objBytes), new byte[length - 1 + 1]);
        }

        protected internal static string encryptTripleDES(string psPlaintext)
        {
            TripleDESCryptoServiceProvider objTripleDESCryptoServiceProvider = getTripleDESCryptoServiceProvider();
            // Encoding.Unicode is UTF-16, two bytes per character; decryptTripleDES decodes with
            // the same encoding to get the text back.
            byte[] objPlaintextBytes = Encoding.Unicode.GetBytes(psPlaintext);
            MemoryStream Stream = new MemoryStream();
            CryptoStream objCryptoStream = new CryptoStream(Stream, objTripleDESCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write);
            objCryptoStream.Write(objPlaintextBytes, 0, objPlaintextBytes.Length);
            objCryptoStream.FlushFinalBlock();
            return Convert.ToBase64String(Stream.ToArray());
        }

        /// <summary>
        /// Expects Base64 produced by encryptTripleDES. Bad Base64 or bad padding throws straight
        /// to the caller, since nothing here catches it.
        /// </summary>
        protected internal static string decryptTripleDES(string psEncryptedtext)
        {
            TripleDESCryptoServiceProvider objTripleDESCryptoServiceProvider = getTripleDESCryptoServiceProvider();
            byte[] objEncryptedBytes = Convert.FromBase64String(psEncryptedtext);
            MemoryStream Stream = new MemoryStream();
            CryptoStream objCryptoStream = new CryptoStream(Stream, objTripleDESCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Write);
            objCryptoStream.Write(objEncryptedBytes, 0, objEncryptedBytes.Length);
            objCryptoStream.FlushFinalBlock();
            return Encoding.Unicode.GetString(Stream.ToArray());
        }
    }
}
