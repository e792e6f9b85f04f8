/*
 * Produces FileSignature records for files under a base folder. Each record holds the file's path
 * relative to that folder and a signature of the file's bytes made with the owner's VendorKey. The
 * base path and key are fixed at construction and used for every file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik
{
    public class FileSignatureFactory
    {
        private string msBasePath;
        private VendorKey moOwnerKey;

        private List<FileSignature> moFiles;

        public FileSignatureFactory(string psBasePath, VendorKey poOwnerKey)
        {
            moFiles = new List<FileSignature>();
            msBasePath = psBasePath;
            moOwnerKey = poOwnerKey;
        }

        /// <summary>
        /// psFilename must be an absolute path, because the Uri constructor throws on a relative
        /// string. The file is read whole before signing.
        /// </summary>
        public FileSignature CreateFileSignature(string psFilename)
        {
            string lsRelPath = GetRelPath(psFilename);

            FileSignature retFile = new FileSignature(lsRelPath);
            byte[] loContent = FileHandler.LoadFileByte(psFilename);
            retFile.Signature = moOwnerKey.CreateSignature(loContent);
            return retFile;
        }

        private string GetRelPath(string psFilename)
        {
            // For base C:\app\ and file C:\app\data\a.xml the result is data\a.xml, with %20
            // turned back into spaces and slashes made into the platform separator. Without the
            // trailing separator, base C:\app gives app\data\a.xml instead.
            Uri oBasePath = new Uri(msBasePath);
            Uri oCurPath = new Uri(psFilename);
            return Uri.UnescapeDataString(oBasePath.MakeRelativeUri(oCurPath).ToString()).Replace("/", Conversions.ToString(Path.DirectorySeparatorChar));
        }
    }
}
