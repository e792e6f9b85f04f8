using System;

namespace OAAppFrame.Licensing
{
    /// <summary>
    /// The vendor key register cannot be used; <see cref="ErrorCode"/> tells why (7211 missing,
    /// 7212 not signed with the master key, 7213 contents invalid).
    /// </summary>
    public class VendorKeyRegistryException : Exception
    {
        public int ErrorCode { get; }

        public string FilePath { get; }

        public VendorKeyRegistryException(int errorCode, string path)
            : base($"The file '{path}' cannot be used. Internal error number {errorCode}.")
        {
            ErrorCode = errorCode;
            FilePath = path;
        }
    }
}
