using System;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace evviRio
{
    /// <summary>
    /// Prüft und vereinheitlicht die Schlüssel und Signaturen, die in die Listen kommen.
    /// Unbrauchbare Schlüssel schreibt der Schreiber gar nicht erst hinein.
    /// </summary>
    internal static class KeyText
    {
        // Der Nachweis läuft über FromXmlString mit einem aus den decodierten Teilen neu zusammengesetzten Schlüssel.
        // Modulus und Exponent kommen dabei als einheitliches Base64 wieder heraus.
        public static string NormalizePublicKey(string psPublicKeyXml, string psParamName)
        {
            // Null, empty and whitespace-only input all fail here under the caller's parameter
            // name, before any XML is parsed.
            if (string.IsNullOrWhiteSpace(psPublicKeyXml))
                throw new ArgumentException("Es wurde kein öffentlicher Schlüssel angegeben.", psParamName);

            XElement loRoot;
            try { loRoot = XElement.Parse(psPublicKeyXml); }
            catch (System.Xml.XmlException)
            {
                throw new ArgumentException("Der öffentliche Schlüssel ist kein gültiges XML.", psParamName);
            }

            // Genau zwei Blätter: Modulus und Exponent. Ein RSA-Schlüssel mit
            // privatem Teil fügt weitere hinzu (P, Q, DP, DQ, InverseQ, D) und darf da nicht hinein.
            string[] laElements = loRoot.Elements().Select(poE => poE.Name.LocalName).ToArray();
            // Only the local names are checked, and exactly two children are allowed. Two Modulus
            // elements also give a length of 2, but they fail the check for Exponent.
            if (loRoot.Name.LocalName != "RSAKeyValue" || laElements.Length != 2
                || !laElements.Contains("Modulus") || !laElements.Contains("Exponent"))
            {
                throw new ArgumentException(
                    "Der Schlüssel muss genau ein RSAKeyValue mit Modulus und Exponent sein. Ein Schlüssel mit privatem Teil wird abgelehnt.",
                    psParamName);
            }

            byte[] laModulus = DecodeKeyPart(loRoot.Element("Modulus").Value, psParamName);
            byte[] laExponent = DecodeKeyPart(loRoot.Element("Exponent").Value, psParamName);

            // The text is rebuilt from the decoded bytes, so the same key always yields the same
            // string. The creators rely on this for their ordinal string comparisons.
            string lsNormalized = "<RSAKeyValue><Modulus>" + Convert.ToBase64String(laModulus) + "</Modulus><Exponent>"
                + Convert.ToBase64String(laExponent) + "</Exponent></RSAKeyValue>";

            try
            {
                // The RSA object only serves as a test load and is disposed right away. Its
                // CryptographicException becomes an ArgumentException, so callers see one
                // exception type for every unusable key.
                using (RSA loRsa = RSA.Create())
                    loRsa.FromXmlString(lsNormalized);
            }
            catch (CryptographicException)
            {
                throw new ArgumentException(
                    "Der öffentliche Schlüssel ist kein verwendbarer RSA-Schlüssel.",
                    psParamName);
            }

            return lsNormalized;
        }

        // Eine Signatur wird als einheitliches Base64 in der Liste abgelegt.
        public static string NormalizeSignature(string psSignature, string psParamName)
        {
            if (string.IsNullOrWhiteSpace(psSignature))
                throw new ArgumentException("Es wurde keine Signatur angegeben.", psParamName);

            try
            {
                byte[] laSignature = Convert.FromBase64String(psSignature);
                // This ArgumentException is not a FormatException, so it passes the catch below
                // unchanged.
                if (laSignature.Length == 0)
                    throw new ArgumentException("Die Signatur ist leer.", psParamName);

                return Convert.ToBase64String(laSignature);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Die Signatur ist kein gültiges Base64.", psParamName);
            }
        }

        /// <summary>
        /// Only non-empty decoded bytes are returned. An empty element and invalid Base64 end in
        /// the same error.
        /// </summary>
        private static byte[] DecodeKeyPart(string psValue, string psParamName)
        {
            try
            {
                byte[] laPart = Convert.FromBase64String(psValue);
                if (laPart.Length > 0)
                    return laPart;
            }
            catch (FormatException) { }

            throw new ArgumentException("Modulus oder Exponent des Schlüssels ist leer oder kein Base64.", psParamName);
        }
    }
}
