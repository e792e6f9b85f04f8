using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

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

        /// <summary>Bytes as B, KB, MB, GB or TB (1024 steps), one decimal from KB on.</summary>
        public static string GetFileSizeString(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? $"{bytes} {units[0]}" : string.Format(CultureInfo.CurrentCulture, "{0:0.0} {1}", size, units[unit]);
        }

        /// <summary>
        /// Expands %VAR% everywhere and, on platforms other than Windows, $VAR and ${VAR} as well.
        /// Variables that are not set keep their text.
        /// </summary>
        public static string ExpandEnvironmentVariablesXPlat(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }
            input = Environment.ExpandEnvironmentVariables(input);
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                input = Regex.Replace(input, @"\$\{([^}]+)\}", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
                input = Regex.Replace(input, @"\$([A-Za-z_][A-Za-z0-9_]*)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? m.Value);
            }
            return input;
        }
    }
}
