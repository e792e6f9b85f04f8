using System;
using System.Security.Cryptography;
using System.Text;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Hashes for file names and fingerprints, file-size texts and the expansion of environment
    /// variables in paths.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>MD5 of the UTF-8 text as 32 lower-case hex digits.</summary>
        public static string GetMD5HashString(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }

        /// <summary>SHA-512 of the UTF-8 text as 128 lower-case hex digits.</summary>
        public static string GetSHA512String(string text)
        {
            return Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }

        /// <summary>Bytes as B, KB, MB, ... (1024 steps), as the frame writes sizes.</summary>
        public static string GetFileSizeString(long bytes)
        {
            return OAAppFrame.Common.StringFunctions.FileSizeNotation(bytes);
        }

        /// <summary>
        /// Expands %VAR% everywhere and, on platforms other than Windows, $VAR and ${VAR} as well,
        /// as the system settings expand their paths. Variables that are not set keep their text.
        /// </summary>
        public static string ExpandEnvironmentVariablesXPlat(string input)
        {
            return OAAppFrame.Settings.SystemSettings.ExpandEnvVarsXPlat(input);
        }
    }
}
