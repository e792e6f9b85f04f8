/*
 * Encrypts and decrypts store data with AES-256 in CBC mode with PKCS7 padding. Encrypt writes a
 * version byte, then a fresh random IV, then the ciphertext. Decrypt checks that layout and the
 * version, reads the IV back and decrypts the rest. Both derive the key by hashing one fixed seed,
 * so every call uses the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SignedStoreHandler
{
    /// <summary>
    ///    Verschlüsselung der Store-Daten auf dem Datenträger.
    /// </summary>
    /// <remarks>
    ///    AES-256-CBC mit vorangestelltem Versions-Byte und IV. Der Schlüssel wird aus einem internen Geheimnis
    ///    per SHA-256 abgeleitet.
    /// </remarks>
    internal static class StoreCipher
    {
        /// <summary>
        /// Written as the first byte of each encrypted buffer; Decrypt rejects any other value with
        /// NotSupportedException.
        /// </summary>
        public const byte CurrentFormatVersion = 1;

        private const int _miIvLength = 16;
        /// <summary>
        /// One version byte plus the IV, so the ciphertext starts at offset 17.
        /// </summary>
        private const int _miHeaderLength = 1 + _miIvLength;
        private const string _msSeed = "<STORE_CIPHER_SEED>";

        //  Encrypt ( poData, piOffset, piCount )
        public static byte[] Encrypt ( byte[] poData, int piOffset, int piCount )
        {
            if ( poData == null ) throw new ArgumentNullException ( "poData" );

            // A new IV on each call makes two encryptions of the same data differ.
            byte[] loIV = new byte[_miIvLength];
            using ( RandomNumberGenerator loRng = RandomNumberGenerator.Create() )
            {
                loRng.GetBytes ( loIV );
            }

            byte[] loCipher;
            using ( Aes loAes = CreateAes() )
            using ( ICryptoTransform loTransform = loAes.CreateEncryptor ( DeriveKey(), loIV ) )
            {
                loCipher = loTransform.TransformFinalBlock ( poData, piOffset, piCount );
            }

            // Example: 10 plaintext bytes pad to one 16-byte block, giving 1 + 16 + 16 = 33 bytes;
            // empty input still yields one padding block, so also 33.
            byte[] loResult = new byte[_miHeaderLength + loCipher.Length];
            loResult[0] = CurrentFormatVersion;
            Buffer.BlockCopy ( loIV, 0, loResult, 1, _miIvLength );
            Buffer.BlockCopy ( loCipher, 0, loResult, _miHeaderLength, loCipher.Length );
            return loResult;
        }   //  Encrypt


        //  Decrypt ( poData )
        public static byte[] Decrypt ( byte[] poData )
        {
            if ( poData == null ) throw new ArgumentNullException ( "poData" );
            // Requires at least 33 bytes, since even empty plaintext encrypts to one block, and
            // requires the part after the 17-byte header to be whole 16-byte blocks.
            if ( poData.Length < _miHeaderLength + _miIvLength
                    ||  (poData.Length - _miHeaderLength) % _miIvLength != 0 )
            {
                throw new InvalidDataException ( "Die Daten sind keine verschlüsselte Store-Datei oder beschädigt." );
            }
            if ( poData[0] != CurrentFormatVersion )
            {
                throw new NotSupportedException ( "Die Formatversion " + poData[0].ToString() + " der verschlüsselten Store-Datei wird nicht unterstützt." );
            }

            byte[] loIV = new byte[_miIvLength];
            Buffer.BlockCopy ( poData, 1, loIV, 0, _miIvLength );

            try
            {
                using ( Aes loAes = CreateAes() )
                using ( ICryptoTransform loTransform = loAes.CreateDecryptor ( DeriveKey(), loIV ) )
                {
                    return loTransform.TransformFinalBlock ( poData, _miHeaderLength, poData.Length - _miHeaderLength );
                }
            }
            catch ( CryptographicException loEx )
            {
                // A wrong key or bad padding raises the same exception as a malformed length, with
                // the cryptographic error kept as the inner exception.
                throw new InvalidDataException ( "Die Daten sind keine verschlüsselte Store-Datei oder beschädigt.", loEx );
            }
        }   //  Decrypt


        private static Aes CreateAes()
        {
            Aes loAes = Aes.Create();
            loAes.KeySize = 256;
            loAes.Mode = CipherMode.CBC;
            loAes.Padding = PaddingMode.PKCS7;
            return loAes;
        }   //  CreateAes


        /// <summary>
        /// SHA-256 yields 32 bytes, matching the 256-bit key size; the provider follows
        /// UseFipsCryptoProvider, but the hash value is the same either way.
        /// </summary>
        private static byte[] DeriveKey()
        {
            byte[] loSeed = Encoding.UTF8.GetBytes ( _msSeed );
            using ( SHA256 loSha = SignedStoreSettings.CreateSha256 ( SignedStoreSettings.UseFipsCryptoProvider ) )
            {
                return loSha.ComputeHash ( loSeed );
            }
        }   //  DeriveKey
    }   //  StoreCipher
}
