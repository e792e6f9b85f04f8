using System.Security.Cryptography;

namespace SignedStoreHandler
{
    /// <summary>
    ///    Globale Konfiguration des SignedStoreHandler (FIPS-Crypto-Provider etc.).
    /// </summary>
    public static class SignedStoreSettings
    {
        private const string _msFipsSha256Name = "System.Security.Cryptography.SHA256CryptoServiceProvider";

        /// <summary>
        /// The caller owns the returned instance and must dispose it.
        /// </summary>
        internal static SHA256 CreateSha256 ( bool pbFips )
        {
            // Falls back to SHA256.Create() when the name does not resolve or the created object
            // is not a SHA256, because the as-cast then yields null.
            if ( pbFips )
            {
                SHA256 loFips = CryptoConfig.CreateFromName ( _msFipsSha256Name ) as SHA256;
                if ( loFips != null ) return loFips;
            }
            return SHA256.Create();
        }

        /// <summary>
        ///    Gibt an, ob der FIPS-Crypto-Provider verwendet werden soll (SHA256CryptoServiceProvider),
        ///    oder alternativ der Standard-Provider (SHA256.Create()).
        ///    Default: TRUE = FIPS-Crypto-Provider (SHA256CryptoServiceProvider).
        /// </summary>
        public static bool UseFipsCryptoProvider
        {
            get;
            set;
        }   =   true;
    }
}
