/*
 * Computes SHA-256 digests of UTF-8 text, returned as raw bytes or as Base64, and of a file's
 * contents.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace dorlaVik
{
    class HashHandler
    {
        public HashHandler()
        {

        }

        protected internal byte[] Sha256FromStringAsByte(string psString)
        {
            byte[] lbSecretKeyBytes = Encoding.UTF8.GetBytes(psString);
            SHA256Managed oSHAhash = new SHA256Managed();
            return oSHAhash.ComputeHash(lbSecretKeyBytes);
        }

        /// <summary>
        /// 32 hash bytes always encode to 44 Base64 characters ending in one '='.
        /// </summary>
        protected internal string Sha256FromStringAsString(string psString)
        {
            return Convert.ToBase64String(Sha256FromStringAsByte(psString));
        }

        protected internal byte[] Sha256File(string psFilename)
        {
            SHA256Managed oSHAhash = new SHA256Managed();
            // ComputeHash reads the stream to its end, so the file is not loaded whole.
            // FileShare.Read lets other readers keep it open meanwhile.
            FileStream oFileStream = new FileStream(psFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] lbHash = oSHAhash.ComputeHash(oFileStream);
            oFileStream.Close();

            return lbHash;
        }
    }
}
