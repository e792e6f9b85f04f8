using System;
using System.Security.Cryptography;
using System.Text;

namespace SignedStoreHandler
{
    /// <summary>SHA-256-Hilfsmethoden.</summary>
    internal static class HashHelper
    {
        private const string _msHexDigits = "0123456789abcdef";

        /// <summary>
        /// A SHA256 instance is not meant for concurrent use, so each thread keeps its own,
        /// starting as null.
        /// </summary>
        [ThreadStatic] private static SHA256 _moSha;
        [ThreadStatic] private static bool _mbShaIsFips;

        /// <summary>
        /// Liefert den SHA-256-Hash (Hex, 64, lowercase) eines Bytebereichs.
        /// Die SHA-256-Instanz wird je Thread gehalten und bei geänderter FIPS-Einstellung neu erzeugt.
        /// </summary>
        public static string Sha256Hex(byte[] poData, int piOffset, int piCount)
        {
            bool llFips = SignedStoreSettings.UseFipsCryptoProvider;
            // The instance is rebuilt when UseFipsCryptoProvider changes, so the new setting
            // applies from the next hash on.
            if (_moSha == null || _mbShaIsFips != llFips)
            {
                _moSha?.Dispose();
                _moSha        = SignedStoreSettings.CreateSha256(llFips);
                _mbShaIsFips  = llFips;
            }

            byte[] lbaHash = _moSha.ComputeHash(poData, piOffset, piCount);

            char[] loHex = new char[lbaHash.Length * 2];
            for (int liIndex = 0; liIndex < lbaHash.Length; liIndex++)
            {
                // High nibble first, lowercase digits. For example, byte 0xA7 becomes "a7", giving
                // 64 characters for the 32-byte digest.
                loHex[liIndex * 2]     = _msHexDigits[lbaHash[liIndex] >> 4];
                loHex[liIndex * 2 + 1] = _msHexDigits[lbaHash[liIndex] & 0xF];
            }
            return new string(loHex);
        }

        /// <summary>SHA-256-Hash (Hex, 64) eines Schlüsselklartexts (UTF-8).</summary>
        public static string KeyHash(string psKey)
        {
            if (String.IsNullOrWhiteSpace(psKey))
                throw new ArgumentException("Es wurde kein Key angegeben.", nameof(psKey));

            // Hashes the exact UTF-8 bytes without trimming, so "Key" and "key" yield different
            // hashes.
            byte[] lbaBytes = Encoding.UTF8.GetBytes(psKey);
            return Sha256Hex(lbaBytes, 0, lbaBytes.Length);
        }

        /// <summary>Wie <see cref="KeyHash"/>, liefert bei leerem Key null (für den Such-Pfad).</summary>
        public static string TryKeyHash(string psKey)
        {
            return String.IsNullOrWhiteSpace(psKey) ? null : KeyHash(psKey);
        }

        /// <summary>Prüft, ob ein Wert ein gültiger SHA-256-Hash (64 Hex-Zeichen, lowercase) ist.</summary>
        public static bool IsKeyHash(string psValue)
        {
            if (psValue == null || psValue.Length != 64)
                return false;

            foreach (char lcChar in psValue)
            {
                // Uppercase is rejected to match Sha256Hex output and the ordinal comparisons in
                // the indexes.
                bool llHex = (lcChar >= '0' && lcChar <= '9') || (lcChar >= 'a' && lcChar <= 'f');
                if (!llHex)
                    return false;
            }
            return true;
        }
    }
}
